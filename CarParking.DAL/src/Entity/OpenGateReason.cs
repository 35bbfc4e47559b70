using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CarParking.DAL.Enums;

namespace CarParking.DAL.Entity;

/// <summary>
/// 开闸原因 AS_OPEN_GATE_REASON
/// </summary>
public class OpenGateReason : BaseEntity
{
    /// <summary>
    /// 主键
    /// </summary>
    [Column("aysn_id")]
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    /// <summary>
    /// 是否进场 0--入场，1--出场
    /// </summary>
    [Column("is_out")]
    public int IsOut { get; set; }

    /// <summary>
    /// 开闸原因类型
    /// ail(3 "操作失败"),
    /// park_full(4 "车满待命"),
    /// car_not_in(5 "读不到车辆"),
    /// temp_time_too_long(6 "临停车辆未在规定时间内出场"),
    /// stop_in_temp(7 "月卡车辆停到临时车位"),
    /// paper(8 "纸质票"),
    /// monthly_time_too_long(9 "月卡车辆超时未出"),
    /// worker_fix(10 "维护保征"),
    /// etc_failed(11 "ETC代扣失败");
    /// </summary>
    [Column("open_gate_type")]
    public OpenGateTypeEnum OpenGateType { get; set; }

    /// <summary>
    /// 开闸原因
    /// </summary>
    [Column("reason")]
    public string Reason { get; set; } = "";
}
