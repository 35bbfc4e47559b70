/*
 * Chooses how a camera input is handled: Untreated 0, Ground 1, Remote 2, all set explicitly.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ShuRuXinHao")]
    public enum CameraIoEnum
    {
        [EnumDescription("BuChuLi")]
        Untreated = 0,
        [EnumDescription("DaoZhaDiGan")]
        Ground = 1,
        [EnumDescription("YaoKongQi")]
        Remote = 2,
    }
}
