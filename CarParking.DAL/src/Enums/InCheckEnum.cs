/*
 * Chooses how an entry check resolves, with CustomerService at 0 and Immediate at 1 by declaration
 * order.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("RuChangJianCe")]
    public enum InCheckEnum
    {
        // 入场检测（0:客服补录,请您稍作出场  1:直接入场）

        [EnumDescription("CLYZCn,TsKFCL")]
        CustomerService, //0:客服补录,请您稍作出场

        [EnumDescription("CLYZCn,ZJRuC")]
        Immediate //1:直接入场
    }
}
