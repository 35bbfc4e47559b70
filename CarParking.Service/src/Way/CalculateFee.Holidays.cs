/*
 * Works out parking fees for one stretch of a stay. GetSectionAmount picks the normal or overtime
 * rule by how long the stretch is. It then charges the stretch through GetMoney and logs the
 * result. GetHolidayMoney splits a stay at the first holiday in the list not yet marked IsCheck.
 * It charges that piece at the holiday or normal rule and recurses on the rest, carrying over the
 * unused discount hours. The IsCheck marks are written into the caller's list, so they persist
 * across the recursion.
 */
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.Service.Manager;
using MQTTnet;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.NetworkInformation;
using System.Security.Policy;
using System.Text;

namespace CarParking.Service.Way
{
    public partial class CalculateFee
    {


        /// <summary>
        /// 计费
        /// </summary>
        private decimal[] GetSectionAmount(ParkingInRecord parkIn, FeeRuleSection rule,  DateTime timeIn, DateTime timeOut, int expireCard, bool isTodayIn, int wayIdIn,int wayIdOut)
        {
            // ParkingTime is compared in minutes, and 0 means no limit. For example, with
            // ParkingTime 30, a 25-minute stretch (1500 s ≤ 1800 s) uses ParkingFeeRule, while 31
            // minutes uses OvertimeFeeRule.
            TimeSpan t = timeOut - timeIn;
            int ruleId = 0;

            //停车时长判断
            if (rule.ParkingTime == 0 || t.TotalSeconds <= 60 * rule.ParkingTime)
            {
                ruleId = rule.ParkingFeeRule;//通用
            }
            else
            {
                ruleId = rule.OvertimeFeeRule;//超时
            }

            // A rule id of 0 marks the stretch as free, so it is only logged and no fee rule is
            // loaded.
            if (ruleId == 0)
            {
                CarArrivalHandling.WriteLog(parkIn.CarNo,parkIn.OrderId, $"{wayIdIn}->{wayIdOut}({timeIn}~{timeOut}),{LocalizationHelper.GetString("FeiYong")}:{LocalizationHelper.GetString("MianFei")}", parkIn.Id);
                return null;
            }

            FeeRuleManager feeRuleManager = new FeeRuleManager();
            FeeRule feeRule = feeRuleManager.GetById(ruleId);

            decimal cardPay;
            cardPay = 0;
            // The stretch is charged with no discount hours, and its own out time is passed as the
            // last out time.
            decimal money = GetMoney(parkIn,feeRule.Id, feeRule.FeeRuleType, feeRule.FeeRuleData,expireCard,timeIn, timeOut, 0, isTodayIn, out cardPay, timeOut, false, true);
            CarArrivalHandling.WriteLog(parkIn.CarNo, parkIn.OrderId, $"{wayIdIn}->{wayIdOut}({timeIn}~{timeOut}),{LocalizationHelper.GetString("FeiYong")}:{money}", parkIn.Id);
            // The result holds the section's FeeRuleFlag, the amount and the card payment, in that
            // order; callers get null for a free stretch.
            return new decimal[] { rule.FeeRuleFlag, money , cardPay};
        }
        /// <summary>
        /// 提取节假日费用
        /// </summary>
        public decimal GetHolidayMoney(ParkingInRecord parkIn, List<CalendarRunning> holidays,CardType feecard, FeeRule rule, FeeRule ruleHoliday, DateTime inTime, DateTime outTime, double disHour, bool isTodayIn, out decimal cardPay, DateTime lastOutTime)
        {
            decimal money;
            money = 0;
            cardPay = 0;
            bool IsHoliday = false;
            bool isHolidayStatus = false;
            // With no holidays the whole stay is charged at the normal rule with all discount
            // hours.
            if (holidays.Count == 0)
            {
                money = GetMoney(parkIn, feecard.FeeRuleId, rule.FeeRuleType, rule.FeeRuleData, feecard.ExpireCard, inTime, outTime, disHour, isTodayIn, out cardPay, lastOutTime, true, true);
            }
            else
            {
                DateTime inTimeTmp = inTime;
                DateTime outTimeTmp = outTime;
                double disHourTmp = disHour;
                double disTmp = disHourTmp;
                for (int i = 0; i < holidays.Count; i++)
                {
                    // Only the first unchecked holiday decides the split; the break below stops
                    // the loop after it.
                    if (!holidays[i].IsCheck)
                    {
                        disTmp = disHourTmp;

                        DateTime actOutTime = outTimeTmp;
                        // Entering before the holiday start gives a normal-rate piece up to
                        // StartDate. Otherwise the piece is at the holiday rate up to EndDate, or
                        // up to outTime if that comes first.
                        if (inTimeTmp < holidays[i].StartDate)
                        {
                            actOutTime = holidays[i].StartDate;
                            IsHoliday = false;

                        }
                        else
                        {
                            if (outTimeTmp > holidays[i].EndDate)
                            {
                                actOutTime = holidays[i].EndDate;
                                // The holiday is marked done in the shared list, so the recursive
                                // call moves on to the next one.
                                holidays[i].IsCheck = true;
                            }
                            IsHoliday = true;
                        }
                        if (outTimeTmp < actOutTime)
                            actOutTime = outTimeTmp;
                        // Discount hours are used up piece by piece. With disHour 2 and a 1.5 h
                        // piece, 1.5 h go to this piece and 0.5 h are passed on; a piece of 2 h or
                        // more takes all of them and passes on 0.
                        if ((actOutTime - inTime).TotalHours < disHourTmp)
                        {
                            disTmp = (actOutTime - inTime).TotalHours;
                            disHourTmp = disHour - disTmp;
                        }

                        else
                            disHourTmp = 0;

                        if (IsHoliday)
                            money = GetMoney(parkIn, feecard.FeeRuleHolidayId, ruleHoliday.FeeRuleType, ruleHoliday.FeeRuleData, feecard.ExpireCard, inTime, actOutTime, disTmp, isTodayIn, out cardPay, lastOutTime, true, true);
                        else
                            money = GetMoney(parkIn, feecard.FeeRuleId, rule.FeeRuleType, rule.FeeRuleData, feecard.ExpireCard, inTime, actOutTime, disTmp, isTodayIn, out cardPay, lastOutTime, true, true);
                        isHolidayStatus = true;
                        if (actOutTime != outTime)
                        {
                            // The rest of the stay starts one second after the piece ends, so the
                            // boundary second is not charged twice; it is no longer treated as
                            // today's entry. cardPay ends up holding the last piece's value.
                            money += GetHolidayMoney(parkIn, holidays, feecard, rule, ruleHoliday, actOutTime.AddSeconds(1), outTime, disHourTmp,  false, out cardPay, lastOutTime);
                        }
                        break;


                    }
                }
                // When every holiday is already checked, the stay is charged whole at the normal
                // rule.
                if (!isHolidayStatus)
                {
                    money = GetMoney(parkIn, feecard.FeeRuleId, rule.FeeRuleType, rule.FeeRuleData, feecard.ExpireCard, inTime, outTime, disTmp, isTodayIn, out cardPay, lastOutTime, true, true);
                }
            }

            return money;
        }
  
    }
}
