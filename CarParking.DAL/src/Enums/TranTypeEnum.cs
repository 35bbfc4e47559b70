/*
 * How a vehicle passed a lane, covering customer-service entry, plate recognition, remote opening,
 * manual release and system entry, numbered 0 to 5.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("TongXingFangShi")]
    public enum TranTypeEnum
    {
        //通行方式（0:客服补录 1:自动识别 2:远程开闸 3:手动放行 4:系统补录 5:客服补录（欠费车辆））

        [EnumDescription("KeFuBuLu")]
        CustomerService, //0:客服补录

        [EnumDescription("ZiDongShiBie")]
        Auto, //1:自动识别

        [EnumDescription("YuanChengKaiZha")]
        LongRange, //2:远程开闸

        [EnumDescription("ShouDongFangXing")]
        Manual, //3:手动放行

        [EnumDescription("XiTongBuLu")]
        System, //4:系统补录

        /// <summary>
        /// ArreaAdd is 5, a separate value from CustomerService at 0, though both are
        /// customer-service entries.
        /// </summary>
        [EnumDescription("KeFuBuLuQianFei")]
        ArreaAdd, //5:客服补录（欠费车辆）
    }
}
