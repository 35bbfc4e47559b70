/*
 * Per-visit tariff with one daily time window. GetMoney runs a free-time check, then charges
 * FirstMoney when the entry time falls inside the FirstStart–FirstEnd window and SecondMoney
 * otherwise. ToText describes the window and both prices.
 */
using System;
using System.Text;
using CarParking.Comm.Helper;
using Serilog;

namespace CarParking.DAL
{
    /// <summary>
    /// 分段按次收费
    /// </summary>
    [Serializable]
    public class FeeByNumTime
    {

        public double freeMinute { get; set; }

        /// <summary>
        ///开始时间,小时(24小时制) 
        /// </summary>
        public int FirstStartHour { get; set; }
        /// <summary>
        /// 开始时间，分钟
        /// </summary>
        public int FirstStartMinute { get; set; }

        /// <summary>
        /// endHour
        /// </summary>
        public int FirstEndHour { get; set; }

        public int FirstEndMinute { get; set; }

        public decimal FirstMoney { get; set; }

        public decimal SecondMoney { get; set; }


        public decimal GetMoney(DateTime startTime, DateTime endTime,  double DiscountHour)
        {

            if (startTime.ToString("yyyy-MM-dd") == "0001-01-01" && endTime.ToString("yyyy-MM-dd") == "0001-01-01")
            {
                throw new Exception(LocalizationHelper.GetString("KsOrJsTimeEmpty"));
            }
            decimal money = 0;
            try
            {

                // The window is built on the entry date, so an entry on a past day is compared
                // with that day's window.
                string tmp = startTime.ToString("yyyy-MM-dd ");
                DateTime starTime = new DateTime();

                // An hour or minute the parser rejects, such as 25, raises a localized setup
                // error.
                if (!DateTime.TryParse(tmp + FirstStartHour.ToString() + ":" + FirstStartMinute.ToString() + ":00", out starTime))
                {
                    throw new Exception(LocalizationHelper.GetString("DydKssjSetError"));
                }
                DateTime endTimeTmp = new DateTime();
                if (!DateTime.TryParse(tmp + FirstEndHour.ToString() + ":" + FirstEndMinute.ToString() + ":00", out endTimeTmp))
                {
                    throw new Exception(LocalizationHelper.GetString("DydJssjSetError"));
                }
                // The free-time check runs only for a non-zero stay; discount minutes are not
                // rounded here.
                if (startTime != endTime)
                {
                    TimeSpan ts = endTime - startTime;
                    if (Math.Ceiling(ts.TotalMinutes) - freeMinute - 60 * DiscountHour <= 0)
                    {
                        return 0;
                    }
                }
                // A window whose start is later than its end crosses midnight and is stretched
                // into a real range. With 22:00~06:00, an entry at 23:30 moves the end to 06:00
                // tomorrow, and an entry at 01:00 moves the start to 22:00 yesterday; both then
                // get FirstMoney.
                if (starTime > endTimeTmp)
                {
                    if (starTime > startTime)
                    {
                        starTime = starTime.AddDays(-1);
                    }
                    else
                    {
                        endTimeTmp = endTimeTmp.AddDays(+1);
                    }
                }
                // Both bounds are inclusive and only the entry time is tested; how long the car
                // stays inside the window does not matter.
                if (starTime <= startTime && endTimeTmp >= startTime)
                {
                    money = FirstMoney;
                }
                else
                {
                    money = SecondMoney;
                }
            }
            catch (Exception esx)
            {
                // Failures inside the try are logged through Serilog and rethrown; the empty-date
                // check above throws before any logging.
                Log.Error("分段按次收费计算错误", esx);
                throw;
            }

            return money;
        }

        public string ToText
        {
            get {
                return LocalizationHelper.GetString("MianShou") + freeMinute.ToString("N0")
                              + LocalizationHelper.GetString("FenZhong") + "，" + FirstStartHour.ToString() + ":" + FirstStartMinute.ToString() + "~" + FirstEndHour.ToString() + ":" + FirstEndMinute.ToString()
                              + LocalizationHelper.GetString("MeiCiShouFei") + FirstMoney.ToString() + CurrencyHelper.GetCurrencyDisplay()
                              + CurrencyHelper.GetFeeRuleText("Yuan-OtherTimeMcSf")
                              + SecondMoney.ToString() + CurrencyHelper.GetCurrencyDisplay();
            }
        }
    }

}
