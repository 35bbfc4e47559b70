/*
 * Maps one operator account row, with each property bound to a named column and Id as the key the
 * database generates. A new instance starts with every string empty rather than null. DateCreated
 * and LoginDate start at the current local time, converted by ToUnixTimeStamp and stored as a
 * long. Besides login fields, it holds per-user display settings: ShowAvatar, PageSize, ThemeIndex
 * and the Fixed and Zoom flags. Rows read by Entity Framework overwrite all these defaults with
 * the stored values.
 */
using System;
using CarParking.Comm.Extension;
using CarParking.DAL.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace CarParking.DAL.Entity
{
    public class User : BaseEntity
    {
        /// <summary>
        /// 用户 ID
        /// </summary>
        [Column("user_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [Column("status")]
        public int Status { get; set; }

        /// <summary>
        /// 角色 ID
        /// </summary>
        [Column("role_id")]
        public int RoleId { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        [Column("user_name")]
        public string UserName { get; set; } = "";

        /// <summary>
        /// 密码
        /// </summary>
        [Column("pass_word")]
        public string PassWord { get; set; } = "";

        /// <summary>
        /// 真实姓名
        /// </summary>
        [Column("true_name")]
        public string TrueName { get; set; } = "";

        /// <summary>
        /// 手机
        /// </summary>
        [Column("phone")]
        public string Phone { get; set; } = "";

        /// <summary>
        /// Defaults to UserTypeEnum.User, so any other type must be assigned explicitly.
        /// </summary>
        [Column("user_type")]
        public UserTypeEnum UserType { get; set; } = UserTypeEnum.User;

        /// <summary>
        /// Stored as text, not as a user id, and empty until set.
        /// </summary>
        [Column("create_user")]
        public string CreateUser { get; set; } = "";

        /// <summary>
        /// 创建时间
        /// </summary>
        [Column("date_created")]
        public long DateCreated { get; set; } = DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 登录 IP 地址
        /// </summary>
        [Column("ip_address")]
        public string IpAddress { get; set; } = "";

        /// <summary>
        /// Starts at the construction time, the same moment as DateCreated, until code assigns a
        /// real login time.
        /// </summary>
        [Column("login_date")]
        public long LoginDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

        [Column("token")]
        public string Token { get; set; } = "";

        [Column("salt")]
        public string Salt { get; set; } = "";

        [Column("show_avatar")]
        public bool ShowAvatar { get; set; } = true;

        /// <summary>
        /// Has no initialiser, so a new account starts at 0, while ShowAvatar and FixedTop start
        /// true.
        /// </summary>
        [Column("page_size")]
        public int PageSize { get; set; }

        [Column("theme_index")]
        public int ThemeIndex { get; set; }

        [Column("fixed_top")]
        public bool FixedTop { get; set; } = true;

        [Column("fixed_center")]
        public bool FixedCenter { get; set; }

        [Column("zoom_icon")]
        public bool ZoomIcon { get; set; }

        [Column("zoom_text")]
        public bool ZoomText { get; set; }
    }
}
