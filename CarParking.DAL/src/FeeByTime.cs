/*
 * Computes parking fees for a stay between an entry time and an exit time, using time-of-day bands
 * that each charge a first period plus repeated overtime blocks. FeeByTime and FeeByTimeActual
 * follow the same pipeline: remove free and discount minutes, split the stay into whole 24-hour
 * days and a remainder, fill the gaps between configured bands with zero-priced bands, price the
 * remainder by walking from band to band through the recursive GetSectionMonery, and add a per-day
 * charge for each whole day. FeeByTime also tracks the share that falls in bands whose paytype is
 * set, and applies day and overall caps; FeeByTimeActual adds OneDayMoney per whole day and
 * applies no caps. The gap-filling step appends to the band list held by the object; getMoney and
 * GetMoney take those bands off again once the remainder is priced. The ToText properties, together
 * with PeriodActualFee and TimeAdvance, build localized summaries of the rules.
 */
using CarParking.Comm.Helper;
using System;
using System.Collections.Generic;
using System.Text;

namespace CarParking.DAL
{

    /// <summary>
    /// 按时段计费
    /// </summary>
    [Serializable]
    public class FeeByTime
    {
        /// <summary>
        /// 免费时长 0 不免费
        /// </summary>
        public double freeMinute { get; set; }
        /// <summary>
        /// 1天封顶价格
        /// </summary>
        public decimal dayMoney { get; set; }
        /// <summary>
        /// 最高收费 0 不限制
        /// </summary>
        public decimal mostMoney { get; set; }
        /// <summary>
        /// 时间段
        /// </summary>
        public List<feeTime> arr { get; set; }
        /// <summary>
        /// 仅当天首次进场免费
        /// </summary>
        public bool isMulNoneFree { get; set; }
        /// <summary>
        /// 超时后不扣除免费时长
        /// </summary>
        public bool overNoHaveStart { get; set; }
        /// <summary>
        /// 超过24免费
        /// </summary>
        public bool IsOver24Free { get; set; }
        /// <summary>
        /// 每个时段都有单独首次费用
        /// </summary>
        public bool IsHaveFirstTime { get; set; }
        /// <summary>
        /// 是否完整时间
        /// </summary>
        public bool IsCompleteTime { get; set; }

