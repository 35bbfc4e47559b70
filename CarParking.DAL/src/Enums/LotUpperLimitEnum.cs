/*
 * Options for handling a car park reaching its space limit, numbered Month 0, Stored 1 and Temp 2.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("CheWeiShangXianChuLi")]
    public enum LotUpperLimitEnum
    {
        // 车位上限处理：
        [EnumDescription("MWSYXJR")]
        Month, //0

        [EnumDescription("MWSBYXJR")]
        Stored, //1

        [EnumDescription("MWSLSCBYXJR")]
        Temp, //2
    }
}
