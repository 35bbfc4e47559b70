using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CarParking.DAL.Enums;

namespace CarParking.DAL.Entity;

/// <summary>
/// 异常情况处理
/// </summary>
[Table("ParkingAbnormal")]
[Description("异常情况处理表")]
public class ParkingAbnormal : EntityBaseLong
{
    /// <summary>
    /// 停车单据号
    /// </summary>
    [Column(Order =1)]
    [Description("停车单据号")]
    public string OrderId { get; set; }

    /// <summary>
    /// 异常车牌
    /// </summary>
    [Column(Order =2)]
    [Description("异常车牌")]
    public string CarNo { get; set; }

    /// <summary>
    /// 异常车牌颜色
    /// </summary>
    [Column(Order =3)]
    [Description("异常车牌颜色")]
    public int CarColor { get; set; }

    /// <summary>
    /// 异常车牌类型
    /// </summary>
    [Column(Order =4)]
    [Description("异常车牌类型")]
    public int CarType { get; set; }

    /// <summary>
    /// 异常车辆卡号
    /// </summary>
    [Column(Order =5)]
    [Description("异常车辆卡号")]
    public int CardId { get; set; }

    /// <summary>
    /// 异常车辆正在使用的卡类
    /// </summary>
    [Column(Order =6)]
    [Description("异常车辆正在使用的卡类")]
    public string CardName { get; set; }

    /// <summary>
    /// 入场异常车辆时间
    /// </summary>
    [Column(Order =7,TypeName = "Bigint")]
    [Description("入场异常车辆时间")]
    public long InTime { get; set; }

    /// <summary>
    /// 入场异常车辆图片
    /// </summary>
    [Column(Order =8)]
    [Description("入场异常车辆图片")]
    public string InImg { get; set; }

    /// <summary>
    /// 入场通道
    /// </summary>
    [Column(Order =9)]
    [Description("入场通道")]
    public int InWayId { get; set; }

    /// <summary>
    /// 入场方式
    /// </summary>
    [Column(Order =10)]
    [Description("入场方式")]
    public TranTypeEnum InType { get; set; }

    /// <summary>
    /// 描述备注
    /// </summary>
    [Column(Order =11)]
    [Description("描述备注")]
    public string Remark { get; set; }

    /// <summary>
    /// 车牌修正标志
    /// </summary>
    [Column(Order =12)]
    [Description("车牌修正标志")]
    public int InCpChanged { get; set; }

    /// <summary>
    /// 处理异常车辆类型
    /// </summary>
    [Column(Order =13)]
    [Description("处理异常车辆类型")]
    public AbnormalTypeEnum AbnormalType { get; set; }
}
