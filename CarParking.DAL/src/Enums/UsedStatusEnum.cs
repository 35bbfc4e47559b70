/*
 * Lifecycle of an item from unused (0) through in use (1) and used (2) to invalid (3).
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    public enum UsedStatusEnum
    {
        [EnumDescription("WeiShiYong")]
        Wait, //0:未使用

        [EnumDescription("ShiYongZhong")]
        Calculate, //1：使用中

        [EnumDescription("YiShiYong")]
        Used, //2：已使用

        [EnumDescription("YiShiXiao")]
        Invalid //3：已失效
    }
}
