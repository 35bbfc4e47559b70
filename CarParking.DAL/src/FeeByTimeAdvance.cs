/*
 * Computes a parking charge for one stay under the advance-style time-band rule, and describes the
 * rule as text. getMoney cuts free and discount time from the front of the stay, splits what is
 * left into whole 24-hour blocks and a remainder, and fills hours of the day that no band covers
 * with zero-fee bands. It then prices the remainder through GetSectionMonery, which starts at the
 * band holding the entry time, recurses across band boundaries and prices each piece with
 * PerMonery. The bands in arrTime are shared state: getMoney appends its zero-fee bands to that
 * same list while pricing and removes them afterwards, and the whole-day charge sums timeLimit
 * over every band in it. Caps come last: the remainder is capped by moneyDay, then whole days are
 * added, then the stay is capped by moneyMost.
 */
using CarParking.Comm.Helper;
using System;
using System.Collections.Generic;
using System.Text;

namespace CarParking.DAL
{
    /// <summary>
    /// 向前靠拢计时收费
    /// </summary>
    [Serializable]
    public class FeeByTimeAdvance
    {
        /// <summary>
        /// 免费时长(分钟)
        /// </summary>
        public double freeMinute { get; set; }
        /// <summary>
        /// 满24小时收费上限
        /// </summary>
        public decimal moneyDay { get; set; }
        /// <summary>
        /// 本次停车最高收费上限
        /// </summary>
        public decimal moneyMost { get; set; }
        /// <summary>
        /// 时间(多段)
        /// </summary>
        public List<TimeAdvance> arrTime { get; set; }
        /// <summary>
        /// 仅第一次免费
        /// </summary>
        public bool onlyFirstHaveFreeTime { get; set; }
        /// <summary>
        /// 超过不设时段，时段按时间倒排
        /// </summary>
        public bool overNoFreeTime { get; set; }
        /// <summary>
        /// 超出24小时收费上限，该24小时收费为0元
        /// </summary>
        public bool overDayMoneyIsFree { get; set; }

