using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity;

/// <summary>
/// AS_DISCOUNT_TICKET
/// </summary>
public class DiscountTicket
{
    /// <summary>
    /// 主键
    /// </summary>
    [Column("aysn_id")]
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    
    public int Id { get; set; }

    /// <summary>
    /// 折扣ID
    /// </summary>
    [Column("discount_id")]
    public int DiscountId { get; set; }

    /// <summary>
    /// 用券码
    /// </summary>
    [Column("ticket_code")]
    [StringLength(64)]
    public string TicketCode { get; set; } = "";

    /// <summary>
    /// 是否使用 0-未使用，1-已使用
    /// </summary>
    [Column("is_used")]
    public int IsUsed { get; set; }

    /// <summary>
    /// 使用日期
    /// </summary>
    [Column("used_date")]
    public long UsedDate { get; set; }

    /// <summary>
    /// 到期日期
    /// </summary>
    [Column("expire_date")]
    public long ExpireDate { get; set; }

    /// <summary>
    /// 车牌
    /// </summary>
    [Column("car_no")]
    [StringLength(32)]
    public string CarNo { get; set; } = "";
}
