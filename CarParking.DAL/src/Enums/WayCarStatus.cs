/*
 * Outcomes a lane reports for a passing vehicle: refusals, device and lane errors, waiting states,
 * greetings and marker values. Members run from 0 to 28 by implicit numbering, None is fixed at 99
 * and LicensePlateMismatch follows it as 100. Inserting a member anywhere above None shifts every
 * later code by one.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    public enum WayCarStatus
    {
        /// <summary>
        /// The NoThrough_ members at 0 to 5 are the refusal reasons. NoThrough_LotOver_ParkSpace at
        /// 23 is another refusal outside that block, so a range test on 0 to 5 would miss it.
        /// </summary>
        [EnumDescription("CheDaoJinZhi@TongXing@")]
        NoThrough_Way, //0:车道禁止通行

        [EnumDescription("JinZhiTongXing@ShiDuan@")]
        NoThrough_WayTime, //1:时段禁止通行

        [EnumDescription("CarNo@HeiMingDanNei@JinZhiTongXing@")]
        NoThrough_Black, //2:黑名单内禁止通行

        [EnumDescription("CheWeiYiMan@JinZhiTongXing@")]
        NoThrough_LotOver_In, //3:车位已满禁止通行

        [EnumDescription("CheDaoGuanKong@ZanTingTongXing@")]
        NoThrough_LotOver_Out, //4:车道管控暂停通行

        [EnumDescription("CardName@JinZhiTongXing@")]
        NoThrough_CardNo, //5:卡号内禁止通行

        [EnumDescription("CheDaoCuoWu@")]
        Error_Way, //6:车道错误

        [EnumDescription("SheBeiCuoWu@")]
        Error_Device, //7:设备错误

        [EnumDescription("CP Y15@FZNZ@HYLC@XT@")]
        WayLastCarSame, //8:非再内再

        [EnumDescription("TC SC@XY SZ@SJ@")]
        ParkingTimeLessThanSetting, //9:停车时常小于限制设置

        [EnumDescription("ChePaiChongZhuan@")]
        CarPlateRepeat, //10:车牌重装

        [EnumDescription("WPC Q@SM WP@EWM@")]
        CarNo_Unlicensed, //11:未牌车区 扫面未派发二维码进入

        [EnumDescription("DengDaiFuKuan@")]
        WaitingPay, //12:等待付款

        /// <summary>
        /// Error_SaveRecord (13) and WaitingService (26) carry the same description key, so both
        /// show the same text while remaining distinct values.
        /// </summary>
        [EnumDescription("QingDengHou@KeFuChuLi@")]
        Error_SaveRecord, //13:保存记录服务发生错误, 请等候客服处理

        [EnumDescription("QingDH@QMCL@ChuChang@")]
        WaitingPrecedeCar, //14:请等候前面车辆出场

        [EnumDescription("HuanYingGuangLin@")]
        Welcome, //15:欢迎光临

        [EnumDescription("YiLuShunFeng@")]
        GoodTrip, //16:一路顺风

        [EnumDescription("WuFaShiBieChePai@")]
        CarNo_Null, //17:无法识别车牌

        [EnumDescription("CarNo@YZCn@QDH K@FCL@")]
        ExistsParkingIn, //18:车辆已在场内

        [EnumDescription("CarNo@MeiYouRuChang@JiLu@")]
        ExistsParkingIn_No, //19:没有入场记录

        [EnumDescription("MeiYouZhaoDaoLieBiaoJiLu")]
        NotFindParkingRecord, //20:入场异常， 未找到入场列表记录 

        [EnumDescription("RuKouCheDao")]
        WayIsIn, //21:入口车道， 车辆入场

        [EnumDescription("YuanChengKaiZha@")]
        RemoteOpen, //22:远程开闸 

        [EnumDescription("DuoWeiDuoChe@CheWeiYiMan@")]
        NoThrough_LotOver_ParkSpace, //23:多位多车， 车位已满， 禁止入场!

        [EnumDescription("CarNo@FangKeQingSaoMa@")]
        WayConfirm, //24:车牌号， 访客请扫码

        [EnumDescription("FuZhuXiangJi@")]
        SubCamera, //25:副相机画面不要关注

        [EnumDescription("QingDengHou@KeFuChuLi@")]
        WaitingService, //26:请等后客服处理! 

        /// <summary>
        /// The notes mark WayNotExsit, SystemError and None as markers only. WayNotExsit is 27,
        /// SystemError is 28 and None is 99, leaving 29 to 98 unused.
        /// </summary>
        [EnumDescription("CDBZC HB S")]
        WayNotExsit, //27:车道不存在（仅是标识）

        [EnumDescription("XiTongCuoWu")]
        SystemError, //28:系统错误（仅是标识）

        [EnumDescription("WuCheLiangXinXi")]
        None = 99, //99：无车辆信息（仅是标识）

        [EnumDescription("ChePaiBuFu")]
        LicensePlateMismatch, //100:车牌不符
    }
}
