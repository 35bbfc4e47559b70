using CarParking.Comm.Extension;
using CarParking.DAL.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 系统日志表
    /// </summary>
    public class SystemLog : BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary> 
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; } = 0;

        /// <summary>
        /// 日志类型
        /// </summary>
        [Column("log_type")]
        public LogTypeEnum LogType { get; set; }

        // 数据来源
        [Column("log_source")]
        [StringLength(32)]
        public string Source { get; set; } = "";

        // 日志标题
        [Column("log_title")]
        [StringLength(64)]
        public string LogTitle { get; set; } = "";

        // 日志内容
        [Column("log_desc")]
        [StringLength(300)]
        public string LogDesc { get; set; } = "";

        // 业务数据
        [Column("log_data")]
        public string LogData { get; set; } = "";

        // 记录时间
        [Column("create_date")]
        public Int64 CreateDate { get; set; } = DateTime.MinValue.ToUnixTimeStamp();

        // 数据key
        [Column("log_key")]
        [StringLength(64)]
        public string LogKey { get; set; } = "";
    }

}
