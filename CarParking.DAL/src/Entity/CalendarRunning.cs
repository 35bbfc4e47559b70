/*
 * Calendar entry shaped for runtime checks. It uses DateTime and bool where the stored Calendar
 * uses Unix timestamps and an int flag, and it has no column or key attributes.
 */
using System;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 运行时使用
    /// </summary>
    public  class CalendarRunning
    {
        /// <summary>
        /// Spelled AysnID, matching the aysn_id key column of the stored records.
        /// </summary>
        public int AysnID { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public DateTime ParkingDate { get; set; }

        /// <summary>
        /// 是否假日
        /// </summary>
        public bool IsHoliday { get; set; }

        /// <summary>
        /// Plain flag that defaults to false.
        /// </summary>
        public bool IsCheck {
            get;
            set;
        }

        /// <summary>
        /// Defaults to DateTime.MinValue until it is set.
        /// </summary>
        public DateTime StartDate
        {
            get;
            set;
        }

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime EndDate
        {
            get;
            set;
        }
    }
}
