/*
 * A summary row with day and month labels added for display; the day label comes from an explicit
 * value or from Dt.
 */
namespace CarParking.DAL.Model
{
    using System;
    using CarParking.DAL.Entity;
    using CarParking.Comm.Extension;

    /// <summary>
    /// 汇总表模型
    /// </summary>
    public class SumModel :Sum
    {
        /// <summary>
        /// A value set through DtDay takes priority over the date taken from Dt.
        /// </summary>
        private string dtDay;

        public string DtDay {
            get {
                if (!string.IsNullOrEmpty(this.dtDay))
                {
                    return this.dtDay;
                }

                // A default Dt (DateTime.MinValue) gives an empty label rather than "0001-01-01".
                if (this.Dt.Date > DateTime.MinValue.Date)
                {
                    return this.Dt.Date.ToString("yyyy-MM-dd");
                }

                return string.Empty;
            }
            set => this.dtDay = value;
        }

        /// <summary>
        /// 月统计数据
        /// </summary>
        public string DtMonth { get; set; } = "";
}
}
