/*
 * Prices a stay as a first-day charge plus an extra charge for each later day, with a free period
 * and an already-paid state. GetMoney rejects unset times, pulls a midnight exit back one second,
 * shifts the start by the discount and returns 0 inside the free minutes. It then picks a case
 * from whether today is paid, whether start and end share a day, and whether the stay is under a
 * day. Longer stays are counted from whole days between the times or from the time24Hour point.
 * ToText renders the rule as localized text.
 */
using System;
using System.Text;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 当天多少，之后固额加几次收费
    /// </summary>
    [Serializable]
    public class FeeByDayAddition
    {
        /// <summary>
        /// 免费分钟
        /// </summary>
        public double freeMinute { get; set; }
        /// <summary>
        /// 每天收费
        /// </summary>
        public decimal dayMoney { get; set; }
        /// <summary>
        /// 之后每次加收
        /// </summary>
        public decimal additionMoney { get; set; }
        /// <summary>
        /// 多次计费
        /// </summary>
        public bool IsMultiple { get; set; }

        public decimal GetMoney(DateTime startTime, DateTime endTime, bool IsTodayPaid, double DiscountHour, DateTime time24Hour)
        {
            if (startTime.ToString("yyyy-MM-dd") == "0001-01-01" && endTime.ToString("yyyy-MM-dd") == "0001-01-01")
            {
                throw new Exception(LocalizationHelper.GetString("KsOrJsTimeEmpty"));
            }
            // Compares the calendar dates, and is taken before the midnight and discount
            // adjustments below.
            bool isSameDay = startTime.Date == endTime.Date;

            // An exit at exactly midnight counts as 23:59:59 of the day before, for both the span
            // and the clock-time comparisons.
            if (endTime.Hour == 0 && endTime.Minute == 0 && endTime.Second == 0 && endTime.Millisecond == 0)
            {
                endTime = endTime.AddSeconds(-1);
            }
            if (DiscountHour > 0)
            {
                startTime = startTime.AddHours(DiscountHour);
            }

            TimeSpan span = endTime - startTime;
            // The free period is checked first, so a short stay is free even when today is unpaid.
            if (span.TotalMinutes < freeMinute)
            {
                return 0;
            }
            else if (IsTodayPaid)
            {
                // Already paid: nothing more on the same day, and a single additionMoney once the
                // stay crosses into another day.
                if (isSameDay)
                {
                    return 0;
                }
                else
                {
                    return additionMoney;
                }
            }
            else
            {
                if (isSameDay)
                {
                    return dayMoney;
                }
                else
                {
                    decimal resultMoney = 0;

                    // A cross-day stay of at most 24 hours, such as 22:00 to 08:00 with dayMoney
                    // 20 and additionMoney 5, costs 25.
                    if (span.TotalDays <= 1)
                    {
                        resultMoney = dayMoney + additionMoney;
                    }
                    else
                    {
                        bool IsMore = false;
                        // Both times are moved onto today's date so that only their clock times
                        // are compared; IsMore means the exit clock time is later than the entry
                        // clock time.
                        DateTime MyEndTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, endTime.Hour, endTime.Minute, endTime.Second, endTime.Millisecond);
                        DateTime MyStartTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, startTime.Hour, startTime.Minute, startTime.Second, startTime.Millisecond);
                        if (MyEndTime > MyStartTime)
                        {
                            IsMore = true;
                        }

                        if (IsMore)
                        {
                            if (time24Hour == DateExtensions.DefaultDate)
                            {
                                // Example: Mon 08:00 to Wed 10:00 gives span.Days 2, so the charge
                                // is (20 + 5) * 2 + 20 = 70.
                                resultMoney = (dayMoney + additionMoney) * span.Days;
                                resultMoney += dayMoney;
                            }
                            else
                            {
                                // With a time24Hour point, the count starts from one
                                // additionMoney. It adds dayMoney when that point has the exit's
                                // date, and otherwise adds whole days from that point to the
                                // exit.
                                resultMoney = additionMoney;
                                if (time24Hour.Date == endTime.Date)
                                {
                                    resultMoney += dayMoney;
                                }
                                else
                                {
                                    if (IsMore)
                                    {
                                        resultMoney += (dayMoney + additionMoney) * (endTime - time24Hour).Days;
                                        resultMoney += dayMoney;
                                    }
                                    else
                                    {
                                        resultMoney += (dayMoney + additionMoney) * ((endTime - time24Hour).Days + 1);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (time24Hour == DateExtensions.DefaultDate)
                            {
                                // Example: Mon 10:00 to Wed 08:00 gives span.Days 1 with the exit
                                // clock time before the entry, so the charge is (20 + 5) * 2 = 50.
                                resultMoney = (dayMoney + additionMoney) * (span.Days + 1);
                            }
                            else
                            {
                                resultMoney = additionMoney;
                                resultMoney += (dayMoney + additionMoney) * ((endTime - time24Hour).Days + 1);
                            }
                        }
                    }
                    return resultMoney;
                }
            }

        }

        /// <summary>
        /// IsMultiple only picks the closing text; GetMoney never reads it.
        /// </summary>
        public string ToText
        {
            get
            {
                string texts = LocalizationHelper.GetString("MianFei") + freeMinute.ToString("N0") + LocalizationHelper.GetString("FenZhong24XsShouFei") + dayMoney.ToString("0.00") + CurrencyHelper.GetFeeRuleText("YuanGyJiaShou") + additionMoney.ToString("0.00") + CurrencyHelper.GetFeeRuleText("YuanTzwJiaShouJiCi");
                if (IsMultiple)
                {
                    texts = texts + "，"+ LocalizationHelper.GetString("YiTianDCJCSQYCFY") +"。";
                }
                else
                {
                    texts += "。";
                }
                return texts;
            }
        }
    }
}
