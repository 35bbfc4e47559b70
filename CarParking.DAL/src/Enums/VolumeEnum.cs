/*
 * Speaker volume levels where the integer equals the level, from None as 0 (muted) to Ten as 10.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("YinLiang")]
    public enum VolumeEnum
    {
        // 音量（0:静音 1:一级 2:二级  3:三级 4:四级 5:五级 6:六级  7:七级 8:八级 9:九级 10:十级）

        [EnumDescription("JingYin")]
        None, //0:静音

        [EnumDescription("YiJi")]
        One, //1:一级

        [EnumDescription("ErJi")]
        Two, //2:二级

        [EnumDescription("SanJi")]
        Three, //3:三级

        [EnumDescription("SiJi")]
        Four, //4:四级

        [EnumDescription("WuJi")]
        Five, //5:五级

        [EnumDescription("LiuJi")]
        Six, //6:六级

        [EnumDescription("QiuJi")]
        Seven, //7:七级

        [EnumDescription("BaiJi")]
        Eight, //8:八级

        [EnumDescription("JiuJi")]
        Nine, //9:九级

        /// <summary>
        /// The level-equals-value rule holds only while members stay in this order with no gaps.
        /// Ten is the highest level, so any value above 10 has no member.
        /// </summary>
        [EnumDescription("ShiJi")]
        Ten, //10:十级
    }
}
