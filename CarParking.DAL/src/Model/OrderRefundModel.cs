/*
 * Adds display text to a refund record. The paid time is converted with FromUnixTimeStamp and
 * formatted by ToDateTimeSecondString without a zero check. The product type, refund type and
 * refund status are each turned into their enum's descriptive text by
 * EnumDescription.GetFieldText.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Model
{
    public class OrderRefundModel : OrderRefund
    {
        /// <summary>
        /// 支付时间
        /// </summary>
        public string PaidDateName { get { return this.PaidDate.FromUnixTimeStamp().ToDateTimeSecondString(); } }

        /// <summary>
        /// 支付类型
        /// </summary>
        public string ProductTypeName { get { return EnumDescription.GetFieldText(this.ProductType); } }

        /// <summary>
        /// 退款类型
        /// </summary>
        public string RefundTypeName { get { return EnumDescription.GetFieldText(this.RefundType); } }

        /// <summary>
        /// 退款状态
        /// </summary>
        public string RefundStatusName { get { return EnumDescription.GetFieldText(this.RefundStatus); } }
    }
}
