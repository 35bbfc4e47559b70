using CarParking.Comm.Extension;
using CarParking.DAL.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 欠费记录实体类
    /// 对应数据库表：pelriro_park_arrears（WPF原生有此表，WinForm复刻）
    /// </summary>
    public class ParkingArrears : BaseEntity
    {
        /// <summary>
        /// 主键ID（特色：对应SQLite的aysn_id，自增）
        /// </summary>
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 车牌颜色（0蓝/1黄/2白/3黑）
        /// </summary>
        [Column("car_color")]
        public int CarColor { get; set; }

        /// <summary>
        /// 监测卡号（0=临时车）
        /// </summary>
        [Column("card_no")]
        public int CardNo { get; set; }

        /// <summary>
        /// 车牌类型（0无类型/1小车/2大车）
        /// </summary>
        [Column("car_type")]
        public int CarType { get; set; }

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
        /// 出场方式（0自动/1手动/3包月）
        /// </summary>
        [Column("out_type")]
        public TranTypeEnum OutType { get; set; }

        /// <summary>
        /// 出口车道（出口车道）
        /// </summary>
        [Column("out_way_id")]
        public int OutWayId { get; set; }

        /// <summary>
        /// 计费金额
        /// </summary>
        [Column("amount_money")]
        public decimal AmountMoney { get; set; }

        /// <summary>
        /// 已缴金额
        /// </summary>
        [Column("paid_money")]
        public decimal PaidMoney { get; set; }

        /// <summary>
        /// 优惠金额（临时车多收钱给车主）
        /// </summary>
        [Column("discount_money")]
        public decimal DiscountMoney { get; set; }

        /// <summary>
        /// 欠费金额（计费金额-已缴金额）
        /// </summary>
        [Column("fee")]
        public decimal Fee { get; set; }

        /// <summary>
        /// 记录状态（1正常/2异常）
        /// </summary>
        [Column("rec_status")]
        public int RecStatus { get; set; }

        /// <summary>
        /// 支付时间
        /// 对应表字段：paid_time
        /// </summary>
        [Column("paid_time")]
        public long PaidTime { get; set; }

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
        /// 入场操作员ID
        /// 对应表字段：in_operator_id
        /// </summary>
        [Column("in_operator_id")]
        public string InOperatorId { get; set; } = "";

        /// <summary>
        /// 入场备注
        /// 对应表字段：in_remark
        /// </summary>
        [Column("in_remark")]
        public string InRemark { get; set; } = "";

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
        /// 出场图片URL
        /// </summary>
        [Column("out_img")]
        public string OutImg { get; set; } = "";

        /// <summary>
        /// 出场操作员ID
        /// 对应表字段：out_operator_id
        /// </summary>
        [Column("out_operator_id")]
        public string OutOperatorId { get; set; } = "";

        /// <summary>
        /// 出场备注
        /// 对应表字段：out_remark
        /// </summary>
        [Column("out_remark")]
        public string OutRemark { get; set; } = "";

        /// <summary>
        /// 出场时间
        /// 对应表字段：out_time
        /// </summary>
        [Column("out_time")]
        public long OutTime { get; set; } = System.DateTime.Now.ToUnixTimeStamp();
    }
}
