/*
 * Records one refund against a paid order. It repeats the order's PayOrder, merchant, product,
 * amount, payer, channel, client and TransactionId, and adds its own RefundOrderId, refund type,
 * amount, status, reasons, operator and RefundTransactionId. RefundMoney and OrderMoney are
 * separate columns, so a partial refund such as 5.00 of a 20.00 order fits the same shape; nothing
 * here checks that the refund stays within the order amount. CreateDate, RefundDate and PaidDate
 * all default to the current Unix timestamp when the object is built.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CarParking.Comm.Extension;
using CarParking.DAL.Enums;

namespace CarParking.DAL.Entity;

/// <summary>
/// AS_PAY_REFUND
/// </summary>
public class OrderRefund: BaseEntity
{
    /// <summary>
    /// Database-generated key, distinct from RefundOrderId and from PayOrder, both of which have no
    /// default and stay 0 unless set.
    /// </summary>
    [Column("aysn_id")]
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    
    public int Id { get; set; }

    /// <summary>
    /// 订单号
    /// </summary>
    [Column("pay_order")]
    public long PayOrder { get; set; }

    /// <summary>
    /// 退款单号
    /// </summary>
    [Column("refund_order_id")]
    public long RefundOrderId { get; set; }

    /// <summary>
    /// 商户名
    /// </summary>
    [Column("merchant")]
    public string Merchant { get; set; } = "";

    /// <summary>
    /// 产品类型 临停卡？其它停车卡 储值卡
    /// AS_CARD CARD_TYPE
    ///      /// temp(0 "临停卡"),
    ///      /// discount(1 "优惠卡"),
    ///      /// holiday(2 "节假日卡"),
    ///      /// stored(3 "储值卡"),
    ///      /// event(4 "活动卡"),
    ///      /// monthly(5 "月卡");
    /// </summary>
    [Column("product_type")]
    public ProductTypeEnum ProductType { get; set; } = ProductTypeEnum.Temp;

    /// <summary>
    /// 产品编号--车牌 订单编号
    /// </summary>
    [Column("product_id")]
    public string ProductId { get; set; } = "";

    /// <summary>
    /// 订单价格
    /// </summary>
    [Column("order_money")]
    public decimal OrderMoney { get; set; }

    /// <summary>
    /// 退款类型
    /// </summary>
    [Column("refund_type")]
    public RefundTypeEnum RefundType { get; set; }

    /// <summary>
    /// 退款金额
    /// </summary>
    [Column("refund_money")]
    public decimal RefundMoney { get; set; }

    /// <summary>
    /// 退款状态
    /// </summary>
    [Column("refund_status")]
    public RefundStatusEnum RefundStatus { get; set; }

    /// <summary>
    /// 支付方式
    /// </summary>
    [Column("pay_name")]
    public string PayName { get; set; } = "";

    /// <summary>
    /// 购买人
    /// </summary>
    [Column("buyer")]
    public string Buyer { get; set; } = "";

    /// <summary>
    /// 缴费退款原因
    /// </summary>
    [Column("reason")]
    public string Reason { get; set; } = "";

    /// <summary>
    /// 退款原因
    /// </summary>
    [Column("refund_remark")]
    public string RefundRemark { get; set; } = "";

    /// <summary>
    /// 操作人
    /// </summary>
    [Column("create_user")]
    public string CreateUser { get; set; } = "";

    /// <summary>
    /// 创建时间
    /// </summary>
    [Column("create_date")]
    public long CreateDate { get; set; }=DateTime.Now.ToUnixTimeStamp();

    /// <summary>
    /// 订单缴费时间
    /// </summary>
    [Column("refund_date")]
    public long RefundDate { get; set; }= DateTime.Now.ToUnixTimeStamp();
    
    /// <summary>
    /// Defaults to the refund object's creation time, the same as RefundDate, so it holds the
    /// original order's payment time only when the caller copies it in.
    /// </summary>
    [Column("paid_date")]
    public long PaidDate { get; set; }= DateTime.Now.ToUnixTimeStamp();

    /// <summary>
    /// 退款交易ID--如果没有取到交易ID 让用户自行处理
    /// </summary>
    [Column("refund_transaction_id")]
    public string RefundTransactionId { get; set; } = "";

    /// <summary>
    /// 客户类型
    /// </summary>
    [Column("client_type")]
    public ClientTypeEnum ClientType { get; set; }

    /// <summary>
    /// 客户端id
    /// </summary>
    [Column("client_id")]
    public string ClientId { get; set; } = "";

    /// <summary>
    /// 交易ID 
    /// </summary>
    [Column("transaction_id")]
    public string TransactionId { get; set; } = "";
}
