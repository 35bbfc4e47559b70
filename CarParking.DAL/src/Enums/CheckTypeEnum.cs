/*
 * Rules stored in WhiteCar.CheckType for matching against its CheckWord: Contain 0, MatchFrist 1,
 * MatchLast 2.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("BaiMingDanYanZheng")]
    public enum CheckTypeEnum
    {
        [EnumDescription("BaoHan")]
        Contain = 0,
        [EnumDescription("PiPeiQianMian")]
        MatchFrist,
        [EnumDescription("PiPeiHouMian")]
        MatchLast,
        /// <summary>
        /// Unkown sits at 99, apart from the real rules.
        /// </summary>
        [EnumDescription("WeiZhi")]
        Unkown = 99
    }
}
