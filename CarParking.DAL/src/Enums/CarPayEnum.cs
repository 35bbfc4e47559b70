/*
 * Payment states Normal, Arrearage and ArrearagePaid as 1 to 3. The type itself carries no
 * EnumDescription, and no member is 0.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    public enum CarPayEnum 
    {
        [EnumDescription("ZhengChangLiChang")]
        Normal = 1,

        [EnumDescription("QianFeiLiChang")]
        Arrearage = 2,

        [EnumDescription("QianFeiBuJiao")]
        ArrearagePaid = 3
    }
}
