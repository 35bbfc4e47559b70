using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 权限组表
    /// </summary>
    public class Role : BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary>
        [Column("role_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int RoleId { get; set; } = 0;

        /// <summary>
        /// 角色名称
        /// </summary>
        [Column("role_name")]
        public string RoleName { get; set; } = "";

        /// <summary>
        /// 角色描述
        /// </summary>
        [Column("role_remark")]
        public string RoleRemark { get; set; }=   "";
    }
}
