/*
 * Plate types numbered without gaps from 1 to 26, each with an EnumDescription key. No member is
 * 0, so an unset value matches no name.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ChePaiLeiXing")]
    public enum CarTypeEnum
    {
        /// <summary>
        /// LT_BLUE starts the numbering at 1.
        /// </summary>
        [EnumDescription("LanPaiXiaoQiChe")]
        LT_BLUE = 1,
        [EnumDescription("HeiPaiXiaoQiChe")]
        LT_BLACK = 2,
        [EnumDescription("DanPaiHuangPai")]
        LT_YELLOW = 3,
        /// <summary>
        /// LT_YELLOW2 has its own value, 4, so it never compares equal to LT_YELLOW.
        /// </summary>
        [EnumDescription("SPHP(Dcwp,Nyc)")]
        LT_YELLOW2 = 4,
        [EnumDescription("JingCheChePai")]
        LT_POLICE = 5,
        [EnumDescription("WuJingChePai")]
        LT_ARMPOL = 6,
        [EnumDescription("GeXingHuaChePai")]
        LT_INDIVI = 7,
        [EnumDescription("DanPaiJunChePai")]
        LT_ARMY = 8,
        [EnumDescription("ShuangPaiJunChePai")]
        LT_ARMY2 = 9,
        [EnumDescription("ShiGuanChePai")]
        LT_EMBASSY = 10,
        [EnumDescription("XGJCZGGDLCheP")]
        LT_HONGKONG = 11,
        [EnumDescription("NongYongChePai")]
        LT_TRACTOR = 12,
        [EnumDescription("JiaoLianChePai")]
        LT_COACH = 13,
        [EnumDescription("AMJCZGGDLCheP")]
        LT_MACAO = 14,
        [EnumDescription("ShuangCengWuJingChePai")]
        LT_ARMPOL2 = 15,
        [EnumDescription("WuJingZongDuiChePai")]
        LT_ARMPOL_ZONGDUI = 16,
        [EnumDescription("ShuangCengWuJingZongDuiChePai")]
        LT_ARMPOL2_ZONGDUI = 17,
        /// <summary>
        /// The prefix changes from LT_ to LI_ at 18, but the values stay contiguous, so numeric
        /// range checks ignore the prefix.
        /// </summary>
        [EnumDescription("MinHangChePai")]
        LI_AVIATION = 18,
        [EnumDescription("XinNengYuanChePai")]
        LI_ENERGY = 19,
        [EnumDescription("FeiJiDongChe")]
        LI_MOTOR = 20,
        [EnumDescription("DianCheChePai")]
        LI_TRAM = 21,
        [EnumDescription("XinNengYuanDaHaoChePai")]
        LI_ENERGY2 = 22,
        [EnumDescription("YingJiPai")]
        LI_EMERG = 23,
        /// <summary>
        /// LT_BLACK_TEXT keeps the LT_ prefix although it is numbered 24, among LI_ members.
        /// </summary>
        [EnumDescription("WuZiChePai")]
        LT_BLACK_TEXT = 24,
        [EnumDescription("XiangGangTeQuChePai")]
        LI_HK = 25,
        /// <summary>
        /// LI_OM at 26 is the highest value, so a new member appended after it takes 27 and leaves
        /// stored values unchanged.
        /// </summary>
        [EnumDescription("AoMenTeQuChePai")]
        LI_OM = 26
    }
}
