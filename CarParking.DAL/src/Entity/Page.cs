using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CarParking.DAL.Enums;

namespace CarParking.DAL.Entity;

/// <summary>
/// AS_USER_PAGE
/// </summary>
public class Page : BaseEntity
{ 
    /// <summary>
    /// 菜单id
    /// </summary>
    [Column("page_id")]
    [Key]
    public string PageId { get; set; } = "";

    /// <summary>
    /// 父菜单id
    /// </summary>
    [Column("parent_id")]
    public string ParentId { get; set; } = "";

    /// <summary>
    /// 菜单title
    /// </summary>
    [Column("page_title")]
    public string PageTitle { get; set; } = "";

    /// <summary>
    /// 链接
    /// </summary>
    [Column("url")]
    public string Url { get; set; } = "";

    /// <summary>
    /// 系统类型
    /// </summary>
    [Column("system_type")]
    public SystemTypeEnum SystemType { get; set; }

    /// <summary>
    /// 页面类型
    /// </summary>
    [Column("page_type")]
    public PageTypeEnum PageType { get; set; }

    /// <summary>
    /// 是否显示
    /// </summary>
    [Column("is_enable")]
    public bool IsEnable { get; set; }

    /// <summary>
    /// 排序
    /// </summary>
    [Column("order_sn")]
    public int OrderSn { get; set; }
}
