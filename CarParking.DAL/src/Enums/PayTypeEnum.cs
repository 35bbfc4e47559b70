/*
 * Ways a fee is collected, numbered 0 to 5 in declaration order.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ZhiFuLeiXing")]
    public enum PayTypeEnum
    {
        //收费类型（0:无感支付 1:被扫支付 2:场内支付 3:出口支付 4:储值支付 5:现金支付）

        [EnumDescription("WuGanZhiFu")]
        Auto, //0:无感支付

        [EnumDescription("BeiSaoZhiFu")]
        Qrcode, //1:被扫支付

        [EnumDescription("ChangNeiZhiFu")]
        InPark, //2:场内支付

        [EnumDescription("ChuKouZhiFu")]
        OnWay, //3:出口支付

        [EnumDescription("ChuZhiZhiFu")]
        Store, //4:储值支付

        /// <summary>
        /// Cash here is 5, not 0 as in PayNameEnum, so the two enums can't be cast into each other.
        /// </summary>
        [EnumDescription("XianJinZhiFu")]
        Cash, //5:现金支付
    }
}
