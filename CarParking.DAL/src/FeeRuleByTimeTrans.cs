/*
 * Holds the multi-period fee rule. FeeTimeTrans describes one daily time band with first-period
 * and per-interval prices, a cap and a merge flag; FeeByTimeTrans combines the bands with weekday
 * applicability, free and discount time, and daily and per-stay caps. FeeByTimeTrans.getMoney
 * removes free and discount time, and may waive or shorten a repeat visit by comparing the
 * previous exit with the current windows of the first two bands. It then splits the stay into
 * whole 24-hour blocks and a remainder, and prices the remainder through GetLastDayMonery and
 * PerMonery. Zero-fee bands are appended to arrPeriod to cover uncovered hours while the remainder
 * is priced and taken off again after, and whole days are billed at a flat rate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CarParking.Comm.Helper;

namespace CarParking.DAL
{
    /// <summary>
    /// 多时段生成时段参数对象 2015-12-17
    /// </summary>
    [Serializable]
    public class FeeTimeTrans
    {
        /// <summary>
        /// 开始小时
        /// </summary>
        public int starHour { get; set; }
        /// <summary>
        /// 开始分钟
        /// </summary>
        public int starMinute { get; set; }
        /// <summary>
        /// 结束小时
        /// </summary>
        public int endHour { get; set; }
        /// <summary>
        /// 结束分钟
        /// </summary>
        public int endMinute { get; set; }
        /// <summary>
        /// 首时段分钟
        /// </summary>
        public double fristMinute { get; set; }
        /// <summary>
        /// 首时段价格
        /// </summary>
        public decimal fristMoney { get; set; }
        /// <summary>
        /// 超时段分钟
        /// </summary>
        public double overMinute { get; set; }
        /// <summary>
        /// 超时段价格
        /// </summary>
        public decimal overMoney { get; set; }
        /// <summary>
        /// 时段收费上限
        /// </summary>
        public decimal timeLimit { get; set; }
        /// <summary>
        /// 时段收费是否合段？true时段内合段
        /// </summary>
        public bool IsMultiple { get; set; }

        /// <summary>
        /// Most recent occurrence of the band start at or before now: today at the start time, or
        /// yesterday if that is still in the future. An hour above 23 or a minute above 59 is
        /// clamped, and the clamped value is written back to the property.
        /// </summary>
        public DateTime g_StartTime
        {
            get
            {
                starHour = starHour > 23 ? 23 : starHour;
                starMinute = starMinute > 59 ? 59 : starMinute;
                DateTime start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, starHour, starMinute, 0);
                if (start > DateTime.Now)
                    start = start.AddDays(-1);
                return start;
            }
        }

        /// <summary>
        /// Band end on the same date as g_StartTime, moved to the next day if it is earlier than
        /// the start. Example: a 22:00 to 06:00 band read at 23:00 gives 22:00 today to 06:00
        /// tomorrow; read at 03:00 it gives 22:00 yesterday to 06:00 today.
        /// </summary>
        public DateTime g_EndTime
        {
            get
            {
                var start = g_StartTime;
                endHour = endHour > 23 ? 23 : endHour;
                endMinute = endMinute > 59 ? 59 : endMinute;
                DateTime end = new DateTime(start.Year, start.Month, start.Day, endHour, endMinute, 0);
                if (start > end)
                    end = end.AddDays(1);
                return end;
            }
        }

        /// <summary>
        /// Hours and minutes are printed with N0, so there is no zero padding: 9:05 appears as 9:5.
        /// The closing clause depends on IsMultiple.
        /// </summary>
        public string ToText
        {
            get
            {
                string result = starHour.ToString("N0") + ":" + starMinute.ToString("N0") + "~"
                    + endHour.ToString("N0") + ":" + endMinute.ToString("N0") + LocalizationHelper.GetString("Shou")
                    + fristMinute.ToString("N0") + LocalizationHelper.GetString("FenZhongShouFei")
                    + fristMoney.ToString() + CurrencyHelper.GetFeeRuleText("Yuan-MeiChao")
                    + overMinute.ToString("N0") + LocalizationHelper.GetString("FenZhongShouFei")
                    + overMoney.ToString() + CurrencyHelper.GetFeeRuleText("Yuan-ShiDuanShangXian")
                    + timeLimit.ToString() + CurrencyHelper.GetCurrencyDisplay() + "，";
                if (IsMultiple)
                    result += LocalizationHelper.GetString("SjdnZsqYiCiFeiYong") + "，";
                else
                    result += LocalizationHelper.GetString("MctcDsqFeiYong") + "，";
                return result;
            }
        }
    }

    /// <summary>
    /// 多时段生成规则参数对象 2015-12-17
    /// </summary>
    [Serializable]
    public class FeeByTimeTrans
    {
        /// <summary>
        /// 星期一是否免费
        /// </summary>
        public bool IsMonday { get; set; }
        /// <summary>
        /// 星期二是否免费
        /// </summary>
        public bool IsTuesday { get; set; }
        /// <summary>
        /// 星期三是否免费
        /// </summary>
        public bool IsWednesday { get; set; }
        /// <summary>
        /// 星期四是否免费
        /// </summary>
        public bool IsThursday { get; set; }
        /// <summary>
        /// 星期五是否免费
        /// </summary>
        public bool IsFriday { get; set; }
        /// <summary>
        /// 星期六是否免费
        /// </summary>
        public bool IsSaturday { get; set; }
        /// <summary>
        /// 星期日是否免费
        /// </summary>
        public bool IsSunday { get; set; }
        /// <summary>
        /// 免费时段(分钟)
        /// </summary>
        public double freeMinute { get; set; }
        /// <summary>
        /// 每日总收费上限(元)
        /// </summary>
        public decimal dayMoney { get; set; }
        /// <summary>
        /// 本次停车总收费上限(元)
        /// </summary>
        public decimal mostMoney { get; set; }
        /// <summary>
        /// 多时段合并使用
        /// </summary>
        public bool isMulNoneFree { get; set; }
        /// <summary>
        /// 按停车时间段倒排时设置
        /// </summary>
        public bool overNoHaveStart { get; set; }
        /// <summary>
        ///超出24小时收费上限，该24小时收费为0元
        /// </summary>
        public bool IsOver24Free { get; set; }
        /// <summary>
        ///停车满24小时，按当次收费上限收取
        /// </summary>
        public bool Is24HoureMostDayMoney { get; set; }

        public bool Is24FreeParkingNotStart { get; set; }

        /// <summary>
        /// 时间段
        /// </summary>
        public List<FeeTimeTrans> arrPeriod { get; set; }

        /// <summary>
        /// True when at least one weekday flag is set. With no flag set, every day is chargeable.
        /// </summary>
        private bool HasWeekDayFilter()
        {
            return IsMonday || IsTuesday || IsWednesday || IsThursday || IsFriday || IsSaturday || IsSunday;
        }

        /// <summary>
        /// Once any flag is set, only days whose flag is true are chargeable. On any other day,
        /// getMoney returns 0 for a same-day stay, and it skips that day's whole-day charge or
        /// remainder.
        /// </summary>
        private bool IsApplicableWeekDay(DateTime dt)
        {
            if (!HasWeekDayFilter())
            {
                return true;
            }

            switch (dt.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return IsMonday;
                case DayOfWeek.Tuesday:
                    return IsTuesday;
                case DayOfWeek.Wednesday:
                    return IsWednesday;
                case DayOfWeek.Thursday:
                    return IsThursday;
                case DayOfWeek.Friday:
                    return IsFriday;
                case DayOfWeek.Saturday:
                    return IsSaturday;
                case DayOfWeek.Sunday:
                    return IsSunday;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Whenever lastOutTime is not the 1900-01-01 marker, arrPeriod must hold at least two
        /// bands, because bands 0 and 1 are read directly. The result is not rounded or floored at
        /// zero here.
        /// </summary>
        public decimal getMoney(DateTime startTime, DateTime endTime, bool IsTodayEnter, DateTime lastOutTime, double discountHour, double freeMinutes, bool noneFirstTime)
        {
            decimal resultMoney = 0;
            if (startTime.ToString("yyyy-MM-dd") == "0001-01-01" && endTime.ToString("yyyy-MM-dd") == "0001-01-01")
                throw new Exception(LocalizationHelper.GetString("CanShuBuNengWeiKong"));
            // A stay that starts and ends on the same date is free when weekday filtering is on
            // and that day is not chargeable. Stays crossing midnight continue and are filtered
            // day by day below.
            if (HasWeekDayFilter() && startTime.Date == endTime.Date && !IsApplicableWeekDay(startTime))
            {
                return 0;
            }
            TimeSpan ts = endTime - startTime;
            double decMinutes = Math.Ceiling(ts.TotalMinutes);
            //先实现时段免费时间
            if (freeMinutes > 0)//车主入场缴费
            {
                // Free minutes are cut from the front of the stay; if nothing is left, the charge
                // is 0.
                decMinutes -= freeMinutes;
                if (decMinutes <= 0)
                    return 0;
                startTime = startTime.AddMinutes(freeMinutes);
            }
            //再实现开始时段顺延时间
            if (discountHour > 0)//开始时间按折扣时间计算
            {
                // Discount hours become whole minutes rounded up, so 1.5 hours gives 90, and the
                // start moves forward by that same amount.
                double discountMin = Math.Ceiling(60 * discountHour);
                decMinutes -= discountMin;
                if (decMinutes <= 0)
                    return 0;
                startTime = startTime.AddMinutes(discountMin);
            }
            //添加判断首时段和非首时段收费时间不合并费用处理 2016-09-22
            if (lastOutTime != Convert.ToDateTime("1900-1-1"))
            {
                // A lastOutTime of 1900-01-01 means there is no earlier exit to merge with. Any
                // other value triggers the repeat-visit checks against bands 0 and 1.
                var isFirst = false;
                // isFirst depends on the current clock against band 0's current window, not on the
                // entry time.
                if (System.DateTime.Now > arrPeriod[0].g_StartTime && System.DateTime.Now <= arrPeriod[0].g_EndTime)
                {
                    isFirst = true;
                }
                // With band 0 merging and now inside its window, an earlier exit inside that
                // window (start exclusive, end inclusive) makes this visit free. The next check
                // does the same for band 1 when now is outside band 0's window.
                if (arrPeriod[0].IsMultiple && isFirst)
                {
                    if (lastOutTime > arrPeriod[0].g_StartTime && lastOutTime <= arrPeriod[0].g_EndTime)
                    {
                        return 0;
                    }
                }
                //首时段发现相对于时间点是相反情况
                if (arrPeriod[1].IsMultiple && !isFirst)
                {
                    if (lastOutTime > arrPeriod[1].g_StartTime && lastOutTime <= arrPeriod[1].g_EndTime)
                    {
                        return 0;
                    }
                }

                //说明时段时间区域合并        
                if (arrPeriod[0].IsMultiple && arrPeriod[1].IsMultiple)
                {
                    var startTimeIsFirst = 1;
                    var endTimeIsNotFirst = 1;
                    if (startTime > arrPeriod[1].g_StartTime && startTime <= arrPeriod[1].g_EndTime)
                    {
                        startTimeIsFirst = 2;
                    }
                    if (endTime > arrPeriod[1].g_StartTime && endTime <= arrPeriod[1].g_EndTime)
                    {
                        endTimeIsNotFirst = 2;
                    }
                    if (startTimeIsFirst != endTimeIsNotFirst)//说明时段收费进场起点已经不在首时段中
                    {
                        if (startTimeIsFirst == 1)
                        {
                            if (lastOutTime > arrPeriod[0].g_StartTime && lastOutTime <= arrPeriod[0].g_EndTime)
                            {
                                if (arrPeriod[1].g_StartTime < endTime)
                                    startTime = arrPeriod[1].g_StartTime;
                            }
                        }
                        else
                        {
                            if (lastOutTime > arrPeriod[1].g_StartTime && lastOutTime <= arrPeriod[1].g_EndTime)
                            {
                                if (arrPeriod[0].g_StartTime < endTime)
                                    startTime = arrPeriod[0].g_StartTime;
                            }
                        }
                    }
                }

            }
            // Minutes are recomputed because the start may have moved in the repeat-visit step.
            ts = endTime - startTime;
            decMinutes = Math.Ceiling(ts.TotalMinutes);
            if (decMinutes <= 0)
                return 0;
            // Whole 1440-minute blocks are billed at a flat rate later. The remainder is priced
            // from the start plus those days, and only when that date is chargeable.
            int resuemDay = Formatter.ToInt(Math.Floor(decMinutes / 1440));//完整24小时缴费匹数
            double remainMinutes = decMinutes % 1440;//剩余收费时间
            DateTime remainDateTime = startTime.AddDays(resuemDay);//剩余时间进场时间点

            ////按天数统计的处理逻辑
            if (remainMinutes > 0 && IsApplicableWeekDay(remainDateTime))
            {
                #region 时段拆分段组合收费
                ///用停车离场时间起始播放每段时间/////////////////
                DateTime Infirst = DateTime.Now;
                DateTime Outfirst = Infirst;
                bool blCutFirst = true;
                int periodCount = arrPeriod.Count;
                // Anchors each band on the exit date and grows one covered span from band 0 by
                // joining bands that touch either end. A band that does not touch it causes
                // zero-fee bands for the gaps on both sides. The count is read once, so bands
                // added here are not visited by this loop; they come off again once priced.
                for (int i = 0, count = arrPeriod.Count; i < count; i++)
                {
                    DateTime dateFirst = new DateTime(endTime.Year, endTime.Month, endTime.Day, arrPeriod[i].starHour, arrPeriod[i].starMinute, 0);
                    DateTime dateEnd = new DateTime(endTime.Year, endTime.Month, endTime.Day, arrPeriod[i].endHour, arrPeriod[i].endMinute, 0);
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
                    FeeTimeTrans tSet = getFeeTime(Outfirst.Hour, Outfirst.Minute, dateFirst.Hour, dateFirst.Minute);
                    arrPeriod.Add(tSet);
                    FeeTimeTrans tSet2 = getFeeTime(dateEnd.Hour, dateEnd.Minute, Infirst.Hour, Infirst.Minute);
                    arrPeriod.Add(tSet2);
                    blCutFirst = false;
                }
                //时段组合不足盖段时间时，用当天当前时间补充时间
                if (blCutFirst)
                {
                    // If all bands joined into one span shorter than 24 hours, the rest of the day
                    // becomes a single zero-fee band.
                    TimeSpan spantime = Outfirst - Infirst;
                    if (spantime.TotalHours < 24)
                    {
                        FeeTimeTrans closingBand = getFeeTime(Outfirst.Hour, Outfirst.Minute, Infirst.Hour, Infirst.Minute);
                        arrPeriod.Add(closingBand);
                    }
                }
                ///////end/////////////////////
                resultMoney = GetLastDayMonery(remainDateTime, endTime, remainMinutes, noneFirstTime, true);
                // The first pass placed midnight-crossing bands as starting on the exit date. The
                // day-before placement is tried only when that priced to 0.
                if (resultMoney == 0)
                    resultMoney = GetLastDayMonery(remainDateTime, endTime, remainMinutes, noneFirstTime, false);
                arrPeriod.RemoveRange(periodCount, arrPeriod.Count - periodCount);
                #endregion
            }
            // limitSetTime sums every band cap.
            decimal limitSetTime = 0;
            for (int i = 0; i < arrPeriod.Count; i++)
            {
                limitSetTime += arrPeriod[i].timeLimit;
            }
            if (dayMoney > 0 && resultMoney > dayMoney)//当日最高收费不能超出当日的上限
            {
                resultMoney = dayMoney;
            }
            // dayMoney sets the whole-day rate; when it is 0, limitSetTime is used if positive,
            // and whole days cost nothing when both are 0. Example: dayMoney 20, a stay of two
            // days and three hours, no weekday flags: the 180-minute remainder is capped at 20 and
            // 2 * 20 is added, at most 60 before mostMoney.
            if (dayMoney > 0)
            {
                //星期设置的处理
                if (!HasWeekDayFilter())
                    resultMoney += resuemDay * dayMoney;
                else
                {
                    // With weekday flags set, a whole day counts only if the date startTime plus i
                    // days is chargeable.
                    for (int i = 0; i < resuemDay; i++)
                    {
                        if (IsApplicableWeekDay(startTime.AddDays(i)))
                            resultMoney += dayMoney;
                    }
                }
            }
            else if (limitSetTime > 0)
            {
                //星期设置的处理
                if (!HasWeekDayFilter())
                    resultMoney += resuemDay * limitSetTime;
                else
                {
                    for (int i = 0; i < resuemDay; i++)
                    {
                        if (IsApplicableWeekDay(startTime.AddDays(i)))
                            resultMoney += limitSetTime;
                    }
                }
            }

            // The stay cap applies only when mostMoney is positive.
            if (resultMoney > mostMoney && mostMoney > 0)
                resultMoney = mostMoney;

            return resultMoney;
        }

        /// <summary>
        /// 入场时间是否在优惠时段内 2015-09-07
        /// </summary>
        /// <param name="dateIn"></param>
        /// <returns></returns>
        public bool InTimeIsFirstTime(DateTime dateIn)
        {
            // True when dateIn lies in any band of arrPeriod, with both ends inclusive. Bands
            // whose start is not before their end are also tried anchored on the previous and the
            // next day.
            bool isFirst = false;
            foreach (var item in arrPeriod)
            {
                DateTime dateFirst = new DateTime(dateIn.Year, dateIn.Month, dateIn.Day, item.starHour, item.starMinute, 0);
                DateTime dateEnd = new DateTime(dateIn.Year, dateIn.Month, dateIn.Day, item.endHour, item.endMinute, 0);

                //按时间范围分三种情况来处理
                //1、开始时间小于结束时间（同一天）
                if (dateFirst < dateEnd)
                {
                    if (dateIn >= dateFirst && dateIn <= dateEnd)
                    {
                        isFirst = true;
                    }
                    continue;
                }
                //2、开始时间大于等于结束时间（过夜）
                //2.1在过夜时间段中，时间前段
                DateTime dateT = dateIn.AddDays(-1);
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
        private FeeTimeTrans getFeeTime(int startHour, int startMinute, int endHour, int endMinute)
        {
            // Zero-fee filler band: both prices are 0 and both minute lengths are 1. PerMonery
            // therefore divides by 1 and always returns 0 for it.
            FeeTimeTrans tSet = new FeeTimeTrans()
            {
                overMoney = 0,
                overMinute = 1,
                timeLimit = 0,
                fristMinute = 1,
                fristMoney = 0,
                starHour = startHour,
                starMinute = startMinute,
                endHour = endHour,
                endMinute = endMinute
            };
            return tSet;
        }
        /// <summary>
        /// Prices decRemainMinutes from dateInTime using the band that contains the entry. If the
        /// exit falls in that band (end exclusive), the whole remainder is priced there; otherwise
        /// the time to the band end is priced and the rest recurses from one second after the band
        /// end. Recursive calls pass noneFirstTime as false, so each later band charges its
        /// first-period price.
        /// </summary>
        private decimal GetLastDayMonery(DateTime dateInTime, DateTime dateEndTime, double decRemainMinutes, bool noneFirstTime, bool blAddDay)
        {

            decimal resultMoney = 0;
            decimal decMonery = 0;
            for (int i = 0; i < arrPeriod.Count; i++)//多时段计时方式
            {
                DateTime dateFirst = new DateTime(dateEndTime.Year, dateEndTime.Month, dateEndTime.Day, arrPeriod[i].starHour, arrPeriod[i].starMinute, 0);
                DateTime dateEnd = new DateTime(dateEndTime.Year, dateEndTime.Month, dateEndTime.Day, arrPeriod[i].endHour, arrPeriod[i].endMinute, 0);
                // With blAddDay true, a midnight-crossing band runs from the exit date into the
                // next day; with false, its start moves to the day before.
                if (dateFirst > dateEnd)
                {
                    //离场小于进场时间
                    if (blAddDay)
                    {
                        dateEnd = dateEnd.AddDays(1);//加一天
                    }
                    else
                    {
                        dateFirst = dateFirst.AddDays(-1);//减一天
                    }
                }
                else
                {
                    //时段开始时间小于等于收费进场时间   时段结束时间小于等于收费结束时间
                    if (dateFirst.Hour <= dateInTime.Hour && dateEnd.Hour >= dateInTime.Hour)
                    {
                        // A same-day band whose hours bracket the entry hour, but which starts
                        // after the entry, moves back a day. This covers remainders that began
                        // before the exit date.
                        if (dateFirst.Day > dateInTime.Day || dateFirst > dateInTime)
                        {
                            dateEnd = dateEnd.AddDays(-1);//减一天
                            dateFirst = dateFirst.AddDays(-1);//减一天
                        }
                    }
                }

                if (dateInTime >= dateFirst && dateInTime < dateEnd)//判断进场时间在时段的时间内
                {
                    //当前费用段包括了结束时间  收费结束
                    if (dateEndTime >= dateFirst && dateEndTime < dateEnd)
                    {
                        decMonery = PerMonery(decRemainMinutes, arrPeriod[i], noneFirstTime);
                        resultMoney += decMonery;
                        break;
                    }
                    //离场时间不在当前时段内,计算到时段截止时间
                    //计算到当前时段的最后一分钟
                    TimeSpan ts = dateEnd - dateInTime;
                    double decMinutes = Math.Ceiling(ts.TotalMinutes);

                    decMonery = PerMonery(decMinutes, arrPeriod[i], noneFirstTime);
                    resultMoney += decMonery;
                    //还剩余收费时间
                    DateTime remailDate = dateEnd.AddSeconds(1);//出场下一段入场
                    // The rest is tried with both band placements. If this call itself used the
                    // day-before placement and both give 0, the next-day placement result is added
                    // instead.
                    decMonery = GetLastDayMonery(remailDate, dateEndTime, decRemainMinutes - decMinutes, false, true);
                    if (decMonery == 0)
                        decMonery = GetLastDayMonery(remailDate, dateEndTime, decRemainMinutes - decMinutes, false, false);
                    if (!blAddDay && decMonery == 0)
                        resultMoney += GetLastDayMonery(remailDate, dateEndTime, decRemainMinutes - decMinutes, false, true);
                    else
                        resultMoney += decMonery;
                    break;
                }
            }
            return resultMoney;
        }
        ///// 根据时间段收费设定计算时间金额
        private decimal PerMonery(double RemainMinutes, FeeTimeTrans FeeSet, bool noneFirstTime)
        {
            // With noneFirstTime, every started overMinute interval costs overMoney. Otherwise
            // fristMoney covers the first fristMinute minutes and each started interval after that
            // costs overMoney. Example: fristMinute 60, fristMoney 5, overMinute 30, overMoney 2:
            // 130 minutes cost 5 + ceil(70/30) * 2 = 11. A timeLimit of 0 means the band has no
            // cap.
            decimal resultMoney = 0;
            if (noneFirstTime)
                resultMoney = Formatter.ToDecimal(Math.Ceiling(RemainMinutes / FeeSet.overMinute)) * FeeSet.overMoney;
            else
            {
                resultMoney = FeeSet.fristMoney;
                if (RemainMinutes > FeeSet.fristMinute && FeeSet.overMinute > 0)
                    resultMoney += Formatter.ToDecimal(Math.Ceiling((RemainMinutes - FeeSet.fristMinute) / FeeSet.overMinute)) * FeeSet.overMoney;
            }
            /////收费进行设定值进行比较
            if (resultMoney > FeeSet.timeLimit && FeeSet.timeLimit > 0)
                resultMoney = FeeSet.timeLimit;
            return resultMoney;
        }
        public string ToText
        {
            get
            {
                // Lists the chargeable weekdays, then the free minutes, the daily and stay caps,
                // each band's text, and a sentence for each flag that is set. The bracketed notes
                // appear only when IsOver24Free is set.
                string result = "";
                if (IsMonday)
                    result += LocalizationHelper.GetString("ZhouYi") + "，";
                if (IsTuesday)
                    result += LocalizationHelper.GetString("ZhouEr") + "，";
                if (IsWednesday)
                    result += LocalizationHelper.GetString("ZhouSan") + "，";
                if (IsThursday)
                    result += LocalizationHelper.GetString("ZhouSi") + "，";
                if (IsFriday)
                    result += LocalizationHelper.GetString("ZhouWu") + "，";
                if (IsSaturday)
                    result += LocalizationHelper.GetString("ZhouLiu") + "，";
                if (IsSunday)
                    result += LocalizationHelper.GetString("ZhouRi") + "，";
                result += LocalizationHelper.GetString("MianShou") + freeMinute.ToString("N0") + LocalizationHelper.GetString("FenZhong-MeitianShouFeiShangXian") + dayMoney.ToString() + CurrencyHelper.GetFeeRuleText("YuanZgsfsx") + mostMoney.ToString() + CurrencyHelper.GetCurrencyDisplay();

                foreach (var item in arrPeriod)
                {
                    result += item.ToText;
                }
                if (overNoHaveStart)
                    result += LocalizationHelper.GetString("CgMfsjmyMfsj") + "。";
                if (isMulNoneFree)
                    result += LocalizationHelper.GetString("JDTSCJCYMianFeiShiDuan") + "。";
                if (IsOver24Free)
                {
                    result += "，" + LocalizationHelper.GetString("Dd24XsZgSfbzDtZcCrMsTcf");
                    if (Is24HoureMostDayMoney)
                    {
                        result += "(" + LocalizationHelper.GetString("Dctcbcg24xs-TcfBncg24xsZgsf") + "。)";
                    }
                    if (Is24FreeParkingNotStart)
                    {
                        result += "(免费停车入场时间不作为24小时开始时间)";
                    }
                }
                return result;
            }
        }
    }

}
