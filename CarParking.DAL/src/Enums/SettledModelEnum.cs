/*
 * Settlement modes with explicit values 1 and 2, so 0, the enum's default value, is not a defined
 * mode.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    public enum SettledModelEnum
    {
        // 结算模式：
        [EnumDescription("ShiJiShiYong")]
        Used = 1, //1:实时已使用

        [EnumDescription("ShiJiPaiFa")]
        Send = 2, //2:实时已派发
    }
}
