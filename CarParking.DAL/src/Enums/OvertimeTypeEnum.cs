/*
 * Two options for handling an overtime case, numbered StopInWay 0 and OverTimeFee 1 by declaration
 * order.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ChaoShiChuLi")]
    public enum OvertimeTypeEnum
    {
        //超时处理（0:按次收费再过计算费 1:禁止进入结束车道）

        [EnumDescription("ACSFZGJSF")]
        StopInWay, //0:按次收费再过计算费

        [EnumDescription("JinZhiJinRuJieShuCheDao")]
        OverTimeFee //1:禁止进入结束车道
    }
}