        /// <summary>
        /// Worked example with no free or discount time: entry 08:00, exit 10:30 the next day gives
        /// 1590 minutes. That is one whole 24-hour block plus a 150-minute remainder, priced from
        /// 08:00 on the exit day. The result is never negative and is rounded to two decimals.
        /// </summary>
        public decimal getMoney(DateTime startTime, DateTime endTime, bool IsTodayEnter, double DiscountHour, double freeMinutes)
        {
            decimal resultMoney = 0;
            // Only the case where both times carry DateTime's default date is rejected; a stay
            // where just one of them is default still goes on.
            if (startTime.ToString("yyyy-MM-dd") == "0001-01-01" && endTime.ToString("yyyy-MM-dd") == "0001-01-01")
                throw new Exception(LocalizationHelper.GetString("TimeCanShuBuNengWeiKong"));
            TimeSpan ts = endTime - startTime;
            // Partial minutes round up, so a stay of 10 minutes 1 second counts as 11.
            double decMinutes = Math.Ceiling(ts.TotalMinutes);
            if (freeMinutes > 0)//车主入场缴费
            {
                // Free time covers the whole stay when the rounded minutes do not exceed it.
                // Otherwise it is cut from the front, and the start moves forward so band matching
                // begins after the free time.
                if (decMinutes <= freeMinutes)//车主停车时间没有超出缴费免费时长，不收费
                    return 0;
                else//剩余时间还是要按时收费
                {
                    decMinutes -= freeMinutes;
                    startTime = startTime.AddMinutes(freeMinutes);
                }
            }
            if (DiscountHour > 0)//开始时间按折扣时间计算
            {
                // Discount hours become whole minutes rounded up, so 0.5 hours removes 30 minutes;
                // the start then moves forward by the exact hours.
                decMinutes -= Math.Ceiling(60 * DiscountHour);
                if (decMinutes <= 0)//停车时间小于优惠时段
                    return 0;
                else
                    startTime = startTime.AddHours(DiscountHour);
            }
            // Each whole 1440-minute block is billed later at a flat daily amount. Only the
            // remainder goes through band pricing, starting at the shifted start plus the whole
            // days.
            double resuemDay = Math.Floor(decMinutes / 1440);//完整24小时缴费匹数
            double remainMinutes = decMinutes % 1440;//剩余收费时间
            DateTime remainDateTime = startTime.AddDays(Convert.ToDouble(resuemDay));//剩余时间进场时间点
            // When the stay is an exact number of whole days, no band pricing runs, and
            // resultMoney stays 0 until the daily charges are added.
            if (remainMinutes > 0)
            {
                #region 时段拆分段组合收费
                ///用停车离场时间起始播放每段时间/////////////////
                DateTime Infirst = DateTime.Now;
                DateTime Outfirst = Infirst;
                bool blCutFirst = true;
                int setCount = arrTime.Count;
                // Anchors every band on the exit date and grows one covered span, Infirst to
                // Outfirst, from band 0 by joining each band that touches either end. A band that
                // does not touch the span causes two zero-fee bands to be appended, one for the
                // gap on each side. The count is read once, so bands appended here are not visited
                // by this loop.
                for (int i = 0, count = arrTime.Count; i < count; i++)
                {
                    DateTime dateFirst = new DateTime(endTime.Year, endTime.Month, endTime.Day, arrTime[i].starHour, arrTime[i].starMinute, 0);
                    DateTime dateEnd = new DateTime(endTime.Year, endTime.Month, endTime.Day, arrTime[i].endHour, arrTime[i].endMinute, 0);
                    // A band whose start is after its end runs past midnight, so its end moves to
                    // the next day.
                    if (dateFirst > dateEnd)
                        dateEnd = dateEnd.AddDays(1);
                    if (i == 0)
                    {
                        Infirst = dateFirst;
                        Outfirst = dateEnd;
                        continue;
                    }
                    //时间完全相同
                    if (dateFirst == Outfirst)
                    {
                        Outfirst = dateEnd;
                        continue;
                    }
                    //时间完全相同
                    if (dateEnd == Infirst)
                    {
                        Infirst = dateFirst;
                        continue;
                    }
                    TimeAdvance tSet = getFeeTime(Outfirst.Hour, Outfirst.Minute, dateFirst.Hour, dateFirst.Minute);
                    arrTime.Add(tSet);
                    TimeAdvance tSet2 = getFeeTime(dateEnd.Hour, dateEnd.Minute, Infirst.Hour, Infirst.Minute);
                    arrTime.Add(tSet2);
                    blCutFirst = false;
                }
                //时段组合不足盖段时间时，用当天当前时间补充时间
                if (blCutFirst)
                {
                    // If every band joined into one span shorter than 24 hours, the rest of the
                    // day, from the span end back to its start, becomes one zero-fee band, so
                    // every time of day falls in some band.
                    TimeSpan spantime = Outfirst - Infirst;
                    if (spantime.TotalHours < 24)
                    {
                        TimeAdvance closingBand = getFeeTime(Outfirst.Hour, Outfirst.Minute, Infirst.Hour, Infirst.Minute);
                        arrTime.Add(closingBand);
                    }
                }
                ///////end/////////////////////
                resultMoney = GetSectionMonery(remainDateTime, endTime, remainMinutes, true);
                // The first pass places midnight-crossing bands as starting on the exit date. Only
                // if that prices to 0 is the placement starting the day before tried.
                if (resultMoney == 0)
                    resultMoney = GetSectionMonery(remainDateTime, endTime, remainMinutes, false);
                arrTime.RemoveRange(setCount, arrTime.Count - setCount);
                #endregion
            }
            // limitSetTime sums the band caps, zero-fee bands adding 0. It becomes the charge for
            // each whole day when moneyDay is 0.
            decimal limitSetTime = 0;
            for (int i = 0; i < arrTime.Count; i++)
            {
                limitSetTime += arrTime[i].timeLimit;
            }
            //如果不设了24小时上限和本次停车上限
            if (moneyDay != 0 && resultMoney > moneyDay)
            {
                resultMoney = moneyDay;
            }
            // A nonzero moneyDay has already capped the remainder and is also charged per whole
            // day. Example: moneyDay 30, remainder priced at 42, one whole day: 30 + 30 = 60, then
            // capped by moneyMost if that is positive.
            if (moneyDay != 0)//存在
                resultMoney += Formatter.ToDecimal(resuemDay) * (moneyDay);
            else
                resultMoney += Formatter.ToDecimal(resuemDay) * (limitSetTime);
            if (resultMoney > moneyMost && moneyMost > 0)
                resultMoney = moneyMost;
            if (resultMoney < 0)
                resultMoney = 0;
            resultMoney = Math.Round(resultMoney, 2);
            return resultMoney;
        }

