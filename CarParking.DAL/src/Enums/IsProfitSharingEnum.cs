/*
 * Whether profit sharing is on, with No at 0 and Yes at 1.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ShiFouFenZhang")]
    public enum IsProfitSharingEnum
    {
        //是否分账（0:不分 1:分账）

        [EnumDescription("BuFen")]
        No,

        [EnumDescription("FenZhang")]
        Yes
    }
}
