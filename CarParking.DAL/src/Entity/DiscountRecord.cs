/*
 * Stores one coupon issued to a car, and links to its Discount row through DiscountId. It repeats
 * the coupon's name, type, value, validity and use-time columns under the same column names as
 * Discount, so each record holds its own copy of those terms. It also tracks how the coupon was
 * received, the plate, the use status and use count, and a record status that starts as
 * DiscountStatsEnum.Wait. Unlike Discount, StartDate and EndDate have no initializer here, so they
 * stay 0 unless the issuing code fills them.
 */
using CarParking.DAL.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CarParking.Comm.Extension;

namespace CarParking.DAL.Entity;

/// <summary>
/// Two status fields are kept apart: UsedStatus has no initializer and so starts at the enum's zero
/// value, while RecordStatus starts at Wait. UpdateDate and CreateDate take the current time when
/// the object is created.
/// </summary>
public class DiscountRecord : BaseEntity
{
    /// <summary>
    /// The key has the long range, wider than Discount's int key; the database fills it on insert,
    /// and it is 0 before saving.
    /// </summary>
    [Column("aysn_id")]
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]

    public long Id { get; set; }

    /// <summary>
    /// 优惠券ID
    /// </summary>
    [Column("discount_id")]
    public int DiscountId { get; set; }

    /// <summary>
    /// 优惠券名称
    /// </summary>
    [Column("discount_name")]
    [StringLength(64)]
    public string DiscountName { get; set; } = "";

    /// <summary>
    /// 优惠券类型
    /// </summary>
    [Column("discount_type")]
    public DiscountTypeEnum DiscountType { get; set; }

    /// <summary>
    /// 优惠券价值
    /// </summary>
    [Column("discount_val")]
    public decimal DiscountVal { get; set; }

    /// <summary>
    /// 优惠券开始时间
    /// </summary>
    [Column("start_date")]
    public long StartDate { get; set; }

    /// <summary>
    /// 优惠券结束时间
    /// </summary>
    [Column("end_date")]
    public long EndDate { get; set; }

    /// <summary>
    /// 有效期限类型
    /// </summary>
    [Column("valid_type")]
    public DiscountValidEnum ValidType { get; set; }
    

    /// <summary>
    /// 有效期天数
    /// </summary>
    [Column("valid_days")]
    public int ValidDays { get; set; }

    /// <summary>
    /// 使用开始时段
    /// </summary>
    [Column("usetime_start")]
    [StringLength(5)]
    public string UseTimeStart { get; set; } = "";

    /// <summary>
    /// 使用结束时段
    /// </summary>
    [Column("usetime_end")]
    [StringLength(5)]
    public string UseTimeEnd { get; set; } = "";
    /// <summary>
    /// 最低消费金额
    /// </summary>
    [Column("min_money")]
    public decimal MinMoney { get; set; }

    /// <summary>
    /// 最高消费金额
    /// </summary>
    [Column("max_money")]
    public decimal MaxMoney { get; set; }

    /// <summary>
    /// 领取方式 （扫码领取/线下领取）
    /// </summary>
    [Column("send_type")]
    public SendTypeEnum SendType { get; set; }
    /// <summary>
    /// 车牌号码（领取了优惠券的车牌）
    /// </summary>
    [StringLength(32)]
    [Column("car_no")]
    public string CarNo { get; set; } = "";

    /// <summary>
    /// 使用状态（待使用/已使用/已失效）
    /// </summary>
    [Column("used_status")]
    public UsedStatusEnum UsedStatus { get; set; }
    /// <summary>
    /// 如果兑换成了月卡则
    /// </summary>
    [Column("convert_money")]
    public decimal ConvertMoney { get; set; }

    /// <summary>
    /// 使用次数
    /// </summary>
    [Column("used_times")]
    public int UsedTimes { get; set; }

    /// <summary>
    /// 是否补传车牌
    /// </summary>
    [Column("is_feedcar")]
    public bool IsFeedCar { get; set; }
    /// <summary>
    /// 修改人员
    /// </summary>
    [StringLength(64)]
    [Column("update_user")]
    public string UpdateUser { get; set; } = "";

    /// <summary>
    /// 修改时间
    /// </summary>
    [Column("update_date")]
    public long UpdateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

    /// <summary>
    /// 创建时间
    /// </summary>
    [Column("create_date")]
    public long CreateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

    /// <summary>
    /// 操作类型：已撤销，待生效，已生效
    /// </summary>
    [Column("record_status")]
    public DiscountStatsEnum RecordStatus { get; set; } = DiscountStatsEnum.Wait;

    /// <summary>
    /// 备注
    /// </summary>
    [StringLength(200)]
    [Column("remark")]
    public string Remark { get; set; } = "";
}