        /// <summary>
        /// 获取金额
        /// </summary>
        /// <param name="startTime">进场时间</param>
        /// <param name="endTime">出场时间</param>
        /// <param name="CardMoney">月租卡金额</param>
        /// <param name="IsTodayEnter">进场日期是不是今天</param>
        /// <param name="discountHour">折扣免费时间</param>
        /// <param name="freeMinutes">免费分钟数</param>
        /// <param name="noneFirstTime">是否计首段费用</param>
        /// <returns></returns>
        public decimal getMoney(DateTime startTime, DateTime endTime, out decimal CardMoney, bool IsTodayEnter, double discountHour, double freeMinutes, bool noneFirstTime)
        {
            // The first total is the full fee; the second is the part of it that falls in bands
            // whose paytype is set, and it is returned through CardMoney.
            decimal TotalPriceNotCard = 0, TotalPriceToCard = 0;//返回收费的金额(不减去临时停车卡的金额),停车卡的金额
            CardMoney = 0;
            // It throws only when both times still carry the default date of year 1; a single
            // unset time passes this check.
            if (startTime.ToString("yyyy-MM-dd") == "0001-01-01" && endTime.ToString("yyyy-MM-dd") == "0001-01-01")//有出入才计算
            {
                throw new Exception(LocalizationHelper.GetString("CanShuBuNengWeiKong"));
            }
            TimeSpan ts = endTime - startTime;
            // Minutes are rounded up, so a stay of 61.2 minutes counts as 62, and all later
            // arithmetic works on this whole-minute count.
            double totalMinute = Math.Ceiling(ts.TotalMinutes); //总共停车的分钟数
            // Free minutes come from the freeMinutes argument; a stay no longer than that returns
            // 0 before any band is examined, with CardMoney left at 0.
            if (freeMinutes > 0)
            {
                totalMinute -= freeMinutes;
                if (totalMinute <= 0)
                {
                    return 0;
                }
                else
                {
                    // The entry moves forward by the free minutes so that band lookups begin where
                    // charging begins and the priced window still ends at the exit.
                    startTime = startTime.AddMinutes(freeMinutes);
                }
            }
            if (discountHour > 0)
            {
                // Discount hours become whole minutes rounded up, so 0.75 hours gives 45 and 1.01
                // hours gives 61 (60.6 rounded up); the same return-0 and shift-entry rules as for
                // free minutes then apply.
                double freeMinutes2 = Math.Ceiling(60 * discountHour);
                totalMinute -= freeMinutes2;
                if (totalMinute <= 0)
                {
                    return 0;
                }
                else
                {
                    startTime = startTime.AddMinutes(freeMinutes2);
                }
            }
            // Whole 24-hour days are split off from the remainder, so 1590 minutes gives days 1
            // and decRemainMinutes 150; whole days are charged as flat daily amounts further down,
            // and only the remainder is priced band by band.
            int days = Convert.ToInt32(Math.Floor(totalMinute / 24 / 60));
            double decRemainMinutes = totalMinute % (24 * 60);//剩下停车的分钟数
            // Moving the entry forward by the whole days makes the remainder window run from
            // startDateTime to endTime, which is less than one day long.
            DateTime startDateTime = startTime.AddDays(Convert.ToDouble(days));
            double TimePart2 = 0;
            if (decRemainMinutes > 0)
            {
                #region  去掉每个时段的交集
                // startData and endData track the span built up from bands that meet edge to edge;
                // the first pass replaces their initial values.
                DateTime startData = DateTime.Now, endData = startData;
                bool IsHas = true;
                int arrCount = arr.Count;
                // The count is taken once before the loop, so bands appended inside it are not
                // visited in this pass.
                for (int i = 0, length = arr.Count; i < length; i++)
                {
                    // Each band is placed on the exit date; a band whose start is later than its
                    // end wraps past midnight, so its end moves to the next day and 20:00–08:00
                    // becomes exit-day 20:00 to next-day 08:00.
                    DateTime starTime = new DateTime(endTime.Year, endTime.Month, endTime.Day, arr[i].starHour, arr[i].starMinute, 0),
                        endTempTime = new DateTime(endTime.Year, endTime.Month, endTime.Day, arr[i].endHour, arr[i].endMinute, 0);
                    if (starTime > endTempTime) { endTempTime = endTempTime.AddDays(1); }
                    // The first band seeds the span; a band that starts exactly at the span end
                    // extends it forward, and one that ends exactly at the span start extends it
                    // backward.
                    if (i == 0) { startData = starTime; endData = endTempTime; }
                    else if (starTime == endData) { endData = endTempTime; }
                    else if (endTempTime == startData) { startData = starTime; }
                    else
                    {
                        // A band that touches neither edge leaves gaps, so two zero-priced bands
                        // are appended, one from the span end to this band's start and one from
                        // this band's end to the span start, and the closing step after the loop
                        // is skipped.
                        feeTime ft1 = getFeeTime(endData.Hour, endData.Minute, starTime.Hour, starTime.Minute);
                        arr.Add(ft1);
                        feeTime ft2 = getFeeTime(endTempTime.Hour, endTempTime.Minute, startData.Hour, startData.Minute);
                        arr.Add(ft2);
                        IsHas = false;
                    }
                }
                // When every band chained edge to edge and together they cover less than 24 hours,
                // one zero-priced band closes the day from the span end round to its start; bands
                // 08:00–12:00 and 12:00–20:00 give span 08:00–20:00 and an added band 20:00–08:00.
                if (IsHas)
                {
                    if ((endData - startData).TotalHours < 24)
                    {
                        feeTime ft1 = getFeeTime(endData.Hour, endData.Minute, startData.Hour, startData.Minute);
                        arr.Add(ft1);
                    }
                }
                #endregion
                if (InTimeIsFirstTime(startDateTime))
                {
                    TimePart2 = arr[0].fristMinute;
                }
                else
                {
                    TimePart2 = arr[1].fristMinute;
                }
                // The remainder is priced first with overnight bands read as running into the day
                // after the exit date. A zero result, as when the entry lies in an overnight band
                // that began the evening before, triggers a second pricing that reads them as
                // starting the day before. noneFirstTime is passed as both firstSection and
                // alwaysFiresthoure.
                TotalPriceNotCard = GetSectionMonery(days, noneFirstTime, noneFirstTime, startDateTime, endTime, decRemainMinutes, true, out TotalPriceToCard);
                if (TotalPriceNotCard == 0)
                {
                    TotalPriceNotCard = GetSectionMonery(days, noneFirstTime, noneFirstTime, startDateTime, endTime, decRemainMinutes, false, out TotalPriceToCard);
                }
                // The zero-priced bands come off again, so the next call starts from the
                // configured bands.
                arr.RemoveRange(arrCount, arr.Count - arrCount);
            }
            // arrTimeLimit sums the limits of all bands and arrTimeLimitToCard sums those of
            // paytype bands. These sums become the per-day charge for whole days when no daily
            // price is set.
            decimal arrTimeLimit = 0, arrTimeLimitToCard = 0;
            for (int i = 0; i < arr.Count; i++)
            {
                arrTimeLimit += arr[i].timeLimit;
                if (arr[i].paytype)
                {
                    arrTimeLimitToCard += arr[i].timeLimit;
                }
            }
            // With a daily price set, the partial-day remainder is capped at dayMoney, and the
            // card share is lowered so it never exceeds the capped total.
            if (dayMoney != 0)
            {
                if (TotalPriceNotCard > dayMoney)
                {
                    TotalPriceNotCard = dayMoney;
                    if (TotalPriceToCard > TotalPriceNotCard)
                    {
                        TotalPriceToCard = TotalPriceNotCard;
                    }
                }
            }
            if (dayMoney != 0)
            {
                // Each whole day is charged dayMoney, so days 2, dayMoney 30 and a remainder of 12
                // give 72.
                TotalPriceNotCard = TotalPriceNotCard + days * dayMoney;
                // The card share per whole day is the smaller of dayMoney and the paytype band
                // limits: dayMoney 30 with card limits of 20 adds 20 a day, and with card limits
                // of 40 it adds 30.
                if (dayMoney < arrTimeLimitToCard)
                {
                    TotalPriceToCard = TotalPriceToCard + days * dayMoney;
                }
                else
                {
                    TotalPriceToCard = TotalPriceToCard + days * arrTimeLimitToCard;
                }
            }
            else
            {
                // Without a daily price, each whole day costs the sum of all band limits, and the
                // card share grows by the sum of the paytype band limits.
                TotalPriceNotCard = TotalPriceNotCard + days * arrTimeLimit;
                TotalPriceToCard = TotalPriceToCard + days * arrTimeLimitToCard;
            }
            // A positive mostMoney caps the whole stay, whole-day charges included, and the card
            // share is capped separately by the same value; a total of 72 with mostMoney 50
            // returns 50.
            if (TotalPriceNotCard > mostMoney && mostMoney > 0)
            {
                TotalPriceNotCard = mostMoney;
            }
            if (TotalPriceToCard > mostMoney && mostMoney > 0)
            {
                TotalPriceToCard = mostMoney;
            }
            // Only the full fee is floored at zero; the card share is returned as it stands.
            if (TotalPriceNotCard < 0)
            {
                TotalPriceNotCard = 0;
            }
            CardMoney = TotalPriceToCard;
            return TotalPriceNotCard;
        }

        /// <summary>
        /// 判断dateIn的时间 是否是其中某个时段的首段费用
        /// </summary>
        public bool InTimeIsFirstTime(DateTime dateIn)
        {
            // Returns true when dateIn lies inside any band, end points included; the loop
            // continues after a match and can only ever set the flag to true.
            bool IsFirstFee = false;
            foreach (feeTime model in arr)
            {
                DateTime star = new DateTime(dateIn.Year, dateIn.Month, dateIn.Day, model.starHour, model.starMinute, 0),
                   end = new DateTime(dateIn.Year, dateIn.Month, dateIn.Day, model.endHour, model.endMinute, 0);
                // A band whose start is before its end is tested on dateIn's own day.
                if (star < end)
                {
                    if (dateIn >= star && dateIn <= end)
                    {
                        IsFirstFee = true;
                    }
                }
                else
                {
                    // A band whose start is equal to or after its end is treated as crossing
                    // midnight and tried first as starting the day before dateIn; 20:00–08:00 then
                    // covers 07:00 as yesterday 20:00 to today 08:00.
                    DateTime otherDay = dateIn.AddDays(-1);
                    star = new DateTime(otherDay.Year, otherDay.Month, otherDay.Day, model.starHour, model.starMinute, 0);
                    end = new DateTime(dateIn.Year, dateIn.Month, dateIn.Day, model.endHour, model.endMinute, 0);
                    if (dateIn >= star && dateIn <= end)
                    {
                        IsFirstFee = true;
                    }
                    else
                    {
                        // If that fails, the band is tried as starting on dateIn's day and ending
                        // the next day, which covers 22:00 for the same 20:00–08:00 band.
                        otherDay = dateIn.AddDays(1);
                        star = new DateTime(dateIn.Year, dateIn.Month, dateIn.Day, model.starHour, model.starMinute, 0);
                        end = new DateTime(otherDay.Year, otherDay.Month, otherDay.Day, model.endHour, model.endMinute, 0);
                        if (dateIn >= star && dateIn <= end)
                        {
                            IsFirstFee = true;
                        }
                    }
                }
            }
            return IsFirstFee;
        }

