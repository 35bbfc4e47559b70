/*
 * Maps one coupon definition to a database row through Entity Framework Core attributes: each
 * property names its column, and the database generates the key. The row holds the coupon's name,
 * kind and value, and a validity span given either as fixed StartDate/EndDate or as a day count.
 * It also holds a daily use window, spend limits and issue and use counters. The date properties
 * default to the current time as a Unix timestamp when the object is built. DiscountRecord rows
 * repeat most of these columns for each coupon handed out and carry this row's key in DiscountId.
 */
using CarParking.DAL.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CarParking.Comm.Extension;

namespace CarParking.DAL.Entity;

/// <summary>
/// 新的优惠券表
/// </summary>
public class Discount : BaseEntity
{
    /// <summary>
    /// Identity key: the database assigns it on insert, so a new Discount carries 0 until it is
    /// saved; DiscountRecord.DiscountId holds the same int value.
    /// </summary>
    [Column("aysn_id")]
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]

    public int Id { get; set; }
    /// <summary>
    /// 优惠券名称--最多允许存储16个汉字
    /// </summary>
    [Column("discount_name")]
    [StringLength(64)]
    public string DiscountName { get; set; } = "";

    [Column("discount_type")]
    public DiscountTypeEnum DiscountType { get; set; }

    [Column("discount_val")]
    public decimal DiscountVal { get; set; }

    ///开始日期
    [Column("start_date")]
    public long StartDate { get; set; } =DateTime.Now.ToUnixTimeStamp();

    /// <summary>
    /// 0-固定有效期，1-领取后有效天数
    /// </summary>
    [Column("valid_type")]
    public DiscountValidEnum ValidType { get; set; }
    /// <summary>
    /// 结束日期
    /// </summary>
    [Column("end_date")]
    public long EndDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

    /// <summary>
    /// Plain day count stored beside ValidType and the StartDate/EndDate pair; no rule in this
    /// class keeps the three consistent.
    /// </summary>
    [Column("valid_days")]
    public int ValidDays { get; set; }
    /// <summary>
    /// Five characters fit one HH:mm value such as "08:30", which is why the daily window's start
    /// and end sit in two separate columns.
    /// </summary>
    [Column("usetime_start")]
    [StringLength(5)]
    /// 使用时段 例如 08:30-22:30  一天内
    public string UseTimeStart { get; set; } = "";
    [Column("usetime_end")]
    [StringLength(5)]
    public string UseTimeEnd { get; set; } = "";

    /// <summary>
    /// 总发行数量
    /// </summary>
    [Column("total_num")]
    public int TotalNum { get; set; }

    /// <summary>
    /// 已发券数量
    /// </summary>
    [Column("send_num")]
    public int SendNum { get; set; }

    /// <summary>
    /// 使用量
    /// </summary>
    [Column("used_num")]
    public int UsedNum { get; set; }

    /// <summary>
    /// Both spend limits default to 0, and no check here keeps MinMoney at or below MaxMoney.
    /// </summary>
    [Column("min_money")]
    public decimal MinMoney { get; set; }

    [Column("max_money")]
    public decimal MaxMoney { get; set; }
    /// <summary>
    /// 转换成的月卡卡类型
    /// </summary>
    [Column("convert_card_id")]
    public int ConvertCardId { get; set; }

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
    /// 修改人员
    /// </summary>
    [Column("update_user")]
    public string UpdateUser { get; set; } = "";


    /// <summary>
    /// 唯一码
    /// </summary>
    [Column("uuid")]
    public string UUID { get; set; } = "";

    /// <summary>
    /// 记录状态0:未使用，1:停止使用，2删除
    /// </summary>
    [Column("record_status")]
    public RecordStatusEnum RecordStatus { get; set; }
    /// <summary>
    /// USER_NAME
    /// </summary>
    [Column("user_name")]
    [StringLength(64)]
    public string UserName { get; set; } = "";

    /// <summary>
    /// 结算模式
    /// </summary>
    [Column("settled_model")]
    public SettledModelEnum SettledModel { get; set; } = SettledModelEnum.Send;
}
