/*
 * Marks which fee rule set a rule belongs to: the set shared by the whole car park, or one of ten
 * separate numbered sets.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("FenDuanBiaoShi")]
    public enum FeeRuleFlagEnum
    {
        //分段标识（0:车场通用收费 1: 单独收费1 2: 单独收费2 3: 单独收费3 4: 单独收费4 5:单独收费5 6:单独收费6 7:单独收费7 8:单独收费8 9: 单独收费9 10: 单独收费10）

        [EnumDescription("CheChangTongYiShouFei")]
        FlatFee = 0, // 0:车场通用收费

        /// <summary>
        /// FlatFee is pinned to 0, so each AloneFeeN gets the value N by implicit numbering; for
        /// example, AloneFee3 is 3. Keep the members in this order to keep that match.
        /// </summary>
        [EnumDescription("DanDuShouFei1")]
        AloneFee1, //1: 单独收费1

        [EnumDescription("DanDuShouFei2")]
        AloneFee2, //2: 单独收费2

        [EnumDescription("DanDuShouFei3")]
        AloneFee3, //3: 单独收费3

        [EnumDescription("DanDuShouFei4")]
        AloneFee4, //4: 单独收费4

        [EnumDescription("DanDuShouFei5")]
        AloneFee5, //5:单独收费5

        [EnumDescription("DanDuShouFei6")]
        AloneFee6, //6:单独收费6

        [EnumDescription("DanDuShouFei7")]
        AloneFee7, //7:单独收费7

        [EnumDescription("DanDuShouFei8")]
        AloneFee8, //8:单独收费8

        [EnumDescription("DanDuShouFei9")]
        AloneFee9, //9: 单独收费9

        [EnumDescription("DanDuShouFei10")]
        AloneFee10, //10: 单独收费10
    }
}
