/*
 * Charges a fixed amount for each calendar date a stay touches, after a free period. GetMoney
 * returns 0 when today is paid; otherwise it adjusts the times, applies the free minutes and then
 * counts dates. ToText shows the free minutes and the daily amount.
 */
using System;
using System.Text;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 按实际天数，每天固额收费
    /// </summary>
    [Serializable]
    public class FeeByDayPaid
    {
        /// <summary>
        /// 免费分钟
        /// </summary>
        public double freeMinute { get; set; }
        /// <summary>
        /// 每天收费
        /// </summary>
        public decimal dayPaid { get; set; }



        public decimal GetMoney(DateTime startTime, DateTime endTime, bool IsTodayPaid, double DiscountHour)
        {
            if (startTime.ToString("yyyy-MM-dd") == "0001-01-01" && endTime.ToString("yyyy-MM-dd") == "0001-01-01")
            {
                throw new Exception(LocalizationHelper.GetString("KsOrJsTimeEmpty"));
            }

            // The paid state is checked before anything else, so no free-minute check or date
            // counting runs in that case.
            if (IsTodayPaid)
            {
                return 0;
            }
            else
            {
                // A midnight exit counts as the last second of the day before, so it adds no extra
                // date.
                if (endTime.Hour == 0 && endTime.Minute == 0 && endTime.Second == 0 && endTime.Millisecond == 0)
                {
                    endTime = endTime.AddSeconds(-1);
                }

                if (DiscountHour > 0)
                {
                    startTime = startTime.AddHours(DiscountHour);
                }

                TimeSpan span = endTime - startTime;

                // A start at exactly 00:00:01 skips the free-minute check.
                if (startTime.Hour == 0 && startTime.Minute == 0 && startTime.Second == 1 && startTime.Millisecond == 0)
                {
                    //表示取之前一个小时
                }
                else
                {
                    if (span.TotalMinutes < freeMinute)
                    {
                        return 0;
                    }
                }

                if (startTime.ToString("yyyy-MM-dd") == endTime.ToString("yyyy-MM-dd"))
                {
                    return dayPaid;
                }
                else
                {
                    // Counts dates from the start's date up to the day after the end's date,
                    // compared as yyyy-MM-dd values. For example, Mon 22:00 to Wed 01:00 spans 3
                    // dates, and a dayPaid of 7.5 gives Math.Floor(22.5) = 22.
                    string tmpStartTime = startTime.ToString("yyyy-MM-dd");
                    var span2 = endTime.AddDays(1).ToString("yyyy-MM-dd").ToDateTime() - tmpStartTime.ToDateTime();
                    return Math.Floor(Convert.ToDecimal(span2.TotalDays) * dayPaid);
                }
            }
        }


        public string ToText
        {
            get
            {
                string texts = LocalizationHelper.GetString("MianFei") + freeMinute.ToString("N0") + LocalizationHelper.GetString("FzMeiTianShouFei") + dayPaid.ToString("0.00") + CurrencyHelper.GetCurrencyDisplay()+"";
                return texts;
            }
        }
    }
}
