/*
 * Stored holiday or calendar range, with dates kept as Unix timestamps. StartDate defaults to the
 * moment of construction and EndDate to the timestamp of DateTime.MaxValue, so a new range is
 * open-ended until an end is set. IsHoliday is an int flag, not a bool.
 */
using System;
using CarParking.Comm.Extension;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 日历定义表
    /// </summary>
    public class Calendar: BaseEntity
    {
        /// <summary>
        /// 记录序号，自增字段
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.Column("aysn_id")]
        [Key()]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }


        /// <summary>
        /// 节假日名称
        /// </summary>
        [Column("calendar_name")]
        public string CalendarName { get; set; } = "";

        /// <summary>
        /// 开始日期
        /// </summary>
        [Column("start_date")]
        public long StartDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 结束日期
        /// </summary>
        [Column("end_date")]
        public long EndDate { get; set; } = DateTime.MaxValue.ToUnixTimeStamp();

        /// <summary>
        /// 是否假日
        /// </summary>
        [Column("is_holiday")]
        public int IsHoliday { get; set; }

        /// <summary>
        /// The property is named CreateDate but maps to the parking_date column, so queries on that
        /// column go through CreateDate. It defaults to the construction time.
        /// </summary>
        [Column("parking_date")]
        public long CreateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();
    }
}
