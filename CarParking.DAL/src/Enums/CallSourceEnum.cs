/*
 * Names where a call came from: Unknown as 0 and Buttom as 1.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ShiPinHuJiaoLaiYuan")]
    public enum CallSourceEnum
    {
        [EnumDescription("WeiZhi")]
        Unknown=0,

        [EnumDescription("AnNiu")]
        Buttom=1,
    }
}
