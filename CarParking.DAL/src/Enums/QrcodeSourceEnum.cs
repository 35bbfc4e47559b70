/*
 * Which reader supplied a payment code. Unknown is 0, so an unset value reads as unknown; Scan is
 * 1 and Credit is 2.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("FuKuanMaLaiYuan")]
    public enum QrcodeSourceEnum
    {
        //付款码来源类型（0:未知 1:二维码读头 2:信用卡读头）
        [EnumDescription("WeiZhi")]
        Unknown,
        [EnumDescription("ErWeiMaDuTou")]
        Scan,
        [EnumDescription("XinYongKaDuTou")]
        Credit
    }
}
