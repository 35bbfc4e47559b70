using CarParking.Comm.Extension;
using CarParking.DAL.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 剩余车位显示屏表
    /// </summary>
    public class ParkRemainLed : BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary>
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; } = 0;

        /// <summary>
        /// 设备Id
        /// </summary>
        [Column("device_id")]
        public Int64 DeviceId { get; set; } = 0;

        /// <summary>
        /// 字体大小
        /// </summary>
        [Column("font_size")]
        public int FontSize { get; set; } = 0;

        /// <summary>
        /// 停留时长
        /// </summary>
        [Column("stay_time")]
        public int StayTime { get; set; } = 0;

        /// <summary>
        /// 修改时间
        /// </summary>
        [Column("update_date")]
        public Int64 UpdateDate { get; set; } = 0;
        // 设备名称
        [Column("name")]
        public string Name { get; set; } = "";

        // 是否启用
        [Column("enabled")]
        public int Enabled { get; set; } = 1;

        /// <summary>
        /// MAC地址
        /// </summary>
        [Column("mac_address")]
        public string MacAddress { get; set; } = "";

        /// <summary>
        /// 屏幕类型
        /// </summary>
        [Column("screen_type")]
        public int ScreenType { get; set; } = 1;

        /// <summary>
        /// IP地址
        /// </summary>
        [Column("ip_address")]
        public string IpAddress { get; set; } = "";

        /// <summary>
        /// TCP端口
        /// </summary>
        [Column("tcp_port")]
        public int TcpPort { get; set; } = 30000;

        /// <summary>
        /// API地址
        /// </summary>
        [Column("api_base_url")]
        public string ApiBaseUrl { get; set; } = "";

        /// <summary>
        /// API密钥
        /// </summary>
        [Column("api_key")]
        public string ApiKey { get; set; } = "";

        /// <summary>
        /// 文本模板
        /// </summary>
        [Column("text_template")]
        public string TextTemplate { get; set; } = "剩余车位:{0}";

        /// <summary>
        /// 字体颜色
        /// </summary>
        [Column("font_color")]
        public string FontColor { get; set; } = "green";

        /// <summary>
        /// 显示区域编号
        /// </summary>
        [Column("wid")]
        public int Wid { get; set; } = 1;

        /// <summary>
        /// 临时区域大小
        /// </summary>
        [Column("temporary")]
        public Int32 Temporary { get; set; } = 1;

        /// <summary>
        /// 屏幕显示时的出入场效果
        /// </summary>
        [Column("entry_effect")]
        public Int32 EntryEffect { get; set; } = 1;
        /// <summary>
        /// 屏幕显示时的出入场速度
        /// </summary>
        [Column("speed")]
        public Int32 Speed { get; set; } = 5;
        /// <summary>
        /// 水平对齐方式
        /// </summary>
        [Column("align_h")]
        public Int32 AlignH { get; set; } = 2;

        /// <summary>
        /// 垂直对齐方式
        /// </summary>
        [Column("align_v")]
        public Int32 AlignV { get; set; } = 2;

        /// <summary>
        /// 更新人
        /// </summary>
        [Column("update_user")]
        public string UpdateUser { get; set; } = "";
        /// <summary>
        /// 备注
        /// </summary>
        [Column("remark")]
        public string Remark { get; set; } = "";
    }
}
