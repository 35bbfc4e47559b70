/*
 * Kinds of log entry: User is 0, Way is 1, and Unkown is set apart at 99, leaving 2 to 98 unused.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("RiZhiLeiXing")]
    public enum LogTypeEnum
    {
        // 日志类型：
        [EnumDescription("CaoZuoRiZhi")]
        User, //0:操作日志

        [EnumDescription("LaneLog")]
        Way, //1:道闸日志

        [EnumDescription("UnknownType")]
        Unkown = 99, //99:未知日志
    }
}
