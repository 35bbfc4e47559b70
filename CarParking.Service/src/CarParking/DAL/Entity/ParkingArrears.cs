using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CarParking.DAL.Enums;

namespace CarParking.DAL.Entity;

/// <summary>
/// 未缴费记录
/// </summary>
[Table("ParkingArrears")]
[Description("未缴费记录表")]
public class ParkingArrears : EntityBaseLong
{
    /// <summary>
    /// 欠费Id
    /// </summary>
    [Column(Order =1,TypeName = "Int")]
    [Description("欠费Id")]
    public long ArrearId { get; set; }
    
    /// <summary>
    /// 停车单据号
    /// </summary>
    [Column(Order =2)]
    [Description("停车单据号")]
    public string OrderId { get; set; }

    /// <summary>
    /// 车牌号码
    /// </summary>
    [Column(Order =3)]
    [Description("车牌号码")]
    public string CarNo { get; set; }
    
    /// <summary>
    /// 车辆卡号
    /// </summary>
    [Column(Order =4)]
    [Description("车辆卡号")]
    public int CardNo { get; set; }

    /// <summary>
    /// 车牌颜色
    /// </summary>
    [Column(Order =5)]
    [Description("车牌颜色")]
    public int CarColor { get; set; }

    /// <summary>
    /// 车牌类型
    /// </summary>
    [Column(Order =6)]
    [Description("车牌类型")]
    public int CarType { get; set; }

    /// <summary>
    /// 入场时间
    /// </summary>
    [Column(Order =7,TypeName = "Bigint")]
    [Description("入场时间")]
    public long InTime { get; set; }

    /// <summary>
    /// 入场照片
    /// </summary>
    [Column(Order =8)]
    [Description("入场照片")]
    public string InImg { get; set; }
        
    /// <summary>
    /// 入场经办人
    /// </summary>
    [Column(Order =9)]
    [Description("入场经办人")]
    public string InOperatorId { get; set; }

    /// <summary>
    /// 车牌是否变更
    /// </summary>
    [Column(Order =10)]
    [Description("车牌是否变更")]
    public int InCpChanged { get; set; }

    /// <summary>
    /// 入场方式
    /// </summary>
    [Column(Order =11)]
    [Description("入场方式")]
    public TranTypeEnum InType { get; set; }

    /// <summary>
    /// 入场通道Id
    /// </summary>
    [Column(Order =12)]
    [Description("入场通道Id")]
    public int InWayId { get; set; }

    /// <summary>
    /// 入场备注
    /// </summary>
    [Column(Order =13)]
    [Description("入场备注")]
    public string InRemark { get; set; }

    /// <summary>
    /// 出场时间
    /// </summary>
    [Column(Order =14,TypeName = "Bigint")]
    [Description("出场时间")]
    public long OutTime { get; set; }

    /// <summary>
    /// 出场照片
    /// </summary>
    [Column(Order =15)]
    [Description("出场照片")]
    public string OutImg { get; set; }
        

    /// <summary>
    /// 出场经办人
    /// </summary>
    [Column(Order =16)]
    [Description("出场经办人")]
    public string OutOperatorId { get; set; }

    /// <summary>
    /// 出场方式
    /// </summary>
    [Column(Order =17)]
    [Description("出场方式")]
    public TranTypeEnum OutType { get; set; }

    /// <summary>
    /// 出场通道Id
    /// </summary>
    [Column(Order =18)]
    [Description("出场通道Id")]
    public int OutWayId { get; set; }

    /// <summary>
    /// 出场备注
    /// </summary>
    [Column(Order =19)]
    [Description("出场备注")]
    public string OutRemark { get; set; }

    /// <summary>
    /// 总费用
    /// </summary>
    [Column(Order =20,TypeName = "decimal(18,2)")]
    [Description("总费用")]
    public decimal Fee { get; set; }

    /// <summary>
    /// 应收的钱
    /// </summary>
    [Column(Order =21,TypeName = "decimal(18,2)")]
    [Description("应收的钱")]
    public decimal AmountMoney { get; set; }

    /// <summary>
    /// 优惠的钱
    /// </summary>
    [Column(Order =22,TypeName = "decimal(18,2)")]
    [Description("优惠的钱")]
    public decimal DiscountMoney { get; set; }

    /// <summary>
    /// 支付的钱
    /// </summary>
    [Column(Order =23,TypeName = "decimal(18,2)")]
    [Description("支付的钱")]
    public decimal PaidMoney { get; set; }

    /// <summary>
    /// 缴费时间
    /// </summary>
    [Column(Order =24,TypeName = "Bigint")]
    [Description("缴费时间")]
    public long PaidTime { get; set; }
}
