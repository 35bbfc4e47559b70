/*
 * Two states, NoHas as 0 and Has as 1, so a stored 0 or 1 maps straight onto them.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("SheBeiQiYong")]
    public enum DeviceHasEnum
    {
        [EnumDescription("BuQiYong")]
        NoHas = 0,

        [EnumDescription("QiYong")]
        Has = 1
    }
}
