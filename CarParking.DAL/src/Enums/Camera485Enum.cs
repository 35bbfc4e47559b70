/*
 * Untreated is 0, and Card, Scan and Gate follow implicitly as 1, 2 and 3, so reordering them
 * changes the stored numbers.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ChuanKouShuJu")]
    public enum Camera485Enum
    {
        [EnumDescription("BuChuLi")]
        Untreated = 0,
        [EnumDescription("DuKaQi")]
        Card,
        [EnumDescription("SaoMaQi")]
        Scan,
        [EnumDescription("DaoZha")]
        Gate
    }
}
