/*
 * Classifies an abnormal passage: Default is 0, then Manual, NoInRecord, NoOutRecord and
 * LowBalance are 1 to 4, each with an EnumDescription key.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("YiChangLeiXing")]
    public enum AbnormalTypeEnum
    {
        [EnumDescription("MoRen")]
        Default = 0,

        [EnumDescription("ShouDongChuChang")]
        Manual = 1,
        [EnumDescription("WuRuChangJiLu")]
        NoInRecord = 2,
        [EnumDescription("WuChuChangJiLu")]
        NoOutRecord = 3,
        [EnumDescription("YuEBuZu")]
        LowBalance = 4,
    }
}
