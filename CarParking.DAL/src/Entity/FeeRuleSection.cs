using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity;

/// <summary>
///  AS_CM_CW_FEE_RULE_SECTION
/// </summary>
public class FeeRuleSection:BaseEntity
{
    /// <summary>
    /// 主键
    /// </summary>
    [Column("aysn_id")]
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]

    public int Id { get; set; }

    /// <summary>
    /// 时段id
    /// </summary>
    [Column("fee_rule_flag")]
    public int FeeRuleFlag { get; set; }

    /// <summary>
    /// 规则ID
    /// </summary>
    [Column("fee_rule_id")]
    public int FeeRuleId { get; set; }

    /// <summary>
    /// 进场的0、天数年月日，1、首次停放，2、入场时间
    /// </summary>
    [Column("in_way")]
    public int InWay { get; set; }

    /// <summary>
    /// 出场0、出场时间，1、时间段
    /// </summary>
    [Column("out_way")]
    public int OutWay { get; set; }

    /// <summary>
    /// 超时规则，综合收费规则，临时区时收费规则，月卡优惠规则
    /// </summary>
    [Column("overtime_fee_rule")]
    public int OvertimeFeeRule { get; set; }

    /// <summary>
    /// 超时类型0.封顶， 1.按收费规则收费
    /// </summary>
    [Column("overtime_type")]
    public int OvertimeType { get; set; }

    /// <summary>
    /// 综合收费规则，
    /// </summary>
    [Column("parking_fee_rule")]
    public int ParkingFeeRule { get; set; }

    /// <summary>
    /// 免费时长
    /// </summary>
    [Column("parking_time")]
    public int ParkingTime { get; set; }

    /// <summary>
    /// 时段名称
    /// </summary>
    [Column("section_name")]
    public string SectionName { get; set; } = "";
}
