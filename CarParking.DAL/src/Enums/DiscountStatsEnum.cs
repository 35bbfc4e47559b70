/*
 * Progress states Wait, Using and Complate are 1 to 3, with ALL at 99. No member is 0, and the
 * type has no EnumDescription.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    public enum DiscountStatsEnum
    {
        [EnumDescription("DaiShiYong")]
        Wait=1,

        [EnumDescription("ShiYongZhong")]
        Using=2,

        [EnumDescription("YiWanCheng")]
        Complate = 3,

        [EnumDescription("SuoYou")]
        ALL = 99
    }
}
