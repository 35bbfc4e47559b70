/*
 * Logs one manual gate opening: when it happened, the snapshot image path, the reason text, the
 * operator and the lane's WayId, with CreateDate set to the current Unix timestamp when the object
 * is built.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CarParking.Comm.Extension;

namespace CarParking.DAL.Entity;

/// <summary>
/// 开闸记录 AS_OPEN_GATE_RECORD
/// </summary>
public class OpenGateRecord : BaseEntity
{
    /// <summary>
    /// Database-generated key, 0 until the row is inserted.
    /// </summary>
    [Column("aysn_id")]
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    /// <summary>
    /// 开闸时间
    /// </summary>
    [Column("create_date")]
    public long CreateDate { get; set; }=DateTime.Now.ToUnixTimeStamp();

    /// <summary>
    /// 抓拍图片保存路径
    /// </summary>
    [Column("image_url")]
    public string ImageUrl { get; set; } = "";

    /// <summary>
    /// 开闸原因
    /// </summary>
    [Column("reason")]
    public string Reason { get; set; } = "";

    /// <summary>
    /// 操作人
    /// </summary>
    [Column("username")]
    public string Username { get; set; } = "";

    /// <summary>
    /// 通道id
    /// </summary>
    [Column("way_id")]
    public int WayId { get; set; }
}