        /// <summary>
        /// 入场时间是否在优惠时段内 2015-09-07
        /// </summary>
        /// <param name="dateIn"></param>
        /// <returns></returns>
        public bool InTimeIsFirstTime(DateTime dateIn)
        {
            // Returns true when dateIn lies inside any band, with both ends inclusive. The loop
            // does not stop at the first match.
            bool isFirst = false;
            foreach (var item in arrTime)
            {
                DateTime dateFirst = new DateTime(dateIn.Year, dateIn.Month, dateIn.Day, item.starHour, item.starMinute, 0);
                DateTime dateEnd = new DateTime(dateIn.Year, dateIn.Month, dateIn.Day, item.endHour, item.endMinute, 0);

                //按时间范围分三种情况来处理
                //1、开始时间小于结束时间（同一天）
                if (dateFirst < dateEnd)
                {
                    // A band whose start is before its end is tested on dateIn's own date only.
                    if (dateIn >= dateFirst && dateIn <= dateEnd)
                    {
                        isFirst = true;

                    }
                    continue;
                }
                //2、开始时间大于等于结束时间（过夜）
                //2.1在过夜时间段中，时间前段
                DateTime dateT = dateIn.AddDays(-1);
                // A band whose start is not before its end is tested again anchored on the
                // previous day, then on the next day.
                dateFirst = new DateTime(dateT.Year, dateT.Month, dateT.Day, item.starHour, item.starMinute, 0);
                dateEnd = new DateTime(dateT.Year, dateT.Month, dateT.Day, item.endHour, item.endMinute, 0);

                if (dateIn >= dateFirst && dateIn <= dateEnd)
                {
                    isFirst = true;

                }
                else
                {
                    //2.2在过夜时间段中，时间后段
                    dateT = dateIn.AddDays(1);
                    dateFirst = new DateTime(dateT.Year, dateT.Month, dateT.Day, item.starHour, item.starMinute, 0);
                    dateEnd = new DateTime(dateT.Year, dateT.Month, dateT.Day, item.endHour, item.endMinute, 0);

                    if (dateIn >= dateFirst && dateIn <= dateEnd)
                    {
                        isFirst = true;

                    }
                }
            }
            return isFirst;
        }
        /// <summary>
        /// 用时段的开始时间和结束时间来生成时段,将0收费的时间拼装组成时段
        private TimeAdvance getFeeTime(int startHour, int startMinute, int endHour, int endMinute)
        {
            // Builds a band over the given hours with every price and timeLimit at zero. getMoney
            // uses these to fill parts of the day that no configured band covers.
            TimeAdvance tSet = new TimeAdvance()
            {
                stageHour = 0,
                firstPerMoney = 0,
                preMinute = 0d,
                secondPerMoney = 0,
                timeLimit = 0,
                starHour = startHour,
                starMinute = startMinute,
                endHour = endHour,
                endMinute = endMinute
            };
            return tSet;
        }
        /// <summary>
        /// 向前计时法计算余额
        /// </summary>
        /// <param name="dateInTime"></param>
        /// <param name="dateEndTime"></param>
        /// <param name="decRemainMinutes"></param>
        /// <param name="blAddDay"></param>
        /// <returns></returns>
        private decimal GetSectionMonery(DateTime dateInTime, DateTime dateEndTime, double decRemainMinutes, bool blAddDay)
        {

            // Prices decRemainMinutes from dateInTime. It finds the band containing the entry; if
            // the exit is in that band too, the whole remainder is priced there. Otherwise it
            // prices up to the band end and recurses with what is left. blAddDay sets how a
            // midnight-crossing band is placed: true starts it on the exit date, false on the day
            // before.
            decimal resultMoney = 0;
            decimal decMonery = 0;
            for (int i = 0; i < arrTime.Count; i++)//多时段计时方式
            {
                // Bands are first anchored on the exit date, then shifted below so that they can
                // contain an entry time from an earlier date.
                DateTime dateFirst = new DateTime(dateEndTime.Year, dateEndTime.Month, dateEndTime.Day, arrTime[i].starHour, arrTime[i].starMinute, 0);
                DateTime dateEnd = new DateTime(dateEndTime.Year, dateEndTime.Month, dateEndTime.Day, arrTime[i].endHour, arrTime[i].endMinute, 0);
                if (dateFirst > dateEnd)
                {
                    //离场小于进场时间
                    if (blAddDay)
                    {
                        dateEnd = dateEnd.AddDays(1);//加一天
                    }
                    else
                    {
                        // If even the previous-day start is later than the entry, the whole band
                        // moves back one more day.
                        dateFirst = dateFirst.AddDays(-1);//减一天
                        //时间段开始时间大于收费结束时间--减一天
                        if (dateFirst > dateInTime)
                        {
                            dateEnd = dateEnd.AddDays(-1);//减一天
                            dateFirst = dateFirst.AddDays(-1);//减一天
                        }
                    }
                }
                else
                {
                    //时段开始时间小于等于收费进场时间   时段结束时间小于等于收费结束时间
                    if (dateFirst.Hour <= dateInTime.Hour && dateEnd.Hour >= dateInTime.Hour)
                    {
                        if (dateFirst.Day > dateInTime.Day || dateFirst > dateInTime)
                        {
                            dateEnd = dateEnd.AddDays(-1);//减一天
                            dateFirst = dateFirst.AddDays(-1);//减一天
                        }
                    }
                }

                // The entry must lie inside the band, start inclusive and end exclusive; the exit
                // test just below is inclusive at the band end.
                if (dateInTime >= dateFirst && dateInTime < dateEnd)//判断进场时间在时段的时间内
                {
                    //当前费用段包括了结束时间  收费结束
                    if (dateEndTime >= dateFirst && dateEndTime <= dateEnd)
                    {
                        decMonery = PerMonery(decRemainMinutes, arrTime[i]);
                        resultMoney += decMonery;
                        break;
                    }
                    //离场时间不在当前时段内,计算到时段截止时间
                    //计算到当前时段的最后一分钟
                    double decMinutes = (dateEnd - dateInTime).TotalMinutes;

                    //按周期计费文本解释，计时收费部分需要按四舍五入文档描述无效
                    if (arrTime[i].preMinute > 0)
                        decMinutes = Math.Ceiling(decMinutes / arrTime[i].preMinute) * arrTime[i].preMinute;
                    // When preMinute is positive, the minutes to the band end were rounded up to a
                    // whole number of preMinute intervals, so the charged time may run past the band
                    // end. Example: entry 10:50, band end 12:00, preMinute 30: 70 minutes become
                    // 90, and the next piece starts at 12:20:01.
                    decMonery = PerMonery(decMinutes, arrTime[i]);
                    resultMoney += decMonery;
                    //还剩余收费时间
                    if (decMinutes < decRemainMinutes)
                    {
                        // One second is added so the next piece starts strictly after the charged
                        // time. The rest is priced with both band placements, in the same order
                        // getMoney uses.
                        DateTime remailDate = dateInTime.AddMinutes(decMinutes).AddSeconds(1);//出场下一段入场
                        double decNewMinute = decRemainMinutes - decMinutes;//剩余收费时间

                        decMonery = GetSectionMonery(remailDate, dateEndTime, decNewMinute, true);
                        if (decMonery == 0)
                            decMonery = GetSectionMonery(remailDate, dateEndTime, decNewMinute, false);
                        resultMoney += decMonery;
                    }
                }
            }
            return resultMoney;
        }
        ///// 根据时间段收费设定计算时间金额
        private decimal PerMonery(double RemainMinutes, TimeAdvance FeeSet)
        {
            decimal resultMoney = 0;
            // Up to stageHour hours, each started preMinute interval costs firstPerMoney. Beyond
            // that, the first stageHour hours cost firstPerMoney per started preMinute interval,
            // plus secondPerMoney per started interval of the excess. Example: stageHour 2,
            // firstPerMoney 5, secondPerMoney 3, preMinute 30: 90 minutes cost 3*5 = 15; 200
            // minutes cost 4*5 + 3*ceil(80/30) = 20 + 9 = 29.
            int decCountTime = FeeSet.stageHour * 60;
            if (RemainMinutes <= decCountTime)//设定分钟数大于参考分钟数的时候
                resultMoney = FeeSet.firstPerMoney * Formatter.ToDecimal(Math.Ceiling(RemainMinutes / FeeSet.preMinute));
            else
            {
                resultMoney = FeeSet.firstPerMoney * Formatter.ToDecimal(Math.Ceiling(decCountTime / FeeSet.preMinute));
                resultMoney += FeeSet.secondPerMoney * Formatter.ToDecimal(Math.Ceiling((RemainMinutes - decCountTime) / FeeSet.preMinute));
            }
            /////收费进行设定值进行比较
            if (resultMoney > FeeSet.timeLimit)
                resultMoney = FeeSet.timeLimit;
            // The cap just above has no check that timeLimit is positive. A band with timeLimit 0,
            // every zero-fee band included, therefore never returns a positive amount.
            return resultMoney;
        }

        public string ToText
        {
            get
            {
                // The template fills {0} with the free minutes, {1} with the 24-hour cap and {2}
                // with the stay cap. It then appends each band's own text and one sentence for
                // each flag that is set.
                string result = LocalizationHelper.GetString("MianFei") + "{0}" + LocalizationHelper.GetString("FenZhong-M24xsSfxs") + "{1}" + CurrencyHelper.GetFeeRuleText("YuanZgsfsx") + "{2}"
                    + CurrencyHelper.GetCurrencyDisplay() + "。";
                result = String.Format(result, freeMinute, moneyDay, moneyMost);
                foreach (var item in arrTime)
                {
                    result += item.ToText;
                }
                if (overNoFreeTime)
                    result += LocalizationHelper.GetString("CsMyMeiFeiShiJian") + "。";
                if (onlyFirstHaveFreeTime)
                    result += LocalizationHelper.GetString("JDTSCJCYMianFeiShiDuan") + freeMinute.ToString() + LocalizationHelper.GetString("FenZhong") + "。";
                if (overDayMoneyIsFree)
                    result += "," + LocalizationHelper.GetString("Dd24XsZgSfbzDtZcCrMsTcf");
                return result;
            }
        }
    }
}
