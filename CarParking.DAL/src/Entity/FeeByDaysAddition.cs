/*
 * Prices a stay as a first-day amount plus an extra amount for each later day, with free minutes
 * and an already-paid case; its GetMoney follows the same steps and cases as
 * FeeByDayAddition.GetMoney. Times on the default date throw, a midnight exit is pulled back one
 * second and the start shifts by the discount. Stays longer than a day are counted by whole days
 * from startTime or from the time24Hour point. ToText turns the amounts into localized rule text.
 */
using System;
using System.Text;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 当天多少，之后固定时间加几次收费
    /// </summary>
    [Serializable]
    public class FeeByDaysAddition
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

        public decimal GetMoney(DateTime startTime, DateTime endTime, bool IsTodayPaid, double DiscountHour,
            DateTime time24Hour)
        {
            if (startTime.ToString("yyyy-MM-dd") == "0001-01-01" && endTime.ToString("yyyy-MM-dd") == "0001-01-01")
            {
                throw new Exception(LocalizationHelper.GetString("KsOrJsTimeEmpty"));
            }
            // Compares calendar dates, taken before the midnight and discount changes.
            bool isSameDay = startTime.Date == endTime.Date;

            if (endTime.Hour == 0 && endTime.Minute == 0 && endTime.Second == 0 && endTime.Millisecond == 0)
            {
                endTime = endTime.AddSeconds(-1);
            }

            if (DiscountHour > 0)
            {
                startTime = startTime.AddHours(DiscountHour);
            }


            TimeSpan span = endTime - startTime;

            // The free minutes take priority over every other case, including an unpaid day.
            if (span.TotalMinutes < freeMinute)
            {
                return 0;
            }
            else if (IsTodayPaid)
            {
                // With today paid, the stay costs 0 on the same day, or one additionMoney after
                // crossing days, however many days pass.
                if (isSameDay)
                {
                    return 0;
                }
                else
                {
                    return additionMoney;
                }
            }
            else {
                // Unpaid and on the same day: one dayMoney, whatever the length beyond the free
                // minutes.
                if (isSameDay)
                {
                    return dayMoney;
                }
                else
                {
                    decimal resultMoney = 0;

                    // Up to 24 hours across midnight, such as 20:00 to 07:00 with dayMoney 30 and
                    // additionMoney 10, costs 40.
                    if (span.TotalDays <= 1)
                    {
                        resultMoney = dayMoney + additionMoney;
                    }
                    else
                    {
                        bool IsMore = false;//endTime是否大于开始时间
                        // Only clock times are compared, by placing both on today's date; a 10:00
                        // exit after a 09:00 entry sets IsMore.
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
                                // Example with no discount: Tue 09:00 to Fri 10:00 gives span.Days
                                // 3, so the charge is (30 + 10) * 3 + 30 = 150.
                                resultMoney = (dayMoney + additionMoney) * span.Days;
                                resultMoney += dayMoney;
                            }
                            else
                            {
                                // From the time24Hour point: one additionMoney, plus dayMoney if
                                // the point shares the exit's date, or else whole days from the
                                // point to the exit.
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
                            //比24小时取费时间小
                            if (time24Hour == DateExtensions.DefaultDate)
                            {
                                // Example: Tue 10:00 to Fri 09:00 gives span.Days 2, so the charge
                                // is (30 + 10) * 3 = 120.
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

        public string ToText
        {
            get
            {
                string texts = LocalizationHelper.GetString("MianFei") + freeMinute.ToString("N0") +
                               LocalizationHelper.GetString("FenZhong24XsShouFei") + dayMoney.ToString("0.00") +
                               CurrencyHelper.GetFeeRuleText("YuanGyJiaShou") + additionMoney.ToString("0.00") +
                               CurrencyHelper.GetFeeRuleText("YuanTzwJiaShouJiCi");
                // IsMultiple changes only this text; GetMoney does not use it.
                if (IsMultiple)
                {
                    texts = texts + "，" + LocalizationHelper.GetString("YiTianDCJCSQYCFY") + "。";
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
