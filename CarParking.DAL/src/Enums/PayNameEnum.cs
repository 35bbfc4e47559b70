/*
 * Coarse payment channel, with Cash at 0 and Online at 1. Its Cash shares a description key with
 * PayTypeEnum.Cash, but their numbers differ (0 and 5).
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ZhiFuFangShi")]
    public enum PayNameEnum
    {
        [EnumDescription("XianJinZhiFu")]
        Cash, //0:现金支付

        [EnumDescription("XianShangZhiFu")]
        Online //1:线上支付
    }
}
