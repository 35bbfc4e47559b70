using CarParking.Comm.Extension;
using CarParking.DAL.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 黑白名单  花名册
    /// </summary>
    public class WhiteCar:BaseEntity
    {
        /// <summary>
        /// 编号
        /// </summary>
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 车牌规则
        /// </summary>
        [Column("check_type")]
        [Required]
        public CheckTypeEnum CheckType { get; set; }

        /// <summary>
        /// 验证词
        /// </summary>
        [Column("check_word")]
        [StringLength(30)]
        [Required]
        public string CheckWord { get; set; } = "";

        /// <summary>
        /// 修改时间
        /// </summary>
        [Column("update_dt")]
        public long UpdateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 修改人
        /// </summary>
        [Column("update_user")]
        public string UpdateUser { get; set; } = "";
    }
}
