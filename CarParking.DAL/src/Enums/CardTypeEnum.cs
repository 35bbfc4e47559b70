/*
 * Vehicle kinds from Temp 0 to Black 5, all set explicitly. Temp is 0, so a record that never
 * assigns this field reads as Temp.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("CheLiangLeiXing")]
    public enum CardTypeEnum
    {
        [EnumDescription("LinShiCheLiang")]
        Temp = 0,

        [EnumDescription("ChangZuCheLiang")]
        Month = 1,

        [EnumDescription("CunZhiCheLiang")]
        Stored = 2,

        [EnumDescription("MianFeiCheLiang")]
        Free = 3,

        [EnumDescription("YueYingCheLiang")]
        Reserve = 4,

        [EnumDescription("HeiMaoCheLiang")]
        Black = 5
    }
}
