/*
 * Hourly tariff. getMoney rounds the stay up to whole minutes and removes free minutes and
 * discount hours. It charges dayMoney per full 24 hours, prices the part-day remainder with
 * DayFee, then applies the mostMoney cap. DayFee either opens with the startMoney period or bills
 * only overHour steps, and the noneFirstHour argument and IsHaveNotStartMoney choose which. ToText
 * describes the prices and flags in localized text.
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
    public class FeeByHour
    {
        public double freeMinute { get; set; }
        public double startHour { get; set; }
        public decimal startMoney { get; set; }
        public double overHour { get; set; }
        public decimal overMoney { get; set; }
        public decimal dayMoney { get; set; }
        public decimal mostMoney { get; set; }

        /// <summary>
        /// 超時無免費開始時間
        /// </summary>
        public bool overNoHaveStart { get; set; }


        /// <summary>
        /// 是否含有未按整点计算金额计算项
        /// </summary>
        public bool IsHaveNotStartMoney { get; set; }


        /// <summary>
        /// 多次免费时段
        /// </summary>
        public bool isMulNoneFree { get; set; }


        /// <summary>
        /// 是否满24小时规则
        /// </summary>
        public bool IsOver24Free { get; set; }


        /// <summary>
        /// 超过24小时，是否按最高收费计算金额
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
                totalMinutes = totalMinutes - Math.Ceiling(60 * discountHour);
                if (totalMinutes <= 0)
                {
                    return 0;
                }
            }

            // A remainder of exactly 0 is charged for full days only, with no DayFee call: 2880
            // billable minutes with dayMoney 20 give 40.
            int days = Formatter.ToInt(Math.Floor(totalMinutes / (60 * 24)));
            double inDayMinutes = totalMinutes % (60 * 24);
            if (inDayMinutes == 0)
            {
                money = Formatter.ToDecimal(days) * dayMoney;
            }
            else if (noneFirstHour)
            {
                // noneFirstHour overrides the other settings: the remainder is billed in overHour
                // steps only, with no startMoney.
                money = days * dayMoney + DayFee(false, inDayMinutes);
            }
            else if (IsHaveNotStartMoney)
            {
                // With IsHaveNotStartMoney the start price is used only for stays under a day.
                // Example: startHour 2, startMoney 5, overHour 1, overMoney 2, dayMoney 20 and
                // 1620 minutes give 1 day plus ceil(180/60)×2 = 26.
                money = days * dayMoney + DayFee(days == 0, inDayMinutes);
            }
            else
            {
                // Otherwise every remainder, even after full days, opens with startMoney: the same
                // 1620 minutes give 20 + 5 + ceil(60/60)×2 = 27.
                money = days * dayMoney + DayFee(true, inDayMinutes);
            }

            // mostMoney caps the total; 0 or less disables the cap.
            if (money > mostMoney && mostMoney > 0)
            {
                money = mostMoney;
            }
            return money;
        }
        /// <summary>
        /// blFirstDay true: startMoney covers up to startHour hours (inclusive, so exactly 120
        /// minutes with startHour 2 is still startMoney), and each started overHour period beyond
        /// adds overMoney. False: every started overHour period costs overMoney. Both are capped
        /// when dayMoney is positive. With overHour 0 the first branch gives startMoney and the
        /// second gives 0.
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
                        // 200 minutes with the numbers above: 80 minutes over, 80/60 rounds up to
                        // 2 periods, 5 + 2×2 = 9.
                        money = startMoney + (Formatter.ToDecimal(Math.Ceiling((decMinutes - startHour * 60) / (overHour * 60)))) * overMoney;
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
                    money = Formatter.ToDecimal(Math.Ceiling(decMinutes / (overHour * 60))) * overMoney;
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
                // startHour and freeMinute go through N0, so fractional values are rounded for
                // display, while overHour prints in full.
                string text = LocalizationHelper.GetString("MianShou") + freeMinute.ToString("N0")

                    + LocalizationHelper.GetString("FenZhongShou") + startHour.ToString("N0")
                              + LocalizationHelper.GetString("XiaoShi-ShouFei") + startMoney.ToString()
                              + CurrencyHelper.GetFeeRuleText ("Yuan-MeiChao")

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
                // Exactly one of two sentences is always added, chosen by IsHaveNotStartMoney.
                if (IsHaveNotStartMoney)
                {
                    text += "，" + LocalizationHelper.GetString("Cg24XsBjsSxsSf");
                }
                else
                {
                    text +="，"+ LocalizationHelper.GetString("Cg24XsJsSxsSf");
                }

                if (isMulNoneFree)
                {
                    text += "，"+LocalizationHelper.GetString("JDTSCJCYMianFeiShiDuan")+"。";
                }

                if (IsOver24Free)
                {
                    text += "，" + LocalizationHelper.GetString("Dd24XsZgSfbzDtZcCrMsTcf");
                }
                return text;
            }
        }

    }
}
