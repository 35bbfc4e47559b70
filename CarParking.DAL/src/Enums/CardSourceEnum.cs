/*
 * Sources of a card reading: Unknown 0, RFID 1 and Card 2, all set explicitly.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("KaPianShiBieLaiYuan")]
    public enum CardSourceEnum
    {
        [EnumDescription("WeiZhi")]
        Unknown=0,

        [EnumDescription("YuanJuLiDuTou")]
        RFID = 1,

        [EnumDescription("TunKaQi")]
        Card = 2
    }
}
