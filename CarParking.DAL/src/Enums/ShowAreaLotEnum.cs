/*
 * Which remaining-space count a display shows, with Month at 0 and Stored at 1.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ShengYuCheWei")]
    public enum ShowAreaLotEnum
    {
        [EnumDescription("XSYSSLTCW")]
        Month, //0:显示月数剩余停车位

        [EnumDescription("ZXSBRYSYTCW")]
        Stored //1:只显示包日包月剩余停车位
    }
}
