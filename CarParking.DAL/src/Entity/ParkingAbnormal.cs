using CarParking.Comm.Extension;
using CarParking.DAL.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 异常记录实体类
    /// 对应数据库表：pelriro_park_abnormal（异常记录表）
    /// </summary>
    public class ParkingAbnormal : BaseEntity
    {
        /// <summary>
        /// 主键ID（特色：对应SQLite的aysn_id，自增）
        /// </summary>
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 异常类型（1同进同出/2无牌车/3场内无此车）
        /// </summary>
        [Column("ab_type")]
        public AbnormalTypeEnum AbnormalType { get; set; }

        /// <summary>
        /// 车牌类型（其他，大车，小车）
        /// </summary>
        [Column("car_type")]
        public int CarType { get; set; }

        /// <summary>
        /// 车牌颜色（0蓝/1黄/2白/3黑）
        /// </summary>
        [Column("car_color")]
        public int CarColor { get; set; }

        /// <summary>
        /// 总车位变更（入场减少，出场增加）
        /// </summary>
        [Column("in_cp_changed")]
        public int InCpChanged { get; set; }

        /// <summary>
        /// 入场方式（0自动/1手动/3包月）
        /// </summary>
        [Column("in_type")]
        public TranTypeEnum InType { get; set; }

        /// <summary>
        /// 入口车道（入口出入口）
        /// </summary>
        [Column("in_way_id")]
        public int InWayId { get; set; }

        /// <summary>
        /// 记录状态（1正常/2异常）
        /// </summary>
        [Column("rec_status")]
        public int RecStatus { get; set; }

        /// <summary>
        /// 卡名称
        /// </summary>
        [Column("card_name")]
        public string CardName { get; set; } = "";

        /// <summary>
        /// 车牌号
        /// </summary>
        [Column("car_no")]
        public string CarNo { get; set; } = "";

        /// <summary>
        /// 入场图片URL
        /// </summary>
        [Column("in_img")]
        public string InImg { get; set; } = "";

        /// <summary>
        /// 入场时间
        /// 对应表字段：in_time
        /// </summary>
        [Column("in_time")]
        public long InTime { get; set; } = System.DateTime.MinValue.ToUnixTimeStamp();

        /// <summary>
        /// 订单号
        /// 对应表字段：order_id
        /// </summary>
        [Column("order_id")]
        public string OrderId { get; set; } = "";

        /// <summary>
        /// 备注
        /// </summary>
        [Column("remark")]
        public string Remark { get; set; } = "";

        /// <summary>
        /// 修改日期
        /// 对应表字段：update_dt
        /// </summary>
        [Column("update_dt")]
        public long UpdateDate { get; set; } = System.DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 修改人
        /// 对应表字段：update_user
        /// </summary>
        [Column("update_user")]
        public string UpdateUser { get; set; } = "";

    }
}
