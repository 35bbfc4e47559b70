using CarParking.Comm.Extension;
using CarParking.DAL.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 停车场人数统计记录实体类
    /// 对应数据库表：pelriro_park_areard（人数统计表）
    /// </summary>
    public class ParkingAreaRecord : BaseEntity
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
        public int CarNoColor { get; set; }

        /// <summary>
        /// 监测卡号（0=临时车）
        /// </summary>
        [Column("card_no")]
        public int CardNo { get; set; }

        /// <summary>
        /// 车牌类型（其他/小车/大车）
        /// </summary>
        [Column("car_type")]
        public int CarNoType { get; set; }

        /// <summary>
        /// 总车位变化数（入场减少/出场增加）
        /// </summary>
        [Column("cp_changed")]
        public int CpChanged { get; set; }

        /// <summary>
        /// 是否入场（1入场/2出场）
        /// </summary>
        [Column("is_in")]
        public int IsIn { get; set; }

        /// <summary>
        /// 记录状态（1正常/2异常）
        /// </summary>
        [Column("rec_status")]
        public int RecStatus { get; set; }

        /// <summary>
        /// 入场方式（0自动/1手动/3包月）
        /// </summary>
        [Column("tran_type")]
        public TranTypeEnum TranType { get; set; }

        /// <summary>
        /// 车道ID
        /// </summary>
        [Column("way_id")]
        public int WayId { get; set; }

        /// <summary>
        /// 车牌号
        /// </summary>
        [Column("car_no")]
        public string CarNo { get; set; } = "";

        /// <summary>
        /// 图片
        /// </summary>
        [Column("img")]
        public string Img { get; set; } = "";

        /// <summary>
        /// 操作员ID/修改人员ID
        /// </summary>
        [Column("operator_id")]
        public string OperatorId { get; set; } = "";

        /// <summary>
        /// 订单号（人数统计是停车记录的镜像数据，订单号一致可复用）
        /// </summary>
        [Column("order_id")]
        public string OrderId { get; set; } = "";

        /// <summary>
        /// 备注
        /// </summary>
        [Column("remark")]
        public string Remark { get; set; } = "";

        /// <summary>
        /// 流水时间
        /// 对应表字段：tran_time
        /// </summary>
        [Column("tran_time")]
        public long TranTime { get; set; } = System.DateTime.MinValue.ToUnixTimeStamp();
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