        private feeTime getFeeTime(int startHour, int startMinute, int endHour, int endMinute)
        {
            // Builds a zero-priced band for filling gaps: both prices and the limit are 0, so
            // minutes in it cost nothing through PerMonery or PerOverMonery, and overMinute 1
            // keeps the block size non-zero.
            return new feeTime()
            {
                overMoney = 0,//每超
                overMinute = 1,//分钟
                timeLimit = 0,//时段限额
                fristMinute = 1,//前段
                fristMoney = 0,//费用
                starHour = startHour,//时段开始小时   
                starMinute = startMinute,//时段开始分钟
                endHour = endHour,//时段结束小时
                endMinute = endMinute,//时段结束分钟
            };
        }

        /// <summary>
        /// 获取某段时间总价
        /// </summary>
        /// <param name="days">停车天数</param>
        /// <param name="firstSection">是不是第一段时间</param>
        /// <param name="alwaysFiresthoure">所有时段是不是有首小时的</param>
        /// <param name="dateInTime">某段时间的开始时间</param>
        /// <param name="dateEndTime">某段时间的结束时间</param>
        /// <param name="decRemainMinutes">某段时间的分钟数</param>
        /// <param name="blAddDay">时段是不是跨第二个晚上</param>
        /// <returns></returns>
        private decimal GetSectionMonery(int days, bool firstSection, bool alwaysFiresthoure, DateTime dateInTime, DateTime dateEndTime, double decRemainMinutes, bool blAddDay, out decimal cardPay)
        {
            // Prices the window from dateInTime to dateEndTime, decRemainMinutes long. It finds
            // the band holding dateInTime, charges that band up to its end or up to the exit, and
            // calls itself for the rest from the band's end. cardPay collects the amounts from
            // paytype bands. blAddDay decides whether overnight bands run forward from the exit
            // date or backward into it.
            decimal decMonery = 0, Monery = 0;
            cardPay = 0;
            for (int i = 0; i < arr.Count; i++)
            {
                // Bands are built on the exit date and then shifted so that the band holding the
                // entry, which may lie on an earlier date, can be matched.
                DateTime star = new DateTime(dateEndTime.Year, dateEndTime.Month, dateEndTime.Day, arr[i].starHour, arr[i].starMinute, 0),
                    end = new DateTime(dateEndTime.Year, dateEndTime.Month, dateEndTime.Day, arr[i].endHour, arr[i].endMinute, 0);
                if (star > end)
                {
                    if (blAddDay)
                    {
                        // Overnight band read forward: exit-day 20:00 to next-day 08:00.
                        end = end.AddDays(1);
                    }
                    else
                    {
                        // Overnight band read backward: previous-day 20:00 to exit-day 08:00, and
                        // if that start is still after the entry both ends move back one more day;
                        // with entry on day 1 at 02:00, exit on day 2 and band 20:00–08:00, the
                        // band becomes day 0 20:00 to day 1 08:00 and holds the entry.
                        star = star.AddDays(-1);
                        if (star > dateInTime)
                        {
                            end = end.AddDays(-1);
                            star = star.AddDays(-1);
                        }
                    }
                }
                else
                {
                    // A same-day band whose hours cover the entry hour moves back a day when,
                    // placed on the exit date, it starts after the entry; the day test compares
                    // day-of-month numbers only. With entry on day 1 at 10:00, exit on day 2 at
                    // 09:00 and band 08:00–20:00, the band moves to day 1 and holds the entry.
                    if (star.Hour <= dateInTime.Hour && end.Hour >= dateInTime.Hour)
                    {
                        if (star.Day > dateInTime.Day || star > dateInTime)
                        {
                            end = end.AddDays(-1);
                            star = star.AddDays(-1);
                        }
                    }
                }
                // The entry test is half-open, with the start included and the end excluded, while
                // the exit test includes the end, so an exit exactly at a band end is priced
                // inside that band.
                if (dateInTime >= star && dateInTime < end)//其中一个时段
                {
                    if (dateEndTime >= star && dateEndTime <= end)//这段时段包含了出场时间在里面
                    {
                        // When the exit lies in the same band, the whole remaining window is
                        // priced in this band and the loop stops. The band's first-period price
                        // applies with IsHaveFirstTime, or on the first section when no whole days
                        // were split off; otherwise only overtime blocks are charged.
                        if (IsHaveFirstTime)
                        {
                            Monery = PerMonery(decRemainMinutes, arr[i]);
                        }
                        else
                        {
                            if (firstSection && days == 0)
                            {
                                Monery = PerMonery(decRemainMinutes, arr[i]);
                            }
                            else
                            {
                                Monery = PerOverMonery(decRemainMinutes, arr[i]);
                            }
                        }
                        decMonery += Monery;
                        if (arr[i].paytype)
                        {
                            cardPay += Monery;
                        }
                        break;
                    }
                    else//出场时间在这段时间之前
                    {
                        // The exit lies past this band's end. On the first section with no whole
                        // days, the first period is charged here and the rest of the stay is
                        // priced from where that period or the band ends.
                        if (firstSection && days == 0)
                        {
                            // A remainder no longer than the first period costs exactly fristMoney
                            // even though the exit lies beyond the band, and pricing stops;
                            // fristMinute 60 with a remainder of 40 gives fristMoney.
                            if (decRemainMinutes <= arr[i].fristMinute)
                            {
                                decMonery += arr[i].fristMoney;
                                if (arr[i].paytype)
                                {
                                    cardPay += arr[i].fristMoney;
                                }
                                break;
                            }
                            else
                            {
                                DateTime endTotal = end;
                                // If the first period ends before the band does, the minutes up to
                                // the band end are priced here with PerMonery.
                                if (dateInTime.AddMinutes(Formatter.ToDouble(arr[i].fristMinute)) < end)
                                {
                                    double totalMinute = 0;
                                    TimeSpan ts = end - dateInTime;
                                    totalMinute = Math.Ceiling(ts.TotalMinutes);
                                    // IsCompleteTime rounds the billed time up to the first period
                                    // plus whole overtime blocks, which can run past the band end.
                                    // With entry 07:00, band end 08:00, fristMinute 45 and
                                    // overMinute 30, the 60 minutes become 45 plus one 30-minute
                                    // block, 75, so billing runs to 08:15.
                                    if (IsCompleteTime && arr[i].overMinute > 0)//完整时间段
                                    {
                                        totalMinute -= Formatter.ToDouble(arr[i].fristMinute);
                                        double chao = Math.Ceiling(totalMinute / Formatter.ToDouble(arr[i].overMinute));
                                        totalMinute = Formatter.ToDouble(arr[i].fristMinute) + chao * Formatter.ToDouble(arr[i].overMinute);
                                        endTotal = dateInTime.AddMinutes(totalMinute);
                                        // When that rounded end passes the exit, only the real
                                        // minutes from entry to exit are priced in this band and
                                        // nothing is left for later bands; in the example above,
                                        // an exit at 08:10 prices 70 minutes.
                                        if (endTotal > dateEndTime)
                                        {
                                            ts = dateEndTime - dateInTime;
                                            totalMinute = Math.Ceiling(ts.TotalMinutes);
                                            Monery = PerMonery(totalMinute, arr[i]);
                                            decMonery += Monery;
                                            if (arr[i].paytype)
                                            {
                                                cardPay += Monery;
                                            }
                                            break;
                                        }
                                    }

                                    Monery = PerMonery(totalMinute, arr[i]);
                                    decMonery += Monery;
                                    if (arr[i].paytype)
                                    {
                                        cardPay += Monery;
                                    }

                                }
                                else
                                {
                                    // The first period reaches or passes the band end, so only
                                    // fristMoney is charged. With IsCompleteTime the next band
                                    // starts pricing where the first period ends, otherwise at the
                                    // band end; entry 07:30, band end 08:00 and fristMinute 60
                                    // give a next start of 08:30 or 08:00.
                                    if (IsCompleteTime)//完整时间段
                                    {
                                        endTotal = dateInTime.AddMinutes(Formatter.ToDouble(arr[i].fristMinute));

                                    }
                                    decMonery += arr[i].fristMoney;
                                    if (arr[i].paytype)
                                    {
                                        cardPay += arr[i].fristMoney;
                                    }
                                }

                                // The minutes left after this band or rounded period, rounded up,
                                // become the window for the recursive call.
                                TimeSpan ts2 = dateEndTime - endTotal;//某段时间的分钟数
                                double decRemainMinutes2 = Math.Ceiling(ts2.TotalMinutes);
                                decimal cardPay2 = 0;
                                // The rest is priced recursively from endTotal with
                                // alwaysFiresthoure as firstSection, so later bands charge a first
                                // period only when that flag is set, using the same
                                // forward-then-backward retry as getMoney.
                                Monery = GetSectionMonery(days, alwaysFiresthoure, alwaysFiresthoure, endTotal, dateEndTime, decRemainMinutes2, true, out cardPay2);
                                if (Monery == 0)
                                {
                                    Monery = GetSectionMonery(days, alwaysFiresthoure, alwaysFiresthoure, endTotal, dateEndTime, decRemainMinutes2, false, out cardPay2);
                                }
                                cardPay += cardPay2;
                                // When this call reads overnight bands backward and the rest still
                                // comes to 0, the forward reading is priced once more and its
                                // amount and card share are added; otherwise the amount found
                                // above is added.
                                if (blAddDay == false && Monery == 0)
                                {
                                    cardPay2 = 0;
                                    decMonery += GetSectionMonery(days, alwaysFiresthoure, alwaysFiresthoure, endTotal, dateEndTime, decRemainMinutes2, true, out cardPay2);
                                    cardPay += cardPay2;
                                }
                                else
                                {
                                    decMonery += Monery;
                                }
                            }
                        }
                        else
                        {
                            // Reached when this is not the first section or whole days were split
                            // off: the minutes from the entry to this band's end are charged here,
                            // and the next segment starts one second after the band end.
                            DateTime endTotal = end.AddSeconds(1);
                            double totalMinute = 0;
                            TimeSpan ts = end - dateInTime;
                            totalMinute = Math.Ceiling(ts.TotalMinutes);

                            // With IsHaveFirstTime every band charges its first period again;
                            // without it, only overtime blocks are charged from the first minute.
                            if (IsHaveFirstTime)
                            {
                                Monery = PerMonery(totalMinute, arr[i]);
                            }
                            else
                            {
                                Monery = PerOverMonery(totalMinute, arr[i]);
                            }
                            decMonery += Monery;
                            if (arr[i].paytype)
                            {
                                cardPay += Monery;
                            }
                            decimal cardPay2 = 0;
                            // The recursive window length is the remaining minutes less the
                            // minutes just charged, not a value recomputed from the times.
                            Monery = GetSectionMonery(days, alwaysFiresthoure, alwaysFiresthoure, endTotal, dateEndTime, decRemainMinutes - totalMinute, true, out cardPay2);
                            if (Monery == 0)
                            {
                                Monery = GetSectionMonery(days, alwaysFiresthoure, alwaysFiresthoure, endTotal, dateEndTime, decRemainMinutes - totalMinute, false, out cardPay2);
                            }
                            cardPay += cardPay2;
                            if (blAddDay == false && Monery == 0)
                            {
                                cardPay2 = 0;
                                decMonery += GetSectionMonery(days, alwaysFiresthoure, alwaysFiresthoure, endTotal, dateEndTime, decRemainMinutes - totalMinute, true, out cardPay2);
                                cardPay += cardPay2;
                            }
                            else
                            {
                                decMonery += Monery;
                            }
                        }
                        break;
                    }
                }
            }
            return decMonery;
        }
        /// <summary>
        /// 算首费
        /// </summary>
        /// <param name="RemainMinutes">剩余的分钟数</param>
        private decimal PerMonery(double RemainMinutes, feeTime FeeSet)
        {
            // Charges fristMoney for the first fristMinute minutes and, beyond that, one overMoney
            // per started overMinute block, capped at timeLimit when it is positive. With
            // fristMinute 60, fristMoney 5, overMinute 30, overMoney 2 and 100 minutes, the fee is
            // 5 plus 2 blocks at 2, giving 9; with timeLimit 8 it returns 8.
            decimal resultFee = 0;
            resultFee = FeeSet.fristMoney;
            if (RemainMinutes > FeeSet.fristMinute)
            {
                if (FeeSet.overMinute > 0)
                {
                    resultFee += Formatter.ToDecimal(Math.Ceiling(((RemainMinutes - FeeSet.fristMinute) / FeeSet.overMinute))) * FeeSet.overMoney;
                }
                // The limit is checked only once the first period is exceeded, so fristMoney alone
                // is never reduced by it.
                if (resultFee > FeeSet.timeLimit && FeeSet.timeLimit > 0)
                {
                    resultFee = FeeSet.timeLimit;
                }
            }
            return resultFee;
        }
        /// <summary>
        /// 算超出费费
        /// </summary>
        /// <param name="RemainMinutes">剩余的分钟数</param>
        private decimal PerOverMonery(double RemainMinutes, feeTime FeeSet)
        {
            // Charges overtime blocks from the first minute, ceil(minutes / overMinute) ×
            // overMoney, capped at a positive timeLimit; 100 minutes with overMinute 30 and
            // overMoney 2 gives 4 blocks, 8. When overMinute is 0 or below, the fee is 0.
            decimal resultFee = 0;
            if (FeeSet.overMinute > 0)
            {
                resultFee = Formatter.ToDecimal(Math.Ceiling(RemainMinutes / FeeSet.overMinute)) * FeeSet.overMoney;
            }
            if (resultFee > FeeSet.timeLimit && FeeSet.timeLimit > 0)
            {
                resultFee = FeeSet.timeLimit;
            }
            return resultFee;
        }
        /// <summary>
        /// 日志记录
        /// </summary>
        public string ToText
        {
            get
            {
                // Builds a localized summary of the free minutes and the daily and overall caps
                // with the currency text, then each band's own text, then a phrase for each flag;
                // the wording comes from localization keys and the loaded resources.
                string strText = LocalizationHelper.GetString("MianShou") + this.freeMinute.ToString() + LocalizationHelper.GetString("FenZhong-MeitianShouFeiShangXian") + dayMoney.ToString() + CurrencyHelper.GetFeeRuleText("YuanZgsfsx") + mostMoney.ToString() + CurrencyHelper.GetCurrencyDisplay();
                foreach (feeTime fee in arr)
                {
                    strText += fee.ToText;
                }
                if (overNoHaveStart)
                {
                    strText += LocalizationHelper.GetString("CsMyMeiFeiShiJian") + "；";
                }
                if (isMulNoneFree)
                {
                    strText += LocalizationHelper.GetString("JingDtScJcYMsSd") + "；";
                }
                if (IsOver24Free)
                {
                    strText += LocalizationHelper.GetString("Dd24XsZgSfbzDtZcCrMsTcf") + "；";
                }
                // IsHaveFirstTime and IsCompleteTime each add one of two phrases, whichever way
                // they are set.
                if (IsHaveFirstTime)
                {
                    strText += LocalizationHelper.GetString("MeiGeFdDyShouXiaoShi") + "。";
                }
                else
                {
                    strText += LocalizationHelper.GetString("ZyDydYouShouXiaoShi") + "。";
                }
                if (IsCompleteTime)
                {
                    strText += LocalizationHelper.GetString("KsjdsBcWzdSjdy") + "；";
                }
                else
                {
                    strText += LocalizationHelper.GetString("KsjdFjdWJsyKssj") + "；";
                }
                return strText;
            }
        }
    }

