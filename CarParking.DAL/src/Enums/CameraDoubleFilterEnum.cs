/*
 * Two settings, UnFilter as 0 and DoubleFilter as 1, each with an EnumDescription key.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ZhuCongXiangJi")]
    public enum CameraDoubleFilterEnum
    {
        [EnumDescription("WuXuGuoLv")]
        UnFilter=0,

        [EnumDescription("ShuangShiBieGuoLv")]
        DoubleFilter=1,
    }
}
