/*
 * Charges a fixed amount for each complete unit of hours parked, after discount hours are taken
 * off. GetMoney rounds the stay up to whole minutes, subtracts the discount and counts only full
 * units; ToText renders the rule as localized text with the currency from CurrencyHelper.
 */
using System;
using System.Text;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 按天限时收费
    /// </summary>
    [Serializable]
    public class FeeByDay
    {
        /// <summary>
        /// 每单位时间
        /// </summary>
        public double UnitHours { get; set; }
        /// <summary>
        /// 每单位收费
        /// </summary>
        public decimal UnitMoney { get; set; }
        /// <summary>
        /// 多次计费
        /// </summary>
        public bool IsMultiple { get; set; }


        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="DiscountHour">折扣时长</param>
        public decimal GetMoney(DateTime startTime, DateTime endTime,double DiscountHour)
        {
            decimal result = 0;
            // Throws only when both times fall on 0001-01-01, the DateTime default; a single unset
            // time is still priced.
            if (startTime.ToString("yyyy-MM-dd") == "0001-01-01" && endTime.ToString("yyyy-MM-dd") == "0001-01-01")
            {
                throw new Exception(LocalizationHelper.GetString("KsOrJsTimeEmpty"));
            }

            // Equal times charge exactly one unit, while a positive stay shorter than one unit
            // charges nothing.
            if (startTime == endTime)
            {
                result = UnitMoney;
            }
            else
            {
                TimeSpan span = endTime - startTime;
                double HowManyMinute = Math.Ceiling(span.TotalMinutes);

                if (DiscountHour > 0)
                {
                    // Example: 2 h 30 min with a 0.5 hour discount leaves 150 - 30 = 120 minutes,
                    // and a stay no longer than the discount is free.
                    HowManyMinute -= DiscountHour*60;
                    if (HowManyMinute <= 0)
                    {
                        return 0;
                    }
                }

                double minuteTiming = 60 * UnitHours;
                if (minuteTiming > 0)
                {
                    // Partial units are dropped: 120 minutes with UnitHours 1 gives 2 units and
                    // 100 minutes gives 1. A UnitHours of 0 or less leaves the charge at 0.
                    result = Math.Floor(Convert.ToDecimal(HowManyMinute / minuteTiming)) * UnitMoney;
                }
            }

            return result;
        }

        public string ToText
        {
            get
            {
                string texts = "";
               
                // IsMultiple changes only this text; GetMoney never reads it.
                if (IsMultiple)
                {
                    texts = LocalizationHelper.GetString("Mei") + UnitHours.ToString("N0") + LocalizationHelper.GetString("AnXiaoShiShouFei") + UnitMoney.ToString("0.00") +"" +CurrencyHelper.GetCurrencyDisplay() + "，"+LocalizationHelper.GetString("DwsjndcjczsqycFeiYong")+"。";
                }
                else
                {
                    texts = LocalizationHelper.GetString("Mei") + UnitHours.ToString("N0") + LocalizationHelper.GetString("AnXiaoShiShouFei") + UnitMoney.ToString("0.00") + CurrencyHelper.GetCurrencyDisplay() + "。";
                }
                return texts;
            }
        }


    }
}
