/*
 * Works out a custom hour-by-hour tariff. getMoney rounds the stay up to whole minutes and takes
 * off free minutes, then discount hours. It charges dayMoney for each full 24 hours and one of the
 * hour-bracket prices fee0 to fee23 for the part-day remainder, then caps the total at mostMoney.
 * ToText builds a localized description from the same prices plus the three option flags. Nothing
 * is kept between calls, so one configured object can price any number of stays.
 */
using System;
using System.Text;
using System.Text.Json.Serialization;
using CarParking.Comm.Helper;

namespace CarParking.DAL
{
    /// <summary>
    /// 自定义收费
    /// </summary>
    [Serializable]
    public class FeeByDefined
    {
        /// <summary>
        /// fee0 to fee23 are whole-bracket prices, not per-hour rates: feeN is the charge for a
        /// part-day remainder longer than N hours and up to N+1 hours, so a remainder of 2 h 15 min
        /// is charged fee2 alone, not fee0 + fee1 + fee2.
        /// </summary>
        public decimal fee0 { get; set; }
        public decimal fee1 { get; set; }
        public decimal fee2 { get; set; }
        public decimal fee3 { get; set; }
        public decimal fee4 { get; set; }
        public decimal fee5 { get; set; }
        public decimal fee6 { get; set; }
        public decimal fee7 { get; set; }
        public decimal fee8 { get; set; }
        public decimal fee9 { get; set; }
        public decimal fee10 { get; set; }
        public decimal fee11 { get; set; }
        public decimal fee12 { get; set; }
        public decimal fee13 { get; set; }
        public decimal fee14 { get; set; }
        public decimal fee15 { get; set; }
        public decimal fee16 { get; set; }
        public decimal fee17 { get; set; }
        public decimal fee18 { get; set; }
        public decimal fee19 { get; set; }
        public decimal fee20 { get; set; }
        public decimal fee21 { get; set; }
        public decimal fee22 { get; set; }
        public decimal fee23 { get; set; }
        /// <summary>
        /// Shown by ToText; getMoney takes its free minutes from its freeMinutes argument.
        /// </summary>
        public double freeMinute { get; set; }


        /// <summary>
        /// Charged once per full 24 hours of billable time, and also the ceiling for the part-day
        /// bracket price; 0 turns that ceiling off.
        /// </summary>
        public decimal dayMoney { get; set; }
        /// <summary>
        /// Cap on the whole result of getMoney, across all days; 0 or less means no cap.
        /// </summary>
        public decimal mostMoney { get; set; }

        /// <summary>
        /// 多次免费时段
        /// </summary>
        public bool isMulNoneFree { get; set; }

        /// <summary>
        /// 超時無免費開始時間
        /// </summary>
        public bool overNoHaveStart { get; set; }


        /// <summary>
        /// 是否满24小时规则
        /// </summary>
        public bool IsOver24Free { get; set; }


        /// <summary>
        /// Returns 0 for a zero-length stay, a stay within the free minutes, or a stay the discount
        /// hours fully cover; otherwise the bracket price plus the full-day charges.
        /// </summary>
        public decimal getMoney(DateTime startTime, DateTime endTime,bool isTodayEnter, double discountHour, double freeMinutes)
        {
            // Throws only when both times carry the default date (year 1, first of January),
            // meaning neither was set; a single unset time passes through.
            if (startTime.ToString("yyyy-MM-dd") == "0001-01-01" && endTime.ToString("yyyy-MM-dd") == "0001-01-01")
            {
                throw new Exception(LocalizationHelper.GetString("CanShuBuNengWeiKong"));
            }
            if (startTime == endTime)
            {
                return 0;
            }

            TimeSpan ts = endTime - startTime;
            // Partial minutes count as whole ones: 90.2 minutes becomes 91, and the free-minute
            // and bracket tests below work on that rounded figure.
            double minutes = Math.Ceiling(ts.TotalMinutes);
            if (freeMinutes > 0)
            {
                // The test is inclusive, so a stay exactly equal to the free time costs nothing;
                // longer stays have the free minutes taken off the billable total rather than
                // being billed in full.
                if (minutes <= freeMinutes)
                {
                    return 0;
                }
                else
                {
                    minutes = minutes - freeMinutes;
                }
            }
            if (discountHour > 0)
            {
                // Discount hours become whole minutes rounded up, so 0.25 h takes off 15 minutes
                // and 1.01 h takes off 61; this runs after free minutes are removed.
                minutes = minutes - Math.Ceiling(60 * discountHour);
                if (minutes <= 0)
                {
                    return 0;
                }
            }
            // Full 24-hour blocks: 1500 billable minutes give 1 day and leave a 60-minute
            // remainder for the bracket lookup.
            double days = Math.Floor(minutes / (60 * 24));
            decimal inDaymoney = 0;
            // Maps the remainder to a bracket index by rounding up to whole hours and subtracting
            // one: 60 minutes gives 0 (fee0), 61 gives 1 (fee1), 135 gives 2 (fee2). A remainder
            // of exactly 0 gives -1, which matches no case, so a stay of whole days is charged
            // only days times dayMoney.
            switch (Convert.ToInt32(Math.Ceiling(minutes % (60 * 24) / 60)) - 1)
            {
                case 0: inDaymoney = fee0; break;
                case 1: inDaymoney = fee1; break;
                case 2: inDaymoney = fee2; break;
                case 3: inDaymoney = fee3; break;
                case 4: inDaymoney = fee4; break;
                case 5: inDaymoney = fee5; break;
                case 6: inDaymoney = fee6; break;
                case 7: inDaymoney = fee7; break;
                case 8: inDaymoney = fee8; break;
                case 9: inDaymoney = fee9; break;
                case 10: inDaymoney = fee10; break;
                case 11: inDaymoney = fee11; break;
                case 12: inDaymoney = fee12; break;
                case 13: inDaymoney = fee13; break;
                case 14: inDaymoney = fee14; break;
                case 15: inDaymoney = fee15; break;
                case 16: inDaymoney = fee16; break;
                case 17: inDaymoney = fee17; break;
                case 18: inDaymoney = fee18; break;
                case 19: inDaymoney = fee19; break;
                case 20: inDaymoney = fee20; break;
                case 21: inDaymoney = fee21; break;
                case 22: inDaymoney = fee22; break;
                case 23: inDaymoney = fee23; break;
            }
            if (inDaymoney > dayMoney && dayMoney > 0)
            {
                inDaymoney = dayMoney;
            }
            // Example: dayMoney 30, fee0 5 and 1500 billable minutes give 1 day plus fee0, so 35
            // before the overall cap.
            decimal money = inDaymoney + Formatter.ToDecimal(days) * dayMoney;
            if (money > mostMoney && mostMoney > 0)
            {
                money = mostMoney;
            }
            return money;
        }