    /// <summary>
    /// 时段实际价格
    /// </summary>
    [Serializable]
    public class PeriodActualFee
    {
        /// <summary>
        /// 时段开始小时
        /// </summary>
        public int starHour { get; set; }
        /// <summary>
        /// 时段开始分钟
        /// </summary>
        public int starMinute { get; set; }
        /// <summary>
        /// 时段结束小时
        /// </summary>
        public int endHour { get; set; }
        /// <summary>
        /// 时段结束分钟
        /// </summary>
        public int endMinute { get; set; }
        /// <summary>
        /// 前多少分钟
        /// </summary>
        public double fristMinute { get; set; }
        /// <summary>
        /// 前段分钟之内费用
        /// </summary>
        public decimal fristMoney { get; set; }
        /// <summary>
        /// 每超出分钟
        /// </summary>
        public double overMinute { get; set; }
        /// <summary>
        /// 超出分钟费用
        /// </summary>
        public decimal overMoney { get; set; }

        /// <summary>
        /// 文本显示
        /// </summary>
        public string ToText
        {
            get
            {
                // Formats the period as hour:minute pairs with no zero padding, so 08:05 shows as
                // 8:5, followed by the first period and the overtime block; minute counts use the
                // N0 format and prices appear as stored.
                return this.starHour + ":" + this.starMinute + "~" + this.endHour + ":" + this.endMinute + LocalizationHelper.GetString("Shou") + this.fristMinute.ToString("N0") + LocalizationHelper.GetString("FenZhongShouFei") + this.fristMoney + CurrencyHelper.GetFeeRuleText("Yuan-MeiChao") + this.overMinute.ToString("N0") + LocalizationHelper.GetString("FenZhongShouFei") + this.overMoney + CurrencyHelper.GetCurrencyDisplay() + "，";
            }
        }
    }

