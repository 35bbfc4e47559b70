/*
 * Holds the settings of one time band and renders them as one localized sentence. A band is a
 * window from starHour:starMinute to endHour:endMinute with a first-minutes price, a step price, a
 * band cap and a payment type.
 */
using System;
using System.Text;
using CarParking.Comm.Helper;

namespace CarParking.DAL
{
    /// <summary>
    /// 时间段收费
    /// </summary>
    [Serializable]
    public class feeTime
    {
        /// <summary>
        /// starHour
        /// </summary>
        public int starHour { get; set; }
        /// <summary>
        /// starMinute
        /// </summary>
        public int starMinute { get; set; }
        /// <summary>
        /// endHour
        /// </summary>
        public int endHour { get; set; }

        public int endMinute { get; set; }

        public double fristMinute { get; set; }

        public decimal fristMoney { get; set; }
        public double overMinute { get; set; }

        public decimal overMoney { get; set; }

        public decimal timeLimit { get; set; }

        public bool paytype { get; set; }

        public string ToText
        {
            get {
                // Times print without zero padding, so 9:05 to 18:00 appears as 9:5~18:0; minute
                // counts use N0 and money values use default formatting.
                string text= starHour.ToString() + ":" + starMinute.ToString() + "~" + endHour.ToString() + ":" + endMinute.ToString()
                             + LocalizationHelper.GetString("Shou") + fristMinute.ToString("N0")
                             + LocalizationHelper.GetString("FenZhongShouFei") + fristMoney.ToString()
                             + CurrencyHelper.GetFeeRuleText("Yuan-MeiChao") + overMinute.ToString("N0")
                             + LocalizationHelper.GetString("FenZhongShouFei") + overMoney.ToString()
                             + CurrencyHelper.GetFeeRuleText("Yuan-ShiDuanShangXian") + timeLimit.ToString() + CurrencyHelper.GetCurrencyDisplay() + "，";

                // paytype only chooses which of two localized payment-method labels ends the
                // sentence.
                if (paytype)
                    return text+ LocalizationHelper.GetString("ZhiFuFangShi") + ":" + LocalizationHelper.GetString("ChuZhiKa")+"。";
                else
                    return text + LocalizationHelper.GetString("ZhiFuFangShi") + ":" + LocalizationHelper.GetString("DianZiZhiFu")+"。";
            }
        }
    }
}
