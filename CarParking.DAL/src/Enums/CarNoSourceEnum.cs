/*
 * Sources of a plate reading; Unknown is 0, and Ground takes 1 implicitly from its position after
 * it.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ChePaiShiBieLaiYuan")]
    public enum CarNoSourceEnum
    {
        [EnumDescription("WeiZhi")]
        Unknown = 0,

        [EnumDescription("DiGan")]
        Ground,

        [EnumDescription("ShiPin")]
        Video,

        [EnumDescription("YaoKong")]
        Remote
    }
}
