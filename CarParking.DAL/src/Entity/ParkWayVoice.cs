using CarParking.Comm.Extension;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 车库通道语音播放时间段
    /// </summary>

    public class ParkWayVoice : BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary> 
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; } = 0;
        /// <summary>
        /// 结束小时
        /// </summary>
        [Column("end_hour")]
        public int EndHour { get; set; } = 0;
        /// <summary>
        /// 结束分钟
        /// </summary>
        [Column("end_minute")]
        public int EndMinute { get; set; } = 0;
        /// <summary>
        /// 开始小时
        /// </summary>
        [Column("start_hour")]
        public int StartHour { get; set; } = 0;
        /// <summary>
        /// 开始分钟
        /// </summary>
        [Column("start_minute")]
        public int StartMinute { get; set; } = 0;
        /// <summary>
        /// 语音音量
        /// </summary>
        [Column("volume")]
        public int Volume { get; set; } = 0;
        /// <summary>
        /// 通道Id
        /// </summary>
        [Column("way_id")]
        public int WayId { get; set; } = 0;
        /// <summary>
        /// 最后修改时间
        /// </summary>
        [Column("last_update_date")]
        public Int64 LastUpdateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();
    }
}
