/*
 * Order query fields for the product, payment, client and invoice, with two date pairs.
 */
namespace CarParking.DAL.Request
{
    public class OrderRequest : BaseRequest
    {
        public string Merchant { get; set; }
        public string ProductId { get; set; }
        public string CarNo { get; set; }
        /// <summary>
        /// Starts at -1, while the other integer fields default to 0.
        /// </summary>
        public int ProductType { get; set; } = -1;
        public string PayOrder { get; set; }
        public string PayName { get; set; }
        public int PayMoney { get; set; }
        public string CreateDate { get; set; }
        public int PayStatus { get; set; }
        public int PayType { get; set; }
        public int ClientType { get; set; }
        public string ClientId { get; set; }
        public string PayUrl { get; set; }
        public string ExpireDate { get; set; }
        public int IsProfitSharing { get; set; }
        public string TransactionId { get; set; }
        public string Remark { get; set; }
        public string Phone { get; set; }
        public int BuyNumber { get; set; }
        /// <summary>
        /// These nullable times are null when unset, unlike StartDateTime and EndDateTime below,
        /// which default to the full range.
        /// </summary>
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string Invoice { get; set; }
        public DateTime StartDateTime { get; set; } = DateTime.MinValue;
        public DateTime EndDateTime { get; set; } = DateTime.MaxValue;
    }
}
