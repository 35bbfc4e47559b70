using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 角色与菜单关联表
    /// </summary>
    public class RolePage : BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary>
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; } = 0;

        /// <summary>
        /// 角色id
        /// </summary>
        [Column("role_id")]
        public int RoleId { get; set; } = 0;

        /// <summary>
        /// 页面id
        /// </summary>
        [Column("page_id")]
        public string PageId { get; set; }=   "";
    }
}
