using CarParking.Comm.Extension;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 车库通道授权车辆类型表
    /// </summary>
    public class ParkWayCard : BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary> 
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; } = 0;
        /// <summary>
        /// 车辆类型
        /// </summary>
        [Column("card_id")]
        public int CardId { get; set; } = 0;
        /// <summary>
        /// 是否要人工确认
        /// </summary>
        [Column("is_confirm")]
        public int IsConfirm { get; set; } = 0;
        /// <summary>
        /// 记录状态
        /// </summary>
        [Column("rec_status")]
        public int RecStatus { get; set; } = 0;
        /// <summary>
        /// 通道Id
        /// </summary>
        [Column("way_id")]
        public int WayId { get; set; } = 0;
        /// <summary>
        /// 修改时间
        /// </summary>
        [Column("update_dt")]
        public Int64 UpdateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();
        /// <summary>
        /// 修改人
        /// </summary>
        [Column("update_user")]
        public string UpdateUser { get; set; } = "";
    }
}
