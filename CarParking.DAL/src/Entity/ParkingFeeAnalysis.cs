using System;
using CarParking.Comm.Extension;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 停车费用分析详情实体类
    /// 对应数据库表：pelriro_park_fee_analysis（停车费用分析详情表）
    /// </summary>
    public class ParkingFeeAnalysis
    {
        /// <summary>
        /// 主键ID（特色：对应SQLite的aysn_id，自增）
        /// </summary>
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 停车总费用
        /// 对应表字段：total_fee
        /// </summary>
        [Column("total_fee")]
        public decimal TotalFee { get; set; }

        /// <summary>
        /// 停车费
        /// 对应表字段：parking_fee
        /// </summary>
        [Column("parking_fee")]
        public decimal ParkingFee { get; set; }
        /// <summary>
        /// 统计日期
        /// 对应表字段：update_date
        /// </summary>
        [Column("update_date")]
        public long UpdateDate { get; set; }
        /// <summary>
        /// 订单号
        /// 对应表字段：order_id
        /// </summary>
        [Column("order_id")]
        public string OrderId { get; set; } = "";

        /// <summary>
        /// 车牌号
        /// </summary>
        [Column("car_no")]
        public string CarNo { get; set; } = "";

        /// <summary>
        /// 开始停车时间
        /// </summary>
        [Column("start_time")]
        public DateTime StartTime { get; set; } = DateExtensions.DefaultDate;

        /// <summary>
        /// 结束停车时间
        /// </summary>
        [Column("end_time")]
        public DateTime EndTime { get; set; } = DateExtensions.DefaultDate;

        /// <summary>
        /// 统计开始时间（1小时以内费用）
        /// </summary>
        [Column("time1")]
        public DateTime Time1 { get; set; } = DateExtensions.DefaultDate;

        /// <summary>
        /// 统计结束时间（1-2小时费用）
        /// </summary>
        [Column("time2")]
        public DateTime Time2 { get; set; } = DateExtensions.DefaultDate;

        /// <summary>
        /// 备注
        /// </summary>
        [Column("remark")]
        public string Remark { get; set; } = "";
    }
}
