/*
 * Per-minute tariff grouped into hour blocks. GetMoney rounds the stay up to whole minutes,
 * applies freeMinute according to isMulNoneFree and overNoHaveStart, and removes discount hours.
 * It charges hourMoney for each full block of hour hours, prices the rest with InHourFee, then
 * caps the total at mostMoney.
 */
using System;
using System.Text;
using CarParking.Comm.Helper;

namespace CarParking.DAL
{
    /// <summary>
    /// 按分钟收费
    /// </summary>
    [Serializable]
    public class FeeByMinute
    {
        public double freeMinute { get; set; }
        public double startMinute { get; set; }
        public decimal startMoney { get; set; }
        public double overMinute { get; set; }
        public decimal overMoney { get; set; }
        public double hour { get; set; }
        public decimal hourMoney { get; set; }
        public decimal mostMoney { get; set; }

        /// <summary>
        /// 多次免费时段
        /// </summary>
        public bool isMulNoneFree { get; set; }

        /// <summary>
        /// 超時無免費開始時間
        /// </summary>
        public bool overNoHaveStart { get; set; }

        public decimal GetMoney(DateTime startTime, DateTime endTime, bool IsTodayEnter, double DiscountHour)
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
            // With isMulNoneFree set, free minutes apply only when IsTodayEnter is false; a stay
            // flagged as entered today is billed from its first minute.
            if (isMulNoneFree)
            {
                if (!IsTodayEnter)
                {
                    if (totalMinutes <= freeMinute)
                    {
                        return 0;
                    }
                    // overNoHaveStart keeps the free minutes in the bill once the stay runs past
                    // them: with freeMinute 10, a 25-minute stay bills 25 minutes instead of 15.
                    if (!overNoHaveStart)
                        totalMinutes = totalMinutes - freeMinute;
                }
            }
            else
            {
                if (totalMinutes <= freeMinute)
                {
                    return 0;
                }
                if (!overNoHaveStart)
                    totalMinutes = totalMinutes - freeMinute;
            }

            if (DiscountHour > 0)
            {
                // Discount minutes are not rounded here, so 0.3 h removes 18 minutes and 0.33 h
                // leaves a fractional total.
                totalMinutes = totalMinutes - 60 * DiscountHour;
                if (totalMinutes <= 0)
                {
                    return 0;
                }
            }
            // hour is the block length in hours: with hour 1, 85 billable minutes give 1 block and
            // 25 leftover minutes.
            double hours = Math.Floor(totalMinutes / (hour * 60));
            double inHourMinutes = totalMinutes % (hour * 60);
            // Only a stay with no full block gets the start price. Example: hourMoney 10,
            // startMinute 30, startMoney 3, overMinute 15, overMoney 2. 85 minutes give 10 +
            // ceil(25/15)×2 = 14, and 45 minutes give 3 + ceil(15/15)×2 = 5.
            money = Convert.ToDecimal(hours) * hourMoney + InHourFee(hours == 0, inHourMinutes);
            if (money > mostMoney && mostMoney>0)
            {
                money = mostMoney;
            }
            return money;
        }
        /// <summary>
        /// Prices the minutes inside one block, capped at hourMoney when it is positive. blFirst
        /// selects start-price billing; otherwise only overMinute steps are charged, and a 0
        /// remainder after full blocks costs nothing.
        /// </summary>
        public decimal InHourFee(bool blFirst, double decMinutes)
        {
            decimal money = 0;
            if (blFirst == true)
            {
                // The comparison is strict, but exactly startMinute still yields startMoney
                // because the step count below is then 0.
                if (decMinutes < startMinute)
                {
                    money = startMoney;
                }
                else
                {
                    if (overMinute > 0)
                    {
                        money = startMoney + Convert.ToDecimal(Math.Ceiling((decMinutes - startMinute) / overMinute)) * overMoney;
                    }
                    else
                    {
                        money = startMoney;
                    }
                    if (money > hourMoney && hourMoney > 0)
                    {
                        money = hourMoney;
                    }
                }
            }
            else
            {
                if (overMinute > 0)
                {
                    money = Convert.ToDecimal(Math.Ceiling(decMinutes / overMinute)) * overMoney;
                }
                if (money > hourMoney && hourMoney > 0)
                {
                    money = hourMoney;
                }
            }
            return money;
        }

        public string ToText
        {
            get {
                // Free time, start minutes and step minutes are formatted N0; the sentence ends
                // with the overall cap.
                string text = LocalizationHelper.GetString("MianShou") + freeMinute.ToString("N0")

                            + LocalizationHelper.GetString("FenZhongShou") + startMinute.ToString("N0")
                              + LocalizationHelper.GetString("FenZhong-ShouFei") + startMoney.ToString()
                              + CurrencyHelper.GetFeeRuleText("Yuan-MeiChao")

                              + overMinute.ToString("N0")
                              + LocalizationHelper.GetString("FenZhongShouFei") + overMoney.ToString()
                              + CurrencyHelper.GetFeeRuleText("Yuan-Mei") + hour.ToString("N0")
                              + LocalizationHelper.GetString("XiaoShiShouFei") + hourMoney.ToString()
                              + CurrencyHelper.GetFeeRuleText("Yuan-ZuiGaoShouFei") + mostMoney.ToString()
                              + CurrencyHelper.GetCurrencyDisplay() + "。";
                if (overNoHaveStart)
                {
                    text += LocalizationHelper.GetString("CgMfsjmyMfsj") + "。";
                }
                if (isMulNoneFree)
                {
                    text += LocalizationHelper.GetString("JDTSCJCYMianFeiShiDuan") + "。";
                }
             
                return text;
            }
        }

    }
}
