/*
 * Screen types. The sole member WS is 1, so 0 is undefined.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    public enum RemainLedScreenType
    {
        WS = 1,
    }
}