    /// <summary>
    /// 按时段计费-时段实际价格算法
    /// </summary>
    [Serializable]
    public class FeeByTimeActual
    {
        /// <summary>
        /// 免费时长
        /// </summary>
        public double freeMinute { get; set; }
        /// <summary>
        /// 时段实际价格
        /// </summary>
        public List<PeriodActualFee> arrPeriod { get; set; }
        /// <summary>
        /// 仅当天首次进场免费
        /// </summary>
        public bool isMulNoneFree { get; set; }
        /// <summary>
        /// 超时后不扣除免费时长
        /// </summary>
        public bool overNoHaveStart { get; set; }
        /// <summary>
        /// 每个时段都有单独首次费用
        /// </summary>
        public bool IsHaveFirstTime { get; set; }
        /// <summary>
        /// 是否完整时间
        /// </summary>
        public bool IsCompleteTime { get; set; }
        /// <summary>
        /// 1天金额
        /// </summary>
        public decimal OneDayMoney { get; set; }

        /// <summary>
        /// 获取金额
        /// </summary>
        /// <param name="startTime">进场时间</param>
        /// <param name="endTime">出场时间</param>
        /// <param name="IsTodayEnter">进场日期是不是今天</param>
        /// <param name="discountHour">折扣免费时间</param>
        /// <returns></returns>
        public decimal GetMoney(DateTime startTime, DateTime endTime, bool IsTodayEnter, double discountHour)
        {
            // Only the full fee is returned; this pricing has no card share and no caps.
            decimal TotalPriceNotCard = 0;
            // Uses the same default-date check as FeeByTime.getMoney: it throws only when both
            // dates are unset.
            if (startTime.ToString("yyyy-MM-dd") == "0001-01-01" && endTime.ToString("yyyy-MM-dd") == "0001-01-01")//有出入才计算
            {
                throw new Exception(LocalizationHelper.GetString("CanShuBuNengWeiKong"));
            }
            TimeSpan ts = endTime - startTime;
            // Minutes are rounded up to whole minutes, as in FeeByTime.
            double totalMinute = Math.Ceiling(ts.TotalMinutes); //总共停车的分钟数
            // With isMulNoneFree, the free period applies only when IsTodayEnter is false;
            // otherwise any stay up to freeMinute minutes returns 0.
            if (isMulNoneFree)
            {
                if (!IsTodayEnter && totalMinute <= freeMinute) return 0;
            }
            else
            {
                if (totalMinute <= freeMinute) return 0;
            }
            // Unless overNoHaveStart is set or isMulNoneFree denies the free period, a stay is
            // billed without its first freeMinute minutes and the entry moves forward to match;
            // otherwise the whole stay is billed.
            if (!overNoHaveStart && !(isMulNoneFree && IsTodayEnter))
            {
                totalMinute -= freeMinute;
                startTime = startTime.AddMinutes(Convert.ToDouble(freeMinute));
            }
            if (discountHour > 0)
            {
                // The minute count drops by the discount rounded up to whole minutes, while the
                // entry moves by the exact hours, so 0.51 hours removes 31 minutes but shifts the
                // entry by 30.6 minutes.
                totalMinute -= Math.Ceiling(discountHour * 60);
                startTime = startTime.AddHours(discountHour);
            }
            // Uses the same whole-day split as FeeByTime.getMoney: 1590 minutes gives 1 day and
            // 150 minutes.
            int days = Convert.ToInt32(Math.Floor(totalMinute / 24 / 60));
            double decRemainMinutes = totalMinute % (24 * 60);//剩下停车的分钟数
            DateTime startDateTime = startTime.AddDays(Convert.ToDouble(days));
            // The filler periods are appended before the zero-remainder check and come off again
            // after it, so the next call starts from the configured periods.
            int periodCount = arrPeriod.Count;
            GetPeriodFeeArray(endTime);
            if (decRemainMinutes > 0)
            {
                // TimePart2 is the first-period length of the first period when the shifted entry
                // lies inside any period, and of the second period otherwise; the second case
                // needs arrPeriod to hold at least two entries.
                double TimePart2 = InTimeIsFirstTime(startDateTime) ? arrPeriod[0].fristMinute : arrPeriod[1].fristMinute;
                // The first-period price is charged only when the discount in whole minutes is
                // shorter than that period. With fristMinute 60, discountHour 0.5 gives 30, which
                // is shorter, so the result is true; discountHour 1 gives 60, which is not
                // shorter, so only overtime blocks are charged.
                bool IsAddMinutes = Math.Ceiling(60 * discountHour) < TimePart2;
                // Overnight periods are read forward first, and backward when that gives 0, as in
                // FeeByTime.
                TotalPriceNotCard = GetSectionMonery(IsAddMinutes, startDateTime, endTime, decRemainMinutes, true);
                if (TotalPriceNotCard == 0)
                {
                    TotalPriceNotCard = GetSectionMonery(IsAddMinutes, startDateTime, endTime, decRemainMinutes, false);
                }
            }
            arrPeriod.RemoveRange(periodCount, arrPeriod.Count - periodCount);
            // Each whole day adds OneDayMoney, and nothing caps the resulting total.
            if (days > 0)
            {
                TotalPriceNotCard = TotalPriceNotCard + days * OneDayMoney;
            }
            return TotalPriceNotCard;
        }

