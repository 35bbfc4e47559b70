/*
 * Screen kinds sized by text length. YB is pinned to 1, so DT is 2, FK is 3 and 0 matches no
 * member.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("PingMuLeiXing")]
    public enum LedTypeEnum
    {
        //屏幕类型（1:YB  2:DT 3:FK）

        [EnumDescription("YB")]
        YB = 1, // 字母小于32个(一行)

        [EnumDescription("DT")]
        DT, //字母介于32到64个（两行）

        [EnumDescription("FK")]
        FK, //字母大于64个(三行)
    }
}
