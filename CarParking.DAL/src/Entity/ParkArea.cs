/*
 * Describes one parking area: its name, its total and occupied space counts, and whether temporary
 * cars may enter when it is full. It also stores whether to show remaining spaces, the displayed
 * upper limit, and the last editor and edit time.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CarParking.Comm.Extension;

namespace CarParking.DAL.Entity;

/// <summary>
/// AS_CM_PARK_AREA
/// </summary>
public class ParkArea : BaseEntity
{
    /// <summary>
    /// Database-generated key. TotalCars and UsedCars are plain integers here, so nothing in this
    /// class keeps UsedCars between 0 and TotalCars.
    /// </summary>
    [Column("aysn_id")]
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]

    public int Id { get; set; }

    /// <summary>
    /// 区域名称
    /// </summary>
    [Column("area_name")]
    public string AreaName { get; set; } = "";

    /// <summary>
    /// 车位满时临停车是否可以进场
    /// </summary>
    [Column("temp_car_full_can_in")]
    public bool TempCarFullCanIn { get; set; }

    /// <summary>
    /// 是否显示剩余车位 0不显示 1显示
    /// </summary>
    [Column("show_area_lot")]
    public int ShowAreaLot { get; set; }

    /// <summary>
    /// 显示场内车位数
    /// </summary>
    [Column("lot_upper_limit")]
    public int LotUpperLimit { get; set; }

    /// <summary>
    /// 操作人
    /// </summary>
    [Column("upate_user")]
    public string UpateUser { get; set; } = "";

    /// <summary>
    /// 修改时间
    /// </summary>
    [Column("update_date")]
    public long UpdateDate { get; set; }=DateTime.Now.ToUnixTimeStamp();

    /// <summary>
    /// 总车位数
    /// </summary>
    [Column("total_cars")] 
    public int TotalCars { get; set; }

    /// <summary>
    /// 已占车位
    /// </summary>
    [Column("used_cars")]
    public int UsedCars { get; set; }
}