        /// <summary>
        /// 判断dateIn的时间 是否是其中某个时段的首段费用
        /// </summary>
        public bool InTimeIsFirstTime(DateTime dateIn)
        {
            // Applies the same test as FeeByTime.InTimeIsFirstTime over arrPeriod: true when
            // dateIn lies inside any period with its ends included, trying overnight periods both
            // as ending on dateIn's day and as starting on it.
            bool IsFirstFee = false;
            foreach (PeriodActualFee model in arrPeriod)
            {
                DateTime star = new DateTime(dateIn.Year, dateIn.Month, dateIn.Day, model.starHour, model.starMinute, 0),
                   end = new DateTime(dateIn.Year, dateIn.Month, dateIn.Day, model.endHour, model.endMinute, 0);
                if (star < end)
                {
                    if (dateIn >= star && dateIn <= end)
                    {
                        IsFirstFee = true;
                    }
                }
                else
                {
                    DateTime otherDay = dateIn.AddDays(-1);
                    star = new DateTime(otherDay.Year, otherDay.Month, otherDay.Day, model.starHour, model.starMinute, 0);
                    end = new DateTime(dateIn.Year, dateIn.Month, dateIn.Day, model.endHour, model.endMinute, 0);
                    if (dateIn >= star && dateIn <= end)
                    {
                        IsFirstFee = true;
                    }
                    else
                    {
                        otherDay = dateIn.AddDays(1);
                        star = new DateTime(dateIn.Year, dateIn.Month, dateIn.Day, model.starHour, model.starMinute, 0);
                        end = new DateTime(otherDay.Year, otherDay.Month, otherDay.Day, model.endHour, model.endMinute, 0);
                        if (dateIn >= star && dateIn <= end)
                        {
                            IsFirstFee = true;
                        }
                    }
                }
            }
            return IsFirstFee;
        }

        /// <summary>
        /// 获取时段费用 去掉每个时段的交集
        /// </summary>
        public void GetPeriodFeeArray(DateTime endTime)
        {
            // Fills the gaps between periods with zero-priced periods, building the span the same
            // way as FeeByTime.getMoney: periods are placed on endTime's date and chained edge to
            // edge. Two fillers are added around a period that touches neither edge, or one filler
            // closes a span shorter than 24 hours.
            DateTime startData = DateTime.Now, endData = startData;
            bool IsHas = true;
            // The count is fixed before the loop, so the appended fillers are not checked again.
            for (int i = 0, length = arrPeriod.Count; i < length; i++)
            {
                DateTime starTime = new DateTime(endTime.Year, endTime.Month, endTime.Day, arrPeriod[i].starHour, arrPeriod[i].starMinute, 0),
                    endTempTime = new DateTime(endTime.Year, endTime.Month, endTime.Day, arrPeriod[i].endHour, arrPeriod[i].endMinute, 0);
                if (starTime > endTempTime) { endTempTime = endTempTime.AddDays(1); }
                if (i == 0) { startData = starTime; endData = endTempTime; }
                else if (starTime == endData) { endData = endTempTime; }
                else if (endTempTime == startData) { startData = starTime; }
                else
                {
                    PeriodActualFee ft1 = getFeeTime(endData.Hour, endData.Minute, starTime.Hour, starTime.Minute);
                    arrPeriod.Add(ft1);
                    PeriodActualFee ft2 = getFeeTime(endTempTime.Hour, endTempTime.Minute, startData.Hour, startData.Minute);
                    arrPeriod.Add(ft2);
                    IsHas = false;
                }
            }
            // A single period 07:00–19:00 gives a filler from 19:00 to 07:00.
            if (IsHas)
            {
                if ((endData - startData).TotalHours < 24)
                {
                    PeriodActualFee ft1 = getFeeTime(endData.Hour, endData.Minute, startData.Hour, startData.Minute);
                    arrPeriod.Add(ft1);
                }
            }
        }
        /// <summary>
        /// 获取一天的费用
        /// </summary>
        /// <returns></returns>
        public decimal GetOneDayMoney()
        {
            // Prices one full day as a 24-hour window starting at the first period's start on the
            // current date, with IsHaveFirstTime deciding whether the first period charges its
            // first-period price.
            DateTime endTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, arrPeriod[0].starHour, arrPeriod[0].starMinute, 0);
            // This call also appends filler periods to arrPeriod.
            GetPeriodFeeArray(endTime);
            return GetSectionMonery(IsHaveFirstTime, endTime, endTime.AddDays(1), 24 * 60, true);
        }

