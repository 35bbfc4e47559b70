/*
 * Channels through which a voucher or coupon is issued, numbered 0 to 7 in order, with Unkown
 * pinned at 99.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    public enum SendTypeEnum
    {
        //排发方式（0:平台手动发放 1:动态码领取 2:静态码领取 3:优惠券小票 4:定时码领取 5:微信小程序 6:平台接口 7:岗亭端

        [EnumDescription("PingTaiShouDongPaiFa")]
        Web, //0:平台手动发放

        [EnumDescription("DongTaiMaLingQu")]
        Qrcode, //1:动态码领取

        [EnumDescription("JingTaiMaLingQu")]
        StaticQrcode, //2:静态码领取

        [EnumDescription("YouHuiQuanXiaoPiao")]
        Ticket, //3:优惠券小票

        [EnumDescription("DingShiMaLingQu")]
        Time, //4:定时码领取

        [EnumDescription("WeiXinXiaoChengXu")]
        Wechat, //5:微信小程序

        [EnumDescription("PingTaiJieKou")]
        API, //6:平台接口

        [EnumDescription("GangTingDuan")]
        PC, //7:岗亭端

        /// <summary>
        /// Unkown stays at 99 whatever is added above it. A new channel placed after PC gets 8, and
        /// one placed after Unkown would get 100.
        /// </summary>
        [EnumDescription("WeiZhi")]
        Unkown = 99 //99：未知
    }
}
