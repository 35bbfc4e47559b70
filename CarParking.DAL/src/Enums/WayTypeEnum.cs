/*
 * Lane direction, with Import for entry at 0 and Export for exit at 1.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("CheDaoLeiXing")]
    public enum WayTypeEnum
    {
        // 车道类型：（0:入口车道  1:出口车道）
        [EnumDescription("RuKou")]
        Import,

        [EnumDescription("ChuKou")]
        Export
    }
}
