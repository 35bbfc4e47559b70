/*
 * Plate colours numbered 1 to 7. No member is 0, so an unset value matches no name and prints as
 * the number 0.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ChePaiYanSe")]
    public enum CarColorEnum
    {
        [EnumDescription("Lan")]
        Blue = 1,

        [EnumDescription("Huang")]
        Yellow = 2,

        [EnumDescription("Bai")]
        White = 3,

        [EnumDescription("Hei")]
        Black = 4,

        [EnumDescription("Lv")]
        Green = 5,

        [EnumDescription("HuangLv")]
        YellowGreen = 6,

        [EnumDescription("Hong")]
        Red = 7
    }
}