        private PeriodActualFee getFeeTime(int startHour, int startMinute, int endHour, int endMinute)
        {
            // Filler period with both prices at 0; GetSectionMonery walks through it to the period
            // after the gap at no charge.
            return new PeriodActualFee()
            {
                overMinute = 1,//每超
                overMoney = 0,//分钟
                fristMinute = 1,//前段
                fristMoney = 0,//费用
                starHour = startHour,//时段开始小时   
                starMinute = startMinute,//时段开始分钟
                endHour = endHour,//时段结束小时
                endMinute = endMinute,//时段结束分钟
            };
        }

        /// <summary>
        /// 获取某段时间总价
        /// </summary>
        /// <param name="firstSection">是不是第一段时间</param>
        /// <param name="dateInTime">某段时间的开始时间</param>
        /// <param name="dateEndTime">某段时间的结束时间</param>
        /// <param name="decRemainMinutes">某段时间的分钟数</param>
        /// <param name="blAddDay">时段是不是跨第二个晚上</param>
        /// <returns></returns>
        private decimal GetSectionMonery(bool firstSection, DateTime dateInTime, DateTime dateEndTime, double decRemainMinutes, bool blAddDay)
        {
            // Runs the same recursive band walk as FeeByTime's GetSectionMonery, without the card
            // share, the whole-day test or limits.
            decimal Monery = 0, tempFee = 0;
            for (int i = 0; i < arrPeriod.Count; i++)
            {
                DateTime star = new DateTime(dateEndTime.Year, dateEndTime.Month, dateEndTime.Day, arrPeriod[i].starHour, arrPeriod[i].starMinute, 0),
                    end = new DateTime(dateEndTime.Year, dateEndTime.Month, dateEndTime.Day, arrPeriod[i].endHour, arrPeriod[i].endMinute, 0);
                if (star > end)
                {
                    if (blAddDay)
                    {
                        end = end.AddDays(1);
                    }
                    else
                    {
                        star = star.AddDays(-1);
                        if (star > dateInTime)
                        {
                            end = end.AddDays(-1);
                            star = star.AddDays(-1);
                        }
                    }
                }
                else
                {
                    // A same-day period covering the entry hour moves back a day when, placed on
                    // the exit date, it starts after the entry; the day test compares day-of-month
                    // numbers only.
                    if (star.Hour <= dateInTime.Hour && end.Hour >= dateInTime.Hour)
                    {
                        if (star.Day > dateInTime.Day || star > dateInTime)
                        {
                            end = end.AddDays(-1);
                            star = star.AddDays(-1);
                        }
                    }
                }
                if (dateInTime >= star && dateInTime < end)//其中一个时段
                {
                    if (dateEndTime >= star && dateEndTime <= end)//这段时段包含了出场时间在里面
                    {
                        // Both branches make the same choice: first-period pricing when
                        // firstSection is true, and overtime blocks only when it is false.
                        if (IsHaveFirstTime)
                        {
                            if (firstSection)
                            {
                                tempFee = PerMonery(decRemainMinutes, arrPeriod[i]);
                            }
                            else
                            {
                                tempFee = PerOverMonery(decRemainMinutes, arrPeriod[i]);
                                firstSection = false;
                            }
                        }
                        else
                        {
                            if (firstSection)
                            {
                                tempFee = PerMonery(decRemainMinutes, arrPeriod[i]);
                                firstSection = false;
                            }
                            else
                            {
                                tempFee = PerOverMonery(decRemainMinutes, arrPeriod[i]);
                            }
                        }
                        Monery += tempFee;
                        break;
                    }
                    else//出场时间在这段时间之前
                    {
                        // On the first section, the first period is charged in this period and the
                        // rest is priced recursively, with IsHaveFirstTime as firstSection for
                        // later periods.
                        if (firstSection)
                        {
                            if (decRemainMinutes <= arrPeriod[i].fristMinute)
                            {
                                Monery += arrPeriod[i].fristMoney;
                                break;
                            }
                            #region
                            else
                            {
                                DateTime endTotal = end;
                                double totalMinute = 0;
                                // IsCompleteTime rounding works as in FeeByTime: entry 07:00,
                                // period end 08:00, fristMinute 45 and overMinute 30 bill 75
                                // minutes to 08:15, or only the real minutes if the exit comes
                                // first.
                                if (dateInTime.AddMinutes(arrPeriod[i].fristMinute) < end)
                                {
                                    TimeSpan ts = end - dateInTime;
                                    totalMinute = Math.Ceiling(ts.TotalMinutes);
                                    if (IsCompleteTime && arrPeriod[i].overMinute > 0)//完整时间段
                                    {
                                        totalMinute -= arrPeriod[i].fristMinute;
                                        double chao = Math.Ceiling(totalMinute / arrPeriod[i].overMinute);
                                        totalMinute = arrPeriod[i].fristMinute + chao * arrPeriod[i].overMinute;
                                        endTotal = dateInTime.AddMinutes(totalMinute);
                                        if (endTotal > dateEndTime)
                                        {
                                            totalMinute = Math.Ceiling((dateEndTime - dateInTime).TotalMinutes);
                                            tempFee = PerMonery(totalMinute, arrPeriod[i]);
                                            Monery += tempFee;
                                            break;
                                        }
                                    }
                                    tempFee = PerMonery(totalMinute, arrPeriod[i]);
                                    Monery += tempFee;
                                }
                                else
                                {
                                    // The first period spans the period end, so fristMoney is
                                    // charged, and with IsCompleteTime the next segment starts at
                                    // the entry plus fristMinute.
                                    if (IsCompleteTime)//完整时间段
                                    {
                                        endTotal = dateInTime.AddMinutes(arrPeriod[i].fristMinute);
                                    }
                                    Monery += arrPeriod[i].fristMoney;
                                }
                                // The remaining minutes are recomputed from the times and rounded
                                // up.
                                double remainingMinutes = Math.Ceiling((dateEndTime - endTotal).TotalMinutes);//某段时间的分钟数
                                tempFee = GetSectionMonery(IsHaveFirstTime, endTotal, dateEndTime, remainingMinutes, true);
                                if (tempFee == 0)
                                {
                                    tempFee = GetSectionMonery(IsHaveFirstTime, endTotal, dateEndTime, remainingMinutes, false);
                                }
                                // When the backward reading also gives 0, the forward reading is
                                // added once more; otherwise the amount found above is added.
                                if (blAddDay == false && tempFee == 0)
                                {
                                    Monery += GetSectionMonery(IsHaveFirstTime, endTotal, dateEndTime, remainingMinutes, true);
                                }
                                else
                                {
                                    Monery += tempFee;
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            // Later sections charge only overtime blocks up to the period end,
                            // whatever IsHaveFirstTime is set to, and the next segment starts
                            // exactly at the period end.
                            DateTime endTotal = end;
                            double totalMinute = Math.Ceiling((end - dateInTime).TotalMinutes);
                            tempFee = PerOverMonery(totalMinute, arrPeriod[i]);
                            Monery += tempFee;

                            //某段时间的分钟数
                            double remainingMinutes = Math.Ceiling((dateEndTime - endTotal).TotalMinutes);
                            tempFee = GetSectionMonery(IsHaveFirstTime, endTotal, dateEndTime, remainingMinutes, true);
                            if (tempFee == 0)
                            {
                                tempFee = GetSectionMonery(IsHaveFirstTime, endTotal, dateEndTime, remainingMinutes, false);
                            }

                            if (blAddDay == false && tempFee == 0)
                            {
                                Monery += GetSectionMonery(IsHaveFirstTime, endTotal, dateEndTime, remainingMinutes, true);
                            }
                            else
                            {
                                Monery += tempFee;
                            }
                        }
                        break;
                    }
                }
            }
            return Monery;
        }

        /// <summary>
        /// 算首费
        /// </summary>
        /// <param name="RemainMinutes">剩余的分钟数</param>
        private decimal PerMonery(double RemainMinutes, PeriodActualFee FeeSet)
        {
            // Computes the same first-period price as FeeByTime.PerMonery but with no period
            // limit; fristMinute 60, fristMoney 5, overMinute 30, overMoney 2 and 100 minutes give
            // 9.
            decimal resultFee = 0;
            resultFee = FeeSet.fristMoney;
            // When overMinute is 0 or below, only fristMoney is charged.
            if (RemainMinutes > FeeSet.fristMinute && FeeSet.overMinute > 0)
            {
                resultFee += Formatter.ToDecimal(Math.Ceiling(((RemainMinutes - FeeSet.fristMinute) / FeeSet.overMinute))) * FeeSet.overMoney;
            }
            return resultFee;
        }
        /// <summary>
        /// 算超出费费
        /// </summary>
        /// <param name="RemainMinutes">剩余的分钟数</param>
        private decimal PerOverMonery(double RemainMinutes, PeriodActualFee FeeSet)
        {
            // Charges overtime blocks only, with no cap: 100 minutes in 30-minute blocks at 2 each
            // gives 8, and an overMinute of 0 or below gives 0.
            decimal resultFee = 0;
            if (FeeSet.overMinute > 0)
            {
                resultFee = Formatter.ToDecimal(Math.Ceiling(RemainMinutes / FeeSet.overMinute)) * FeeSet.overMoney;
            }
            return resultFee;
        }

        /// <summary>
        /// 日志记录
        /// </summary>
        public string ToText
        {
            get
            {
                // Builds a localized summary of the free minutes, each period's text including any
                // appended fillers, and the flag phrases; IsHaveFirstTime and IsCompleteTime each
                // add one of two phrases.
                string strText = LocalizationHelper.GetString("MianShou") + freeMinute.ToString() + LocalizationHelper.GetString("FenZhong") + "，";
                foreach (PeriodActualFee fee in arrPeriod)
                {
                    strText += fee.ToText;
                }
                if (overNoHaveStart)
                {
                    strText += LocalizationHelper.GetString("CsMyMeiFeiShiJian") + "；";
                }
                if (isMulNoneFree)
                {
                    strText += LocalizationHelper.GetString("JingDtScJcYMsSd") + "；";
                }
                if (IsHaveFirstTime)
                {
                    strText += LocalizationHelper.GetString("MeiGeFdDyShouXiaoShi") + "。";
                }
                else
                {
                    strText += LocalizationHelper.GetString("ZyDydYouShouXiaoShi") + "。";
                }
                if (IsCompleteTime)
                {
                    strText += LocalizationHelper.GetString("KsjdsBcWzdSjdy") + "；";
                }
                else
                {
                    strText += LocalizationHelper.GetString("KsjdFjdWJsyKssj") + "；";
                }
                return strText;
            }
        }
    }

    /// <summary>
    /// 按时段计费-计时预支 时段计费模板
    /// </summary>
    [Serializable]
    public class TimeAdvance
    {
        /// <summary>
        /// 时段开始小时
        /// </summary>
        public int starHour { get; set; }
        /// <summary>
        /// 时段开始分钟
        /// </summary>
        public int starMinute { get; set; }
        /// <summary>
        /// 时段结束小时
        /// </summary>
        public int endHour { get; set; }
        /// <summary>
        /// 时段结束分钟
        /// </summary>
        public int endMinute { get; set; }
        /// <summary>
        /// 阶段小时
        /// </summary>
        public int stageHour { get; set; }
        /// <summary>
        /// 每多少分钟
        /// </summary>
        public double preMinute { get; set; }
        /// <summary>
        /// 阶段小时内每多少分钟收多少钱
        /// </summary>
        public decimal firstPerMoney { get; set; }
        /// <summary>
        /// 阶段小时外每多少分钟收多少钱
        /// </summary>
        public decimal secondPerMoney { get; set; }
        /// <summary>
        /// 该时段的限额
        /// </summary>
        public decimal timeLimit { get; set; }
        /// <summary>
        /// 文本显示
        /// </summary>
        public string ToText
        {
            get
            {
                // Times are zero-padded to two digits, so 8:5 shows as 08:05; the rest lists the
                // stage hours, the rates before and after them per preMinute minutes, and the band
                // cap, using localized words and the currency text.
                return string.Format("{0}:{1}~{2}:{3}, {4}" + LocalizationHelper.GetString("XiaoShiYiNei") + "{5}" + CurrencyHelper.GetCurrencyDisplay() + "/{6}" + LocalizationHelper.GetString("FenZhong") + "，{4}" + LocalizationHelper.GetString("XiaoShiYiWai") + "{7}" + CurrencyHelper.GetCurrencyDisplay() + "/{8}" + LocalizationHelper.GetString("FenZhong") + "，" + LocalizationHelper.GetString("ShiDuanShangXian") + "{9}" + CurrencyHelper.GetCurrencyDisplay() + "。", starHour.ToString().PadLeft(2, '0'), starMinute.ToString().PadLeft(2, '0'), endHour.ToString().PadLeft(2, '0'), endMinute.ToString().PadLeft(2, '0'), stageHour, firstPerMoney, preMinute, stageHour, secondPerMoney, timeLimit);
            }
        }
    }
}
