/*
 * Weekday is 0 and Holiday takes 1 implicitly; unset values read as Weekday.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("RiQiLeiXing")]
    public enum DateTypeEnum
    {
        [EnumDescription("GongZuoRi")]
        Weekday = 0,

        [EnumDescription("JieJiaRi")]
        Holiday
    }
}
