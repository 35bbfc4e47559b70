/*
 * Enumerates the charging methods a fee rule can use, numbered 0 to 17 in declaration order with
 * no explicit values.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ShouFeiFangShi")]
    public enum FeeRuleTypeEnum
    {
        //收费方式（0:按次收费 1:按小时收费 2:按分钟收费 3:时间段收费 4:自由段收费 5:免费 6:固定收费 7:时间段收费 8:分段计费 9:按天收费 10:按次收费  11:按天收费 12:时间段收费(结停车) 13:按实际收费 14:按小时收费 15:免费金额 16:标准收费）

        [EnumDescription("AnCiShouFei")]
        Num, //0:按次收费

        [EnumDescription("AnXiaoShiShouFei")]
        Hour, //1:按小时收费

        [EnumDescription("AnFenZhongShouFei")]
        Minute, //2:按分钟收费

        [EnumDescription("ShiJianDuanShouFei")]
        Time, //3:时间段收费

        [EnumDescription("ZiYouDuanShouFei")]
        Defined, //4:自由段收费

        [EnumDescription("MianFei")]
        Free, //5:免费

        /// <summary>
        /// Several members share a charging idea in the notes, such as by count, by day, by time
        /// period or by hour, yet have different values. Code must switch on the member, not on its
        /// description.
        /// </summary>
        [EnumDescription("GDSFS(AYDSFS)")]
        Day, //6:固定收费 

        [EnumDescription("SJDSF(SDNYSYFY)")]
        TimeTrans, //7:时间段收费

        [EnumDescription("FenDuanJiFei(QuYu)")]
        Section, //8:分段计费

        [EnumDescription("AnTianShouFei")]
        Days, //9:按天收费 

        [EnumDescription("ACSF(FSJD)")]
        NumTime, //10:按次收费

        [EnumDescription("ATSF(GYFJ)")]
        DaysAddition, //11:按天收费 

        [EnumDescription("ShiJianDuanShouFei(JieTi)")]
        TimeAdvance, //12:时间段收费（结停）

        [EnumDescription("ASDFS(WZGXZ)")]
        TimeActual, //13:按实际收费 

        /// <summary>
        /// Hour24NotIncludedFree is 14; FreeAmount, Standard and FeeByTimeInKindergarten follow it
        /// at 15 to 17, and a method added after them gets 18 without shifting earlier values.
        /// </summary>
        [EnumDescription("AXSSF(MFTCBJRU24XS)")]
        Hour24NotIncludedFree, //14:按小时收费

        [EnumDescription("MianFeiJinE")]
        FreeAmount, //15:免费金额

        [EnumDescription("BiaoZhunShouFei")]
        Standard, //16:标准收费

        FeeByTimeInKindergarten, //17
    }
}
