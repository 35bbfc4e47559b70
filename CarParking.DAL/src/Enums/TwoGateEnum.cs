/*
 * Whether double-gate opening is used and for which vehicle class, with NoHas at 0, BigCar at 1
 * and Motor at 2.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("KaiShuangZha")]
    public enum TwoGateEnum
    {
        //开双闸（0:不启用 1:小车的道闸开双闸 2:非机动车的道闸开双闸）

        [EnumDescription("BuQiYong")]
        NoHas,

        [EnumDescription("XCKDZDCKSZ")]
        BigCar,

        [EnumDescription("FJDCKDZQCKSZ")]
        Motor,
    }
}
