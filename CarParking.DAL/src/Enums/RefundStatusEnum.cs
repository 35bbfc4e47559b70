/*
 * Refund progress, laid out like PayStatusEnum: WaitRefund is 0 and RefundFinish is 1, with no
 * failure state.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("TuiKuanZhuangTai")]
    public enum RefundStatusEnum
    {
        // 退款状态（0: 等待退款 1: 退款成功）
        [EnumDescription("DengDaiTuiKuan")]
        WaitRefund, //0: 等待退款

        [EnumDescription("TuiKuanChengGong")]
        RefundFinish //1: 退款成功
    }
}
