/*
 * OrderRefund query fields for the product, buyer, refund amounts and status, plus payment
 * identifiers.
 */
namespace CarParking.DAL.Request
{
    public class OrderRefundRequest : BaseRequest
    {
        public int ProductType { get; set; }
        public string ProductId { get; set; }
        public string Buyer { get; set; }
        /// <summary>
        /// OrderMoney and RefundMoney are integers, not decimals like the money fields in other
        /// requests.
        /// </summary>
        public int OrderMoney { get; set; }
        public int RefundType { get; set; }
        public int RefundMoney { get; set; }
        public string Reason { get; set; }
        public int RefundStatus { get; set; }
        public string RefundRemark { get; set; }
        public int CreateUser { get; set; }
        public string CreateDate { get; set; }
        public string PayOrder { get; set; }
        public string RefundOrderId { get; set; }
        public string RefundTransactionId { get; set; }
        public string Merchant { get; set; }
        public string TransactionId { get; set; }
        public int ClientType { get; set; }
        public string ClientId { get; set; }
        /// <summary>
        /// Defaults span every date. This pair is the only DateTime window here; CreateDate is a
        /// string.
        /// </summary>
        public DateTime StartDateTime { get; set; } = DateTime.MinValue;
        public DateTime EndDateTime { get; set; } = DateTime.MaxValue;
    }
}
