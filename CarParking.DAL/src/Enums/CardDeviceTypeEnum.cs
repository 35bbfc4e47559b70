/*
 * Card-reader kinds: Unkown is 0, then Card and Ticket take 1 and 2 implicitly.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("DuKaQiLeiXing")]
    public enum CardDeviceTypeEnum
    {
        [EnumDescription("WeiZhi")]
        Unkown = 0,

        [EnumDescription("Card")]
        Card,

        [EnumDescription("Ticket")]
        Ticket
    }
}
