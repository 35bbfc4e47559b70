/*
 * Hourly tariff with the same arithmetic as FeeByHour. Free minutes and discount hours come off a
 * rounded-up stay, each full 24-hour block costs dayMoney, DayFee prices the rest and mostMoney
 * caps the total. It has no IsOver24Free flag, and its ToText appends sentences only for
 * overNoHaveStart, IsHaveNotStartMoney and isMulNoneFree.
 */
using System;
using System.Text;
using CarParking.Comm.Helper;

namespace CarParking.DAL
{
    /// <summary>
    /// 按小时收费
    /// </summary>
    [Serializable]
    public class FeeByHour24NotIncludedFree
    {
        public bool overNoHaveStart { get; set; }
        /// <summary>
        /// 多次免费时段
        /// </summary>
        public bool isMulNoneFree { get; set; }

        public double freeMinute { get; set; }
        public double startHour { get; set; }
        public decimal startMoney { get; set; }
        public double overHour { get; set; }
        public decimal overMoney { get; set; }
        public decimal dayMoney { get; set; }
        public decimal mostMoney { get; set; }

        /// <summary>
        /// 是否含有未按整点计算金额计算项
        /// </summary>
        public bool IsHaveNotStartMoney { get; set; }

        /// <summary>
        /// 当超过24小时时，收取方式
        /// </summary>
        public bool Is24HoureMostDayMoney { get; set; }

        public decimal getMoney(DateTime startTime, DateTime endTime, bool IsTodayEnter, double discountHour, double freeMinutes, bool noneFirstHour)
        {
            decimal money = 0;
            if (startTime.ToString("yyyy-MM-dd") == "0001-01-01" && endTime.ToString("yyyy-MM-dd") == "0001-01-01")
            {
                throw new Exception(LocalizationHelper.GetString("KsOrJsTimeEmpty"));
            }
            if (startTime == endTime)
            {
                return 0;
            }

            TimeSpan ts = endTime - startTime;
            // Ceiling makes 10 min 1 s count as 11 minutes; the free-minute test then uses <=, so
            // a 30-minute free time covers a stay of up to exactly 30 rounded minutes.
            double totalMinutes = Math.Ceiling(ts.TotalMinutes);
            if (freeMinutes > 0)
            {
                if (totalMinutes <= freeMinutes)
                {
                    return 0;
                }
                else
                {
                    totalMinutes = totalMinutes - freeMinutes;
                }
            }
            if (discountHour > 0)
            {
                // Discount applies after free minutes: 75 rounded minutes, 15 free and 1 discount
                // hour leave 0, which returns 0.
                totalMinutes = totalMinutes - Math.Ceiling(60 * discountHour);
                if (totalMinutes <= 0)
                {
                    return 0;
                }
            }
            // Split into full days and leftover minutes, e.g. 1500 minutes give days 1 and
            // inDayMinutes 60.
            int days = Formatter.ToInt(Math.Floor(totalMinutes / (60 * 24)));
            double inDayMinutes = totalMinutes % (60 * 24);
            if (inDayMinutes == 0)
            {
                money = Formatter.ToDecimal(days) * dayMoney;
            }
            else if (noneFirstHour)
            {
                // noneFirstHour: the remainder is billed purely in overHour steps, whatever the
                // other settings.
                money = days * dayMoney + DayFee(false, inDayMinutes);
            }
            else if (IsHaveNotStartMoney)
            {
                // IsHaveNotStartMoney: the start price applies only while days is 0; a longer stay
                // bills its remainder in steps.
                money = days * dayMoney + DayFee(days == 0, inDayMinutes);
            }
            else
            {
                // Default: the remainder always opens with startMoney, even after full days.
                money = days * dayMoney + DayFee(true, inDayMinutes);
            }

            if (money > mostMoney && mostMoney > 0)
            {
                money = mostMoney;
            }
            return money;
        }
        /// <summary>
        /// Example: startHour 1, startMoney 4, overHour 0.5, overMoney 1, dayMoney 15. First day,
        /// 100 minutes: 40 over, 40/30 rounds up to 2, so 4 + 2 = 6. Not first day, 100 minutes:
        /// 100/30 rounds up to 4, giving 4. Each branch is capped at a positive dayMoney.
        /// </summary>
        public decimal DayFee(bool blFirstDay, double decMinutes)
        {
            decimal money = 0;
            if (blFirstDay == true)
            {
                if (decMinutes <= startHour * 60)
                {
                    money = startMoney;
                }
                else
                {
                    if (overHour > 0)
                    {
                        money = startMoney + System.Convert.ToDecimal(Math.Ceiling((decMinutes - startHour * 60) / (overHour * 60))) * overMoney;
                    }
                    else
                    {
                        money = startMoney;
                    }
                    if (money > dayMoney && dayMoney > 0)
                    {
                        money = dayMoney;
                    }
                }
            }
            else
            {
                if (overHour > 0)
                {
                    money = System.Convert.ToDecimal(Math.Ceiling(decMinutes / (overHour * 60))) * overMoney;
                }
                if (money > dayMoney && dayMoney > 0)
                {
                    money = dayMoney;
                }
            }
            return money;
        }

        public string ToText
        {
            get {
                // Builds one sentence from the free time, start period, step price, day cap and
                // overall cap, then appends flag sentences separated by full-width commas.
                string text = LocalizationHelper.GetString("MianShou") + freeMinute.ToString("N0")

                              + LocalizationHelper.GetString("FenZhongShou") + startHour.ToString("N0")
                              + LocalizationHelper.GetString("XiaoShi-ShouFei") + startMoney.ToString()
                              + CurrencyHelper.GetFeeRuleText("Yuan-MeiChao")

                              + overHour.ToString()
                              + LocalizationHelper.GetString("XiaoShiShouFei") + overMoney.ToString()
                              + CurrencyHelper.GetFeeRuleText("Yuan-Mei24XsShouFei")

                              + dayMoney.ToString()
                              + CurrencyHelper.GetFeeRuleText("Yuan-ZuiGaoShouFei") + mostMoney.ToString()
                              + CurrencyHelper.GetCurrencyDisplay();
                if (overNoHaveStart)
                {
                    text += "，" + LocalizationHelper.GetString("CgMfsjmyMfsj");
                }
                // One of two sentences is always appended, chosen by IsHaveNotStartMoney.
                if (IsHaveNotStartMoney)
                {
                    text += "，" + LocalizationHelper.GetString("Cg24XsBjsSxsSf");
                }
                else
                {
                    text += "，" + LocalizationHelper.GetString("Cg24XsJsSxsSf");
                }

                if (isMulNoneFree)
                {
                    text += "，" + LocalizationHelper.GetString("JDTSCJCYMianFeiShiDuan") + "。";
                }
                return text;
            }
        }
    }
}
