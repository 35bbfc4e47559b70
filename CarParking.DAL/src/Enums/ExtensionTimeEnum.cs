/*
 * Lists the choices for extending a validity period: one custom entry, then fixed month counts.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("YanQiShiChang")]
    public enum ExtensionTimeEnum
    {
        ////延期时间（0:自定义时间 1:1个月 2:2个月 3:3个月 4:4个月 5:5个月 6:6个月 7:9个月 8:12个月 9:24个月 10:36个月）

        [EnumDescription("ZiDingYiShiJian")]
        Customize, //0：自定义时间
        [EnumDescription("YanQi1GeYue")]
        OneMon, //1:1个月

        [EnumDescription("YanQi2GeYue")]
        TwoMon, //2:2个月

        [EnumDescription("YanQi3GeYue")]
        ThreeMon, //3:3个月

        [EnumDescription("YanQi4GeYue")]
        FourMon, //4:4个月

        [EnumDescription("YanQi5GeYue")]
        FiveMon, //5:5个月

        [EnumDescription("YanQi6GeYue")]
        SixMon, //6:6个月

        /// <summary>
        /// Values are positional, so NineMon is 7 even though it stands for nine months. A month
        /// count can't be read off the integer, and each member must be mapped to its month count
        /// explicitly.
        /// </summary>
        [EnumDescription("YanQi9GeYue")]
        NineMon, //7:9个月

        [EnumDescription("YanQi12GeYue")]
        TwelveMon, //8:12个月

        [EnumDescription("YanQi24GeYue")]
        TwentyFourMon, //9:24个月

        [EnumDescription("YanQi36GeYue")]
        ThirtySixMon, //10:36个月
    }
}
