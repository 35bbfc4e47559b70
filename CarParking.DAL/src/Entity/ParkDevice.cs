using CarParking.DAL.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 设备管理实体类
    /// 对应数据库表：ParkDevice
    /// </summary>
    public class ParkDevice : BaseEntity
    {
        /// <summary>
        /// 自增ID（对应SQLite：aysn_id）
        /// </summary>
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        #region WINFORM专属字段
        /// <summary>
        /// 车道编号（关联车道表）
        /// </summary>
        [Column("way_id")]
        public int WayId { get; set; }
        /// <summary>
        /// 设备状态（0未连接/1空闲/2异常）
        /// </summary>
        [Column("dev_status")]
        public int DevStatus { get; set; }
        #endregion

        #region 数据库表通用字段（对应pelriro_park_device）
        /// <summary>
        /// 是否有场内摄像头（0无/1有）
        /// 对应表字段：has_carmera
        /// </summary>
        [Column("has_carmera")]
        public int HasCarmera { get; set; }
        /// <summary>
        /// 摄像头端口（默认0）
        /// </summary>
        [Column("camera_port")]
        public int CameraPort { get; set; }
        /// <summary>
        /// 摄像头类型（0-海康/1-宇视/2-天网/3-大华/4-大华双摄像头）
        /// </summary>
        [Column("camera_0_type")]
        public CameraTypeEnum CameraType { get; set; }
        /// <summary>
        /// 是否连接485总线（0否/1是）
        /// </summary>
        [Column("camera_485")]
        public int Camera485 { get; set; }
        /// <summary>
        /// 是否连接道闸IO（0否/1是）
        /// </summary>
        [Column("camera_io")]
        public int CameraIo { get; set; }
        /// <summary>
        /// 是否开启摄像头防重复识别（0否/1是）
        /// </summary>
        [Column("camera_recome_filter")]
        public int CameraRecomeFilter { get; set; }
        /// <summary>
        /// 是否开启允许Q抬杆（0否/1是）
        /// 对应表字段：allow_close_gate
        /// </summary>
        [Column("allow_close_gate")]
        public int AllowCloseGate { get; set; }
        /// <summary>
        /// 是否开启二维码（0否/1是）
        /// </summary>
        [Column("qr_code")]
        public int QrCode { get; set; }
        /// <summary>
        /// 是否开启自定义语音（0否/1是）
        /// </summary>
        [Column("set_voice")]
        public int SetVoice { get; set; }
        /// <summary>
        /// 是否双摄像头（0否/1是）
        /// 对应表字段：two_gate
        /// </summary>
        [Column("two_gate")]
        public int TwoGate { get; set; }
        /// <summary>
        /// 是否开启离线模式（0否/1是）
        /// 对应表字段：has_offline
        /// </summary>
        [Column("has_offline")]
        public int HasOffline { get; set; }
        /// <summary>
        /// LED行数（默认1）（附加）
        /// </summary>
        [Column("led_line")]
        public int LedLines { get; set; }
        /// <summary>
        /// 是否连接读卡器（1是/0否）
        /// </summary>
        [Column("has_card")]
        public bool HasCard { get; set; }
        /// <summary>
        /// 读卡器类型
        /// </summary>
        [Column("card_type")]
        public CardDeviceTypeEnum CardType { get; set; }
        #endregion

        #region 数据库表通用字段（文本类型，默认空字符串）
        /// <summary>
        /// 摄像头序列号
        /// </summary>
        [Column("camera_sn")]
        public string CameraSn { get; set; } = "";
        /// <summary>
        /// 摄像头IP地址
        /// </summary>
        [Column("camera_0")]
        public string CameraIp { get; set; } = "";
        /// <summary>
        /// 摄像头密钥
        /// </summary>
        [Column("camera_key")]
        public string CameraKey { get; set; } = "";
        /// <summary>
        /// 是上报屏
        /// </summary>
        [Column("led_display")]
        public string LedDisplay { get; set; } = "";
        /// <summary>
        /// LED租
        /// </summary>
        [Column("led_ip")]
        public string LedIp { get; set; } = "";
        /// <summary>
        /// LED屏类型写死DT
        /// </summary>
        [Column("led_type")]
        public LedTypeEnum LedType { get; set; } = LedTypeEnum.DT;
        /// <summary>
        /// 显示屏默认显示（附加）
        /// 对应表字段：card_show
        /// </summary>
        [Column("card_show")]
        public string CardDefaultShow { get; set; } = "";
        /// <summary>
        /// 读卡器IP
        /// </summary>
        [Column("card_ip")]
        public string CardIp { get; set; } = "";
        /// <summary>
        /// 读卡器序列号
        /// </summary>
        [Column("card_sn")]
        public string CardSn { get; set; } = "";
        /// <summary>
        /// 一进显示
        /// 对应表字段：set_display
        /// </summary>
        [Column("set_display")]
        public string CardDisplay { get; set; } = "";
        /// <summary>
        /// 读卡器校验密码
        /// </summary>
        [Column("card_pass")]
        public string CardPass { get; set; } = "";
        /// <summary>
        /// 雷达序列号
        /// </summary>
        [Column("lindar_sn")]
        public string LindarSN { get; set; } = "";
        /// <summary>
        /// 雷达密钥
        /// </summary>
        [Column("lindar_key")]
        public string LindarKey { get; set; } = "";
        /// <summary>
        /// 固件序列号
        /// </summary>
        [Column("payment_sn")]
        public string PaymentSn { get; set; } = "";
        /// <summary>
        /// 固件密钥
        /// </summary>
        [Column("payment_pass")]
        public string PaymentPass { get; set; } = "";
        #endregion
    }
}
