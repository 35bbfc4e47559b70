/*
 * Computes the parking fee for one stay from a tariff made of weekday flags, free minutes, a daily
 * cap, an overall cap and a list of time bands (arrPeriod). GetMoney checks the input and applies
 * the weekday and repeat-visit rules, then removes free minutes. It splits the chargeable minutes
 * into whole days and a remainder. The remainder is priced by GetLastDayMonery, which walks the
 * bands recursively and prices each slice with PerMonery, while each whole day adds a flat daily
 * amount. ToText renders the same settings as localized text.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL
{
    /// <summary>
    /// 计费标准
    /// </summary>
    [Serializable]
    public class FeeByTranstime
    {
        /// <summary>
        /// 星期一
        /// </summary>
        public bool IsMonday { set; get; }
        /// <summary>
        /// 星期二
        /// </summary>
        public bool IsTuesday { set; get; }
        /// <summary>
        /// 星期三
        /// </summary>
        public bool IsWednesday { set; get; }
        /// <summary>
        /// 星期四
        /// </summary>
        public bool IsThursday { set; get; }
        /// <summary>
        /// 星期五
        /// </summary>
        public bool IsFriday { set; get; }
        /// <summary>
        /// 星期六
        /// </summary>
        public bool IsSaturday { set; get; }
        /// <summary>
        /// 星期日
        /// </summary>
        public bool IsSunday { set; get; }
        /// <summary>
        /// 免费时间
        /// </summary>
        public double freeMinute { set; get; }
        /// <summary>
        /// 每天封顶金额
        /// </summary>
        public decimal dayMoney { set; get; }
        /// <summary>
        /// 最高停车费
        /// </summary>
        public decimal mostMoney { set; get; }
        /// <summary>
        /// 时段非连续性，中间免费
        /// </summary>
        public bool isMulNoneFree { set; get; }
        /// <summary>
        /// 超过时间没有开始  取免费时间以外
        /// </summary>
        public bool overNoHaveStart { set; get; }
        /// <summary>
        /// 区间设定的时段
        /// </summary>
        public System.Collections.Generic.List<feeTranstime> arrPeriod { set; get; }

        /// <summary>星期筛选是否启用（任一星期为 true 即启用筛选）。</summary>
        private bool HasWeekDayFilter()
        {
            // With no weekday ticked the rule applies every day; ticking any day limits it to the
            // ticked days.
            return IsMonday || IsTuesday || IsWednesday || IsThursday || IsFriday || IsSaturday || IsSunday;
        }

        /// <summary>指定日期是否适用本规则（未启用星期筛选时总是适用）。</summary>
        private bool IsApplicableWeekDay(DateTime dt)
        {
            // Without a filter every date qualifies, so callers need not check HasWeekDayFilter
            // first.
            if (!HasWeekDayFilter())
                return true;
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
        /// 计算时间段内的收费金额
        /// </summary>
        ///<param name="startTime">入场时间</param>
        ///<param name="endTime">出场时间</param>
        ///<param name="IsTodayEnter">入场和出场时间是否同一天</param>
        ///<param name="lastOutTime">上次出场时间</param>
        ///<param name="NoInAmount">无入场金额</param>
        ///<returns>收费金额</returns>
        public decimal GetMoney(DateTime startTime, DateTime endTime, bool IsTodayEnter, DateTime lastOutTime, decimal NoInAmount)
        {
            decimal money = 0;
            // Both times carrying the DateTime.MinValue date means neither was supplied, which is
            // rejected as an error rather than priced.
            if (startTime.ToString("yyyy-MM-dd") == "0001-01-01" && endTime.ToString("yyyy-MM-dd") == "0001-01-01")
                throw new Exception(LocalizationHelper.GetString("CanShuBuNengWeiKong"));
            // A stay that starts and ends on the same calendar date, on a day the filter excludes,
            // is free; stays spanning several dates go on and are checked per day further down.
            if (HasWeekDayFilter() && startTime.Date == endTime.Date && !IsApplicableWeekDay(startTime))
                return 0;
            // The 1900-1-1 value means there was no earlier exit, so the repeat-visit rules are
            // skipped; when they run, arrPeriod must hold at least two bands or the indexing
            // throws.
            if (lastOutTime != Convert.ToDateTime("1900-1-1"))//判断是否有上次出场时间
            {
                bool thisIsPeroid = false;//如果当前时间在时段内则为true
                // The current clock time, not the entry or exit time, decides whether the visit
                // counts as inside band one; otherwise it is treated as band two.
                if (System.DateTime.Now > arrPeriod[0].g_StartTime && System.DateTime.Now <= arrPeriod[0].g_EndTime)
                {
                    thisIsPeroid = true;
                }
                // A repeat visit is free when the band is marked IsMultiple and the previous exit
                // also fell inside that same band.
                if (arrPeriod[0].IsMultiple && thisIsPeroid && lastOutTime > arrPeriod[0].g_StartTime && lastOutTime <= arrPeriod[0].g_EndTime)
                {//如果是时段一并且是多次计算，是时段内并且上次出场时间在时段一的区间内则金额为0
                    return 0;
                }
                if (arrPeriod[1].IsMultiple && !thisIsPeroid && lastOutTime > arrPeriod[1].g_StartTime && lastOutTime <= arrPeriod[1].g_EndTime)
                {//如果是时段二并且是多次计算，是时段内并且上次出场时间在时段二的区间内则金额为0
                    return 0;
                }
                //时段1、2多次计算判断修改计算时间 目前规则只针对两段时间
                if (arrPeriod[0].IsMultiple && arrPeriod[1].IsMultiple)
                {//如果时段一和时段二都是多次计算
                    // Both markers default to band one; a time counts as band two only inside the
                    // g_StartTime–g_EndTime bounds of arrPeriod[1].
                    int StayPeriodIntime = 1;
                    int StayPeriodOuttime = 1;
                    if (startTime > arrPeriod[1].g_StartTime && startTime <= arrPeriod[1].g_EndTime)
                    { //时段二的区间
                        StayPeriodIntime = 2;
                    }
                    if (endTime > arrPeriod[1].g_StartTime && endTime <= arrPeriod[1].g_EndTime)
                    {//时段二的区间
                        StayPeriodOuttime = 2;
                    }
                    // Only a stay that crosses from one band into the other is adjusted. If the
                    // previous exit fell in the entry band, the start moves to the other band's
                    // start, so the already-visited band is not charged again.
                    if (StayPeriodIntime != StayPeriodOuttime)
                    {//如果入场和出场时间不相等
                        if (StayPeriodIntime == 1)
                        {//如果入场时间为时段一
                            if (lastOutTime > arrPeriod[0].g_StartTime && lastOutTime <= arrPeriod[0].g_EndTime &&
                                arrPeriod[1].g_StartTime < endTime)//则入场时间为时段二的开始时间
                                startTime = arrPeriod[1].g_StartTime;
                        }
                        else
                        {//如果入场时间为时段二
                            if (lastOutTime > arrPeriod[1].g_StartTime && lastOutTime <= arrPeriod[1].g_EndTime &&
                                arrPeriod[0].g_StartTime < endTime)//则入场时间为时段一的开始时间
                                startTime = arrPeriod[0].g_StartTime;
                        }
                    }
                }
            }
            // Partial minutes round up, so 10 minutes 1 second counts as 11 minutes.
            double TotalMinutes = Math.Ceiling((endTime - startTime).TotalMinutes);
            //不免费则入场金额
            if (TotalMinutes == 0)
                return NoInAmount;
            // When isMulNoneFree is set, free minutes count only if IsTodayEnter is false; a
            // same-day stay keeps its full duration.
            if (isMulNoneFree)
            {//如果计算最大时间段不允许时间段中间免费  则进场不会减免费时间
                if (!IsTodayEnter)
                {//当天进出场不会减免费时间
                    if (TotalMinutes <= freeMinute)//时间段内直接免费
                        return 0;
                    else
                    {
                        // With overNoHaveStart set, a stay longer than the free time is charged in
                        // full from entry; otherwise the free minutes are removed and the start
                        // moves forward by the same amount.
                        if (!overNoHaveStart)
                        {//超过免费时间开始计算
                            TotalMinutes = TotalMinutes - freeMinute;
                            startTime = startTime.AddMinutes(freeMinute);
                        }
                    }
                }
            }
            else
            {
                if (TotalMinutes <= freeMinute)//时间段内直接免费
                    return 0;
                else
                {
                    if (!overNoHaveStart)
                    {//超过免费时间开始计算
                        TotalMinutes = TotalMinutes - freeMinute;
                        startTime = startTime.AddMinutes(freeMinute);
                    }
                }
            }
            // Example: 3000 chargeable minutes give dayTotal 2 and decRemainMinutes 120.
            int dayTotal = Convert.ToInt32(Math.Floor(TotalMinutes / 1440));
            //不满一天的时间
            double decRemainMinutes = TotalMinutes % 1440;
            // The remainder is priced from the start moved forward by the whole days, so it covers
            // the final partial day up to endTime.
            DateTime begintime = startTime.AddDays(Convert.ToDouble(dayTotal));
            // If that final day falls outside the weekday filter, its remainder adds nothing.
            if (IsApplicableWeekDay(begintime))
            {
            money = GetLastDayMonery(begintime, endTime, decRemainMinutes, true);
            // The band pass first treats overnight bands as running into the next day. A zero
            // result is retried with them running from the day before.
            if (money == 0)
                money = GetLastDayMonery(begintime, endTime, decRemainMinutes, false);
            }
            //无规则的计费金额
            decimal Monay = 0;
            // Monay is the sum of every band's timeLimit and is used as the whole-day amount only
            // when no daily cap is set.
            for (int i = 0; i < arrPeriod.Count; i++)
            {
                Monay = Monay + arrPeriod[i].timeLimit;
            }
            //判断不满一天封顶
            if (dayMoney > 0 && money > dayMoney)
                money = dayMoney;
            // Each whole day adds dayMoney, or Monay when there is no daily cap. With a weekday
            // filter, day i is counted only if startTime plus i days qualifies. Example: dayMoney
            // 30 and 2 whole days add 60.
            if (dayMoney > 0)
            {
                if (!HasWeekDayFilter())
                    money += dayMoney * dayTotal;
                else
                    for (int i = 0; i < dayTotal; i++)
                        if (IsApplicableWeekDay(startTime.AddDays(i)))
                            money += dayMoney;
            }
            else if (Monay > 0)
            {
                if (!HasWeekDayFilter())
                    money += Monay * dayTotal;
                else
                    for (int i = 0; i < dayTotal; i++)
                        if (IsApplicableWeekDay(startTime.AddDays(i)))
                            money += Monay;
            }
            // The overall cap is applied last, after the partial day and the whole days are
            // summed; zero means no cap.
            if (money > mostMoney && mostMoney > 0)
                money = mostMoney;
            return money;
        }

        /// <summary>
        /// 计算时间段最后一天的金额
        /// </summary>
        /// <param name="dateInTime">入场时间</param>
        /// <param name="dateEndTime">离场时间</param>
        /// <param name="decRemainMinutes">剩余时间</param>
        /// <param name="blAddDay">如时段是否已加一天</param>        
        private decimal GetLastDayMonery(DateTime dateInTime, DateTime dateEndTime, double decRemainMinutes, bool blAddDay)
        {
            decimal money = 0;
            decimal PerDayMoney = 0;
            // Each band is laid over the exit date; the first band that contains dateInTime is
            // priced, and a stay that ends inside it stops the loop.
            for (int i = 0; i < arrPeriod.Count; i++)
            {
                DateTime starhour = new DateTime(dateEndTime.Year, dateEndTime.Month, dateEndTime.Day, arrPeriod[i].starHour, arrPeriod[i].starMinute, 0);
                DateTime endhour = new DateTime(dateEndTime.Year, dateEndTime.Month, dateEndTime.Day, arrPeriod[i].endHour, arrPeriod[i].endMinute, 0);
                // A band whose start is later than its end crosses midnight. It is widened forward
                // by a day when blAddDay is set, or backward otherwise.
                if (starhour > endhour)
                {
                    if (blAddDay)
                    {
                        endhour = endhour.AddDays(1);
                    }
                    else
                    {
                        starhour = starhour.AddDays(-1);
                    }
                }
                else if (starhour.Hour <= dateInTime.Hour && endhour.Hour >= dateInTime.Hour)
                {//如10-10 22-5
                    // If the band lies on a later day than the entry, or starts after the entry
                    // time, both ends move back a day so an earlier entry can still fall inside
                    // it.
                    if (starhour.Day > dateInTime.Day || starhour > dateInTime)
                    {
                        endhour = endhour.AddDays(-1);
                        starhour = starhour.AddDays(-1);
                    }
                }
                // An entry outside every band adds nothing, so the method can return 0; callers
                // read that as a signal to retry with the other overnight setting.
                if (dateInTime >= starhour && dateInTime < endhour)
                {//看时间是否在当前时间段内
                    // When the exit is inside the same band, the whole remainder is charged at
                    // this band's rate.
                    if (dateEndTime >= starhour && dateEndTime < endhour)//计算到出场时间为止
                    {
                        PerDayMoney = PerMonery(decRemainMinutes, arrPeriod[i]);
                        money += PerDayMoney;
                        break;
                    }
                    else//不在当天结束
                    {
                        // Only the minutes up to the band's end are charged here, rounded up. The
                        // rest is priced by recursion from just past that end with the remaining
                        // minutes reduced.
                        TimeSpan sp = endhour - dateInTime;
                        double thisdayMinutes = Math.Ceiling(sp.TotalMinutes);
                        PerDayMoney = PerMonery(thisdayMinutes, arrPeriod[i]);
                        money += PerDayMoney;
                        //剩余时间
                        DateTime dtBegin = endhour.AddSeconds(1);//降低影响
                        // The recursive call tries forward widening first and falls back to
                        // backward widening. If both return zero and this call used backward
                        // widening, forward widening is tried a last time.
                        PerDayMoney = GetLastDayMonery(dtBegin, dateEndTime, decRemainMinutes - thisdayMinutes, true);
                        if (PerDayMoney == 0)
                            PerDayMoney = GetLastDayMonery(dtBegin, dateEndTime, decRemainMinutes - thisdayMinutes, false);
                        if (!blAddDay && PerDayMoney == 0)
                            money += GetLastDayMonery(dtBegin, dateEndTime, decRemainMinutes - thisdayMinutes, true);
                        else
                            money += PerDayMoney;
                    }
                }
            }
            return money;
        }
        /// <summary>
        /// 计算单个规则的费用值
        /// </summary>
        /// <param name="RemainMinutes">剩余时间</param>
        /// <param name="FeeSet">收费规则设定值</param>
        /// <returns>费用值</returns>
        private decimal PerMonery(double RemainMinutes, feeTranstime FeeSet)
        {
            decimal money = 0;
            //首次收费
            money = FeeSet.fristMoney;
            // Example: fristMoney 5, fristMinute 60, overMinute 30, overMoney 2 and 100 minutes
            // give 5 + ceil(40/30)·2 = 9. A zero overMinute leaves only the first charge.
            if (RemainMinutes > FeeSet.fristMinute && FeeSet.overMinute > 0)
            {
                money = money + Convert.ToDecimal(Math.Ceiling((RemainMinutes - FeeSet.fristMinute) / FeeSet.overMinute)) * (FeeSet.overMoney);
            }
            //判断超出规则封顶金额
            if (money > FeeSet.timeLimit && FeeSet.timeLimit > 0)
                money = FeeSet.timeLimit;
            return money;
        }

        /// <summary>
        /// 转字符串
        /// </summary>
        public string ToText
        {
            get
            {
                // Each ticked weekday adds its localized name followed by a full-width comma.
                string WeekDay = "";
                if (IsMonday)
                {
                    WeekDay = WeekDay + LocalizationHelper.GetString("ZhouYi") + "，";
                }
                if (IsTuesday)
                {
                    WeekDay = WeekDay + LocalizationHelper.GetString("ZhouEr")+ "，";
                }
                if (IsWednesday)
                {
                    WeekDay = WeekDay + LocalizationHelper.GetString("ZhouSan") + "，";
                }
                if (IsThursday)
                {
                    WeekDay = WeekDay + LocalizationHelper.GetString("ZhouSi") + "，";
                }
                if (IsFriday)
                {
                    WeekDay = WeekDay + LocalizationHelper.GetString("ZhouWu") + "，";
                }
                if (IsSaturday)
                {
                    WeekDay = WeekDay + LocalizationHelper.GetString("ZhouLiu") + "，";
                }
                if (IsSunday)
                {
                    WeekDay = WeekDay + LocalizationHelper.GetString("ZhouRi") + "，";
                }
                // Free minutes are shown with no decimals through N0; the caps print their raw
                // decimal values between localized and currency-aware fragments.
                string temptext = WeekDay + LocalizationHelper.GetString("MianShou") + freeMinute.ToString("N0") + LocalizationHelper.GetString("FenZhong-MeitianShouFeiShangXian") + dayMoney.ToString() + CurrencyHelper.GetFeeRuleText("YuanZgsfsx") + mostMoney.ToString() + CurrencyHelper.GetCurrencyDisplay();
                // Each band adds its own text in list order.
                foreach (var item in arrPeriod)
                {
                    temptext = temptext + item.ToText;
                }
                // Notes for overNoHaveStart and isMulNoneFree are added only when those flags are
                // set.
                if (overNoHaveStart)
                    temptext = temptext + LocalizationHelper.GetString("CgMfsjmyMfsj") + "。";
                if (isMulNoneFree)
                    temptext = temptext + LocalizationHelper.GetString("JDTSCJCYMianFeiShiDuan") + "。";
                return temptext;
            }
        }
    }
}
