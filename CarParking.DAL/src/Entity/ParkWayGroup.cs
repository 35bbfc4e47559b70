using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 车库入口和出口组表
    /// </summary>
    public class ParkWayGroup : BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary> 
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; } = 0;
        /// <summary>
        /// 过闸冗余时间
        /// </summary>
        [Column("blanking_time")]
        public int BlankingTime { get; set; } = 0;
        /// <summary>
        /// 该通道后一个通道的ID
        /// </summary>
        [Column("next_way_id")]
        public int NextWayId { get; set; } = 0;
        /// <summary>
        /// 该通道前一个通道的ID
        /// </summary>
        [Column("pre_way_id")]
        public int PreWayId { get; set; } = 0;
    }
}
