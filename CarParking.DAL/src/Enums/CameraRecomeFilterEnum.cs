/*
 * Two modes, Auto as 0 and NoRecome as 1; Auto is also the value an unset field holds.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ChongFuShiBie")]
    public enum CameraRecomeFilterEnum
    {
        [EnumDescription("KZH2FZNZCSBZDKZ")]
        Auto = 0,

        [EnumDescription("JinZhiChongFuJinChu")]
        NoRecome = 1
    }
}
