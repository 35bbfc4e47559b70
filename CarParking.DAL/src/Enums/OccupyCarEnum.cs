/*
 * Whether a vehicle takes up a space. Occupy is 0 and NoOccupy is 1, the reverse of the No/Yes
 * enums here.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ZhanYongCheWei")]
    public enum OccupyCarEnum
    {
        [EnumDescription("ZhanYong")]
        Occupy, //0:占用

        [EnumDescription("BuZhanYong")]
        NoOccupy, //1:不占用
    }
}
