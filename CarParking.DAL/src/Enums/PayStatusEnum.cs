/*
 * Payment progress has only two states, WaitPay at 0 and PayFinish at 1; no failed or cancelled
 * state exists.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ZhiFuZhuangTai")]
    public enum PayStatusEnum
    {
        // 支付状态（0: 等待支付 1: 已支付）
        [EnumDescription("DengDaiZhiFu")]
        WaitPay, //0: 等待支付

        [EnumDescription("ZhiFuChengGong")]
        PayFinish //1: 支付成功
    }
}
