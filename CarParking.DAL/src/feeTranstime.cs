/*
 * Describes one daily time band for the multi-period rule, with first-period and per-interval
 * prices, a band cap and a merge flag, and renders it as a sentence; it holds no pricing logic of
 * its own.
 */
using System;
using CarParking.Comm.Helper;

namespace CarParking.DAL
{
    /// <summary>
    /// 多时段生成时段参数对象 2015-12-17
    /// </summary>
    [Serializable]
    public class feeTranstime
    {
        /// <summary>
        /// 开始小时
        /// </summary>
        public int starHour { get; set; }
        /// <summary>
        /// 开始分钟
        /// </summary>
        public int starMinute { get; set; }
        /// <summary>
        /// 结束小时
        /// </summary>
        public int endHour { get; set; }
        /// <summary>
        /// 结束分钟
        /// </summary>
        public int endMinute { get; set; }
        /// <summary>
        /// 首时段分钟
        /// </summary>
        public double fristMinute { get; set; }
        /// <summary>
        /// 首时段价格
        /// </summary>
        public decimal fristMoney { get; set; }
        /// <summary>
        /// 超时段分钟
        /// </summary>
        public double overMinute { get; set; }
        /// <summary>
        /// 超时段价格
        /// </summary>
        public decimal overMoney { get; set; }
        /// <summary>
        /// 时段收费上限
        /// </summary>
        public decimal timeLimit { get; set; }
        /// <summary>
        /// 时段收费是否合段？true时段内合段
        /// </summary>
        public bool IsMultiple { get; set; }

        /// <summary>
        /// Most recent band start at or before now, today or yesterday. Hour and minute are clamped
        /// to 23 and 59, and the clamped values are written back.
        /// </summary>
        public DateTime g_StartTime
        {
            get
            {
                starHour = starHour > 23 ? 23 : starHour;
                starMinute = starMinute > 59 ? 59 : starMinute;
                DateTime start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, starHour, starMinute, 0);
                if (start > DateTime.Now)
                    start = start.AddDays(-1);
                return start;
            }
        }

        /// <summary>
        /// End on the same date as g_StartTime, pushed to the next day when it is earlier than the
        /// start, so an overnight band reads as one continuous window.
        /// </summary>
        public DateTime g_EndTime
        {
            get
            {
                var start = g_StartTime;
                endHour = endHour > 23 ? 23 : endHour;
                endMinute = endMinute > 59 ? 59 : endMinute;
                DateTime end = new DateTime(start.Year, start.Month, start.Day, endHour, endMinute, 0);
                if (start > end)
                    end = end.AddDays(1);
                return end;
            }
        }

        /// <summary>
        /// Unlike FeeTimeTrans.ToText, the wording here is fixed Chinese text and only the currency
        /// symbol is looked up. Values print with N0, so minutes have no zero padding.
        /// </summary>
        public string ToText
        {
            get
            {
                string currencyText = CurrencyHelper.GetCurrencyDisplay();
                string result = starHour.ToString("N0") + ":" + starMinute.ToString("N0") + "~" + endHour.ToString("N0") + ":"
                    + endMinute.ToString("N0") + "首" + fristMinute.ToString("N0") + "分钟收费" + fristMoney.ToString() + currencyText + "，"
                    + "每超" + overMinute.ToString("N0") + "分钟收费" + overMoney.ToString() + currencyText + "，时段上限"
                    + timeLimit.ToString() + currencyText + "，";
                if (IsMultiple)
                    result += "时间段内只收取一次费用，";
                else
                    result += "每次停车都收取费用，";
                return result;
            }
        }
    }
}
