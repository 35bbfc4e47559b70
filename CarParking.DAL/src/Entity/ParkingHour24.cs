using System;
using CarParking.Comm.Extension;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 24小时记录实体类
    /// 对应数据库表：pelriro_park_hour24（24小时记录表）
    /// </summary>
    public class ParkingHour24
    {
        /// <summary>
        /// 主键ID（特色：对应SQLite的aysn_id，自增）
        /// </summary>
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 已缴金额
        /// 对应表字段：total_paid_money
        /// </summary>
        [Column("total_paid_money")]
        public decimal TotalPaidMoney { get; set; }

        /// <summary>
        /// 车牌号
        /// 对应表字段：car_no
        /// </summary>
        [Column("car_no")]
        public string CarNo { get; set; } = "";

        /// <summary>
        /// 统计结束日期
        /// 对应表字段：end_date
        /// </summary>
        [Column("end_date")]
        public DateTime EndDate { get; set; } = DateExtensions.DefaultDate;
    }
}