        public string ToText
        {
            get {
                // Order is free minutes, the 24 brackets in sequence, then day cap and overall
                // cap, each price followed by the currency label from CurrencyHelper; freeMinute
                // uses N0, so fractional minutes are rounded for display.
                string text = LocalizationHelper.GetString("MianShou") + freeMinute.ToString("N0") + LocalizationHelper.GetString("FenZhong")
                               
                              + "0~1" + LocalizationHelper.GetString("XiaoShiShouFei") + fee0.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "1~2" + LocalizationHelper.GetString("XiaoShiShouFei") + fee1.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "2~3" + LocalizationHelper.GetString("XiaoShiShouFei") + fee2.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "3~4" + LocalizationHelper.GetString("XiaoShiShouFei") + fee3.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "4~5" + LocalizationHelper.GetString("XiaoShiShouFei") + fee4.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "5~6" + LocalizationHelper.GetString("XiaoShiShouFei") + fee5.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "6~7" + LocalizationHelper.GetString("XiaoShiShouFei") + fee6.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "7~8" + LocalizationHelper.GetString("XiaoShiShouFei") + fee7.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "8~9" + LocalizationHelper.GetString("XiaoShiShouFei") + fee8.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "9~10" + LocalizationHelper.GetString("XiaoShiShouFei") + fee9.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "10~11" + LocalizationHelper.GetString("XiaoShiShouFei") + fee10.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "11~12" + LocalizationHelper.GetString("XiaoShiShouFei") + fee11.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "12~13" + LocalizationHelper.GetString("XiaoShiShouFei") + fee12.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "13~14" + LocalizationHelper.GetString("XiaoShiShouFei") + fee13.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "14~15" + LocalizationHelper.GetString("XiaoShiShouFei") + fee14.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "15~16" + LocalizationHelper.GetString("XiaoShiShouFei") + fee15.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "16~17" + LocalizationHelper.GetString("XiaoShiShouFei") + fee16.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "17~18" + LocalizationHelper.GetString("XiaoShiShouFei") + fee17.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "18~19" + LocalizationHelper.GetString("XiaoShiShouFei") + fee18.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "19~20" + LocalizationHelper.GetString("XiaoShiShouFei") + fee19.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "20~21" + LocalizationHelper.GetString("XiaoShiShouFei") + fee20.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "21~22" + LocalizationHelper.GetString("XiaoShiShouFei") + fee21.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "22~23" + LocalizationHelper.GetString("XiaoShiShouFei") + fee22.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "23~24" + LocalizationHelper.GetString("XiaoShiShouFei") + fee23.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + "，" + LocalizationHelper.GetString("MeiTianShouFeiSx") + dayMoney.ToString() + CurrencyHelper.GetFeeRuleText("YuanZgsfsx") + mostMoney.ToString() + CurrencyHelper.GetCurrencyDisplay()+"。";


                // Each set flag appends one localized sentence, always in this fixed order.
                if (isMulNoneFree)
                {
                    text += LocalizationHelper.GetString("JDTSCJCYMianFeiShiDuan") + "；";
                }
                if (overNoHaveStart)
                {
                    text += LocalizationHelper.GetString("CgMfsjmyMfsj") + "；";
                }
                if (IsOver24Free)
                {
                    text += LocalizationHelper.GetString("Dd24XsZgSfbzDtZcCrMsTcf")+ "。";
                }

                return text;
            }
        }

    }
}
