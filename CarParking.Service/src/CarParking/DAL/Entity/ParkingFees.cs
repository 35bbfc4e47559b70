/*
 * Maps one payment record to the ParkingFees table. SavePakingFees in ParkingOrder writes one row
 * per payment, with the parking order id, the amount, a stable English pay name and the pay type.
 * It also stores a pay order (a millisecond timestamp when none is given), the fee time as a Unix
 * stamp, and the plate and card class taken from the open in-record. Column Order fixes each
 * property's column position, Description carries the column caption, and the decimal(18,2) type
 * names give the money columns two decimal places.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CarParking.DAL.Enums;

namespace CarParking.DAL.Entity;

/// <summary>
/// 缴费记录表
/// </summary>
[Table("ParkingFees")]
[Description("缴费记录表")]
public class ParkingFees : EntityBaseLong
{
    /// <summary>
    /// This Column attribute stands above the XML comment but still applies to TransactionId,
    /// giving it the first column position; it sets no TypeName, so the string gets the provider's
    /// default mapping.
    /// </summary>
    [Column(Order =1)]
    /// <summary>
    /// 交易ID
    /// </summary>
    [Description("交易ID")]
    public string TransactionId { get; set; }

    /// <summary>
    /// 停车单据号
    /// </summary>
    [Column(Order =2)]
    [Description("停车单据号")]
    public string OrderId { get; set; }

    /// <summary>
    /// 支付宝交易时间
    /// </summary>
    [Column(Order =3,TypeName = "Bigint")]
    [Description("支付宝交易时间")]
    public long FeeTime { get; set; }


    /// <summary>
    /// 收费套餐
    /// </summary>
    [Column(Order =4)]
    [Description("收费套餐")]
    public string PackageName { get; set; }

    /// <summary>
    /// 支付金额
    /// </summary>
    [Column(Order =5,TypeName = "decimal(18,2)")]
    [Description("应付金额")]
    public decimal PayMoney { get; set; }

    /// <summary>
    /// 已付金额
    /// </summary>
    [Column(Order =6)]
    [Description("已付金额")]
    public decimal PaidMoney { get; set; }

    /// <summary>
    /// 用户标识号【只有是微信的支付才有】
    /// </summary>
    [Column(Order =7)]
    [Description("用户标识号【只有是微信的支付才有】")]
    public string PayOpenId { get; set; }

    /// <summary>
    /// 收费方式名称
    /// </summary>
    [Column(Order =8)]
    [Description("收费方式名称")]
    public string PayName { get; set; }

    /// <summary>
    /// 收费方式
    /// </summary>
    [Column(Order =9)]
    [Description("收费方式")]
    public PayTypeEnum PayType { get; set; }

    /// <summary>
    /// 账单编号
    /// </summary>
    [Column(Order =10)]
    [Description("账单单据号")]
    public string PayOrder { get; set; }

    /// <summary>
    /// 车牌号码
    /// </summary>
    [Column(Order =11)]
    [Description("车牌号码")]
    public string CarNo { get; set; }

    /// <summary>
    /// 卡类名称
    /// </summary>
    [Column(Order =12)]
    [Description("卡类名称")]
    public string CardName { get; set; }

    /// <summary>
    /// 卡片折扣
    /// </summary>
    [Column(Order =13,TypeName = "decimal(18,2)")]
    [Description("卡片折扣")]
    public decimal CardDiscount { get; set; }
}
