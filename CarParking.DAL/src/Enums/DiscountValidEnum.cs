/*
 * Once and Long take 0 and 1 implicitly, and ALL is 99; the type itself has no EnumDescription.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    public enum DiscountValidEnum
    {
        [EnumDescription("YiCiYouXiao")]
        Once,

        [EnumDescription("ChangQiYouXiao")]
        Long,

        [EnumDescription("SuoYouLeiXing")]
        ALL = 99
    }
}
