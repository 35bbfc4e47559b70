/*
 * Two operation kinds, Delay at 0 and Charge at 1, both set by implicit numbering.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("CaoZuoLeiXing")]
    public enum OpKindEnum
    {
        [EnumDescription("YueQian")]
        Delay, //0

        [EnumDescription("ReCharge")]
        Charge, //1
    }
}
