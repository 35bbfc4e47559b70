using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CarParking.Comm.Extension;
using CarParking.DAL.Enums;

namespace CarParking.DAL.Entity;

/// <summary>
/// AS_CM_CW_FEE_RULE
/// </summary>
public class FeeRule : BaseEntity
{
    /// <summary>
    /// 主键
    /// </summary>
    [Column("aysn_id")]
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]

    public int Id { get; set; }

    /// <summary>
    /// 收费规则规则 json格式，该字段用来记录具体的收费规则信息：收费规则id、停车收费时段、已开启的收费规则、对应价格
    /// </summary>
    [Column("fee_rule_data")]
    public string FeeRuleData { get; set; } = "";

    /// <summary>
    /// 收费规则名称
    /// </summary>
    [Column("fee_rule_name")]
    public string FeeRuleName { get; set; } = "";

    /// <summary>
    /// 收费规则类型
    /// </summary>
    [Column("fee_rule_type")]
    public FeeRuleTypeEnum FeeRuleType { get; set; } = FeeRuleTypeEnum.Free;

    /// <summary>
    /// 记录状态0:未使用，1:使用，2删除
    /// </summary>
    [Column("rec_status")]
    public int RecStatus { get; set; }

    /// <summary>
    /// 修改时间
    /// </summary>
    [Column("update_dt")]
    public long UpdateDate { get; set; }=DateTime.Now.ToUnixTimeStamp();

    /// <summary>
    /// 修改人员
    /// </summary>
    [Column("update_user")]
    public string UpdateUser { get; set; } = "";
}
