/*
 * Holds one payment order as a database row: the business order number PayOrder, what was bought
 * (product type, id and quantity), the amount, payer, payment status, channel and client, the
 * scan-to-pay link and the gateway transaction id. Time fields are Unix timestamps filled from
 * DateTime.Now when the object is built. ExpireDate is creation plus 30 minutes, so an order built
 * at 10:00 expires at 10:30. EndTime is one month ahead, where AddMonths moves a day missing from
 * the next month to that month's last day. OrderRefund rows carry the same PayOrder and
 * TransactionId columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CarParking.Comm.Extension;
using CarParking.DAL.Enums;

namespace CarParking.DAL.Entity;

/// <summary>
/// AS_PAY_ORDER
/// </summary>
public class Order : BaseEntity
{
    /// <summary>
    /// Identity surrogate key set by the database on insert; it is separate from PayOrder, which
    /// has no default and stays 0 unless set. PaidDate also starts at creation time, so it does not
    /// by itself show that an order was paid; PayStatus holds that. ProductType defaults to Temp
    /// and PayType to InPark.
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
    [Column("pay_money")]
    public decimal PayMoney { get; set; }

    /// <summary>
    /// 购买人
    /// </summary>
    [Column("buyer")]
    public string Buyer { get; set; } = "";

    /// <summary>
    /// 支付状态
    /// </summary>
    [Column("pay_status")]
    public PayStatusEnum PayStatus { get; set; }

    /// <summary>
    /// 支付方式
    /// </summary>
    [Column("pay_name")]
    public string PayName { get; set; } = "";

    /// <summary>
    /// 创建时间
    /// </summary>
    [Column("create_date")]
    public long CreateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

    /// <summary>
    /// 支付时间
    /// </summary>
    [Column("paid_date")]
    public long PaidDate { get; set; }= DateTime.Now.ToUnixTimeStamp();

    /// <summary>
    /// 收款类型 0--停车缴费 1--门岗 2-充值 3-月卡
    /// </summary>
    [Column("pay_type")]
    public PayTypeEnum PayType { get; set; } = PayTypeEnum.InPark;

    /// <summary>
    /// 客户类型
    /// </summary>
    [Column("client_type")]
    public ClientTypeEnum ClientType { get; set; }

    /// <summary>
    /// 客户端ID
    /// </summary>
    [Column("client_id")]
    public string ClientId { get; set; } = "";

    /// <summary>
    /// 扫码支付url
    /// </summary>
    [Column("pay_url")]
    public string PayUrl { get; set; } = "";

    /// <summary>
    /// 过期时间
    /// </summary>
    [Column("expire_date")]
    public long ExpireDate { get; set; } = DateTime.Now.AddMinutes(30).ToUnixTimeStamp();

    /// <summary>
    /// 支付的交易ID
    /// </summary>
    [Column("transaction_id")]
    public string TransactionId { get; set; } = "";

    /// <summary>
    /// 备注
    /// </summary>
    [Column("remark")]
    public string Remark { get; set; } = "";

    /// <summary>
    /// 是否允许分帐
    /// </summary>
    [Column("is_profit_sharing")]
    public bool IsProfitSharing { get; set; } = false;

    /// <summary>
    /// 微信支付手机端需要
    /// </summary>
    [Column("phone")]
    public string Phone { get; set; } = "";


    /// <summary>
    /// 停车在场时间
    /// </summary>
    [Column("start_time")]
    public long StartTime { get; set; } = DateTime.Now.ToUnixTimeStamp();

    /// <summary>
    /// 停车离场时间
    /// </summary>
    [Column("end_time")]
    public long EndTime { get; set; } = DateTime.Now.AddMonths(1).ToUnixTimeStamp();

    /// <summary>
    /// 购买商品的数量
    /// </summary>
    [Column("buy_number")]
    public int BuyNumber { get; set; }= 0;

    /// <summary>
    /// 是否开票
    /// </summary>
    [Column("invoice")]
    public int Invoice { get; set; } = 0;
}
