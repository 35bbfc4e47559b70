/*
 * Unit in which a duration is displayed, ascending from Hour (0) through Day and Mon to Year (3).
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ShiJianDanWei")]
    public enum TimeUnitEnum
    {
        //时间单位（0:时间显示为小时 1:时间显示为天 2:时间显示为月 3:时间显示为年）
        [EnumDescription("XianShi")]
        Hour,
        [EnumDescription("Tian")]
        Day,
        [EnumDescription("Yue")]
        Mon,
        [EnumDescription("Nian")]
        Year
    }
}
