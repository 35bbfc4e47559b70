/*
 * Flat per-visit tariff: getMoney charges payMoney whenever the rounded-up stay exceeds the free
 * minutes plus the rounded-up discount time, and 0 otherwise.
 */
using System;
using System.Text;
using CarParking.Comm.Helper;

namespace CarParking.DAL
{
    /// <summary>
    /// 按次收费
    /// </summary>
    [Serializable]
    public class FeeByNum
    {
        public double freeMinute { get; set; }
        public decimal payMoney { get; set; }
        public decimal getMoney(DateTime startTime, DateTime endTime, bool IsTodayEnter, double DiscountHour)
        {
            if (startTime.ToString("yyyy-MM-dd") == "0001-01-01" && endTime.ToString("yyyy-MM-dd") == "0001-01-01")
            {
                throw new Exception(LocalizationHelper.GetString("KsOrJsTimeEmpty"));
            }
            // Equal start and end times are charged payMoney, not 0.
            if (startTime == endTime)
            {
                return payMoney;
            }
            TimeSpan ts = endTime - startTime;
            // Example: freeMinute 15, no discount. A 14.2-minute stay rounds to 15, leaving 0, so
            // it is free; 15.1 minutes rounds to 16 and pays.
            if (Math.Ceiling(ts.TotalMinutes) - freeMinute - Math.Ceiling(60 * DiscountHour) > 0)
            {
                return payMoney;
            }
            return 0;
        }

        public string ToText
        {
            get {
                return LocalizationHelper.GetString("MianShou") + freeMinute.ToString("N0")
                              + LocalizationHelper.GetString("FenZhong-MeiCiShouFei") + payMoney.ToString()
                              + CurrencyHelper.GetCurrencyDisplay();
            }
        }

    }
}
