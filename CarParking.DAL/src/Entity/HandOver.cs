using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CarParking.Comm.Extension;

namespace CarParking.DAL.Entity;

/// <summary>
/// AS_HAND_OVER
/// </summary>
public class HandOver : BaseEntity
{
    /// <summary>
    /// 主键
    /// </summary>
    [Column("aysn_id")]
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]

    public int Id { get; set; }

    /// <summary>
    /// 是否完成
    /// </summary>
    [Column("is_finished")]
    public int IsFinished { get; set; }
    
    /// <summary>
    /// 进场车辆
    /// </summary>
    [Column("in_car")]
    public int InCar { get; set; }

    /// <summary>
    /// 出场车辆
    /// </summary>
    [Column("out_car")]
    public int OutCar { get; set; }

    /// <summary>
    /// 异常车辆
    /// </summary>
    [Column("ab_car")]
    public int AbCar { get; set; }

    /// <summary>
    /// 欠费车辆
    /// </summary>
    [Column("arrears_car")]
    public int ArrearsCar { get; set; }

    /// <summary>
    /// 现金金额
    /// </summary>
    [Column("cash_fee")]
    public decimal CashFee { get; set; }

    /// <summary>
    /// ETC收费金额
    /// </summary>
    [Column("etcfee")]
    public decimal Etcfee { get; set; }

    /// <summary>
    /// 扫码支付金额
    /// </summary>
    [Column("phone_fee")]
    public decimal PhoneFee { get; set; }

    /// <summary>
    /// 总收费金额
    /// </summary>
    [Column("total_fee")]
    public decimal TotalFee { get; set; }

    /// <summary>
    /// 储值卡收费
    /// </summary>
    [Column("value_card_fee")]
    public decimal ValueCardFee { get; set; }

    /// <summary>
    /// 用户id
    /// </summary>
    [Column("user_id")]
    public string UserName { get; set; } = "";

    /// <summary>
    /// 开始时间
    /// </summary>
    [Column("start_date")]
    public long StartDate { get; set; }=DateTime.MinValue.ToUnixTimeStamp();

    /// <summary>
    /// 结束时间
    /// </summary>
    [Column("end_date")]
    public long EndDate { get; set; }=DateTime.MaxValue.ToUnixTimeStamp();
}
