/*
 * Looks up the card type for cardId, then its weekday and holiday fee rules, and returns zero when
 * no rule ids are set or both rules are non-charging. When the two rule ids differ,
 * GetHolidayMoney splits the stay using the holiday calendar. For stays of at most 24 hours, that
 * total is passed once more through the rule that applies at exit time, and GetTimeIsHoliday
 * decides which rule that is. With one shared rule, GetMoney prices the whole stay. cardPay starts
 * at zero and is only overwritten by the pricing calls.
 */
using System;
using System.Collections.Generic;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.Service.Manager;

namespace CarParking.Service.Way
{
    public partial class CalculateFee
    {
        /// <summary>
        /// 获取出场时的应收金额
        /// </summary>
        /// <param name="parkIn">进场记录</param>
        /// <param name="cardId">车辆信息</param>
        /// <param name="inTime">入场时间</param>
        /// <param name="outTime">出场时间</param>
        /// <param name="disHour">如果进场时间距离最近的出场时间少于该参数，则会使用计费权限</param>
        /// <param name="isTodayIn">是否今天进场</param>
        /// <param name="cardPay">返回卡类计费时的已扣费</param>
        /// <param name="lastOutTime">入场之后的上一出场时间(包括剩余未缴费的入场)</param>
        /// <returns>金额</returns>
        public decimal GetPayAmount(ParkingInRecord parkIn, int cardId, DateTime inTime, DateTime outTime, double disHour, bool isTodayIn, out decimal cardPay, DateTime lastOutTime)
        {
            decimal amount = 0;
            cardPay = 0;
            // A missing card type is replaced by a new CardType, so the checks below read its rule
            // ids instead of failing on null.
            var cardRow = new CardTypeManager().GetById(cardId);
            if (cardRow == null)
                cardRow = new CardType();
            if (cardRow.FeeRuleId == 0 && cardRow.FeeRuleHolidayId == 0)
                return amount;//这个车没有设置计费规则
            var feeManager = new FeeRuleManager();
            var ruleRow = feeManager.GetById(cardRow.FeeRuleId);
            var holidayRow = feeManager.GetById(cardRow.FeeRuleHolidayId);
            // Zero is returned only when both rules are non-charging; if either one charges, the
            // stay is still priced.
            if (ruleRow.FeeRuleType == FeeRuleTypeEnum.Free && holidayRow.FeeRuleType == FeeRuleTypeEnum.Free)
                return 0;//不计费
            if (cardRow.FeeRuleId != cardRow.FeeRuleHolidayId)
            {//节假日与平时设置为不同的计费权限，需要单独计算
                // Only the calendar entries returned for the in-to-out range are consulted, both
                // for splitting the stay and for the exit-time check.
                var holidayList = new CalendarManager().GetByRange(inTime, outTime);
                decimal groupAmount = 0;
                amount = GetHolidayMoney(parkIn, holidayList, cardRow, ruleRow, holidayRow, inTime, outTime, disHour, isTodayIn, out cardPay,lastOutTime);
                // Example: entering at 20:00 and leaving at 10:00 the next day is 14 hours, so the
                // exit-time rule is applied; a 30-hour stay skips this step.
                if (amount > 0 && (outTime - inTime).TotalHours <= 24)
                {//因节假日与平常计费权限不同，会导致前大后小情况，修正，防止出现该状态
                    var isLastHoliday = GetTimeIsHoliday(outTime, holidayList);//出场时间是节假日，最后使用节假日权限
                    var ruleData = "";
                    var ruleType = FeeRuleTypeEnum.Free;
                    if (isLastHoliday)
                    {
                        ruleData = holidayRow.FeeRuleData;
                        ruleType = holidayRow.FeeRuleType;
                    }
                    else
                    {//出场时间是平日，先使用平日权限，
                        ruleData = ruleRow.FeeRuleData;
                        ruleType = ruleRow.FeeRuleType;
                    }
                    amount = feeManager.GetMoneyCompareDayMost(ruleType, ruleData, amount);
                }
                amount += groupAmount;
            }
            else//节假日与平日使用相同计费规则
            if (ruleRow.FeeRuleType != FeeRuleTypeEnum.Free)
            {//节假日与平日使用相同计费规则
                amount = GetMoney(parkIn, cardRow.FeeRuleId, ruleRow.FeeRuleType, ruleRow.FeeRuleData, cardRow.ExpireCard, inTime, outTime, disHour, isTodayIn, out cardPay,lastOutTime, false, true);
            }
            return amount;
        }

        /// <summary>
        /// 判断入场时间是不是在节假日中
        /// </summary>
        /// <param name="inTime"></param>
        /// <returns></returns>
        public bool GetTimeIsHoliday(DateTime inTime, List<CalendarRunning> holidays)
        {
            // A time counts as inside an entry when StartDate <= time < EndDate, so leaving
            // exactly at EndDate is not a holiday; the first match ends the search.
            if (holidays.Count == 0)
                return false;
            var result = false;
            foreach (var item in holidays)
            {
                if (inTime >= item.StartDate && inTime < item.EndDate)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
    }
}
