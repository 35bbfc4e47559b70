/*
 * Turns one stay, from entry time to exit time, into a fee by switching on the tariff type,
 * parsing that tariff's JSON rule and letting the rule object price the time. The hourly-style
 * tariffs first adjust the free minutes. When a daily cap is set, they read the car's
 * ParkingHour24 window (when it closes and what has already been paid in it), split the stay at
 * the window end, cap each part and write breakdown rows through ParkingFeeAnalysisManager. The
 * day-pass tariff checks the car's payments, and the route tariff adds up charges per lane section
 * built from ParkingAreaRecord and FeeRuleSection data, returning any card deduction through
 * cardPay. Identical entry and exit times mostly fall back to NoInRecordAmount instead of being
 * priced.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.Service.Manager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

namespace CarParking.Service.Way
{           
    /// <summary>
    /// 计算停车费用(从点到点)
    /// </summary>
    public partial class CalculateFee
    {
        /// <summary>
        /// 计算停车费
        /// </summary>
        /// <param name="parkIn">当前停车记录</param>
        /// <param name="ruleId">当前计费规则</param>
        /// <param name="feetype">当前计费类型</param>
        /// <param name="feeRuleData">当前计费详细规则</param>
        /// <param name="expireCard">当前出口车卡过期天数</param>
        /// <param name="inTime">入车时间</param>
        /// <param name="outTime">出车时间</param>
        /// <param name="disHour">优惠小时</param>
        /// <param name="isTodayIn">今天不计费数组</param>
        /// <param name="cardPay">扣已收费(时长卡扣费)</param>
        /// <param name="lastOutTime">上次出场时间</param>
        /// <param name="isHoliday">是否是节假日</param>
        /// <param name="isHaveFreeTime">运行免费时长</param>
        /// <returns></returns>
        public decimal GetMoney(ParkingInRecord parkIn, int ruleId, FeeRuleTypeEnum feetype, string feeRuleData, int expireCard,
            DateTime inTime, DateTime outTime, double disHour, bool isTodayIn,
            out decimal cardPay, DateTime lastOutTime, bool isHoliday,bool isHaveFreeTime = true)
        {
            // dtIn and dtOut are working copies. The day-pass branch may move dtIn forward to a
            // midnight, and the route branch may pull dtOut back by the discount hours. inTime and
            // outTime keep the raw stay, and the window-straddling branches use them for their
            // free-minute test.
            DateTime dtIn = inTime;
            DateTime dtOut = outTime;
            // fee is the single result. Every listed case assigns it, and a tariff type the switch
            // does not list leaves it at 0, which is then returned.
            decimal fee = 0;
            // As an out parameter, cardPay must be set before any return, including the early
            // returns in the route branch. It changes only where FeeByTime.getMoney receives it as
            // an out argument and where the route branch adds each section's third value; every
            // other path returns it as 0.
            cardPay = 0;
            // Only the TimeTrans branch reads this previous exit time. It passes it into
            // getMoney for the parts of the stay that start at entry, while parts that start at a
            // window end get DateExtensions.DefaultDate instead.
            DateTime cardLastOutTime = lastOutTime;
            // remark is rebuilt from localization keys before each
            // ParkingFeeAnalysisManager.Create call, so every breakdown row carries the text
            // composed just before it. The method never returns it.
            string remark = "";
            // t is a scratch span that several branches reuse for the stay length, the time left
            // before a window end and day counts. Each use assigns it first, so no value carries
            // over between uses.
            TimeSpan t;
            // Each case parses its own rule class from feeRuleData, so the JSON must match the
            // class chosen by feetype. System.Text.Json matches property names case-sensitively by
            // default, throws on malformed JSON, and throws on a null feeRuleData string.
            switch (feetype)
            {
                // Returns 0 at once and never parses feeRuleData, so this tariff type needs no
                // rule JSON at all.
                case FeeRuleTypeEnum.Free://超过固定停车时间免费
                    fee = 0;
                    break;
                case FeeRuleTypeEnum.Num://总停车次数
                    // Per-visit charging. Unlike the timed cases there is no equal-times fallback
                    // here, so a zero-length stay is still priced by the FeeByNum rule, and every
                    // step is written to the fee log.
                    LogFee("=== 开始处理普通按次收费 ===");
                    LogFee("feeRuleData: " + feeRuleData);
                    LogFee($"dtIn: {dtIn}, dtOut: {dtOut}, isTodayIn: {isTodayIn}, disHour: {disHour}");

                    // Deserialize yields null when the JSON text is the literal null. In that case
                    // fee stays 0 and only the parse failure is logged.
                    FeeByNum fbn = JsonSerializer.Deserialize<FeeByNum>(feeRuleData);
                    if (fbn != null)
                    {
                        LogFee($"解析规则成功: freeMinute={fbn.freeMinute}, payMoney={fbn.payMoney}");
                        // The per-visit rule gets entry, exit, isTodayIn and disHour directly. No
                        // free-minute adjustment and no 24-hour cap happen in this branch, so any
                        // such behaviour belongs to FeeByNum itself.
                        fee = fbn.getMoney(dtIn, dtOut, isTodayIn, disHour);
                        LogFee($"计算结果: amount={fee}");
                    }
                    else
                    {
                        LogFee("解析规则失败");
                    }

                    LogFee("=== 普通按次收费处理结束 ===");
                    break;
                case FeeRuleTypeEnum.NumTime://总停车次数（时间分段）
                    LogFee("=== 开始处理按次收费(分时间段) ===");
                    LogFee("feeRuleData: " + feeRuleData);
                    LogFee($"dtIn: {dtIn}, dtOut: {dtOut}, disHour: {disHour}");

                    // Per-visit charging split by time segment. When entry equals exit there is no
                    // real stay to divide into segments, so the rule is not parsed and
                    // NoInRecordAmount is charged instead.
                    if (dtIn != dtOut)
                    {
                        FeeByNumTime ftmes = JsonSerializer.Deserialize<FeeByNumTime>(feeRuleData);
                        if (ftmes != null)
                        {
                            LogFee("解析规则成功");
                            // The segmented per-visit rule receives only the two times and
                            // disHour. isTodayIn and isHaveFreeTime are not passed, so neither
                            // affects this tariff type.
                            fee = ftmes.GetMoney(dtIn, dtOut, disHour);
                            LogFee($"计算结果: amount={fee}");
                        }
                        else
                        {
                            LogFee("解析规则失败");
                        }
                    }
                    else
                    {
                        fee = NoInRecordAmount;
                        LogFee($"入场时间等于出场时间，使用默认金额: {fee}");
                    }

                    LogFee("=== 按次收费(分时间段)处理结束 ===");
                    break;
                case FeeRuleTypeEnum.Hour://计时收费
                    // Hourly charging. This case and the later timed cases follow one plan: adjust
                    // the free minutes, work out the start-price flag, then either price the stay
                    // in one call or, with a daily cap, reconcile it against the car's current
                    // 24-hour window.
                    if (dtIn != dtOut)
                    {
                        // The rule is parsed only for a real stay; the equal-times branch further
                        // down parses it again on its own.
                        FeeByHour fbhr = JsonSerializer.Deserialize<FeeByHour>(feeRuleData);
                        //免费时间为0时,不计免费时间
                        double freeminute = Formatter.ToDouble(fbhr.freeMinute);
                        // Both adjustments run only when the rule grants free minutes and the
                        // caller allows them through isHaveFreeTime. When isHaveFreeTime is false,
                        // this whole block is skipped.
                        if (freeminute > 0 && isHaveFreeTime)
                        {
                            //仅第一次计免费时长
                            if (fbhr.isMulNoneFree)
                            {
                                // With isMulNoneFree set, a call with isTodayIn true loses the
                                // free minutes, so only a visit reported with isTodayIn false
                                // keeps them.
                                if (isTodayIn)
                                {
                                    freeminute = 0;
                                }
                            }
                            //超过免费停车时长起收
                            if (freeminute > 0 && fbhr.overNoHaveStart)
                            {
                                // With overNoHaveStart the free minutes act only as a grace
                                // period: once the stay, rounded up to whole minutes, is longer
                                // than the configured free time, none of it is deducted. Example:
                                // freeMinute 15 and a stay of 15 min 20 s rounds to 16, and 16 >
                                // 15, so freeminute becomes 0 and the whole stay is billed.
                                if (Math.Ceiling((dtOut - dtIn).TotalMinutes) > fbhr.freeMinute)
                                {
                                    freeminute = 0;
                                }
                            }
                        }
                        //开始收费时间(按分钟计算-起收到下一段时间后才收费)
                        bool isStartMinuteIncultationDiscountfeeTime = ((double)60 * disHour >= (double)60 * fbhr.startHour + freeminute);
                        // The 24-hour cap runs only when IsOver24Free is set, dayMoney is positive
                        // and there is an entry record to look the car up by. Otherwise the branch
                        // falls through to the single pricing call at its end, and no breakdown
                        // rows are written.
                        if (fbhr.IsOver24Free && fbhr.dayMoney > 0 && parkIn != null)
                        {//停车24小时内最高收费

                            // The analysis manager writes the breakdown rows. As the arguments are
                            // used here, each Create call takes the car, the order, the start, end
                            // and running total of a 24-hour window, then the start, end and
                            // charge of the billed period, and the remark.
                            ParkingFeeAnalysisManager feeAnalysisManager = new ParkingFeeAnalysisManager();
                            // ph is the car's current 24-hour window: EndDate is when it closes
                            // and TotalPaidMoney is what has already been charged inside it.
                            // ph.CarNo is read right away, so this code relies on GetByCarNo
                            // returning an object even when the car has no window.
                            ParkingHour24 ph = new ParkingHour24Manager().GetByCarNo(parkIn.CarNo);

                            // A blank CarNo is how a missing window shows up. The stay is then
                            // priced as if nothing had been charged before and booked from entry.
                            if (string.IsNullOrWhiteSpace(ph.CarNo))
                            {//不存在
                                // The whole stay is priced in one call with the original disHour,
                                // the adjusted free minutes and the start-price flag.
                                fee = fbhr.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);

                                // days is how many 24-hour blocks the stay touches, rounded up.
                                // Example: a 50-hour stay is 2.08 days, so days is 3, and a
                                // 10-hour stay gives days 1.
                                int days = Formatter.ToInt(Math.Ceiling((dtOut - dtIn).TotalDays));
                                // When the stay spans more than one block, the complete blocks are
                                // booked at the daily cap and the last, partial block is booked on
                                // its own.
                                if (days > 1)
                                {
                                    //大于1天按每天累计结算后满24小时取最低 
                                    //累计扣费
                                    decimal noCountFreeTimeGetMoney = (days - 1) * fbhr.dayMoney;
                                    // positiveMoney is what Formatter.CanNotLessZero returns for
                                    // the whole-stay fee and the full-block charge. It is the
                                    // amount the row for the last block shows.
                                    decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                    // Row (1) covers the complete blocks from entry to entry plus
                                    // days - 1. Here the window and the billed period are the same
                                    // span, and both amounts are the full-block charge.
                                    remark = "(1)" + LocalizationHelper.GetString("24XsXqd-ShouQu") + (days - 1) + LocalizationHelper.GetString(LocalizationHelper.GetString("G24XsdTcf")) + noCountFreeTimeGetMoney.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(days - 1), noCountFreeTimeGetMoney, dtIn, dtIn.AddDays(days - 1), noCountFreeTimeGetMoney, remark);
                                    // Row (2) covers the last block, from entry plus days - 1 to
                                    // entry plus days, with its billed period ending at the real
                                    // exit. Its remark shows the block amount next to the
                                    // whole-stay fee.
                                    remark = "(2)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2") + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn.AddDays(days - 1), dtIn.AddDays(days), positiveMoney, dtIn.AddDays(days - 1), dtOut, positiveMoney, remark);
                                }
                                else
                                {
                                    // A stay inside one block gets a single row: the window runs
                                    // 24 hours from entry and the billed period ends at the real
                                    // exit.
                                    remark = LocalizationHelper.GetString("24XsXqd-ShouQu") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(days), fee, dtIn, dtOut, fee, remark);
                                }
                            }
                            else
                            {//已存在
                                // The stored window closed at or before this entry, so it has no
                                // bearing on this stay. Pricing and booking start fresh, exactly
                                // as for a missing window.
                                if (ph.EndDate <= dtIn)
                                {//无费用,新计费
                                    fee = fbhr.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);
                                    int days = Formatter.ToInt(Math.Ceiling((dtOut - dtIn).TotalDays));
                                    if (days > 1)
                                    {
                                        //大于1天按每天累计结算后满24小时取最低 
                                        //累计扣费
                                        decimal noCountFreeTimeGetMoney = (days - 1) * fbhr.dayMoney;
                                        decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                        remark = "(1)" + LocalizationHelper.GetString("24XsXqd-ShouQu") + (days - 1) + LocalizationHelper.GetString(LocalizationHelper.GetString("G24XsdTcf")) + noCountFreeTimeGetMoney.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(days - 1), noCountFreeTimeGetMoney, dtIn, dtIn.AddDays(days - 1), noCountFreeTimeGetMoney, remark);
                                        remark = "(2)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2") + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn.AddDays(days - 1), dtIn.AddDays(days), positiveMoney, dtIn.AddDays(days - 1), dtOut, positiveMoney, remark);
                                    }
                                    else
                                    {
                                        remark = LocalizationHelper.GetString("24XsXqd-ShouQu") + fee.ToString("N2") + LocalizationHelper.GetString(LocalizationHelper.GetString("Yuan"));
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(days), fee, dtIn, dtOut, fee, remark);
                                    }
                                }
                                else if (ph.EndDate >= dtOut)
                                {//无需新计费
                                    // Once the window's paid total has reached dayMoney, any
                                    // further parking inside it is free.
                                    if (ph.TotalPaidMoney >= fbhr.dayMoney)
                                    {//超过24小时金额后免费
                                        fee = 0;
                                        remark = LocalizationHelper.GetString("LeiJiYiChaoYiTianZuiGao-BuShouFei");
                                    }
                                    else
                                    {
                                        // Otherwise the stay is priced normally and then trimmed
                                        // to the remainder. Example: dayMoney 20, TotalPaidMoney
                                        // 14 and a priced fee of 9 give 23 > 20, so fee becomes 20
                                        // - 14 = 6.
                                        fee = fbhr.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);
                                        remark = LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee.ToString("N2");
                                        //带入24小时时间段后总费用不能大于24
                                        if (fee + ph.TotalPaidMoney > fbhr.dayMoney)
                                        {
                                            fee = fbhr.dayMoney - ph.TotalPaidMoney;
                                            remark = remark + "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                        }
                                    }
                                    // One row is written for the existing window, whose running
                                    // total now includes this charge; its billed period is the
                                    // actual stay.
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, dtOut, fee, remark);
                                }
                                else
                                {//新计费
                                    // The stay crosses the window end. If the whole stay fits in
                                    // the free minutes nothing is charged, but two zero rows are
                                    // still written: one up to the old window end and one for a
                                    // new 24-hour window that starts there.
                                    if (Math.Ceiling((outTime - inTime).TotalMinutes) <= freeminute)
                                    {
                                        fee = 0;
                                        remark = "(1)" + LocalizationHelper.GetString("MianFeiShiJianTingCheBuShouFei");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney, dtIn, ph.EndDate, 0, remark);
                                        remark = "(2)" + LocalizationHelper.GetString("MianFeiShiJianTingCheBuShouFei");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(1), ph.TotalPaidMoney, ph.EndDate, dtOut, 0, remark);
                                    }
                                    else
                                    {
                                        // The free minutes and discount hours have to be shared
                                        // out at the window end. countFreeTime is spent before
                                        // ph.EndDate, noCountFreeTime carries over after it, and
                                        // freeHour is the discount left for the part after it.
                                        double countFreeTime;
                                        double noCountFreeTime;
                                        double freeHour = 0;

                                        // These are the minutes from entry to the window end,
                                        // rounded up; the free allowance is measured against them.
                                        double tempEndDateMiniute = (double)Math.Ceiling((ph.EndDate - dtIn).TotalMinutes);
                                        if (freeminute > 0)
                                        {
                                            // Free time longer than the part before the window end
                                            // is spent there in full, and the surplus carries
                                            // over. Example: freeminute 30 with 20 minutes before
                                            // the end gives countFreeTime 20 and noCountFreeTime
                                            // 10; with 45 minutes before the end it gives 30 and
                                            // 0.
                                            if (freeminute > tempEndDateMiniute)
                                            {
                                                countFreeTime = tempEndDateMiniute;
                                                noCountFreeTime = freeminute - tempEndDateMiniute;
                                            }
                                            else
                                            {
                                                countFreeTime = freeminute;
                                                noCountFreeTime = 0;
                                            }
                                        }
                                        else
                                        {
                                            countFreeTime = 0;
                                            noCountFreeTime = 0;
                                        }

                                        // The part before the window end uses up the discount
                                        // first. Without free minutes it consumes the whole
                                        // pre-end time in hours; with free minutes only the paid
                                        // pre-end minutes count. Example: disHour 2 and 20 pre-end
                                        // minutes, all free, give freeHour = 2 - (20 - 20)/60 = 2.
                                        // Without free minutes and with 90 pre-end minutes,
                                        // freeHour is 2 - 1.5 = 0.5.
                                        if (disHour > 0)
                                        {
                                            if (countFreeTime == 0)
                                            {

                                                freeHour = (double)disHour - (ph.EndDate - dtIn).TotalHours;
                                            }
                                            else
                                            {
                                                freeHour = (double)disHour - (tempEndDateMiniute - countFreeTime) / 60;
                                            }
                                            // The pre-end part can use more than the whole
                                            // discount, so the leftover for the post-end part is
                                            // clamped at 0 and never goes negative.
                                            if (freeHour < 0)
                                            {
                                                freeHour = 0;
                                            }

                                        }

                                        // The stored window has already reached dayMoney, so the
                                        // pre-end part costs nothing. Only the time from
                                        // ph.EndDate to exit is priced, as the start of a new
                                        // window.
                                        if (ph.TotalPaidMoney >= fbhr.dayMoney)
                                        {
                                            remark = "(1)" + LocalizationHelper.GetString("24XsLeiJiYiShouYiTianZuiGao");
                                            // A zero-charge row is written for the pre-end part;
                                            // the window total stays at the amount already paid.
                                            feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney, dtIn, ph.EndDate, 0, remark);
                                            // Blocks here are counted from the old window end, not
                                            // from entry. Example: an exit 30 hours after
                                            // ph.EndDate gives newCarDay 2.
                                            int newCarDay = Formatter.ToInt(Math.Ceiling((dtOut - ph.EndDate).TotalDays));
                                            if (disHour < 0)
                                            {
                                                disHour = 0;
                                            }
                                            // The post-end part is priced with the leftover
                                            // discount freeHour and the carried-over free minutes,
                                            // not with the original disHour, so no discount is
                                            // counted twice.
                                            fee = fbhr.getMoney(ph.EndDate, dtOut, isTodayIn, freeHour, noCountFreeTime, isStartMinuteIncultationDiscountfeeTime);
                                            // This is the same block split as for a fresh stay,
                                            // anchored at ph.EndDate instead of entry: complete
                                            // blocks at dayMoney each, then the last, partial
                                            // block.
                                            if (newCarDay > 1)
                                            {//大于1天按每天累计结算后满24小时取最低 
                                                //累计扣费
                                                decimal noCountFreeTimeGetMoney = (newCarDay - 1) * fbhr.dayMoney;
                                                decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                                remark = "(2)" + LocalizationHelper.GetString("ShouQu") + (newCarDay - 1)
                                                    + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2")
                                                    + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, ph.EndDate, ph.EndDate.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, remark);
                                                remark = "(3)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2") + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(newCarDay - 1), ph.EndDate.AddDays(newCarDay), positiveMoney, ph.EndDate.AddDays(newCarDay - 1), dtOut, positiveMoney, remark);
                                            }
                                            else
                                            {
                                                // A post-end stay within one block gets a single row
                                                // for the new window starting at ph.EndDate; both
                                                // amounts in its remark are the same post-end fee.
                                                remark = "(2)" + LocalizationHelper.GetString("SqXyg24XsksdccsjdTcf") + fee.ToString("N2") + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(newCarDay), fee, ph.EndDate, dtOut, fee, remark);
                                            }
                                        }
                                        else
                                        {//进入新的一天时进入按小时计算模式
                                            // Two-part pricing begins here. fee1 is the price from
                                            // entry to the window end, using the pre-end free
                                            // minutes and the full disHour, before the window cap
                                            // is applied.
                                            decimal fee1 = fbhr.getMoney(dtIn, ph.EndDate, isTodayIn, disHour, countFreeTime, isStartMinuteIncultationDiscountfeeTime);
                                            // fee2 keeps the capped pre-end charge for the
                                            // under-24-hours check further down; the cap below can
                                            // lower it.
                                            decimal fee2 = fee1;
                                            // A free pre-end part still gets a row, annotated with
                                            // any free minutes and the discount it used. fee is
                                            // still 0 at this point, so the window total in the
                                            // row stays unchanged.
                                            if (fee1 == 0)
                                            {
                                                remark = "(1)" + LocalizationHelper.GetString("Rcd24XsJsdFyw0-SqXyg24xsKsdCcsjdTcf");
                                                if (countFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + countFreeTime;
                                                }
                                                if (disHour > 0)
                                                {
                                                    // The discount used before the window end is disHour
                                                    // minus what is left for after it, shown in whole
                                                    // minutes. Example: disHour 2 and freeHour 0.5 give
                                                    // 90.
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * (disHour - freeHour));
                                                }
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, ph.EndDate, 0, remark);

                                            }
                                            else
                                            {
                                                // The pre-end charge is capped by what the stored
                                                // window still allows. Example: dayMoney 20, 15
                                                // already paid and fee1 8 give 23 > 20, so fee and
                                                // fee2 both become 5.
                                                remark = "(1)" + LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee1.ToString("N2");
                                                if (ph.TotalPaidMoney + fee1 > fbhr.dayMoney)
                                                {//判断是否超过24小时金额
                                                    fee = fbhr.dayMoney - ph.TotalPaidMoney;
                                                    fee2 = fee;
                                                    remark += "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                                }
                                                else
                                                {
                                                    fee = fee1;
                                                }

                                                if (countFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + countFreeTime + LocalizationHelper.GetString("FenZhong");
                                                }
                                                if (disHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * (disHour - freeHour)) + LocalizationHelper.GetString("FenZhong");
                                                }
                                                // This row closes the old window: its total becomes
                                                // the amount already paid plus the capped pre-end
                                                // charge.
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, ph.EndDate, fee, remark);
                                            }

                                            //免费时间段后加计时收费总时长超起步时长不继续计起步价
                                            if (fee1 == 0)
                                            {
                                                isStartMinuteIncultationDiscountfeeTime = false;
                                            }
                                            else
                                            {
                                                if (Math.Ceiling((ph.EndDate - dtIn).TotalMinutes) > countFreeTime + 60 * Formatter.ToDouble(fbhr.startHour))
                                                {
                                                    isStartMinuteIncultationDiscountfeeTime = false;
                                                }
                                                else
                                                {
                                                    isStartMinuteIncultationDiscountfeeTime = true;
                                                }
                                            }

                                            //超过间段后的加计时收费
                                            decimal fee3 = fbhr.getMoney(ph.EndDate, dtOut, isTodayIn, freeHour, noCountFreeTime, isStartMinuteIncultationDiscountfeeTime);
                                            // fee4 is the post-end charge that the row for the new
                                            // window reports; the under-24-hours rule may lower
                                            // it.
                                            decimal fee4 = fee3;
                                            fee = fee + fee3;
                                            // These blocks are counted from the old window end, so
                                            // they cover only the post-end part of the stay.
                                            int days = Formatter.ToInt(Math.Ceiling((dtOut - ph.EndDate).TotalDays));
                                            if (days > 1)
                                            {
                                                //大于1天按每天累计结算后满24小时取最低 
                                                //累计扣费
                                                decimal noCountFreeTimeGetMoney = (days - 1) * fbhr.dayMoney;
                                                // Here positiveMoney comes from the post-end price
                                                // fee3 alone, because the pre-end part was already
                                                // booked to the old window.
                                                decimal positiveMoney = Formatter.CanNotLessZero(fee3, noCountFreeTimeGetMoney);
                                                remark = "(2)" + LocalizationHelper.GetString("ShouQu") + (days - 1)
                                                    + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(days - 1), noCountFreeTimeGetMoney, ph.EndDate, ph.EndDate.AddDays(days - 1), noCountFreeTimeGetMoney, remark);
                                                remark = "(3)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(days - 1), ph.EndDate.AddDays(days), positiveMoney, ph.EndDate.AddDays(days - 1), dtOut, positiveMoney, remark);
                                            }
                                            else
                                            {
                                                //24小时取最低费用
                                                if (fbhr.Is24HoureMostDayMoney && fee2 + fee4 > fbhr.dayMoney)
                                                {
                                                    //判断是否满24小时
                                                    if ((dtOut - dtIn).TotalHours < 24)
                                                    {
                                                        fee = fbhr.dayMoney;
                                                        fee4 = fbhr.dayMoney - fee2;
                                                        remark = "(2)" + LocalizationHelper.GetString("SqXyg24XsksdccsjdTcf") + fee4.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                    }
                                                }

                                                // These annotations for the post-end row add the
                                                // carried-over free minutes and the leftover
                                                // discount in minutes.
                                                if (noCountFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + noCountFreeTime + LocalizationHelper.GetString("FenZhong");
                                                }
                                                if (freeHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * freeHour) + LocalizationHelper.GetString("FenZhong");
                                                }
                                                // This row opens the new window at ph.EndDate and
                                                // carries only the post-end charge.
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(days), fee4, ph.EndDate, dtOut, fee4, remark);
                                            }
                                        }
                                    }
                                }

                                //超24小时后免费处理
                                int day = Formatter.ToInt(Math.Ceiling((dtOut - ph.EndDate.AddDays(-1)).TotalDays));
                                // A final guard for every existing-window path: the stored paid
                                // total plus this fee may not exceed dayMoney for each block
                                // counted from the window start (ph.EndDate minus one day) to
                                // exit. Example: an exit 30 hours after the window start gives day
                                // 2, so with dayMoney 20 at most 40 is allowed; 15 paid plus a fee
                                // of 30 is 45, so fee becomes 25.
                                if (fee + ph.TotalPaidMoney > fbhr.dayMoney * day)
                                {
                                    fee = (fbhr.dayMoney * day) - ph.TotalPaidMoney;
                                }

                            }//end if 存在
                        }
                        else
                        {//按计时收费,不是超过24小时内最低收费
                            // Without the cap, the adjusted free minutes and the start-price flag
                            // go straight into one pricing call, and no breakdown rows are
                            // written.
                            fee = fbhr.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);

                        }//end if
                    }
                    else
                    {//////入场时间等于出车时间
                        //检查24小时内最高	
                        FeeByHour fbhr = JsonSerializer.Deserialize<FeeByHour>(feeRuleData);
                        // Entry equals exit, a case this method treats as having no real stay. The
                        // rule is parsed only to learn whether the daily cap applies to a
                        // NoInRecordAmount charge.
                        if (fbhr.IsOver24Free && fbhr.dayMoney > 0 && parkIn != null)
                        {//停车24小时内最高收费
                            ParkingFeeAnalysisManager feeAnalysisManager = new ParkingFeeAnalysisManager();
                            ParkingHour24 ph = new ParkingHour24Manager().GetByCarNo(parkIn.CarNo);

                            // With no window, or with one whose end is already past the current
                            // clock, NoInRecordAmount is charged and a row is written for the 24
                            // hours ending at dtOut. This test reads DateTime.Now, not the stay
                            // times.
                            if (string.IsNullOrWhiteSpace(ph.CarNo) || ph.EndDate < DateTime.Now)
                            {//不存在 or 已过期
                                fee = NoInRecordAmount;
                                remark = LocalizationHelper.GetString("WuRuChangShouZuiDiTingCheFei") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtOut.AddDays(-1), dtOut, fee, dtIn, dtOut, fee, remark);
                            }
                            else
                            {//已存在
                                // A live window caps the NoInRecordAmount charge the same way it
                                // caps a priced stay. Example: dayMoney 20, 18 already paid and a
                                // NoInRecordAmount of 5 give 23 > 20, so fee is 2.
                                if (ph.TotalPaidMoney >= fbhr.dayMoney)
                                {//超过24小时金额后免费
                                    fee = 0;
                                    remark = LocalizationHelper.GetString("LeiJiYiChaoYiTianZuiGao-BuShouFei");
                                }
                                else
                                {
                                    fee = NoInRecordAmount;
                                    remark = LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee.ToString("N2");
                                    //带入24小时时间段后总费用不能大于24
                                    if (fee + ph.TotalPaidMoney > fbhr.dayMoney)
                                    {
                                        fee = fbhr.dayMoney - ph.TotalPaidMoney;
                                        remark = remark + "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                    }
                                }
                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, dtOut, fee, remark);
                            }
                        }
                        else
                        {//按计时收费,不是超过24小时内最低收费
                            // Without the cap, an equal-times visit is simply charged
                            // NoInRecordAmount.
                            fee = NoInRecordAmount;
                        }
                    }
                    break;
                case FeeRuleTypeEnum.Hour24NotIncludedFree://超过固定时间免费且免费时长按计时收费
                    // Hourly charging whose daily cap depends only on dayMoney: there is no
                    // IsOver24Free switch, and the branches for a fresh window write rows only
                    // when the stay costs something.
                    if (dtIn != dtOut)
                    {
                        FeeByHour24NotIncludedFree fbhrf = JsonSerializer.Deserialize<FeeByHour24NotIncludedFree>(feeRuleData);
                        //免费时间为0时,不计免费时间
                        double freeminute = Formatter.ToDouble(fbhrf.freeMinute);
                        if (freeminute > 0 && isHaveFreeTime)
                        {
                            //仅第一次计免费时长
                            if (fbhrf.isMulNoneFree)
                            {
                                if (isTodayIn)
                                {
                                    freeminute = 0;
                                }
                            }
                            //超过免费停车时长起收
                            if (freeminute > 0 && fbhrf.overNoHaveStart)
                            {
                                // Example: a configured freeMinute of 30 and a 45-minute stay give
                                // 45 > 30, so with overNoHaveStart set none of the 30 minutes is
                                // deducted.
                                if (Math.Ceiling((dtOut - dtIn).TotalMinutes) > fbhrf.freeMinute)
                                {
                                    freeminute = 0;
                                }
                            }
                        }
                        //开始收费时间(按分钟计算-起收到下一段时间后才收费)
                        bool isStartMinuteIncultationDiscountfeeTime = ((double)60 * disHour >= (double)60 * fbhrf.startHour + freeminute);
                        //24小时内最高
                        if (fbhrf.dayMoney > 0 && parkIn != null)
                        {
                            ParkingFeeAnalysisManager feeAnalysisManager = new ParkingFeeAnalysisManager();
                            ParkingHour24 ph = new ParkingHour24Manager().GetByCarNo(parkIn.CarNo);

                            if (string.IsNullOrWhiteSpace(ph.CarNo))
                            {//不存在
                                fee = fbhrf.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);
                                // A zero price writes no breakdown row, so a free stay leaves
                                // nothing in the analysis for this window.
                                if (fee > 0)
                                {
                                    // Example: a 26-hour stay gives ceiling(1.08) = 2 blocks, so
                                    // the first 24 hours are booked at dayMoney and the remaining
                                    // 2 hours get the positiveMoney row.
                                    int days = Formatter.ToInt(Math.Ceiling((dtOut - dtIn).TotalDays));
                                    if (days > 1)
                                    {
                                        //大于1天按每天累计结算后满24小时取最低 
                                        //累计扣费
                                        decimal noCountFreeTimeGetMoney = (days - 1) * fbhrf.dayMoney;
                                        decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                        remark = "(1)" + LocalizationHelper.GetString("24XsXqd-ShouQu") + (days - 1) + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(days - 1), noCountFreeTimeGetMoney, dtIn, dtIn.AddDays(days - 1), noCountFreeTimeGetMoney, remark);
                                        remark = "(2)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2") + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn.AddDays(days - 1), dtIn.AddDays(days), positiveMoney, dtIn.AddDays(days - 1), dtOut, positiveMoney, remark);
                                    }
                                    else
                                    {
                                        remark = LocalizationHelper.GetString("24XsXqd-ShouQu") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(days), fee, dtIn, dtOut, fee, remark);
                                    }
                                }
                            }
                            else
                            {//已存在
                                // The stored window ended at or before entry, so this is priced
                                // and booked exactly like a car without a window, again only when
                                // the fee is above 0.
                                if (ph.EndDate <= dtIn)
                                {//无费用,新计费
                                    fee = fbhrf.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);
                                    if (fee > 0)
                                    {
                                        int days = Formatter.ToInt(Math.Ceiling((dtOut - dtIn).TotalDays));
                                        if (days > 1)
                                        {
                                            //大于1天按每天累计结算后满24小时取最低 
                                            //累计扣费
                                            decimal noCountFreeTimeGetMoney = (days - 1) * fbhrf.dayMoney;
                                            decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                            remark = "(1)" + LocalizationHelper.GetString("24XsXqd-ShouQu") + (days - 1) + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                            feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(days - 1), noCountFreeTimeGetMoney, dtIn, dtIn.AddDays(days - 1), noCountFreeTimeGetMoney, remark);
                                            remark = "(2)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2") + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                            feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn.AddDays(days - 1), dtIn.AddDays(days), positiveMoney, dtIn.AddDays(days - 1), dtOut, positiveMoney, remark);
                                        }
                                        else
                                        {
                                            remark = LocalizationHelper.GetString("24XsXqd-ShouQu") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                            feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(days), fee, dtIn, dtOut, fee, remark);
                                        }
                                    }
                                }
                                else if (ph.EndDate >= dtOut)
                                {//无需新计费
                                    if (ph.TotalPaidMoney >= fbhrf.dayMoney)
                                    {//超过24小时金额后免费
                                        fee = 0;
                                        remark = LocalizationHelper.GetString("LeiJiYiChaoYiTianZuiGao-BuShouFei");
                                    }
                                    else
                                    {
                                        fee = fbhrf.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);
                                        remark = LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee.ToString("N2");
                                        //带入24小时时间段后总费用不能大于24
                                        if (fee + ph.TotalPaidMoney > fbhrf.dayMoney)
                                        {
                                            fee = fbhrf.dayMoney - ph.TotalPaidMoney;
                                            remark = remark + "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                        }

                                    }
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, dtOut, fee, remark);
                                }
                                else
                                {//新计费
                                    // The whole stay fits in the free minutes, so zero rows are
                                    // written for the old window and for a new one starting at
                                    // ph.EndDate.
                                    if (Math.Ceiling((outTime - inTime).TotalMinutes) <= freeminute)
                                    {
                                        fee = 0;
                                        remark = "(1)" + LocalizationHelper.GetString("MianFeiShiJianTingCheBuShouFei");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney, dtIn, ph.EndDate, 0, remark);
                                        remark = "(2)" + LocalizationHelper.GetString("MianFeiShiJianTingCheBuShouFei");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(1), ph.TotalPaidMoney, ph.EndDate, dtOut, 0, remark);
                                    }
                                    else
                                    {
                                        // Here the split counters start at 0, so a zero free
                                        // allowance needs no else branch and leaves both parts at
                                        // 0.
                                        double countFreeTime = 0;
                                        double noCountFreeTime = 0;
                                        double freeHour = 0;

                                        // Example: a window end 50 minutes after entry with
                                        // freeminute 20 gives countFreeTime 20 and noCountFreeTime
                                        // 0, leaving 30 paid pre-end minutes.
                                        double tempEndDateMiniute = (double)Math.Ceiling((ph.EndDate - dtIn).TotalMinutes);
                                        if (freeminute > 0)
                                        {
                                            if (freeminute > tempEndDateMiniute)
                                            {
                                                countFreeTime = tempEndDateMiniute;
                                                noCountFreeTime = freeminute - tempEndDateMiniute;
                                            }
                                            else
                                            {
                                                countFreeTime = freeminute;
                                            }
                                        }

                                        // Continuing that example with disHour 1: freeHour = 1 -
                                        // (50 - 20)/60 = 0.5, so half an hour of discount is left
                                        // for the part after the window end.
                                        if (disHour > 0)
                                        {
                                            if (countFreeTime == 0)
                                            {
                                                freeHour = (double)disHour - (ph.EndDate - dtIn).TotalHours;
                                            }
                                            else
                                            {
                                                freeHour = (double)disHour - (tempEndDateMiniute - countFreeTime) / 60;
                                            }
                                            if (freeHour < 0)
                                            {
                                                freeHour = 0;
                                            }
                                        }

                                        // The old window is already at its cap, so only ph.EndDate
                                        // to exit is priced, with the leftover discount and the
                                        // carried free minutes.
                                        if (ph.TotalPaidMoney >= fbhrf.dayMoney)
                                        {
                                            remark = "(1)" + LocalizationHelper.GetString("24XsLeiJiYiShouYiTianZuiGao");
                                            feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney, dtIn, ph.EndDate, 0, remark);
                                            int newCarDay = Formatter.ToInt(Math.Ceiling((dtOut - ph.EndDate).TotalDays));
                                            if (disHour < 0)
                                            {
                                                disHour = 0;
                                            }
                                            // The post-end price is used as the whole fee here,
                                            // because the pre-end part was booked at 0.
                                            fee = fbhrf.getMoney(ph.EndDate, dtOut, isTodayIn, freeHour, noCountFreeTime, isStartMinuteIncultationDiscountfeeTime);
                                            if (newCarDay > 1)
                                            {//大于1天按每天累计结算后满24小时取最低 
                                                //累计扣费
                                                decimal noCountFreeTimeGetMoney = (newCarDay - 1) * fbhrf.dayMoney;
                                                decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                                remark = "(2)" + LocalizationHelper.GetString("ShouQu") + (newCarDay - 1) + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, ph.EndDate, ph.EndDate.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, remark);
                                                remark = "(3)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(newCarDay - 1), ph.EndDate.AddDays(newCarDay), positiveMoney, ph.EndDate.AddDays(newCarDay - 1), dtOut, positiveMoney, remark);
                                            }
                                            else
                                            {
                                                remark = "(2)" + LocalizationHelper.GetString("SqXyg24XsksdccsjdTcf") + fee.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(newCarDay), fee, ph.EndDate, dtOut, fee, remark);
                                            }
                                        }
                                        else
                                        {//进入新的一天时进入按小时计算模式
                                            // fee1 prices entry to window end. Its capped value
                                            // goes into fee and fee2, and the next rows use it.
                                            decimal fee1 = fbhrf.getMoney(dtIn, ph.EndDate, isTodayIn, disHour, countFreeTime, isStartMinuteIncultationDiscountfeeTime);
                                            decimal fee2 = fee1;
                                            if (fee1 == 0)
                                            {
                                                remark = "(1)" + LocalizationHelper.GetString("Rcd24XsJsdFyw0-SqXyg24xsKsdCcsjdTcf");
                                                if (countFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + countFreeTime;
                                                }
                                                if (disHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * (disHour - freeHour));
                                                }
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, ph.EndDate, 0, remark);

                                            }
                                            else
                                            {
                                                remark = "(1)" + LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee1.ToString("N2");
                                                // Example: dayMoney 30, 28 already paid and fee1 6
                                                // give 34 > 30, so fee and fee2 become 2.
                                                if (ph.TotalPaidMoney + fee1 > fbhrf.dayMoney)
                                                {//判断是否超过24小时金额
                                                    fee = fbhrf.dayMoney - ph.TotalPaidMoney;
                                                    fee2 = fee;
                                                    remark += "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                                }
                                                else
                                                {
                                                    fee = fee1;
                                                }

                                                if (countFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + countFreeTime;
                                                }
                                                if (disHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * (disHour - freeHour));
                                                }
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, ph.EndDate, fee, remark);
                                            }

                                            //免费时间段后加计时收费总时长超起步时长不继续计起步价
                                            if (fee1 == 0)
                                            {
                                                // Example for the recomputed flag: 40 pre-end
                                                // minutes, countFreeTime 10 and startHour 0.5 give
                                                // 40 > 40 as false, so the flag becomes true for the
                                                // post-end part.
                                                isStartMinuteIncultationDiscountfeeTime = false;
                                            }
                                            else
                                            {
                                                if (Math.Ceiling((ph.EndDate - dtIn).TotalMinutes) > countFreeTime + 60 * fbhrf.startHour)
                                                {
                                                    isStartMinuteIncultationDiscountfeeTime = false;
                                                }
                                                else
                                                {
                                                    isStartMinuteIncultationDiscountfeeTime = true;
                                                }
                                            }

                                            //超过间段后的加计时收费
                                            decimal fee3 = fbhrf.getMoney(ph.EndDate, dtOut, isTodayIn, freeHour, noCountFreeTime, isStartMinuteIncultationDiscountfeeTime);
                                            decimal fee4 = fee3;
                                            fee = fee + fee3;
                                            int days = Formatter.ToInt(Math.Ceiling((dtOut - ph.EndDate).TotalDays));
                                            if (days > 1)
                                            {
                                                //大于1天按每天累计结算后满24小时取最低 
                                                //累计扣费
                                                decimal noCountFreeTimeGetMoney = (days - 1) * fbhrf.dayMoney;
                                                decimal positiveMoney = Formatter.CanNotLessZero(fee3, noCountFreeTimeGetMoney);
                                                remark = "(2)" + LocalizationHelper.GetString("ShouQu") + (days - 1) + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(days - 1), noCountFreeTimeGetMoney, ph.EndDate, ph.EndDate.AddDays(days - 1), noCountFreeTimeGetMoney, remark);
                                                remark = "(3)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(days - 1), ph.EndDate.AddDays(days), positiveMoney, ph.EndDate.AddDays(days - 1), dtOut, positiveMoney, remark);
                                            }
                                            else
                                            {
                                                // The default remark for the post-end row is built
                                                // first and replaced only if the under-24-hours rule
                                                // lowers fee4.
                                                remark = "(2)" + LocalizationHelper.GetString("SqXyg24XsksdccsjdTcf") + fee3.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                //24小时取最低费用
                                                if (fbhrf.Is24HoureMostDayMoney && fee2 + fee4 > fbhrf.dayMoney)
                                                {
                                                    //判断是否满24小时
                                                    if ((dtOut - dtIn).TotalHours < 24)
                                                    {
                                                        fee = fbhrf.dayMoney;
                                                        fee4 = fbhrf.dayMoney - fee2;
                                                        remark = "(2)" + LocalizationHelper.GetString("SqXyg24XsksdccsjdTcf") + fee4.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                    }
                                                }

                                                if (noCountFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + noCountFreeTime;
                                                }
                                                if (freeHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * freeHour);
                                                }
                                                // This row opens the new window at ph.EndDate with
                                                // fee4 as both the window total and the billed
                                                // amount.
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(days), fee4, ph.EndDate, dtOut, fee4, remark);
                                            }
                                        }
                                    }
                                }

                                //超24小时后免费处理
                                int day = Formatter.ToInt(Math.Ceiling((dtOut - ph.EndDate.AddDays(-1)).TotalDays));
                                // Example: a window start 50 hours before exit gives day 3 and,
                                // with dayMoney 30, a ceiling of 90; 70 paid plus a fee of 25
                                // would be 95, so fee becomes 20.
                                if (fee + ph.TotalPaidMoney > fbhrf.dayMoney * day)
                                {
                                    fee = (fbhrf.dayMoney * day) - ph.TotalPaidMoney;
                                }

                            }//end if 存在
                        }
                        else
                        {//按计时收费,不是超过24小时内最低收费
                            fee = fbhrf.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);
                        }//end if

                    }
                    else
                    {//////入场时间等于出车时间
                        //检查24小时内最高	
                        FeeByHour24NotIncludedFree fbhrf = JsonSerializer.Deserialize<FeeByHour24NotIncludedFree>(feeRuleData);
                        // Entry equals exit: the cap test depends only on dayMoney, as for real
                        // stays of this type.
                        if (fbhrf.dayMoney > 0 && parkIn != null)
                        {
                            ParkingFeeAnalysisManager feeAnalysisManager = new ParkingFeeAnalysisManager();
                            ParkingHour24 ph = new ParkingHour24Manager().GetByCarNo(parkIn.CarNo);

                            // A missing window, or one that closed before the current clock, means
                            // NoInRecordAmount is charged and booked for the 24 hours up to dtOut.
                            if (string.IsNullOrWhiteSpace(ph.CarNo) || ph.EndDate < DateTime.Now)
                            {//不存在 or 已过期
                                fee = NoInRecordAmount;
                                remark = LocalizationHelper.GetString("WuRuChangShouZuiDiTingCheFei") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtOut.AddDays(-1), dtOut, fee, dtIn, dtOut, fee, remark);
                            }
                            else
                            {//已存在
                                // A live window turns the NoInRecordAmount charge into 0 once it
                                // is full, or trims it to the remaining headroom.
                                if (ph.TotalPaidMoney >= fbhrf.dayMoney)
                                {//超过24小时金额后免费
                                    fee = 0;
                                    remark = LocalizationHelper.GetString("LeiJiYiChaoYiTianZuiGao-BuShouFei");
                                }
                                else
                                {
                                    fee = NoInRecordAmount;
                                    remark = LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee.ToString("N2");
                                    //带入24小时时间段后总费用不能大于24
                                    if (fee + ph.TotalPaidMoney > fbhrf.dayMoney)
                                    {
                                        fee = fbhrf.dayMoney - ph.TotalPaidMoney;
                                        remark = remark + "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                    }

                                }
                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, dtOut, fee, remark);
                            }

                        }
                        else
                        {//按计时收费,不是超过24小时内最低收费
                            // Without a positive dayMoney or an entry record, the equal-times
                            // visit is charged NoInRecordAmount.
                            fee = NoInRecordAmount;
                        }
                    }
                    break;
                case FeeRuleTypeEnum.Minute://计分钟/时长卡(N分钟算一次)
                    // Minute-block charging, one charge per configured number of minutes. The rule
                    // gets entry, exit, isTodayIn and disHour, and no free-minute adjustment or
                    // window cap happens here.
                    if (dtIn != dtOut)
                    {
                        FeeByMinute fbmt = JsonSerializer.Deserialize<FeeByMinute>(feeRuleData);
                        fee = fbmt.GetMoney(dtIn, dtOut, isTodayIn, disHour);
                    }
                    else
                    {
                        // Equal entry and exit times fall back to NoInRecordAmount without parsing
                        // the rule.
                        fee = NoInRecordAmount;
                    }
                    break;
                case FeeRuleTypeEnum.Time://分段计时收费
                    // Time-segment charging. The free-minute rules match the hourly case, but the
                    // start block comes from the segment table instead of a start hour.
                    if (dtIn != dtOut)
                    {
                        FeeByTime fbt = JsonSerializer.Deserialize<FeeByTime>(feeRuleData);
                        //免费时间为0时,不计免费时间
                        double freeminute = Formatter.ToDouble(fbt.freeMinute);
                        if (freeminute > 0&&isHaveFreeTime)
                        {
                            //仅第一次计免费时长
                            if (fbt.isMulNoneFree)
                            {
                                if (isTodayIn)
                                {
                                    freeminute = 0;
                                }
                            }
                            //超过免费停车时长起收
                            if (freeminute > 0 && fbt.overNoHaveStart)
                            {
                                // Example: a configured freeMinute of 10 and a stay of 10 min 1 s
                                // round to 11 > 10, so freeminute becomes 0 under overNoHaveStart.
                                if (Math.Ceiling((dtOut - dtIn).TotalMinutes) > fbt.freeMinute)
                                {
                                    freeminute = 0;
                                }
                            }
                        }
                        //分时间段
                        double startMinute = 0;
                        //入场时间间隔->取第1阶梯计时收费计算的起收时间
                        if (!fbt.InTimeIsFirstTime(dtIn))
                        {
                            // When InTimeIsFirstTime reports false for the entry time, the start
                            // minutes come from the second segment arr[1], otherwise from the
                            // first segment arr[0]. The false case therefore needs at least two
                            // segments in the rule.
                            startMinute = fbt.arr[1].fristMinute;
                        }
                        else//进场时间不在间隔内
                        {
                            startMinute = fbt.arr[0].fristMinute;
                        }
                        //开始收费时间(按分钟计算-起收到下一段时间后才收费)
                        bool isStartMinuteIncultationDiscountfeeTime = ((double)60 * disHour >= startMinute + freeminute);
                        // The window cap for segment charging needs IsOver24Free, a positive
                        // dayMoney and an entry record.
                        if (fbt.IsOver24Free && fbt.dayMoney > 0 && parkIn != null)
                        {//停车24小时内最高收费
                            ParkingFeeAnalysisManager feeAnalysisManager = new ParkingFeeAnalysisManager();
                            ParkingHour24 ph = new ParkingHour24Manager().GetByCarNo(parkIn.CarNo);

                            if (string.IsNullOrWhiteSpace(ph.CarNo))
                            {//不存在
                                // Segment pricing takes cardPay as an out argument, so each getMoney
                                // call in this branch sets the value handed back to the caller; in
                                // the straddling path a later call replaces an earlier one's value.
                                fee = fbt.getMoney(dtIn, dtOut, out cardPay, isTodayIn, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);
                                // Example: a 72-hour stay is exactly 3.0 days, so newCarDay is 3:
                                // two blocks at dayMoney and a third block row.
                                int newCarDay = Formatter.ToInt(Math.Ceiling((dtOut - dtIn).TotalDays));
                                if (newCarDay > 1)
                                {
                                    //大于1天按每天累计结算后满24小时取最低 
                                    //累计扣费
                                    decimal noCountFreeTimeGetMoney = (newCarDay - 1) * fbt.dayMoney;
                                    decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                    remark = "(1)" + LocalizationHelper.GetString("24XsXqd-ShouQu") + (newCarDay - 1) + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, dtIn, dtIn.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, remark);
                                    remark = "(2)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2") + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn.AddDays(newCarDay - 1), dtIn.AddDays(newCarDay), positiveMoney, dtIn.AddDays(newCarDay - 1), dtOut, positiveMoney, remark);
                                }
                                else
                                {
                                    remark = LocalizationHelper.GetString("24XsXqd-ShouQu") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(newCarDay), fee, dtIn, dtOut, fee, remark);
                                }
                            }
                            else
                            {//已存在
                                // A window that ended at or before entry is ignored and the stay
                                // is booked from entry as a new window.
                                if (ph.EndDate <= dtIn)
                                {//无费用,新计费
                                    fee = fbt.getMoney(dtIn, dtOut, out cardPay, isTodayIn, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);
                                    int newCarDay = Formatter.ToInt(Math.Ceiling((dtOut - dtIn).TotalDays));
                                    if (newCarDay > 1)
                                    {
                                        //大于1天按每天累计结算后满24小时取最低 
                                        //累计扣费
                                        decimal noCountFreeTimeGetMoney = (newCarDay - 1) * fbt.dayMoney;
                                        decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                        remark = "(1)" + LocalizationHelper.GetString("24XsXqd-ShouQu") + (newCarDay - 1) + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, dtIn, dtIn.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, remark);
                                        remark = "(2)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2") + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn.AddDays(newCarDay - 1), dtIn.AddDays(newCarDay), positiveMoney, dtIn.AddDays(newCarDay - 1), dtOut, positiveMoney, remark);
                                    }
                                    else
                                    {
                                        remark = LocalizationHelper.GetString("24XsXqd-ShouQu") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(newCarDay), fee, dtIn, dtOut, fee, remark);
                                    }
                                }
                                else if (ph.EndDate >= dtOut)
                                {//无需新计费
                                    // The stay lies inside the window: free once it is full,
                                    // otherwise trimmed to dayMoney minus the amount already paid.
                                    if (ph.TotalPaidMoney >= fbt.dayMoney)
                                    {//超过24小时金额后免费
                                        fee = 0;
                                        remark = LocalizationHelper.GetString("LeiJiYiChaoYiTianZuiGao-BuShouFei");
                                    }
                                    else
                                    {
                                        fee = fbt.getMoney(dtIn, dtOut, out cardPay, isTodayIn, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);
                                        remark = LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee.ToString("N2");
                                        //带入24小时时间段后总费用不能大于24
                                        if ((fee + ph.TotalPaidMoney) > fbt.dayMoney)
                                        {
                                            fee = fbt.dayMoney - ph.TotalPaidMoney;
                                            remark = remark + "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                        }
                                    }
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, dtOut, fee, remark);
                                }
                                else
                                {//新计费
                                    // The stay fits in the free minutes, so the fee is 0 with a
                                    // zero row on each side of ph.EndDate.
                                    if (Math.Ceiling((outTime - inTime).TotalMinutes) <= freeminute)
                                    {
                                        fee = 0;
                                        remark = "(1)" + LocalizationHelper.GetString("MianFeiShiJianTingCheBuShouFei");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney, dtIn, ph.EndDate, 0, remark);
                                        remark = "(2)" + LocalizationHelper.GetString("MianFeiShiJianTingCheBuShouFei");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(1), ph.TotalPaidMoney, ph.EndDate, dtOut, 0, remark);
                                    }
                                    else
                                    {
                                        double countFreeTime;
                                        double noCountFreeTime;
                                        double freeHour = 0;

                                        // Example: a window end 5 minutes after entry with
                                        // freeminute 15 gives countFreeTime 5 and noCountFreeTime
                                        // 10, so 10 free minutes carry over.
                                        double tempEndDateMiniute = (double)Math.Ceiling((ph.EndDate - dtIn).TotalMinutes);
                                        if (freeminute > 0)
                                        {
                                            if (freeminute > tempEndDateMiniute)
                                            {
                                                countFreeTime = tempEndDateMiniute;
                                                noCountFreeTime = freeminute - tempEndDateMiniute;
                                            }
                                            else
                                            {
                                                countFreeTime = freeminute;
                                                noCountFreeTime = 0;
                                            }
                                        }
                                        else
                                        {
                                            countFreeTime = 0;
                                            noCountFreeTime = 0;
                                        }

                                        // Continuing with disHour 1: since countFreeTime is not 0,
                                        // freeHour = 1 - (5 - 5)/60 = 1, so the whole discount
                                        // carries over.
                                        if (disHour > 0)
                                        {
                                            if (countFreeTime == 0)
                                            {
                                                freeHour = (double)disHour - (ph.EndDate - dtIn).TotalHours;
                                            }
                                            else
                                            {
                                                freeHour = (double)disHour - (tempEndDateMiniute - countFreeTime) / 60;
                                            }
                                            if (freeHour < 0)
                                            {
                                                freeHour = 0;
                                            }
                                        }

                                        // The stored window is full, so the pre-end part is booked
                                        // at 0 and only the post-end part is priced.
                                        if (ph.TotalPaidMoney >= fbt.dayMoney)
                                        {
                                            remark = "(1)" + LocalizationHelper.GetString("24XsLeiJiYiShouYiTianZuiGao");
                                            feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney, dtIn, ph.EndDate, 0, remark);
                                            int newCarDay = Formatter.ToInt(Math.Ceiling((dtOut - ph.EndDate).TotalDays));
                                            if (disHour < 0)
                                            {
                                                disHour = 0;
                                            }
                                            // The post-end call passes freeHour and
                                            // noCountFreeTime in the discount and free-minute
                                            // positions, together with the start-price flag
                                            // computed at entry.
                                            fee = fbt.getMoney(ph.EndDate, dtOut, out cardPay, isTodayIn, freeHour, noCountFreeTime, isStartMinuteIncultationDiscountfeeTime);
                                            if (newCarDay > 1)
                                            {//大于1天按每天累计结算后满24小时取最低 
                                                //累计扣费
                                                decimal noCountFreeTimeGetMoney = (newCarDay - 1) * fbt.dayMoney;
                                                decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                                remark = "(2)" + LocalizationHelper.GetString("ShouQu") + (newCarDay - 1)
                                                    + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, ph.EndDate, ph.EndDate.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, remark);
                                                remark = "(3)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(newCarDay - 1), ph.EndDate.AddDays(newCarDay), positiveMoney, ph.EndDate.AddDays(newCarDay - 1), dtOut, positiveMoney, remark);
                                            }
                                            else
                                            {
                                                remark = "(2)" + LocalizationHelper.GetString("SqXyg24XsksdccsjdTcf") + fee.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(newCarDay), fee, ph.EndDate, dtOut, fee, remark);
                                            }
                                        }
                                        else
                                        {//进入新的一天时进入按小时计算模式
                                            // Both parts of the stay are priced with the
                                            // start-price flag computed at entry, and each call
                                            // sets cardPay, the second replacing the first.
                                            decimal fee1 = fbt.getMoney(dtIn, ph.EndDate, out cardPay, isTodayIn, disHour, countFreeTime, isStartMinuteIncultationDiscountfeeTime);
                                            if (fee1 == 0)
                                            {
                                                remark = "(1)" + LocalizationHelper.GetString("Rcd24XsJsdFyw0-SqXyg24xsKsdCcsjdTcf");
                                                if (countFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + countFreeTime;
                                                }
                                                if (disHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * (disHour - freeHour));
                                                }
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, ph.EndDate, 0, remark);

                                            }
                                            else
                                            {
                                                remark = "(1)" + LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee1.ToString("N2");
                                                // Example: dayMoney 25, 20 already paid and fee1 9
                                                // give 29 > 25, so fee becomes 5 for the pre-end
                                                // part.
                                                if (ph.TotalPaidMoney + fee1 > fbt.dayMoney)
                                                {//判断是否超过24小时金额
                                                    fee = fbt.dayMoney - ph.TotalPaidMoney;
                                                    remark += "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                                }
                                                else
                                                {
                                                    fee = fee1;
                                                }

                                                if (countFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + countFreeTime;
                                                }
                                                if (disHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * (disHour - freeHour));
                                                }
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, ph.EndDate, fee, remark);
                                            }

                                            //超过间段后的加计时收费
                                            decimal fee3 = fbt.getMoney(ph.EndDate, dtOut, out cardPay, isTodayIn, freeHour, noCountFreeTime, isStartMinuteIncultationDiscountfeeTime);
                                            fee = fee + fee3;

                                            // These blocks are counted from the old window end.
                                            // Example: 36 hours after ph.EndDate gives 2.
                                            int days = Formatter.ToInt(Math.Ceiling((dtOut - ph.EndDate).TotalDays));
                                            if (days > 1)
                                            {
                                                //大于1天按每天累计结算后满24小时取最低 
                                                //累计扣费
                                                decimal noCountFreeTimeGetMoney = (days - 1) * fbt.dayMoney;
                                                // positiveMoney is again derived from the post-end
                                                // price fee3 alone.
                                                decimal positiveMoney = Formatter.CanNotLessZero(fee3, noCountFreeTimeGetMoney);
                                                remark = "(2)" + LocalizationHelper.GetString("ShouQu") + (days - 1)
                                                    + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(days - 1), noCountFreeTimeGetMoney, ph.EndDate, ph.EndDate.AddDays(days - 1), noCountFreeTimeGetMoney, remark);
                                                remark = "(3)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(days - 1), ph.EndDate.AddDays(days), positiveMoney, ph.EndDate.AddDays(days - 1), dtOut, positiveMoney, remark);
                                            }
                                            else
                                            {
                                                remark = "(2)" + LocalizationHelper.GetString("SqXyg24XsksdccsjdTcf") + fee3.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                if (noCountFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + noCountFreeTime;
                                                }
                                                if (freeHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * freeHour);
                                                }
                                                // This row opens the new window with fee3 as its
                                                // total and its billed amount.
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(days), fee3, ph.EndDate, dtOut, fee3, remark);
                                            }
                                        }
                                    }
                                }

                                //超24小时后免费处理
                                int day = Formatter.ToInt(Math.Ceiling((dtOut - ph.EndDate.AddDays(-1)).TotalDays));
                                // Example: a window start 20 hours before exit gives day 1 and,
                                // with dayMoney 25, 20 paid plus a fee of 10 is 30 > 25, so fee
                                // becomes 5.
                                if (fee + ph.TotalPaidMoney > fbt.dayMoney * day)
                                {
                                    fee = (fbt.dayMoney * day) - ph.TotalPaidMoney;
                                }
                            }//end if 存在
                        }
                        else
                        {//按计时收费,不是超过24小时内最低收费
                            fee = fbt.getMoney(dtIn, dtOut, out cardPay, isTodayIn, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);
                        }//end if
                    }
                    else
                    {//////入场时间等于出车时间
                     //检查24小时内最高	
                        FeeByTime fbt = JsonSerializer.Deserialize<FeeByTime>(feeRuleData);
                        // Entry equals exit: the cap needs IsOver24Free, a positive dayMoney and
                        // an entry record, as for real stays.
                        if (fbt.IsOver24Free && fbt.dayMoney > 0 && parkIn != null)
                        {
                            ParkingFeeAnalysisManager feeAnalysisManager = new ParkingFeeAnalysisManager();
                            ParkingHour24 ph = new ParkingHour24Manager().GetByCarNo(parkIn.CarNo);

                            // A missing or already closed window charges NoInRecordAmount and
                            // opens a row ending at dtOut.
                            if (string.IsNullOrWhiteSpace(ph.CarNo) || ph.EndDate < DateTime.Now)
                            {//不存在 or 已过期
                                fee = NoInRecordAmount;
                                remark = LocalizationHelper.GetString("WuRuChangShouZuiDiTingCheFei") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtOut.AddDays(-1), dtOut, fee, dtIn, dtOut, fee, remark);
                            }
                            else
                            {//已存在
                                // A live window makes the NoInRecordAmount charge free when full,
                                // or trims it to the remaining headroom.
                                if (ph.TotalPaidMoney >= fbt.dayMoney)
                                {//超过24小时金额后免费
                                    fee = 0;
                                    remark = LocalizationHelper.GetString("LeiJiYiChaoYiTianZuiGao-BuShouFei");
                                }
                                else
                                {
                                    fee = NoInRecordAmount;
                                    remark = LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee.ToString("N2");
                                    //带入24小时时间段后总费用不能大于24
                                    if (fee + ph.TotalPaidMoney > fbt.dayMoney)
                                    {
                                        fee = fbt.dayMoney - ph.TotalPaidMoney;
                                        remark = remark + "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                    }
                                }
                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, dtOut, fee, remark);
                            }
                        }
                        else
                        {//按计时收费,不是超过24小时内最低收费
                            // Without the cap, this tariff charges NoInRecordAmount for an
                            // equal-times visit.
                            fee = NoInRecordAmount;
                        }
                    }
                    break;
                case FeeRuleTypeEnum.Defined://计时收费(不满一小时按一小时算)
                    // Hourly charging that, per its case label, bills a started hour as a full
                    // hour. Its getMoney takes no start-price flag, so no flag is computed in this
                    // branch.
                    if (dtIn != dtOut)
                    {
                        FeeByDefined fbd = JsonSerializer.Deserialize<FeeByDefined>(feeRuleData);
                        //免费时间为0时,不计免费时间
                        double freeminute = Formatter.ToDouble(fbd.freeMinute);
                        if (freeminute > 0&&isHaveFreeTime)
                        {
                            //仅第一次计免费时长
                            if (fbd.isMulNoneFree)
                            {
                                if (isTodayIn)
                                {
                                    freeminute = 0;
                                }
                            }
                            //超过免费停车时长起收
                            if (freeminute > 0 && fbd.overNoHaveStart)
                            {
                                // Example: a configured freeMinute of 20 and a 21-minute stay lose
                                // the free minutes under overNoHaveStart, so all 21 minutes are
                                // billed.
                                if (Math.Ceiling((dtOut - dtIn).TotalMinutes) > fbd.freeMinute)
                                {
                                    freeminute = 0;
                                }
                            }
                        }
                        // The cap needs IsOver24Free, a positive dayMoney and an entry record;
                        // otherwise a single pricing call is used.
                        if (fbd.IsOver24Free && fbd.dayMoney > 0 && parkIn != null)
                        {//停车24小时内最高收费
                            ParkingFeeAnalysisManager feeAnalysisManager = new ParkingFeeAnalysisManager();
                            ParkingHour24 ph = new ParkingHour24Manager().GetByCarNo(parkIn.CarNo);

                            if (string.IsNullOrWhiteSpace(ph.CarNo))
                            {//不存在
                                // The whole stay is priced from entry with the original disHour
                                // and the adjusted free minutes.
                                fee = fbd.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute);
                                // Example: a 24-hour-and-1-minute stay gives ceiling(1.0007) = 2,
                                // so the first 24 hours are booked at dayMoney.
                                int newCarDay = Formatter.ToInt(Math.Ceiling((dtOut - dtIn).TotalDays));
                                if (newCarDay > 1)
                                {
                                    //大于1天按每天累计结算后满24小时取最低 
                                    //累计扣费
                                    decimal noCountFreeTimeGetMoney = (newCarDay - 1) * fbd.dayMoney;
                                    decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                    remark = "(1)" + LocalizationHelper.GetString("24XsXqd-ShouQu") + (newCarDay - 1) + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, dtIn, dtIn.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, remark);
                                    remark = "(2)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2") + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn.AddDays(newCarDay - 1), dtIn.AddDays(newCarDay), positiveMoney, dtIn.AddDays(newCarDay - 1), dtOut, positiveMoney, remark);
                                }
                                else
                                {
                                    remark = LocalizationHelper.GetString("24XsXqd-ShouQu") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(newCarDay), fee, dtIn, dtOut, fee, remark);
                                }
                            }
                            else
                            {//已存在
                                // A window that closed at or before entry is disregarded and a new
                                // one is booked from entry.
                                if (ph.EndDate <= dtIn)
                                {//无费用,新计费
                                    fee = fbd.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute);
                                    int newCarDay = Formatter.ToInt(Math.Ceiling((dtOut - dtIn).TotalDays));
                                    if (newCarDay > 1)
                                    {
                                        //大于1天按每天累计结算后满24小时取最低 
                                        //累计扣费
                                        decimal noCountFreeTimeGetMoney = (newCarDay - 1) * fbd.dayMoney;
                                        decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                        remark = "(1)" + LocalizationHelper.GetString("24XsXqd-ShouQu") + (newCarDay - 1) + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, dtIn, dtIn.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, remark);
                                        remark = "(2)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2") + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn.AddDays(newCarDay - 1), dtIn.AddDays(newCarDay), positiveMoney, dtIn.AddDays(newCarDay - 1), dtOut, positiveMoney, remark);
                                    }
                                    else
                                    {
                                        remark = LocalizationHelper.GetString("24XsXqd-ShouQu") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(newCarDay), fee, dtIn, dtOut, fee, remark);
                                    }
                                }
                                else if (ph.EndDate >= dtOut)
                                {//无需新计费
                                    // The stay fits inside the window. Example: dayMoney 40, 35
                                    // paid and a priced 12 give fee 5.
                                    if (ph.TotalPaidMoney >= fbd.dayMoney)
                                    {//超过24小时金额后免费
                                        fee = 0;
                                        remark = LocalizationHelper.GetString("LeiJiYiChaoYiTianZuiGao-BuShouFei");
                                    }
                                    else
                                    {
                                        fee = fbd.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute);
                                        remark = LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee.ToString("N2");
                                        //带入24小时时间段后总费用不能大于24
                                        if (fee + ph.TotalPaidMoney > fbd.dayMoney)
                                        {
                                            fee = fbd.dayMoney - ph.TotalPaidMoney;
                                            remark = remark + "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                        }
                                    }
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, dtOut, fee, remark);
                                }
                                else
                                {//新计费
                                    // All of the stay is free time, so the charge is 0 with a zero
                                    // row on each side of the window end.
                                    if (Math.Ceiling((outTime - inTime).TotalMinutes) <= freeminute)
                                    {
                                        fee = 0;
                                        remark = "(1)" + LocalizationHelper.GetString("MianFeiShiJianTingCheBuShouFei");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney, dtIn, ph.EndDate, 0, remark);
                                        remark = "(2)" + LocalizationHelper.GetString("MianFeiShiJianTingCheBuShouFei");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(1), ph.TotalPaidMoney, ph.EndDate, dtOut, 0, remark);
                                    }
                                    else
                                    {
                                        double countFreeTime;
                                        double noCountFreeTime;
                                        double freeHour = 0;

                                        // Example: a window end 10 minutes after entry with
                                        // freeminute 30 gives countFreeTime 10 and noCountFreeTime
                                        // 20.
                                        double tempEndDateMiniute = (double)Math.Ceiling((ph.EndDate - dtIn).TotalMinutes);
                                        if (freeminute > 0)
                                        {
                                            if (freeminute > tempEndDateMiniute)
                                            {
                                                countFreeTime = tempEndDateMiniute;
                                                noCountFreeTime = freeminute - tempEndDateMiniute;
                                            }
                                            else
                                            {
                                                countFreeTime = freeminute;
                                                noCountFreeTime = 0;
                                            }
                                        }
                                        else
                                        {
                                            countFreeTime = 0;
                                            noCountFreeTime = 0;
                                        }

                                        // Example without free minutes: disHour 3 and a window end
                                        // 2 hours after entry give freeHour 1 for the post-end
                                        // part.
                                        if (disHour > 0)
                                        {
                                            if (countFreeTime == 0)
                                            {
                                                freeHour = (double)disHour - (ph.EndDate - dtIn).TotalHours;
                                            }
                                            else
                                            {
                                                freeHour = (double)disHour - (tempEndDateMiniute - countFreeTime) / 60;
                                            }
                                            if (freeHour < 0)
                                            {
                                                freeHour = 0;
                                            }
                                        }

                                        // The old window is full, so the post-end part alone is
                                        // priced, starting a new window at ph.EndDate.
                                        if (ph.TotalPaidMoney >= fbd.dayMoney)
                                        {
                                            remark = "(1)" + LocalizationHelper.GetString("24XsLeiJiYiShouYiTianZuiGao");
                                            feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney, dtIn, ph.EndDate, 0, remark);
                                            int newCarDay = Formatter.ToInt(Math.Ceiling((dtOut - ph.EndDate).TotalDays));
                                            if (disHour < 0)
                                            {
                                                disHour = 0;
                                            }
                                            // This call passes only the leftover discount and the
                                            // carried free minutes.
                                            fee = fbd.getMoney(ph.EndDate, dtOut, isTodayIn, freeHour, noCountFreeTime);
                                            if (newCarDay > 1)
                                            {//大于1天按每天累计结算后满24小时取最低 
                                                //累计扣费
                                                decimal noCountFreeTimeGetMoney = (newCarDay - 1) * fbd.dayMoney;
                                                decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                                remark = "(2)" + LocalizationHelper.GetString("ShouQu") + (newCarDay - 1) + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, ph.EndDate, ph.EndDate.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, remark);
                                                remark = "(3)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(newCarDay - 1), ph.EndDate.AddDays(newCarDay), positiveMoney, ph.EndDate.AddDays(newCarDay - 1), dtOut, positiveMoney, remark);
                                            }
                                            else
                                            {
                                                remark = "(2)" + LocalizationHelper.GetString("SqXyg24XsksdccsjdTcf") + fee.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(newCarDay), fee, ph.EndDate, dtOut, fee, remark);
                                            }
                                        }
                                        else
                                        {//进入新的一天时进入按小时计算模式
                                            // fee1 covers entry to the window end with the full
                                            // disHour and the pre-end free minutes; only the
                                            // capped value enters fee.
                                            decimal fee1 = fbd.getMoney(dtIn, ph.EndDate, isTodayIn, disHour, countFreeTime);
                                            if (fee1 == 0)
                                            {
                                                remark = "(1)" + LocalizationHelper.GetString("Rcd24XsJsdFyw0-SqXyg24xsKsdCcsjdTcf");
                                                if (countFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + countFreeTime;
                                                }
                                                if (disHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * (disHour - freeHour));
                                                }
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, ph.EndDate, 0, remark);

                                            }
                                            else
                                            {
                                                remark = "(1)" + LocalizationHelper.GetString(LocalizationHelper.GetString("LjYfWccYtZge-Ys")) + fee1.ToString("N2");
                                                // Example: dayMoney 40, 32 paid and fee1 10 give 42
                                                // > 40, so fee becomes 8.
                                                if (ph.TotalPaidMoney + fee1 > fbd.dayMoney)
                                                {//判断是否超过24小时金额
                                                    fee = fbd.dayMoney - ph.TotalPaidMoney;
                                                    remark += "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                                }
                                                else
                                                {
                                                    fee = fee1;
                                                }

                                                if (countFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + countFreeTime;
                                                }
                                                if (disHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * (disHour - freeHour));
                                                }
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, ph.EndDate, fee, remark);
                                            }

                                            //超过间段后的加计时收费
                                            decimal fee3 = fbd.getMoney(ph.EndDate, dtOut, isTodayIn, freeHour, noCountFreeTime);
                                            fee = fee + fee3;
                                            int days = Formatter.ToInt(Math.Ceiling((dtOut - ph.EndDate).TotalDays));
                                            if (days > 1)
                                            {
                                                //大于1天按每天累计结算后满24小时取最低 
                                                //累计扣费
                                                decimal noCountFreeTimeGetMoney = (days - 1) * fbd.dayMoney;
                                                // positiveMoney is derived from fee3, the post-end
                                                // price, and shown for the last post-end block.
                                                decimal positiveMoney = Formatter.CanNotLessZero(fee3, noCountFreeTimeGetMoney);
                                                remark = "(2)" + LocalizationHelper.GetString("ShouQu") + (days - 1) + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(days - 1), noCountFreeTimeGetMoney, ph.EndDate, ph.EndDate.AddDays(days - 1), noCountFreeTimeGetMoney, remark);
                                                remark = "(3)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(days - 1), ph.EndDate.AddDays(days), positiveMoney, ph.EndDate.AddDays(days - 1), dtOut, positiveMoney, remark);
                                            }
                                            else
                                            {
                                                remark = "(2)" + LocalizationHelper.GetString("SqXyg24XsksdccsjdTcf") + fee3.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                if (noCountFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + noCountFreeTime;
                                                }
                                                if (freeHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * freeHour);
                                                }
                                                // A single post-end block is booked as one row for
                                                // the new window, carrying fee3.
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(days), fee3, ph.EndDate, dtOut, fee3, remark);
                                            }
                                        }
                                    }
                                }

                                //超24小时后免费处理
                                int day = Formatter.ToInt(Math.Ceiling((dtOut - ph.EndDate.AddDays(-1)).TotalDays));
                                // Example: a window start 60 hours before exit gives day 3 and,
                                // with dayMoney 40, a ceiling of 120; 100 paid plus a fee of 30 is
                                // 130, so fee becomes 20.
                                if (fee + ph.TotalPaidMoney > fbd.dayMoney * day)
                                {
                                    fee = (fbd.dayMoney * day) - ph.TotalPaidMoney;
                                }

                            }//end if 存在
                        }
                        else
                        {//按计时收费,不是超过24小时内最低收费
                            fee = fbd.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute);
                        }//end if
                    }
                    else
                    {//////入场时间等于出车时间
                     //检查24小时内最高	
                        FeeByDefined fbd = JsonSerializer.Deserialize<FeeByDefined>(feeRuleData);
                        // For equal times the same three conditions decide whether the live window
                        // caps NoInRecordAmount.
                        if (fbd.IsOver24Free && fbd.dayMoney > 0 && parkIn != null)
                        {
                            ParkingFeeAnalysisManager feeAnalysisManager = new ParkingFeeAnalysisManager();
                            ParkingHour24 ph = new ParkingHour24Manager().GetByCarNo(parkIn.CarNo);

                            // No window or a closed one charges NoInRecordAmount and writes a row
                            // for the 24 hours up to dtOut.
                            if (string.IsNullOrWhiteSpace(ph.CarNo) || ph.EndDate < DateTime.Now)
                            {//不存在 or 已过期
                                fee = NoInRecordAmount;
                                remark = LocalizationHelper.GetString("WuRuChangShouZuiDiTingCheFei") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtOut.AddDays(-1), dtOut, fee, dtIn, dtOut, fee, remark);
                            }
                            else
                            {//已存在
                                if (ph.TotalPaidMoney >= fbd.dayMoney)
                                {//超过24小时金额后免费
                                    fee = 0;
                                    remark = LocalizationHelper.GetString("LeiJiYiChaoYiTianZuiGao-BuShouFei");
                                }
                                else
                                {
                                    fee = NoInRecordAmount;
                                    remark = LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee.ToString("N2");
                                    //带入24小时时间段后总费用不能大于24
                                    if (fee + ph.TotalPaidMoney > fbd.dayMoney)
                                    {
                                        fee = fbd.dayMoney - ph.TotalPaidMoney;
                                        remark = remark + "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                    }

                                }
                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, dtOut, fee, remark);
                            }
                        }//end if
                        else
                        {//按计时收费,不是超过24小时内最低收费
                            // Without the cap, an equal-times visit is charged NoInRecordAmount.
                            fee = NoInRecordAmount;
                        }//end if
                    }
                    break;
                case FeeRuleTypeEnum.Day://计天收费
                    // Per-day charging is left entirely to FeeByDay.GetMoney with entry, exit and
                    // disHour. There is no equal-times fallback, free-minute handling or cap here.
                    FeeByDay fby = JsonSerializer.Deserialize<FeeByDay>(feeRuleData);
                    fee = fby.GetMoney(dtIn, dtOut, disHour);
                    break;
                case FeeRuleTypeEnum.Days://计天收费(按每天计费的时长卡)
                    // Per-day charging for a day-based card: a payment made today clears the fee,
                    // and a payment on the entry day moves billing to the next midnight.
                    FeeByDayPaid fbyDayPaid = JsonSerializer.Deserialize<FeeByDayPaid>(feeRuleData);
                    //判断今天是否缴费了
                    bool isPayToday = false;
                    // isPayToday is set only for a stored entry record (Id > 0) for which
                    // GetForCarTodayPay finds a payment.
                    ParkingFeesManager pfManager = new ParkingFeesManager();

                    if (parkIn.Id > 0)
                    {
                        if (pfManager.GetForCarTodayPay(parkIn.CarNo) != null)
                        {
                            isPayToday = true;
                        }
                    }

                    // A car that has already paid today leaves for free, whatever the length of
                    // the stay.
                    if (isPayToday)//今日已缴费
                    {
                        fee = 0;
                    }
                    else
                    {
                        if(dtIn != dtOut)
                        {
                            // Calendar days are compared as formatted text; both sides use the
                            // same pattern, so only the date part matters.
                            string dtInDay = dtIn.ToString("yyyy/MM/dd");
                            if (dtInDay != DateTime.Now.ToString("yyyy/MM/dd"))
                            {
                                DateTime dtInDayDate = dtIn.ToDateZero();
                                DateTime dtInDayLater = dtInDayDate.AddDays(1);
                                // Payments for the car between midnight of the entry day and the
                                // following midnight decide whether the entry day was already
                                // paid.
                                List<ParkingFees> pfList = pfManager.GetForCarDateRange(parkIn.CarNo, dtInDayDate, dtInDayLater);
                                if (pfList.Count > 0)
                                {//入场时间是缴费日期则次日全天免费
                                    // A paid entry day counts as covered, so billing restarts at
                                    // the following midnight. Example: an entry at 09:00 on a paid
                                    // day moves dtIn to 00:00 of the next day, and the stay is
                                    // priced from there to exit.
                                    dtIn = dtIn.AddDays(1).ToDateZero();
                                }
                            }
                            // isTodayIn is always passed as false here, whatever the caller sent,
                            // and disHour is passed unchanged.
                            fee = fbyDayPaid.GetMoney(dtIn, dtOut, false, disHour);
                        }
                        else
                        {
                            // Equal entry and exit times with no payment today fall back to
                            // NoInRecordAmount.
                            fee = NoInRecordAmount;
                        }                        
                    }

                    break;
                case FeeRuleTypeEnum.DaysAddition://计时加价收费,停车时长限制s
                    // Timed charging with a surcharge and a parking-time limit. The class parsed
                    // for it is FeeByDayAddition.
                    if (dtIn != dtOut)
                    {
                        FeeByDayAddition fbda = JsonSerializer.Deserialize<FeeByDayAddition>(feeRuleData);
                        // isMultipleInTheDay marks a car whose 24-hour window is still open now.
                        // currCardExpired passes that window's end on to the rule, or
                        // DateExtensions.DefaultDate when no window is read.
                        bool isMultipleInTheDay = false;
                        DateTime currCardExpired = DateExtensions.DefaultDate;
                        // The window lookup runs only when the rule has IsMultiple set and the
                        // entry record has a plate.
                        if (fbda.IsMultiple && !string.IsNullOrWhiteSpace(parkIn.CarNo))
                        {
                            ParkingHour24Manager ph24Manager = new ParkingHour24Manager();
                            ParkingHour24 ph24 = ph24Manager.GetByCarNo(parkIn.CarNo);
                            if (ph24 != null)
                            {
                                // A found window counts as open while the current clock is at or
                                // before its end; its end date is passed on either way.
                                if(DateTime.Now <= ph24.EndDate)
                                {
                                    isMultipleInTheDay = true;
                                }
                                currCardExpired = ph24.EndDate;
                            }                                                        
                        }
                        // The rule receives entry, exit, the open-window flag, disHour and the
                        // window end; no free-minute adjustment or cap is applied in this branch.
                        fee = fbda.GetMoney(dtIn, dtOut, isMultipleInTheDay,disHour, currCardExpired);
                    }
                    else
                    {
                        fee = NoInRecordAmount;
                    }
                    break;
                case FeeRuleTypeEnum.TimeTrans://分段计时收费(过路车模式)
                    // Segment charging for through traffic. It mirrors FeeByTime, but reads
                    // arrPeriod and passes the previous exit time into pricing.
                    if (dtIn != dtOut)
                    {
                        FeeByTimeTrans feeByTimeTransizeModel = JsonSerializer.Deserialize<FeeByTimeTrans>(feeRuleData);
                        //免费时间为0时,不计免费时间
                        double freeminute = Formatter.ToDouble(feeByTimeTransizeModel.freeMinute);
                        if (freeminute > 0&&isHaveFreeTime)
                        {
                            //仅第一次计免费时长
                            if (feeByTimeTransizeModel.isMulNoneFree)
                            {
                                if (isTodayIn)
                                {
                                    freeminute = 0;
                                }
                            }
                            //超过免费停车时长起收
                            if (freeminute > 0 && feeByTimeTransizeModel.overNoHaveStart)
                            {
                                // Example: a configured freeMinute of 30 and a 31-minute stay give
                                // ceiling(31) > 30, so freeminute becomes 0 under overNoHaveStart.
                                t = dtOut - dtIn;
                                if (Math.Ceiling(t.TotalMinutes) > feeByTimeTransizeModel.freeMinute)
                                {
                                    freeminute = 0;
                                }
                            }
                        }
                        //分时间段
                        double startMinute;
                        //入场时间间隔->取第1阶梯计时收费计算的起收时间
                        if (!feeByTimeTransizeModel.InTimeIsFirstTime(dtIn))
                        {
                            // When InTimeIsFirstTime reports false, the start minutes come from
                            // the second period arrPeriod[1], otherwise from arrPeriod[0]. The
                            // false case needs at least two periods.
                            startMinute = feeByTimeTransizeModel.arrPeriod[1].fristMinute;
                        }
                        else//进场时间不在间隔内
                        {
                            startMinute = feeByTimeTransizeModel.arrPeriod[0].fristMinute;
                        }
                        //开始收费时间(按分钟计算-起收到下一段时间才收费)
                        bool isStartMinuteIncultationDiscountfeeTime = ((double)60 * disHour >= startMinute + freeminute);
                        if (feeByTimeTransizeModel.IsOver24Free && feeByTimeTransizeModel.dayMoney > 0 && parkIn != null)
                        {//停车24小时内最高收费
                            ParkingFeeAnalysisManager feeAnalysisManager = new ParkingFeeAnalysisManager();
                            ParkingHour24 ph = new ParkingHour24Manager().GetByCarNo(parkIn.CarNo);

                            if (string.IsNullOrWhiteSpace(ph.CarNo))
                            {//不存在
                                // The first part of every stay is priced with cardLastOutTime as
                                // well as the discount, free minutes and start-price flag.
                                fee = feeByTimeTransizeModel.getMoney(dtIn, dtOut, isTodayIn, cardLastOutTime, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);

                                // With Is24FreeParkingNotStart set, a zero fee writes no row, so a
                                // free stay leaves no booking; any non-zero fee is booked as
                                // usual.
                                if (fee!=0 || !feeByTimeTransizeModel.Is24FreeParkingNotStart) // 支持入场到满24h时免费
                                {
                                    // Example: a 49-hour stay gives 3 blocks, two booked at
                                    // dayMoney and the third shown with positiveMoney.
                                    int newCarDay = Formatter.ToInt(Math.Ceiling((dtOut - dtIn).TotalDays));
                                    if (newCarDay > 1)
                                    {
                                        //大于1天按每天累计结算后满24小时取最低 
                                        //累计扣费
                                        decimal noCountFreeTimeGetMoney = (newCarDay - 1) * feeByTimeTransizeModel.dayMoney;
                                        decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                        remark = "(1)" + LocalizationHelper.GetString("24XsXqd-ShouQu")
                                        + (newCarDay - 1) + LocalizationHelper.GetString("G24XsdTcf")
                                        + noCountFreeTimeGetMoney.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, dtIn, dtIn.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, remark);
                                        remark = "(2)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf")
                                        + positiveMoney.ToString("N2") + CurrencyHelper.GetFeeRuleText("Yuan-Gong")
                                        + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn.AddDays(newCarDay - 1), dtIn.AddDays(newCarDay), positiveMoney, dtIn.AddDays(newCarDay - 1), dtOut, positiveMoney, remark);
                                    }
                                    else
                                    {
                                        remark = LocalizationHelper.GetString("24XsXqd-ShouQu")
                                        + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(newCarDay), fee, dtIn, dtOut, fee, remark);
                                    }
                                }
                            }
                            else
                            {//已存在
                                // A window that ended at or before entry is ignored; the same
                                // Is24FreeParkingNotStart rule decides whether a zero fee is
                                // booked.
                                if (ph.EndDate <= dtIn)
                                {//无费用,新计费
                                    fee = feeByTimeTransizeModel.getMoney(dtIn, dtOut, isTodayIn, cardLastOutTime, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);
                                    if (fee != 0 || !feeByTimeTransizeModel.Is24FreeParkingNotStart)
                                    {
                                        int newCarDay = Formatter.ToInt(Math.Ceiling((dtOut - dtIn).TotalDays));
                                        if (newCarDay > 1)
                                        {
                                            //大于1天按每天累计结算后满24小时取最低 
                                            //累计扣费
                                            decimal noCountFreeTimeGetMoney = (newCarDay - 1) * feeByTimeTransizeModel.dayMoney;
                                            decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                            remark = "(1)" + LocalizationHelper.GetString("24XsXqd-ShouQu") + (newCarDay - 1)
                                                + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                            feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, dtIn, dtIn.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, remark);
                                            remark = "(2)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2") + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                            feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn.AddDays(newCarDay - 1), dtIn.AddDays(newCarDay), positiveMoney, dtIn.AddDays(newCarDay - 1), dtOut, positiveMoney, remark);
                                        }
                                        else
                                        {
                                            remark = LocalizationHelper.GetString("24XsXqd-ShouQu") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                            feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(newCarDay), fee, dtIn, dtOut, fee, remark);
                                        }
                                    }
                                }
                                else if (ph.EndDate >= dtOut)
                                {//无需新计费
                                    if (ph.TotalPaidMoney >= feeByTimeTransizeModel.dayMoney)
                                    {//超过24小时金额后免费
                                        fee = 0;
                                        remark = LocalizationHelper.GetString("LeiJiYiChaoYiTianZuiGao-BuShouFei");
                                    }
                                    else
                                    {
                                        fee = feeByTimeTransizeModel.getMoney(dtIn, dtOut, isTodayIn, cardLastOutTime, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);
                                        remark = LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee.ToString("N2");
                                        //带入24小时时间段后总费用不能大于24
                                        if (fee + ph.TotalPaidMoney > feeByTimeTransizeModel.dayMoney)
                                        {
                                            fee = feeByTimeTransizeModel.dayMoney - ph.TotalPaidMoney;
                                            remark = remark + "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                        }

                                    }
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, dtOut, fee, remark);
                                }
                                else
                                {//新计费
                                    // All of the stay is free time. The two zero rows around
                                    // ph.EndDate are written only when Is24FreeParkingNotStart is
                                    // not set.
                                    if (Math.Ceiling((outTime - inTime).TotalMinutes) <= freeminute)
                                    {
                                        fee = 0;
                                        if (!feeByTimeTransizeModel.Is24FreeParkingNotStart)
                                        {//24小时免费计时是否开始
                                            remark = "(1)" + LocalizationHelper.GetString("MianFeiShiJianTingCheBuShouFei");
                                            feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney, dtIn, ph.EndDate, 0, remark);
                                            remark = "(2)" + LocalizationHelper.GetString("MianFeiShiJianTingCheBuShouFei");
                                            feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(1), ph.TotalPaidMoney, ph.EndDate, dtOut, 0, remark);
                                        }
                                    }
                                    else
                                    {
                                        double countFreeTime;
                                        double noCountFreeTime;
                                        double freeHour = 0;

                                        // Example: a window end 25 minutes after entry with
                                        // freeminute 40 gives countFreeTime 25 and noCountFreeTime
                                        // 15.
                                        t = ph.EndDate - dtIn;
                                        double tempEndDateMiniute = (double)Math.Ceiling(t.TotalMinutes);
                                        if (freeminute > 0)
                                        {
                                            if (freeminute > tempEndDateMiniute)
                                            {
                                                countFreeTime = tempEndDateMiniute;
                                                noCountFreeTime = freeminute - tempEndDateMiniute;
                                            }
                                            else
                                            {
                                                countFreeTime = freeminute;
                                                noCountFreeTime = 0;
                                            }
                                        }
                                        else
                                        {
                                            countFreeTime = 0;
                                            noCountFreeTime = 0;
                                        }

                                        // Continuing with disHour 1: freeHour = 1 - (25 - 25)/60 =
                                        // 1, so the whole discount carries over to the post-end
                                        // part.
                                        if (disHour > 0)
                                        {
                                            if (countFreeTime == 0)
                                            {
                                                t = ph.EndDate - dtIn;
                                                freeHour = (double)disHour - t.TotalHours;
                                            }
                                            else
                                            {
                                                freeHour = (double)disHour - (tempEndDateMiniute - countFreeTime) / 60;
                                            }
                                            if (freeHour < 0)
                                            {
                                                freeHour = 0;
                                            }
                                        }

                                        // The old window is full, so the pre-end part is booked at
                                        // 0 and the post-end part is priced on its own.
                                        if (ph.TotalPaidMoney >= feeByTimeTransizeModel.dayMoney)
                                        {
                                            remark = "(1)" + LocalizationHelper.GetString("24XsLeiJiYiShouYiTianZuiGao");
                                            feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney, dtIn, ph.EndDate, 0, remark);

                                            t = dtOut - ph.EndDate;
                                            int newCarDay = Formatter.ToInt(Math.Ceiling(t.TotalDays));
                                            if (disHour < 0)
                                            {
                                                disHour = 0;
                                            }
                                            // The post-end part passes DateExtensions.DefaultDate
                                            // in place of the last exit time, so only parts
                                            // starting at entry are priced with cardLastOutTime.
                                            fee = feeByTimeTransizeModel.getMoney(ph.EndDate, dtOut, isTodayIn, DateExtensions.DefaultDate, freeHour, noCountFreeTime, isStartMinuteIncultationDiscountfeeTime);
                                            if (newCarDay > 1)
                                            {
                                                //大于1天按每天累计结算后满24小时取最低 
                                                //累计扣费
                                                decimal noCountFreeTimeGetMoney = (newCarDay - 1) * feeByTimeTransizeModel.dayMoney;
                                                decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                                remark = "(2)" + LocalizationHelper.GetString("ShouQu") + (newCarDay - 1) + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, ph.EndDate, ph.EndDate.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, remark);
                                                remark = "(3)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(newCarDay - 1), ph.EndDate.AddDays(newCarDay), positiveMoney, ph.EndDate.AddDays(newCarDay - 1), dtOut, positiveMoney, remark);
                                            }
                                            else
                                            {
                                                remark = "(2)" + LocalizationHelper.GetString("SqXyg24XsksdccsjdTcf") + fee.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(newCarDay), fee, ph.EndDate, dtOut, fee, remark);
                                            }
                                        }
                                        else
                                        {//进入新的一天时进入按小时计算模式
                                            // fee1 prices entry to the window end with
                                            // cardLastOutTime, the full disHour and the pre-end
                                            // free minutes.
                                            decimal fee1 = feeByTimeTransizeModel.getMoney(dtIn, ph.EndDate, isTodayIn, cardLastOutTime, disHour, countFreeTime, isStartMinuteIncultationDiscountfeeTime);
                                            decimal fee2 = fee1;
                                            if (fee1 == 0)
                                            {
                                                remark = "(1)" + LocalizationHelper.GetString("Rcd24XsJsdFyw0-SqXyg24xsKsdCcsjdTcf");
                                                if (countFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + countFreeTime;
                                                }
                                                if (disHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * (disHour - freeHour));
                                                }
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, ph.EndDate, 0, remark);

                                            }
                                            else
                                            {
                                                remark = "(1)" + LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee1.ToString("N2");
                                                // Example: dayMoney 15, 12 paid and fee1 6 give 18 >
                                                // 15, so fee and fee2 become 3.
                                                if (ph.TotalPaidMoney + fee1 > feeByTimeTransizeModel.dayMoney)
                                                {//判断是否超过24小时金额
                                                    fee = feeByTimeTransizeModel.dayMoney - ph.TotalPaidMoney;
                                                    fee2 = fee;
                                                    remark += "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                                }
                                                else
                                                {
                                                    fee = fee1;
                                                }

                                                if (countFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + countFreeTime;
                                                }
                                                if (disHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * (disHour - freeHour));
                                                }
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, ph.EndDate, fee, remark);
                                            }

                                            //超过间段后的加计时收费
                                            decimal fee3 = feeByTimeTransizeModel.getMoney(ph.EndDate, dtOut, isTodayIn, DateExtensions.DefaultDate, freeHour, noCountFreeTime, isStartMinuteIncultationDiscountfeeTime);
                                            decimal fee4 = fee3;
                                            fee += fee3;

                                            t = dtOut - ph.EndDate;
                                            int days = Formatter.ToInt(Math.Ceiling(t.TotalDays));

                                            if (days > 1)
                                            {
                                                //大于1天按每天累计结算后满24小时取最低 
                                                //累计扣费
                                                decimal noCountFreeTimeGetMoney = (days - 1) * feeByTimeTransizeModel.dayMoney;
                                                // positiveMoney is derived from the post-end price
                                                // fee3, not from the total.
                                                decimal positiveMoney = Formatter.CanNotLessZero(fee3, noCountFreeTimeGetMoney);
                                                remark = "(2)" + LocalizationHelper.GetString("ShouQu") + (days - 1) + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(days - 1), noCountFreeTimeGetMoney, ph.EndDate, ph.EndDate.AddDays(days - 1), noCountFreeTimeGetMoney, remark);
                                                remark = "(3)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(days - 1), ph.EndDate.AddDays(days), positiveMoney, ph.EndDate.AddDays(days - 1), dtOut, positiveMoney, remark);
                                            }
                                            else
                                            {
                                                remark = "(2)" + LocalizationHelper.GetString("SqXyg24XsksdccsjdTcf") + fee3.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                //24小时取最低费用
                                                if (feeByTimeTransizeModel.Is24HoureMostDayMoney && fee2 + fee4 > feeByTimeTransizeModel.dayMoney)
                                                {
                                                    //判断是否满24小时
                                                    t = dtOut - dtIn;
                                                    if (t.TotalHours < 24)
                                                    {
                                                        fee = feeByTimeTransizeModel.dayMoney;
                                                        fee4 = feeByTimeTransizeModel.dayMoney - fee2;
                                                        remark = "(2)" + LocalizationHelper.GetString("SqXyg24XsksdccsjdTcf") + fee4.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                    }
                                                }

                                                if (noCountFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + noCountFreeTime;
                                                }
                                                if (freeHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * freeHour);
                                                }
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(days), fee4, ph.EndDate, dtOut, fee4, remark);
                                            }
                                        }
                                    }
                                }

                                //超24小时后免费处理
                                t = dtOut - ph.EndDate.AddDays(-1);

                                // Example: a window start 26 hours before exit gives day 2 and,
                                // with dayMoney 15, a ceiling of 30; 12 paid plus a fee of 20 is
                                // 32, so fee becomes 18.
                                int day = Formatter.ToInt(Math.Ceiling(t.TotalDays));
                                if (fee + ph.TotalPaidMoney > feeByTimeTransizeModel.dayMoney * day)
                                {
                                    fee = (feeByTimeTransizeModel.dayMoney * day) - ph.TotalPaidMoney;
                                }
                            }//end if 存在
                        }
                        else
                        {//按计时收费,不是超过24小时内最低收费
                            // Without the cap, the whole stay is priced once with cardLastOutTime,
                            // and no rows are written.
                            fee = feeByTimeTransizeModel.getMoney(dtIn, dtOut, isTodayIn, cardLastOutTime, disHour, freeminute, isStartMinuteIncultationDiscountfeeTime);
                        }//end if
                    }
                    else
                    {//////入场时间等于出车时间
                     //检查24小时内最高	
                        FeeByTimeTrans feeByTimeTransizeModel = JsonSerializer.Deserialize<FeeByTimeTrans>(feeRuleData);
                        // Entry equals exit: the cap conditions match the real-stay path of this
                        // type.
                        if (feeByTimeTransizeModel.IsOver24Free && feeByTimeTransizeModel.dayMoney > 0 && parkIn != null)
                        {
                            ParkingFeeAnalysisManager feeAnalysisManager = new ParkingFeeAnalysisManager();
                            ParkingHour24 ph = new ParkingHour24Manager().GetByCarNo(parkIn.CarNo);

                            // A missing or closed window charges NoInRecordAmount and writes a row
                            // for the 24 hours ending at dtOut.
                            if (string.IsNullOrWhiteSpace(ph.CarNo) || ph.EndDate < DateTime.Now)
                            {//不存在 or 已过期
                                fee = NoInRecordAmount;
                                remark = LocalizationHelper.GetString("WuRuChangShouZuiDiTingCheFei") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtOut.AddDays(-1), dtOut, fee, dtIn, dtOut, fee, remark);
                            }
                            else
                            {//已存在
                                if (ph.TotalPaidMoney >= feeByTimeTransizeModel.dayMoney)
                                {//超过24小时金额后免费
                                    fee = 0;
                                    remark = LocalizationHelper.GetString("LeiJiYiChaoYiTianZuiGao-BuShouFei");
                                }
                                else
                                {
                                    fee = NoInRecordAmount;
                                    remark = LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee.ToString("N2");
                                    //带入24小时时间段后总费用不能大于24
                                    if (fee + ph.TotalPaidMoney > feeByTimeTransizeModel.dayMoney)
                                    {
                                        fee = feeByTimeTransizeModel.dayMoney - ph.TotalPaidMoney;
                                        remark = remark + "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                    }

                                }
                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, dtOut, fee, remark);
                            }
                        }
                        else
                        {//按计时收费,不是超过24小时内最低收费
                            // Without the cap, an equal-times visit is charged NoInRecordAmount.
                            fee = NoInRecordAmount;
                        }
                    }
                    break;
                case FeeRuleTypeEnum.TimeAdvance://计时加价模式(长期车)(停车时长限制E)                    
                    // Surcharge-style timed charging for long-term cars. Its rule names the
                    // free-minute switches onlyFirstHaveFreeTime and overNoFreeTime, the cap
                    // switch overDayMoneyIsFree and the cap amount moneyDay, and it uses no
                    // start-price flag.
                    if (dtIn != dtOut)
                    {
                        FeeByTimeAdvance feeByTimeAdvance = JsonSerializer.Deserialize<FeeByTimeAdvance>(feeRuleData);
                        //免费时间为0时,不计免费时间
                        double freeminute = Formatter.ToDouble(feeByTimeAdvance.freeMinute);
                        if (freeminute > 0&&isHaveFreeTime)
                        {
                            //仅第一次计免费时长
                            if (feeByTimeAdvance.onlyFirstHaveFreeTime)
                            {
                                // With onlyFirstHaveFreeTime set, a call with isTodayIn true gets
                                // no free minutes.
                                if (isTodayIn)
                                {
                                    freeminute = 0;
                                }
                            }
                            //超过免费停车时长起收
                            if (freeminute > 0 && feeByTimeAdvance.overNoFreeTime)
                            {
                                t = dtOut - dtIn;
                                // Example: a configured freeMinute of 60 and a 61-minute stay lose
                                // the free hour under overNoFreeTime.
                                if (Math.Ceiling(t.TotalMinutes) > feeByTimeAdvance.freeMinute)
                                {
                                    freeminute = 0;
                                }
                            }
                        }
                        // The cap needs overDayMoneyIsFree, a positive moneyDay and an entry
                        // record; moneyDay plays the part dayMoney plays in the other types.
                        if (feeByTimeAdvance.overDayMoneyIsFree && feeByTimeAdvance.moneyDay > 0 && parkIn != null)//当前为停车模式且满time亿金额免费
                        {
                            ParkingFeeAnalysisManager feeAnalysisManager = new ParkingFeeAnalysisManager();
                            ParkingHour24 ph = new ParkingHour24Manager().GetByCarNo(parkIn.CarNo);

                            if (string.IsNullOrWhiteSpace(ph.CarNo))
                            {//无满24小时记录
                                fee = feeByTimeAdvance.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute);
                                t = dtOut - dtIn;
                                // Example: a 100-hour stay gives ceiling(4.17) = 5 blocks, so four
                                // are booked at moneyDay and the fifth with positiveMoney.
                                int days = Formatter.ToInt(Math.Ceiling(t.TotalDays));
                                if (days > 1)
                                {//大于1天按每天累计结算后满24小时取最低 

                                    //累计扣费
                                    decimal noCountFreeTimeGetMoney = (days - 1) * feeByTimeAdvance.moneyDay;
                                    decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                    remark = "(1)" + LocalizationHelper.GetString("24XsXqd-ShouQu") + (days - 1) + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(days - 1), noCountFreeTimeGetMoney, dtIn, dtIn.AddDays(days - 1), noCountFreeTimeGetMoney, remark);
                                    remark = "(2)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2") + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn.AddDays(days - 1), dtIn.AddDays(days), positiveMoney, dtIn.AddDays(days - 1), dtOut, positiveMoney, remark);
                                }
                                else
                                {
                                    remark = LocalizationHelper.GetString("24XsXqd-ShouQu") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(days), fee, dtIn, dtOut, fee, remark);
                                }
                            }
                            else
                            {//已存在
                                // A window that ended at or before entry is disregarded, and the
                                // stay is booked from entry.
                                if (ph.EndDate <= dtIn)
                                {//无余额,新计费
                                    fee = feeByTimeAdvance.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute);
                                    t = dtOut - dtIn;
                                    int days = Formatter.ToInt(Math.Ceiling(t.TotalDays));
                                    if (days > 1)
                                    {//大于1天按每天累计结算后满24小时取最低 

                                        //累计扣费
                                        decimal noCountFreeTimeGetMoney = (days - 1) * feeByTimeAdvance.moneyDay;
                                        decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                        remark = "(1)" + LocalizationHelper.GetString("24XsXqd-ShouQu")
                                            + (days - 1) + LocalizationHelper.GetString("G24XsdTcf")
                                            + noCountFreeTimeGetMoney.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(days - 1), noCountFreeTimeGetMoney, dtIn, dtIn.AddDays(days - 1), noCountFreeTimeGetMoney, remark);
                                        remark = "(2)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf")
                                            + positiveMoney.ToString("N2") + CurrencyHelper.GetFeeRuleText("Yuan-Gong")
                                            + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn.AddDays(days - 1), dtIn.AddDays(days), positiveMoney, dtIn.AddDays(days - 1), dtOut, positiveMoney, remark);
                                    }
                                    else
                                    {
                                        remark = LocalizationHelper.GetString("24XsXqd-ShouQu")
                                            + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtIn, dtIn.AddDays(days), fee, dtIn, dtOut, fee, remark);
                                    }
                                }
                                else if (ph.EndDate >= dtOut)
                                {//无需新计费
                                    if (ph.TotalPaidMoney >= feeByTimeAdvance.moneyDay)
                                    {//超过24小时金额后免费
                                        fee = 0;
                                        remark = LocalizationHelper.GetString("LeiJiYiChaoYiTianZuiGao-BuShouFei");
                                    }
                                    else
                                    {
                                        fee = feeByTimeAdvance.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute);
                                        remark = LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee.ToString("N2");
                                        //带入24小时时间段后总费用不能大于24
                                        if (fee + ph.TotalPaidMoney > feeByTimeAdvance.moneyDay)
                                        {
                                            fee = feeByTimeAdvance.moneyDay - ph.TotalPaidMoney;
                                            remark = remark + "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                        }

                                    }
                                    feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, dtOut, fee, remark);
                                }
                                else
                                {//新计费
                                    t = outTime - inTime;
                                    // All of the stay is free time, so zero rows are written on
                                    // each side of ph.EndDate.
                                    if (Math.Ceiling(t.TotalMinutes) <= freeminute)
                                    {
                                        fee = 0;
                                        remark = "(1)" + LocalizationHelper.GetString("MianFeiShiJianTingCheBuShouFei");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney, dtIn, ph.EndDate, 0, remark);
                                        remark = "(2)" + LocalizationHelper.GetString("MianFeiShiJianTingCheBuShouFei");
                                        feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(1), ph.TotalPaidMoney, ph.EndDate, dtOut, 0, remark);
                                    }
                                    else
                                    {
                                        double countFreeTime = 0;
                                        double noCountFreeTime = 0;
                                        double freeHour = 0;

                                        // Example: a window end 70 minutes after entry with
                                        // freeminute 90 gives countFreeTime 70 and noCountFreeTime
                                        // 20.
                                        t = ph.EndDate - dtIn;
                                        double tempEndDateMiniute = (double)Math.Ceiling(t.TotalMinutes);
                                        if (freeminute > 0)
                                        {
                                            if (freeminute > tempEndDateMiniute)
                                            {
                                                countFreeTime = tempEndDateMiniute;
                                                noCountFreeTime = freeminute - tempEndDateMiniute;
                                            }
                                            else
                                            {
                                                countFreeTime = freeminute;
                                                noCountFreeTime = 0;
                                            }
                                        }
                                        else
                                        {
                                            countFreeTime = 0;
                                            noCountFreeTime = 0;
                                        }

                                        // Continuing with disHour 2: freeHour = 2 - (70 - 70)/60 =
                                        // 2, because every pre-end minute was free.
                                        if (disHour > 0)
                                        {
                                            if (countFreeTime == 0)
                                            {
                                                t = ph.EndDate - dtIn;
                                                freeHour = (double)disHour - t.TotalHours;
                                            }
                                            else
                                            {
                                                freeHour = (double)disHour - (tempEndDateMiniute - countFreeTime) / 60;
                                            }
                                            if (freeHour < 0)
                                            {
                                                freeHour = 0;
                                            }
                                        }

                                        // The old window is full at moneyDay, so only the part
                                        // after ph.EndDate is priced.
                                        if (ph.TotalPaidMoney >= feeByTimeAdvance.moneyDay)
                                        {
                                            remark = "(1)" + LocalizationHelper.GetString("24XsLeiJiYiShouYiTianZuiGao");
                                            feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney, dtIn, ph.EndDate, 0, remark);
                                            t = dtOut - ph.EndDate;
                                            int newCarDay = Formatter.ToInt(Math.Ceiling(t.TotalDays));
                                            if (disHour < 0)
                                            {
                                                disHour = 0;
                                            }
                                            // The post-end call takes only the leftover discount
                                            // and the carried free minutes.
                                            fee = feeByTimeAdvance.getMoney(ph.EndDate, dtOut, isTodayIn, freeHour, noCountFreeTime);
                                            if (newCarDay > 1)
                                            {//大于1天按每天累计结算后满24小时取最低 

                                                //累计扣费
                                                decimal noCountFreeTimeGetMoney = (newCarDay - 1) * feeByTimeAdvance.moneyDay;
                                                decimal positiveMoney = Formatter.CanNotLessZero(fee, noCountFreeTimeGetMoney);
                                                remark = "(2)" + LocalizationHelper.GetString("ShouQu")
                                                    + (newCarDay - 1) + LocalizationHelper.GetString("G24XsdTcf")
                                                    + noCountFreeTimeGetMoney.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, ph.EndDate, ph.EndDate.AddDays(newCarDay - 1), noCountFreeTimeGetMoney, remark);
                                                remark = "(3)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(newCarDay - 1), ph.EndDate.AddDays(newCarDay), positiveMoney, ph.EndDate.AddDays(newCarDay - 1), dtOut, positiveMoney, remark);
                                            }
                                            else
                                            {
                                                remark = "(2)" + LocalizationHelper.GetString("SqXyg24XsksdccsjdTcf") + fee.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(newCarDay), fee, ph.EndDate, dtOut, fee, remark);
                                            }
                                        }
                                        else
                                        {//进入新的一天时进入按小时计算模式
                                            // fee1 prices entry to the window end; its capped
                                            // value becomes fee and is booked to the old window.
                                            decimal fee1 = feeByTimeAdvance.getMoney(dtIn, ph.EndDate, isTodayIn, disHour, countFreeTime);
                                            if (fee1 == 0)
                                            {
                                                remark = "(1)" + LocalizationHelper.GetString("Rcd24XsJsdFyw0-SqXyg24xsKsdCcsjdTcf");
                                                if (countFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + countFreeTime;
                                                }
                                                if (disHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * (disHour - freeHour));
                                                }
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, ph.EndDate, 0, remark);

                                            }
                                            else
                                            {
                                                remark = "(1)" + LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee1.ToString("N2");
                                                // Example: moneyDay 50, 44 paid and fee1 10 give 54
                                                // > 50, so fee becomes 6.
                                                if (ph.TotalPaidMoney + fee1 > feeByTimeAdvance.moneyDay)
                                                {//判断是否超过24小时金额
                                                    fee = feeByTimeAdvance.moneyDay - ph.TotalPaidMoney;
                                                    remark += "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                                }
                                                else
                                                {
                                                    fee = fee1;
                                                }

                                                if (countFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + countFreeTime;
                                                }
                                                if (disHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * (disHour - freeHour));
                                                }
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, ph.EndDate, fee, remark);
                                            }

                                            //超过间段后的加计时收费
                                            decimal fee3 = feeByTimeAdvance.getMoney(ph.EndDate, dtOut, isTodayIn, freeHour, noCountFreeTime);
                                            fee += fee3;
                                            t = dtOut - ph.EndDate;
                                            int days = Formatter.ToInt(Math.Ceiling(t.TotalDays));
                                            if (days > 1)
                                            {
                                                //大于1天按每天累计结算后满24小时取最低 

                                                //累计扣费
                                                decimal noCountFreeTimeGetMoney = (days - 1) * feeByTimeAdvance.moneyDay;
                                                // positiveMoney is derived from fee3, the post-end
                                                // price only.
                                                decimal positiveMoney = Formatter.CanNotLessZero(fee3, noCountFreeTimeGetMoney);
                                                remark = "(2)" + LocalizationHelper.GetString("ShouQu") + (days - 1) + LocalizationHelper.GetString("G24XsdTcf") + noCountFreeTimeGetMoney.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(days - 1), noCountFreeTimeGetMoney, ph.EndDate, ph.EndDate.AddDays(days - 1), noCountFreeTimeGetMoney, remark);
                                                remark = "(3)" + LocalizationHelper.GetString("SqZhyg24XsksdccsjdTcf") + positiveMoney.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(days - 1), ph.EndDate.AddDays(days), positiveMoney, ph.EndDate.AddDays(days - 1), dtOut, positiveMoney, remark);
                                            }
                                            else
                                            {
                                                remark = "(2)" + LocalizationHelper.GetString("SqXyg24XsksdccsjdTcf") + fee3.ToString("N2").ToString() + CurrencyHelper.GetFeeRuleText("Yuan-Gong") + fee.ToString("N2").ToString() + LocalizationHelper.GetString("Yuan");
                                                if (noCountFreeTime > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("MianFeiShiJian") + noCountFreeTime;
                                                }
                                                if (freeHour > 0)
                                                {
                                                    remark += "，" + LocalizationHelper.GetString("YouHuiShiJian") + Math.Ceiling(60 * freeHour);
                                                }
                                                // A post-end stay within one block gets one row for
                                                // the new window, carrying fee3.
                                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate, ph.EndDate.AddDays(days), fee3, ph.EndDate, dtOut, fee3, remark);
                                            }
                                        }
                                    }
                                }

                                //超24小时后免费处理
                                t = dtOut - ph.EndDate.AddDays(-1);
                                int day = Formatter.ToInt(Math.Ceiling(t.TotalDays));
                                // Example: a window start 40 hours before exit gives day 2 and,
                                // with moneyDay 50, a ceiling of 100; 90 paid plus a fee of 20 is
                                // 110, so fee becomes 10.
                                if (fee + ph.TotalPaidMoney > feeByTimeAdvance.moneyDay * day)
                                {
                                    fee = (feeByTimeAdvance.moneyDay * day) - ph.TotalPaidMoney;
                                }

                            }//end if 存在(day>=1)
                        }
                        else
                        {//按计时收费&&不是超过24小时内最低收费
                            fee = feeByTimeAdvance.getMoney(dtIn, dtOut, isTodayIn, disHour, freeminute);
                        }//end if
                    }
                    else
                    {//////入场时间等于出车时间
                     //检查24小时内最高	
                        FeeByTimeAdvance feeByTimeAdvance = JsonSerializer.Deserialize<FeeByTimeAdvance>(feeRuleData);
                        // For equal times, the same three conditions decide whether the window
                        // caps NoInRecordAmount.
                        if (feeByTimeAdvance.overDayMoneyIsFree && feeByTimeAdvance.moneyDay > 0 && parkIn != null)
                        {
                            ParkingFeeAnalysisManager feeAnalysisManager = new ParkingFeeAnalysisManager();
                            ParkingHour24 ph = new ParkingHour24Manager().GetByCarNo(parkIn.CarNo);

                            // A missing or closed window charges NoInRecordAmount and writes a row
                            // ending at dtOut.
                            if (string.IsNullOrWhiteSpace(ph.CarNo) || ph.EndDate < DateTime.Now)
                            {//不存在 or 已过期
                                fee = NoInRecordAmount;
                                remark = LocalizationHelper.GetString("WuRuChangShouZuiDiTingCheFei") + fee.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, dtOut.AddDays(-1), dtOut, fee, dtIn, dtOut, fee, remark);
                            }
                            else
                            {//已存在
                                if (ph.TotalPaidMoney >= feeByTimeAdvance.moneyDay)
                                {//超过24小时金额后免费
                                    fee = 0;
                                    remark = LocalizationHelper.GetString("LeiJiYiChaoYiTianZuiGao-BuShouFei");
                                }
                                else
                                {
                                    fee = NoInRecordAmount;
                                    remark = LocalizationHelper.GetString("LjYfWccYtZge-Ys") + fee.ToString("N2");
                                    //带入24小时时间段后总费用不能大于24
                                    if (fee + ph.TotalPaidMoney > feeByTimeAdvance.moneyDay)
                                    {
                                        fee = feeByTimeAdvance.moneyDay - ph.TotalPaidMoney;
                                        remark = remark + "，" + LocalizationHelper.GetString("ZhiShouQu") + fee.ToString("N2");
                                    }

                                }
                                feeAnalysisManager.Create(parkIn.CarNo, parkIn.OrderId, ph.EndDate.AddDays(-1), ph.EndDate, ph.TotalPaidMoney + fee, dtIn, dtOut, fee, remark);
                            }
                        }
                        else
                        {//按计时收费,不是超过24小时内最低收费
                            // Without the cap, an equal-times visit is charged NoInRecordAmount.
                            fee = NoInRecordAmount;
                        }
                    }
                    break;
                case FeeRuleTypeEnum.TimeActual://实际计时收费
                    // Actual-time charging: the rule gets entry, exit, isTodayIn and disHour, with
                    // no free-minute adjustment or cap in this branch.
                    if (dtIn != dtOut)
                    {
                        FeeByTimeActual feeByTimeActualModel = JsonSerializer.Deserialize<FeeByTimeActual>(feeRuleData);
                        fee = feeByTimeActualModel.GetMoney(dtIn, dtOut, isTodayIn, disHour);
                    }
                    else
                    {
                        fee = NoInRecordAmount;
                    }
                    break;
                case FeeRuleTypeEnum.Section://计通道收费
                    // Route-based charging: the stay is split into legs between lanes, each leg is
                    // priced by its FeeRuleSection, and the sections matching the final leg's rule
                    // flag are summed.
                    if (dtIn != dtOut)
                    {
                        // The discount is applied as time before any section is priced: a stay no
                        // longer than the discount is free, otherwise the discount is cut from the
                        // end of the stay.
                        if (disHour > 0)
                        {
                            t = dtOut - dtIn;
                            if (t.TotalHours <= (double)disHour)
                            {
                                if (parkIn != null && parkIn.Id > 0)
                                {
                                    CarArrivalHandling.WriteLog(parkIn.CarNo, parkIn.OrderId, LocalizationHelper.GetString("停车时间小于等于优惠时间，免费停车"), parkIn.Id);
                                }
                                // An early return of 0, with cardPay still 0; a log line is
                                // written only for a stored entry record.
                                return 0;
                            }
                            // Example: a 3-hour stay with disHour 1 moves dtOut back by one hour,
                            // so only the first 2 hours are shared out among the sections.
                            dtOut = dtOut.AddHours(-(double)disHour);
                        }
                        // The lane crossings recorded for this order and the rule's lane-to-lane
                        // sections drive all of the pricing below.
                        List<ParkingAreaRecord> lpa = new ParkingAreaRecordManager().GetByOrderId(parkIn.OrderId);
                        List<FeeRuleSection> frsList = new FeeRuleSectionManager().GetByRuleId(ruleId);
                        if (frsList.Count == 0)
                        {
                            // A rule with no sections cannot price any leg, so NoInRecordAmount is
                            // returned directly.
                            return NoInRecordAmount;
                        }
                        // ruleFlag is set only when the final leg to the exit matches a section;
                        // if that never happens it stays 0, and only sections whose flag is 0 are
                        // summed at the end.
                        int ruleFlag = 0;
                        ArrayList arrFeeSection = new ArrayList();
                        // The first leg starts from the first recorded crossing's lane, or from
                        // the entry lane when no crossings exist.
                        int inAreaId = 0;
                        if (lpa.Count > 0)
                        {
                            inAreaId = lpa[0].WayId;
                        }
                        else
                        {
                            inAreaId = parkIn.InWayId;
                        }
                        DateTime startTime = dtIn;
                        int areaId;
                        DateTime endTime;
                        bool isExistSection;
                        int firstAreaRecord = 0;
                        // When the first crossing is the entry lane itself, it is skipped so that
                        // no leg goes from a lane to the same lane.
                        if (lpa.Count > 0 && lpa[0].WayId == parkIn.InWayId)
                        {
                            firstAreaRecord = 1;
                        }
                        // Each crossing closes one leg: from the previous lane and time to this
                        // crossing's lane and time.
                        for (int i = firstAreaRecord; i < lpa.Count; i++)
                        {
                            // Once a leg has reached dtOut, later crossings fall outside the
                            // billed stay and the loop stops.
                            if (startTime == dtOut) { break; }
                            areaId = lpa[i].WayId;
                            // endTime is the crossing's TranTime passed through FromUnixTimeStamp,
                            // clamped so that no leg runs past the billed exit.
                            endTime = lpa[i].TranTime.FromUnixTimeStamp();
                            if (endTime >= dtOut)
                            {
                                endTime = dtOut;
                            }
                            isExistSection = false;
                            // Only the first section whose entry and exit lanes match this leg is
                            // used. A null result from GetSectionAmount adds nothing, but still
                            // counts as a configured section.
                            foreach (FeeRuleSection frs in frsList)
                            {
                                if (frs.InWay == inAreaId && frs.OutWay == areaId)
                                {
                                    isExistSection = true;
                                    decimal[] arr = GetSectionAmount(parkIn, frs, startTime, endTime, expireCard, isTodayIn, inAreaId, areaId);
                                    if (arr == null)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        arrFeeSection.Add(arr);
                                    }
                                    break;
                                }
                            }
                            // A leg with no configured section is only logged and adds no charge.
                            if (!isExistSection)
                            {
                                CarArrivalHandling.WriteLog(parkIn.CarNo, parkIn.OrderId, inAreaId + "->" + areaId + "(" + startTime + "~" + endTime + ")" + LocalizationHelper.GetString("MyZdQjsz-Sf0-KId") + ":" + parkIn.CardNo, parkIn.Id);
                            }
                            // The next leg starts where this one ended, in lane and in time.
                            inAreaId = areaId;
                            startTime = endTime;
                        }
                        // The final leg needs an exit lane: OutWayId if set, else the lane where
                        // the car is waiting, else the first section from the current lane that
                        // leads to a lane of exit type.
                        areaId = OutWayId;
                        if (areaId == 0)
                        {
                            areaId = new ParkWayManager().GetCarWaittingWayId(parkIn.CarNo);
                        }
                        if (areaId == 0)
                        {
                            // Each candidate section's exit lane is loaded to check its type, and
                            // the first match wins; a log line records the lane chosen, which is 0
                            // if none was found.
                            foreach (FeeRuleSection frs in frsList)
                            {
                                if (frs.InWay == inAreaId && new ParkWayManager().GetById(frs.OutWay).WayType == (int)WayTypeEnum.Export)
                                {
                                    areaId = frs.OutWay;
                                    break;
                                }
                            }

                            CarArrivalHandling.WriteLog(parkIn.CarNo, parkIn.OrderId, LocalizationHelper.GetString("TqFk-ZhtgID") + inAreaId + "->" + areaId + "," + LocalizationHelper.GetString("KaID") + ":" + parkIn.CardNo, parkIn.Id);
                        }
                        // The final leg runs from the last crossing time to the billed exit.
                        if (areaId > 0)
                        {
                            endTime = dtOut;
                            isExistSection = false;
                            foreach (FeeRuleSection frs in frsList)
                            {
                                if (frs.InWay == inAreaId && frs.OutWay == areaId)
                                {
                                    // The matching section's FeeRuleFlag picks which collected
                                    // sections are summed, so every earlier leg counts only if its
                                    // section carries the same flag.
                                    ruleFlag = frs.FeeRuleFlag;
                                    isExistSection = true;
                                    decimal[] arr = GetSectionAmount(parkIn, frs, startTime, endTime, expireCard, isTodayIn, inAreaId, areaId);
                                    if (arr == null)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        arrFeeSection.Add(arr);
                                    }
                                    break;
                                }
                            }
                            if (!isExistSection)
                            {
                                CarArrivalHandling.WriteLog(parkIn.CarNo, parkIn.OrderId, inAreaId + "->" + areaId + "(" + startTime + "~" + endTime + ")" + LocalizationHelper.GetString("MyZdQjsz-Sf0-KId") + ":" + parkIn.CardNo, parkIn.Id);
                            }
                        }
                        else
                        {
                            // Without any exit lane the final leg cannot be priced; it is only
                            // logged.
                            CarArrivalHandling.WriteLog(parkIn.CarNo, parkIn.OrderId, inAreaId + "->" + areaId + LocalizationHelper.GetString("MyzdCkcd-KId") + parkIn.CardNo, parkIn.Id);
                        }
                        // Each collected array holds the rule flag, the fee and the card deduction
                        // at positions 0, 1 and 2. Example: with ruleFlag 1, the arrays [1, 5, 0]
                        // and [1, 3, 2] give fee 8 and cardPay 2, and an array with flag 2 is left
                        // out.
                        foreach (decimal[] ruleArr in arrFeeSection)
                        {
                            if (ruleArr[0] == ruleFlag)
                            {//当前规则金额
                                fee += ruleArr[1];
                                cardPay += ruleArr[2];//过路车扣费模式有效
                            }
                        }
                    }
                    else
                    {
                        fee = NoInRecordAmount;
                    }
                    break;
            }
            // The single exit for every case except the early route returns; fee here is whatever
            // the chosen branch, with its caps, produced.
            return fee;
        }
    }
}
