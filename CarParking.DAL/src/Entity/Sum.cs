using CarParking.Comm.Extension;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 出场统计表
    /// </summary>
    public class Sum : BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary>
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; } = 0;
        /// <summary>
        /// 入场车辆次数
        /// </summary>
        [Column("car_in_count")]
        public int CarInCount { get; set; } = 0;

        /// <summary>
        /// 出场车辆
        /// </summary>
        [Column("car_out_count")]
        public int CarOutCount { get; set; } = 0;

        /// <summary>
        /// 已缴费车辆
        /// </summary>
        [Column("car_paid_count")]
        public int CarPaidCount { get; set; } = 0;

        /// <summary>
        /// 应收
        /// </summary>
        [Column("need_pay")]
        public decimal NeedPay { get; set; } = 0;

        /// <summary>
        /// 折扣金额
        /// </summary>
        [Column("discount")]
        public decimal Discount { get; set; } = 0;

        /// <summary>
        /// 实收
        /// </summary>
        [Column("paid")]
        public decimal Paid { get; set; } = 0;

        /// <summary>
        /// 1小时包含车辆数
        /// </summary>
        [Column("time_1")]
        public int TimeIn1 { get; set; } = 0;

        /// <summary>
        /// 3小时包含车辆数
        /// </summary>
        [Column("time_3")   ]
        public int TimeIn3 { get; set; } = 0;

        /// <summary>
        /// 6小时包含车辆数
        /// </summary>
        [Column("time_6")]
        public int TimeIn6 { get; set; } = 0;

        /// <summary>
        /// 12小时包含车辆数
        /// </summary>
        [Column("time_12")]
        public int TimeIn12 { get; set; } = 0;

        /// <summary>
        /// 24小时包含车辆数
        /// </summary>
        [Column("time_24")]
        public int TimeIn24 { get; set; } = 0;

        /// <summary>
        /// 24小时以上包含车辆数
        /// </summary>
        [Column("time_up")]
        public int TimeInUp { get; set; } = 0;

        /// <summary>
        /// 现金
        /// </summary>
        [Column("cash")]
        public decimal Cash { get; set; } = 0;

        /// <summary>
        /// 储值卡
        /// </summary>
        [Column("chuzhika")]
        public decimal Chuzhika { get; set; } = 0;

        /// <summary>
        /// 电子缴费
        /// </summary>
        [Column("epay")]
        public decimal Epay { get; set; } = 0;

        /// <summary>
        /// 月租卡
        /// </summary>
        [Column("yueka")]
        public decimal Yueka { get; set; } = 0;

        /// <summary>
        /// 储值
        /// </summary>
        [Column("chuzhi")]
        public decimal Chuzhi { get; set; } = 0;

        /// <summary>
        /// 临时用户
        /// </summary>
        [Column("car_temp")]
        public int CarByTemp { get; set; } = 0;

        /// <summary>
        /// 月租户
        /// </summary>
        [Column("car_month")]
        public int CarByMonth { get; set; } = 0;

        /// <summary>
        /// 储值车辆
        /// </summary>
        [Column("car_store")]
        public int CarByStore { get; set; } = 0;

        /// <summary>
        /// 免费车辆
        /// </summary>
        [Column("car_free")]
        public int CarByFree { get; set; } = 0;

        /// <summary>
        /// 日期
        /// </summary>
        [Column("dt")]
        public DateTime Dt { get; set; } = DateTime.MinValue;
    }
}
