using CarParking.Comm.Extension;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 车库通道按时间控制表
    /// </summary>
    public class ParkWayStopTime :BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary> 
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; } = 0;
        /// <summary>
        /// 通道Id
        /// </summary>
        [Column("way_id")]
        public int WayId { get; set; } = 0;
        /// <summary>
        /// 卡口Id
        /// </summary>
        [Column("card_id")]
        public int CardId { get; set; } = 0;
        /// <summary>
        /// 结束小时
        /// </summary>
        [Column("stop_end_hour")]
        public int StopEndHour { get; set; } = 0;
        /// <summary>
        /// 结束分钟
        /// </summary>
        [Column("stop_end_minute")]
        public int StopEndMinute { get; set; } = 0;
        /// <summary>
        /// 开始小时
        /// </summary>
        [Column("stop_start_hour")]
        public int StopStartHour { get; set; } = 0;
        /// <summary>
        /// 开始分钟
        /// </summary>
        [Column("stop_start_minute")]
        public int StopStartMinute { get; set; } = 0;
        /// <summary>
        /// 星期横杠
        /// </summary>
        [Column("weeks")]
        public string Weeks { get; set; } = "";
        /// <summary>
        /// 备注
        /// </summary>
        [Column("remark")]
        public string Remark { get; set; } = "";
    }
}
