/*
 * Whether charging applies, with NoCharge at 0 and Charge at 1, matching the listed codes.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ShiFouShouFei")]
    public enum IsPaidEnum
    {
        //是否收费（0:不收费 1:收费）

        [EnumDescription("BuShouFei")]
        NoCharge,

        [EnumDescription("ShouFei")]
        Charge
    }
}
