using CarParking.Comm.Extension;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
	/// 黑名单
	/// </summary>
    public class BlackCar : BaseEntity
    {
        /// <summary>
        /// 记录序号，自增字段
        /// </summary>
        [Column("aysn_id")]
        [Key()]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 车牌号，NOT NULL
        /// </summary>
        [StringLength(64)]
        [Column("car_no")]
        [Required]
        public string CarNo { get; set; } = "";

        /// <summary>
        /// 生效开始日期
        /// </summary>
        [Column("start_time")]
        public long StartTime { get; set; } = DateTime.MinValue.ToUnixTimeStamp();

        /// <summary>
        /// 生效结束日期
        /// </summary>
        [Column("end_time")]
        public long EndTime { get; set; } = DateTime.MaxValue.ToUnixTimeStamp();

        /// <summary>
        /// 加入黑名单原因
        /// </summary>
        [Column("reason")]
        public string Reason { get; set; } = "";

        /// <summary>
        /// 最后修改时间
        /// </summary>
        [Column("update_dt")]
        public long UpdateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 操作员
        /// </summary>
        [Column("update_user")]
        public string UpdateUser { get; set; } = "";

        /// <summary>
        /// 记录状态
        /// </summary>
        [Column("rec_status")]
        public int RecStatus { get; set; }
    }
}
