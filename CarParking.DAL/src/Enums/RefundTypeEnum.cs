/*
 * Refund channel, laid out like PayNameEnum, with Cash at 0 and Online at 1.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("TuiKuanFangShi")]
    public enum RefundTypeEnum
    {
        [EnumDescription("XianJinTuiKuan")]
        Cash, //0:现金退款

        [EnumDescription("XianShangTuiKuan")]
        Online //1:线上退款
    }
}
