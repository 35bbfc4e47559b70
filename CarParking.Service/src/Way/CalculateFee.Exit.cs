/*
 * Prices a vehicle's exit, running the whole calculation in the CalculateFee constructor and
 * leaving the results in the instance's amount properties. It loads the exit lane, the card type
 * of the entry record and a fee rule, then takes one of three paths: a free exit, a flat amount
 * when the entry time is missing or the card number is -1, or normal billing. Normal billing
 * either reuses earlier payments within a grace period or reprices the stay, splitting it at card
 * changes and subscription dates, and then applies the plate's waiting discount vouchers. For
 * Stored card types the remaining amount is then taken from the card type's shared amount and from
 * vehicle balances, with outstanding arrears settled first. Finally the entry record, or else a
 * lane with IsPaid 1, is saved; any exception is logged and answered with a simplified fee.
 */
using AutoMapper.Execution;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Model;
using CarParking.DAL.Request;
using CarParking.Service.Manager;
using QRCoder;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;



namespace CarParking.Service.Way
{
    public partial class CalculateFee
    {
        /// <summary>
        /// The caller reads the amount properties after construction. parkIn is changed in place
        /// and is written back to the database when it has a positive Id. An early return leaves
        /// the amount properties untouched by this call.
        /// </summary>
        public CalculateFee(ParkingInRecord parkIn, int outWayId)
        {
            // Every failure from here on is caught below, logged and followed by a simplified
            // calculation, so the constructor never throws to its caller.
            try
            {
                LogFee($"[DEBUG] CalculateFee开始: outWayId={outWayId}, parkIn!=null={parkIn != null}");
                if (parkIn != null) LogFee($"[DEBUG] parkIn: CarNo={parkIn.CarNo}, OrderId={parkIn.OrderId}, InTime={parkIn.InTime}, CardNo={parkIn.CardNo}, AmountMoney={parkIn.AmountMoney}, PaidMoney={parkIn.PaidMoney}");
                // ParkingFeesMoney totals the payments already recorded for this order.
                // needpayMoney receives the out value of each GetPayAmount call before it is added
                // to cardPayAmount.
                decimal ParkingFeesMoney = 0;
                decimal PayCardMoney = 0;
                decimal needpayMoney = 0;
                OutWayId = outWayId;
                // cardPayAmount adds up the out amounts of every GetPayAmount call below. For
                // Stored card types it is the first amount the shared amount and the balances are
                // drawn against.
                cardPayAmount = 0;
                ParkWay outway = new ParkWayManager().GetById(outWayId);
                // A missing lane is replaced by a new ParkWay, so the log calls and lane checks
                // below always have an object to work with.
                if (outway == null)
                {
                    outway = new ParkWay();
                }
               
                // A missing entry record and an empty plate are the only checks that stop before
                // any amount is worked out; both write one lane log line and return.
                if (parkIn == null)
                {
                    CarArrivalHandling.WriteLog(outway, LocalizationHelper.GetString("RuChangJiluBuCunZai"));
                    LogFee("[DEBUG] parkIn为null, return");
                    return;
                }
                else if (String.IsNullOrEmpty(parkIn.CarNo))
                {
                    CarArrivalHandling.WriteLog(outway, LocalizationHelper.GetString("ChePaiWeiKong-BuNengSuanFei") + ":" + parkIn.OrderId);
                    LogFee("[DEBUG] CarNo为空, return");
                    return;
                }

                var cardTypeManager = new CardTypeManager();
                CardType?  feeCard= new CardType();
                // CardNo -1 is treated further down like a missing entry time, so the fee card
                // here comes from OriginCardNo; any other value uses CardNo itself.
                if (parkIn.CardNo == -1)
                {
                    feeCard = cardTypeManager.GetById(parkIn.OriginCardNo);
                }
                else
                {
                    feeCard = cardTypeManager.GetById(parkIn.CardNo);
                }

                
                // Without a card type nothing can be priced, so the lane log names both CardNo and
                // OriginCardNo and the constructor returns.
                if (feeCard == null)
                {
                    CarArrivalHandling.WriteLog(outway, LocalizationHelper.GetString("CarTypeNot")+":"+ parkIn.CardNo.ToString()+","+LocalizationHelper.GetString("YuanShiLeiXing") +"："+ parkIn.OriginCardNo.ToString());
                    LogFee($"[DEBUG] feeCard为null, CardNo={parkIn.CardNo}");
                    return;
                }
                LogFee($"[DEBUG] feeCard: Id={feeCard.Id}, Cardtype={feeCard.Cardtype}, FeeRuleId={feeCard.FeeRuleId}, FeeRuleHolidayId={feeCard.FeeRuleHolidayId}");
                var feeRuleManager = new FeeRuleManager();
             
                var discountRecordManager = new DiscountRecordManager();
                var parkingDiscountManager = new ParkingDiscountManager();
                List<DiscountRecord> discountRecords = new List<DiscountRecord>();
                // The CarFree row is kept as well as the flag, because its EndTime can later move
                // the billing start for a vehicle whose free period ended during the stay.
                CarFree carFree = new CarFreeManager().GetByCarNoOne(parkIn.CarNo);
                bool bcarFree = carFree != null;

                ParkSettingModel parkSetting = new ParkSettingManager().GetData();
                // AbnormalSetting is the flat amount for records without an entry time or with
                // CardNo -1. A value of zero or less turns the flat charge off, and such records
                // go through normal billing.
                NoInRecordAmount = (decimal)parkSetting.AbnormalSetting;
                

                #region 获取费率信息
                // FeeRuleId -1 always uses the fee rule of the park's default card type for the
                // car colour and type. A positive FeeRuleId wins over a positive FeeRuleHolidayId.
                // When both are zero or less, the default card type is used only if it exists and
                // has a positive rule. Example: FeeRuleId 0 and FeeRuleHolidayId 5 load rule 5.
                FeeRule? feeRule = new FeeRule();
                if (feeCard.FeeRuleId != -1)
                {
                    if (feeCard.FeeRuleId > 0)
                    {
                        feeRule = feeRuleManager.GetById(feeCard.FeeRuleId);
                    }
                    else if (feeCard.FeeRuleHolidayId > 0)
                    {
                        feeRule = feeRuleManager.GetById(feeCard.FeeRuleHolidayId);
                    }
                    else
                    {
                        int defaultCardId=CarArrivalHandling.GetParkDefaultCardNo(parkSetting, outway, parkIn.CarColor, parkIn.CarType);
                        if (defaultCardId > 0)
                        {
                            var cardType = cardTypeManager.GetById(defaultCardId);
                            if (cardType != null && cardType.FeeRuleId > 0)
                            {
                                feeRule = feeRuleManager.GetById(cardType.FeeRuleId);
                            }
                        }
                        
                    }
                }
                else
                {
                    int defaultCardId=CarArrivalHandling.GetParkDefaultCardNo(parkSetting, outway, parkIn.CarColor, parkIn.CarType);
                    var cardType = cardTypeManager.GetById(defaultCardId);
                    if (cardType != null)
                    {
                        feeRule = feeRuleManager.GetById(cardType.FeeRuleId);
                    }
                }
                #endregion

                // A free exit needs either a CarFree row or a Month card type with neither a fee
                // rule nor a holiday rule, and CardNo must not be -1 in either case. For the Month
                // case the card must also be the entry card: OriginCardNo 0 or equal to CardNo.
                // Example: CardNo 3 and OriginCardNo 7 on such a Month type is billed normally.
                bool isFreeFee = false;
                if (bcarFree && parkIn.CardNo != -1)
                {                   
                    isFreeFee = true;
                }
                else if (feeCard.Cardtype == CardTypeEnum.Month && feeCard.FeeRuleId == 0 && feeCard.FeeRuleHolidayId == 0 && parkIn.CardNo != -1)
                {
                    if (parkIn.OriginCardNo == 0)
                    {
                        isFreeFee = true;
                    }
                    else if (parkIn.CardNo == parkIn.OriginCardNo)
                    {
                        isFreeFee = true;
                    }
                }
               // Free and flat-amount exits never load vouchers, because voucher handling sits
               // inside the normal billing branch.
               if (isFreeFee)
                {
                    parkIn.AmountMoney = 0;
                    parkIn.DiscountMoney = 0;
                    LogFee("[DEBUG] isFreeFee=true, AmountMoney=0");
                    CarArrivalHandling.WriteLog(outway, LocalizationHelper.GetString("MianFei"));
                }
                else if ((parkIn.InTime == 0 || parkIn.CardNo == -1) && NoInRecordAmount > 0)
                {
                    parkIn.AmountMoney = NoInRecordAmount;
                    parkIn.DiscountMoney = 0;
                    parkIn.CalculateOutTime = DateTime.Now.ToUnixTimeStamp();
                    LogFee($"[DEBUG] 无入场记录, AmountMoney={NoInRecordAmount}");
                    CarArrivalHandling.WriteLog(outway, LocalizationHelper.GetString("Wrcjl-XtBlRcjl") + ":" + NoInRecordAmount.ToString("N2"));
                }
                else
                {
                    LogFee($"[DEBUG] 进入else分支(正常计费), parkIn.InTime={parkIn.InTime}");
                    // InTime is a Unix timestamp. It is the billing start unless a card change or
                    // a CarFree end time moves it.
                    DateTime inTime = parkIn.InTime.FromUnixTimeStamp();
                    //计算当前订单是否之前存在已支付费用
                    ParkingFeesManager parkingFeesManager = new ParkingFeesManager();
                    // Every earlier payment for this order is summed, and startDate moves to the
                    // latest payment time, so the grace-period check counts from the last payment
                    // and not from entry. Example: entry 08:00 and payments of 5 at 09:00 and 10
                    // at 10:30 give ParkingFeesMoney 15 and startDate 10:30.
                    List<ParkingFees> feesTemp = parkingFeesManager.GetByOrderId(parkIn.OrderId);
                    DateTime startDate = inTime;
                    foreach (ParkingFees fees in feesTemp)
                    {
                        ParkingFeesMoney += fees.PayMoney;//之前已支付费用
                        DateTime feeDate=fees.FeeTime.FromUnixTimeStamp();
                        if (startDate < feeDate)
                        {
                            startDate = feeDate;//以最后一次缴费时间作为开始时间
                        }
                    }
                    DateTime endTemp = DateTime.Now;
                    // endTime is passed to every GetPayAmount call. It stays DefaultDate unless a
                    // TimeTrans rule finds an earlier paid exit.
                    DateTime endTime = DateExtensions.DefaultDate;//老版免费出
                    bool isHasInRecordToday = false;
                    //出场计费以最后一次缴费的时间开始计算
                    if (outway.IsPaid == 1 && outway.WayType == 0)
                    {
                        endTemp = inTime;
                        // limitTime is a number of hours taken from the fee rule. When it is
                        // positive and the plate's last payment plus those hours still lies after
                        // the entry time, no charge is made and AmountMoney keeps its stored
                        // value. Example: last payment 09:00, limitTime 2, entry 10:30: 11:00 >
                        // 10:30, so there is no new charge.
                        double limitTime = cardTypeManager.GetFeeRuleDayMultipleTimes(feeRule);
                        bool isChargingSucss = true;
                        if (limitTime > 0)
                        {
                            var lastPayRecord=parkingFeesManager.GetForCarLastPay(parkIn.CarNo);
                            if(lastPayRecord!=null)
                            { 
                                if (lastPayRecord.FeeTime.FromUnixTimeStamp().AddHours(limitTime) > endTemp)
                                {
                                    isChargingSucss = false;
                                }
                            }
                            
                        }
                        if (isChargingSucss)
                        {
                            parkIn.AmountMoney = GetPayAmount(parkIn, feeCard.Id, inTime, inTime, 0, false, out needpayMoney, DateExtensions.DefaultDate);
                            cardPayAmount += needpayMoney;
                            // On a charge, the discounts already attached to the order are deleted
                            // and DiscountMoney is reset. The plate's waiting vouchers are then
                            // loaded, so the voucher block applies them from scratch.
                            parkingDiscountManager.Delete(parkIn.OrderId);
                            parkIn.DiscountMoney = 0;
                            discountRecords = discountRecordManager.GetByCarNoWait(parkIn.CarNo);
                            if (discountRecords == null)
                            {
                                discountRecords = new List<DiscountRecord>();
                            }
                            CarArrivalHandling.WriteLog(outway, LocalizationHelper.GetString("RuChangShouFei") + parkIn.AmountMoney.ToString());
                        }
                    }
                    else
                    {
                        // LeaveDate is read as a number of minutes added to the last payment time
                        // in the grace check below.
                        double leaveTime = Formatter.ToDouble(parkSetting.LeaveDate);
                        bool beOutDisCount = true;
                        //tingcheboshifei  免费累计
                        if (feeRule != null && feeRule.FeeRuleType == FeeRuleTypeEnum.Section && ParkingFeesMoney > 0)
                        {
                            var ruleSections = new FeeRuleSectionManager().GetByRuleId(feeRule.Id);
                            bool isMoreWayId = false;
                            int theFirstWay=ruleSections[0].FeeRuleFlag;
                            foreach (var section in ruleSections)
                            {
                                if(section.FeeRuleFlag != theFirstWay)
                                {
                                    isMoreWayId = true;
                                    break;
                                }
                            }
                            if (isMoreWayId)
                            {
                                var ways= new ParkingAreaRecordManager().GetByOrderId(parkIn.OrderId);
                                if (ways.Count > 0)
                                {
                                    foreach (var section in ruleSections)
                                    {
                                        if (section.InWay == ways[ways.Count - 1].WayId)
                                        {
                                            var wayInfo = new ParkWayManager().GetById(section.OutWay);
                                            if (wayInfo.AreaId > 0)
                                            {
                                                beOutDisCount = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Within the grace period, a vehicle that already paid gets nothing new to
                        // pay: AmountMoney becomes the earlier payments plus the stored discount,
                        // which the totals below cancel out. Stored card types always recalculate.
                        // Example: 15 paid at 10:30, LeaveDate 15, now 10:40: 10:45 > 10:40, so
                        // AmountPay is 15 and AmountWaitPay is 0.
                        if (ParkingFeesMoney > 0 && startDate.AddMinutes(leaveTime) > DateTime.Now && feeCard.Cardtype != CardTypeEnum.Stored && beOutDisCount)
                        {
                            parkIn.AmountMoney = ParkingFeesMoney + parkIn.DiscountMoney;
                        }
                        else
                        {
                            // A recalculation starts clean: the order's fee analysis and applied
                            // discounts are deleted, DiscountMoney is reset and waiting vouchers
                            // are reloaded. Discounts are therefore rebuilt on each calculation
                            // instead of being added to the earlier result.
                            new ParkingFeeAnalysisManager().Delete(parkIn.OrderId);
                            parkingDiscountManager.Delete(parkIn.OrderId);
                            parkIn.DiscountMoney = 0;
                            discountRecords = discountRecordManager.GetByCarNoWait(parkIn.CarNo);
                            if (discountRecords == null)
                            {
                                discountRecords = new List<DiscountRecord>();
                            }

                            ParkingOutRecordManager orManager = new ParkingOutRecordManager();
                            // isHasInRecordToday is true when the plate's last exit record has
                            // InTime 0, or an InTime on today's local date (compared as yyyyMMdd
                            // text). It stays false when there is no exit record. Every
                            // GetPayAmount call of this branch receives it.
                            ParkingOutRecord? lastRecord = orManager.GetByCarLast(parkIn.CarNo);
                            if (lastRecord != null)
                            {
                                //判断最后入场时间和最后离场时间比较，看是不是当天再第二次入场。线下或历史第一次离场时间为-1，也为当天入场
                                if (lastRecord.InTime == 0)
                                {
                                    isHasInRecordToday = true;
                                }
                                else
                                {
                                    isHasInRecordToday = lastRecord.InTime.FromUnixTimeStamp().ToString("yyyyMMdd") == DateTime.Now.ToString("yyyyMMdd");
                                }
                            }
                            // For a TimeTrans rule, the out time of the plate's last paid exit
                            // becomes endTime, but only when the record found has a positive Id.
                            if (feeRule != null && feeRule.FeeRuleType == FeeRuleTypeEnum.TimeTrans)
                            {
                                //取最后一次缴费出场记录
                                ParkingOutRecord? ordata = orManager.GetDataByLastPaid(parkIn.CarNo);
                                if (ordata.Id > 0)
                                {
                                    endTime = ordata.OutTime.FromUnixTimeStamp();
                                }
                            }

                            // CalculateOutTime freezes the billing end. A stored value that
                            // differs from InTime is reused while it is at most 180 seconds old,
                            // so repeated calculations within three minutes price the same end
                            // instant. Zero, equal-to-entry or older values are replaced with now.
                            // Example: stored 10:00:00 is kept at 10:02:30 and becomes 10:03:01 at
                            // 10:03:01.
                            if (parkIn.CalculateOutTime != 0 && parkIn.CalculateOutTime != parkIn.InTime)
                            {
                                if ((DateTime.Now - parkIn.CalculateOutTime.FromUnixTimeStamp()).TotalSeconds > 180)
                                {
                                    parkIn.CalculateOutTime = DateTime.Now.ToUnixTimeStamp();
                                }

                            }
                            else
                            {
                                parkIn.CalculateOutTime = DateTime.Now.ToUnixTimeStamp();
                            }
                            endTemp = parkIn.CalculateOutTime.FromUnixTimeStamp();
                            // startTime1 is where billing with the current card begins.
                            // PayCardMoney1 collects the fee for any earlier part of the stay that
                            // is priced with another card.
                            DateTime startTime1 = inTime;
                            decimal PayCardMoney1 = 0;
                            bool isMonthCardToTempMsg = false ;
                            // With OriginCardNo 0 and a CarFree row that ended before the billing
                            // end, billing starts at that EndTime. Example: entry 08:00, CarFree
                            // end 12:00 and end 14:00 bill only 12:00 to 14:00.
                            if (parkIn.OriginCardNo == 0)
                            {
                                if (parkIn.CardNo != 0 && carFree!=null
                                    && carFree.EndTime.FromUnixTimeStamp() <= endTemp)
                                {
                                    startTime1 = carFree.EndTime.FromUnixTimeStamp();
                                }
                            }
                            else if ((parkIn.CardNo != parkIn.OriginCardNo && parkIn.IncpChanged == 0 && parkIn.CardNo != -1) || (parkIn.CardChangeTime != 0 && parkIn.IncpChanged == 0))
                            {
                                if (parkIn.CardChangeTime != 0)
                                {

                                    // When the card is the same as at entry, the plate's
                                    // subscription is checked. If it became valid after entry and
                                    // before now, the stay is split: entry to ValidFrom is priced
                                    // with feeCard, then ValidFrom to the earlier of ValidEnd and
                                    // the billing end with the subscription's CardId. The main
                                    // call then covers only what is left. Example: entry 08:00,
                                    // ValidFrom 09:00, ValidEnd 12:00, end 14:00 give 08:00–09:00,
                                    // 09:00–12:00 and 12:00–14:00.
                                    if (parkIn.CardNo == parkIn.OriginCardNo)
                                    {
                                        var subscribe = new CarManager().GetbyCarNoOne(parkIn.CarNo);
                                        if (parkIn.InTime < subscribe.ValidFrom && DateTime.Now.ToUnixTimeStamp() > subscribe.ValidFrom)
                                        {
                                            needpayMoney = 0;
                                            PayCardMoney1 = GetPayAmount(parkIn, feeCard.Id, parkIn.InTime.FromUnixTimeStamp(), subscribe.ValidFrom.FromUnixTimeStamp(), 0, isHasInRecordToday, out needpayMoney, endTime);
                                            cardPayAmount += needpayMoney;
                                            startTime1 = subscribe.ValidEnd.FromUnixTimeStamp();
                                            // 月卡转临时卡计费。
                                            needpayMoney = 0;
                                            DateTime temp = subscribe.ValidEnd.FromUnixTimeStamp();
                                            if (subscribe.ValidEnd.FromUnixTimeStamp() > endTemp)
                                            {
                                                temp = endTemp;
                                            }
                                            decimal temppay = GetPayAmount(parkIn, subscribe.CardId, subscribe.ValidFrom.FromUnixTimeStamp(), temp, 0, false, out needpayMoney, endTime);
                                            cardPayAmount += needpayMoney;
                                            PayCardMoney1 += temppay;
                                            startTime1 = temp;
                                        }
                                    }
                                    else
                                    {
                                        
                                        // When the cards differ, the entry card from OriginCardNo
                                        // prices the stay from entry to the change time, and
                                        // feeCard prices the rest in the main call below.
                                        CardType tempCard = cardTypeManager.GetById(parkIn.OriginCardNo);
                                        // When the current card is a Temp card, the change time is
                                        // taken as it stands.
                                        if (feeCard.Cardtype==CardTypeEnum.Temp)
                                        {

                                            startTime1 = parkIn.CardChangeTime.FromUnixTimeStamp();

                                            PayCardMoney1 = GetPayAmount(parkIn, tempCard.Id, inTime, startTime1, 0, isHasInRecordToday, out needpayMoney, endTime);
                                        }
                                        //临卡出长卡
                                        else if (feeCard.Cardtype == CardTypeEnum.Month && tempCard.Cardtype == CardTypeEnum.Temp)
                                        {
                                            startTime1 = parkIn.CardChangeTime.FromUnixTimeStamp();
                                            if (startTime1 > endTemp)
                                            {
                                                startTime1 = endTemp;
                                            }

                                            
                                            PayCardMoney1 = GetPayAmount(parkIn, tempCard.Id, inTime, startTime1, 0, isHasInRecordToday, out needpayMoney, endTime);
                                            cardPayAmount += needpayMoney;
                                            if (feeCard.MonthToTempDiscount > 0)
                                            {
                                                for (int i = 2; i <= parkIn.MonthToTempNumber; i++)
                                                {
                                                    PayCardMoney1 = (100 - Formatter.ToDecimal(feeCard.MonthToTempDiscount)) / 100 * PayCardMoney1;
                                                }
                                            }

                                            // MonthToTempNumber 0 logs the split with the amount
                                            // to two decimals and sets isMonthCardToTempMsg. That
                                            // flag makes the code below also log the current-card
                                            // part and the total; other numbers log the discount
                                            // that was applied instead.
                                            if (parkIn.MonthToTempNumber == 0)
                                            {
                                                 string msg=LocalizationHelper.GetString("LinShiZcz-LtSjc") + Formatter.DateToString(inTime) + LocalizationHelper.GetString("Dao") + Formatter.DateToString(startTime1) + "，" + LocalizationHelper.GetString("ShouQuFeiYong") + PayCardMoney1.ToString("N2") + LocalizationHelper.GetString("Yuan");
                                                CarArrivalHandling.WriteLog(outway,msg);
                                                isMonthCardToTempMsg = true;
                                            }
                                            else
                                            {
                                                CarArrivalHandling.WriteLog(outway, LocalizationHelper.GetString("LinShiZcz-LtSjc") + Formatter.DateToString(inTime) + LocalizationHelper.GetString("Dao") + Formatter.DateToString(startTime1)
                                                    + LocalizationHelper.GetString("ShouQuFeiYong") + PayCardMoney1.ToString() + LocalizationHelper.GetString("Yuan") + "," + LocalizationHelper.GetString("Di") + " " + parkIn.MonthToTempNumber.ToString() 
                                                    + LocalizationHelper.GetString("CheZheKou") + feeCard.MonthToTempDiscount.ToString());
                                            }
                                        }
                                        else
                                        {

                                            // For any other pair of cards, the entry card prices
                                            // the stay from entry to the change time, capped at
                                            // the billing end.
                                            startTime1 = parkIn.CardChangeTime.FromUnixTimeStamp();
                                            if (startTime1 > endTemp)
                                            {
                                                startTime1 = endTemp;
                                            }

                                            PayCardMoney1 = GetPayAmount(parkIn, tempCard.Id, inTime, startTime1, 0, isHasInRecordToday, out needpayMoney, endTime);
                                            cardPayAmount += needpayMoney;
                                        }
                                    }
                                }
                            }

                            int cardId = parkIn.CardNo;


                            // 无单号出场
                            if (parkIn.CardNo == -1 && parkIn.InType == TranTypeEnum.Manual)
                            {
                                startTime1 = endTemp;
                                cardId = parkIn.OriginCardNo;
                            }
                            // The main call prices startTime1 to the billing end with the current
                            // card, and the split part from above is added afterwards. The lane
                            // log therefore shows only the current-card part. Example: a split
                            // part of 6 and a main part of 10 give AmountMoney 16.
                            parkIn.AmountMoney = GetPayAmount(parkIn, cardId, startTime1, endTemp, 0, isHasInRecordToday, out needpayMoney, endTime);
                            if(isMonthCardToTempMsg)
                                CarArrivalHandling.WriteLog(outway, cardId.ToString() + ":" + Formatter.DateToString(startTime1) + LocalizationHelper.GetString("Dao") + Formatter.DateToString(endTemp) + LocalizationHelper.GetString("TingCheFei") + parkIn.AmountMoney.ToString("N2"));                            
                            cardPayAmount += needpayMoney;
                            parkIn.AmountMoney += PayCardMoney1;
                            if (isMonthCardToTempMsg)
                            {
                                CarArrivalHandling.WriteLog(outway, LocalizationHelper.GetString("ZongTingCheFei") + "：" + parkIn.AmountMoney.ToString("N2"));
                            }

                            // For a Temp card with MonthToTempNumber above 1, the whole amount,
                            // split part included, is discounted again with the subscription
                            // card's MonthToTempDiscount, once per count from 2 upward. Example:
                            // 100 with discount 20 and number 2 becomes 80.
                            if (feeCard.Cardtype == CardTypeEnum.Temp && parkIn.MonthToTempNumber > 1)
                            {
                                var subscribe = new CarManager().GetbyCarNoOne(parkIn.CarNo);
                                var card = cardTypeManager.GetById(subscribe.CardId);
                                if (card.MonthToTempDiscount > 0)
                                {
                                    CarArrivalHandling.WriteLog(outway,LocalizationHelper.GetString("JsFy-YkLscFyYj-D") + parkIn.MonthToTempNumber.ToString() + LocalizationHelper.GetString("CheZheKou") + card.MonthToTempDiscount.ToString() + ")" + parkIn.AmountMoney.ToString());
                                    for (int i = 2; i <= parkIn.MonthToTempNumber; i++)
                                    {
                                        parkIn.AmountMoney = (100 - Formatter.ToDecimal(card.MonthToTempDiscount)) / 100 * parkIn.AmountMoney;
                                    }
                                }
                            }
                        }

                    }
                    // Vouchers apply only while AmountMoney exceeds what discount and payments
                    // already cover. The list holds vouchers only when a recalculation path loaded
                    // it; after the grace shortcut or a skipped entry charge it is empty.
                    if (parkIn.AmountMoney > parkIn.DiscountMoney + parkIn.PaidMoney)
                    {




                        #region 优惠减免
                        // Time vouchers use up hours starting from entry. Each applied time
                        // voucher moves this start forward by its hours, so the next one begins
                        // where it ended.
                        DateTime discountStartTime = inTime;//优惠开始时间

                        // i1 counts passes that reach the end of the loop. A time voucher deletes
                        // the fee analysis only when no earlier pass got that far.
                        int i1 = 0;
                        foreach (var tempDiscount in discountRecords)
                        {
                            if (tempDiscount.Id == 0) continue;
                            // The hours from discountStartTime to the billing end, rounded up, cap
                            // a time voucher. Example: 08:00 to 10:10 is 2.17 hours, which rounds
                            // up to 3.
                            double nowDiscountTime = Math.Ceiling((endTemp - discountStartTime).TotalHours);
                            // leaveAmount is what vouchers can still cover. Once it reaches zero
                            // the loop stops, because later vouchers would have nothing left to
                            // reduce.
                            decimal leaveAmount = parkIn.AmountMoney - parkIn.DiscountMoney;
                            if (leaveAmount <= 0)
                            {
                                break;
                            }
                            //判断优惠是定额还是计时
                            bool beAll = true;
                            double discountHour = 0;
                            
                            decimal spendValue = 0;
                            switch (tempDiscount.DiscountType)
                            {
                                case DiscountTypeEnum.Money:
                                    // A fixed-amount voucher covers its value or the remaining
                                    // amount, whichever is smaller. Example: AmountMoney 30,
                                    // DiscountMoney 10 and a voucher of 25 give realMoney 20 and
                                    // DiscountMoney 30.
                                    decimal realMoney = tempDiscount.DiscountVal> leaveAmount ? leaveAmount :tempDiscount.DiscountVal;
                                    spendValue = realMoney;
                                    parkIn.DiscountMoney += realMoney;
                                    if (parkIn.DiscountMoney > parkIn.AmountMoney)
                                    {
                                        parkIn.DiscountMoney = parkIn.AmountMoney;
                                    }
                                    break;
                                case DiscountTypeEnum.Date:
                                    // On lanes with IsPaid 1, time vouchers are refused with a
                                    // lane log line. continue skips both the usage record and the
                                    // i1 increment.
                                    if (outway.IsPaid == 1)
                                    {
                                        CarArrivalHandling.WriteLog(outway, LocalizationHelper.GetString("XsYhqWfsyzRcsfz"));
                                        continue;
                                    }
                                    // Voucher hours are capped at the remaining rounded-up hours.
                                    // Example: a 5-hour voucher with 3 hours remaining counts as
                                    // 3.
                                    discountHour = Formatter.ToDouble(tempDiscount.DiscountVal) > nowDiscountTime ? nowDiscountTime : Formatter.ToDouble(tempDiscount.DiscountVal);

                                    
                                    if (discountHour > 0)
                                    {
                                        //老式减计时 老版离场前减免
                                        if (i1 == 0)
                                        {
                                            new ParkingFeeAnalysisManager().Delete(parkIn.OrderId);
                                        }
                                        decimal discount = 0;//减免金额

                                        // The stay is priced again with discountHour passed in.
                                        // The code treats the result as what is still payable
                                        // after those hours, so the voucher is worth leaveAmount
                                        // minus that result, never below zero. A Manual record
                                        // with CardNo -1 on a Standard rule is priced with
                                        // OriginCardNo, as in the main calculation.
                                        int discountCardId = parkIn.CardNo;
                                        if (parkIn.CardNo == -1 && parkIn.InType == TranTypeEnum.Manual && feeRule.FeeRuleType == FeeRuleTypeEnum.Standard)
                                        {
                                            discountCardId = parkIn.OriginCardNo;
                                        }
                                        discount = GetPayAmount(parkIn, discountCardId, discountStartTime, endTemp, discountHour, isHasInRecordToday, out needpayMoney, endTime);
                                        cardPayAmount += needpayMoney;
                                        // Example: leaveAmount 20 and a repriced result of 12 give
                                        // spendValue 8.
                                        spendValue = leaveAmount - discount;
                                        if (spendValue < 0)
                                        {
                                            spendValue = 0;
                                        }

                                        parkIn.DiscountMoney += spendValue;
                                        if (parkIn.DiscountMoney > parkIn.AmountMoney)
                                        {
                                            parkIn.DiscountMoney = parkIn.AmountMoney;
                                        }
                                        // beAll false marks a time voucher, so its usage record
                                        // stores hours rather than money.
                                        discountStartTime = discountStartTime.AddHours(discountHour);
                                        beAll = false;
                                    }
                                    break;
                                case DiscountTypeEnum.AllFree:
                                    // A full-cover voucher takes the whole remaining amount.
                                    // DiscountMoney then equals AmountMoney, so the next pass
                                    // stops at the leaveAmount check.
                                    spendValue = leaveAmount;

                                    parkIn.DiscountMoney = parkIn.AmountMoney;
                                    break;


                            }
                            // A ParkingDiscount row is added for each voucher that covered money
                            // or hours. Fixed and full vouchers are stored as type 1 with the
                            // money, time vouchers as type 0 with the hours; all of them keep the
                            // money in ConvertMoney and start as Wait.
                            if (spendValue > 0 || discountHour > 0)
                            {
                                ParkingDiscount parkingDiscount = new ParkingDiscount();
                                parkingDiscount.UpdateDate = DateTime.Now.ToUnixTimeStamp();
                                parkingDiscount.UpdateUser = parkIn.UpdateUser;

                                if (beAll)
                                {
                                    parkingDiscount.DiscountType = 1;
                                    parkingDiscount.SpendValue = spendValue;
                                }
                                else
                                {
                                    parkingDiscount.DiscountType = 0;
                                    parkingDiscount.SpendValue = Formatter.ToDecimal(discountHour);
                                }
                                parkingDiscount.DiscountId = tempDiscount.Id;
                                parkingDiscount.ConvertMoney = spendValue;
                                parkingDiscount.OrderId = parkIn.OrderId;
                                parkingDiscount.RecordStatus = DiscountStatsEnum.Wait;
                                new ParkingDiscountManager().Add(parkingDiscount);
                                //更新优惠次数
                                if (tempDiscount.ValidType == DiscountValidEnum.Once)
                                {
                                    tempDiscount.UsedStatus = UsedStatusEnum.Used;
                                    tempDiscount.ConvertMoney = spendValue;
                                }
                                else
                                {
                                    tempDiscount.ConvertMoney += parkIn.DiscountMoney;
                                }
                                tempDiscount.UsedTimes = tempDiscount.UsedTimes + 1;
                                discountRecordManager.Update(tempDiscount);
                            }
                            i1++;
                        }
                        #endregion
                    }
                }
                // AmountPay is the amount after discount, floored at zero. AmountWaitPay also
                // takes off the earlier payments for this order and is floored at zero as well.
                // Example: AmountMoney 30, DiscountMoney 5 and earlier payments of 10 give
                // AmountPay 25 and AmountWaitPay 15.
                if (parkIn.AmountMoney < 0)
                {
                    parkIn.AmountMoney = 0;
                }
                //停车费
                AmountPay = parkIn.AmountMoney - parkIn.DiscountMoney;
                //判断如果是负数为0
                if (AmountPay < 0)
                {
                    AmountPay = 0;
                }
                AmountParking = parkIn.AmountMoney;
                AmountDiscount = parkIn.DiscountMoney;
                //已缴费
                AmountPaid = ParkingFeesMoney;
                //待缴费
                AmountWaitPay = AmountPay - AmountPaid - PayCardMoney;
                if (AmountWaitPay < 0)
                {
                    AmountWaitPay = 0;
                }
                LogFee($"[DEBUG] 核心计费完成: AmountMoney={parkIn.AmountMoney}, DiscountMoney={parkIn.DiscountMoney}, AmountPay={AmountPay}, AmountParking={AmountParking}, AmountWaitPay={AmountWaitPay}, AmountPaid={AmountPaid}");
                //抵扣
                if (feeCard.Cardtype == CardTypeEnum.Stored)
                {
                    var subscribe = new CarManager().GetbyCarNoOne(parkIn.CarNo);
                    //月卡优先  
                    if (parkSetting.ValueCardDeduction == 0)
                    {
                        //车辆欠款抵扣
                        var parkingArrears = new ParkingArrearsManager().GetByCarNo(parkIn.CarNo);
                        // Outstanding arrears for the plate are settled before the current fee
                        // takes anything, first from the shared amount and then from the
                        // subscription balance.
                        if (parkingArrears.Count > 0)
                        {
                            if (feeCard.Amount > 0)
                            {
                                //历史欠款抵扣
                                ParkingOrder.ArrearsByShareAmount(feeCard, parkingArrears, parkIn.UpdateUser);
                            }

                            if (subscribe.Balance > 0 && parkingArrears.Count > 0)
                            {
                                //通过储值卡抵扣
                                ParkingOrder.ArrearsByValueCard(subscribe, parkingArrears, parkIn.UpdateUser);
                            }
                        }
                        // The shared amount pays first. If GetPayAmount reported cardPayAmount,
                        // only that much is taken, capped at the shared Amount, and cardPayAmount
                        // shrinks by it. Otherwise, unless the rule is FreeAmount, the wait-pay
                        // amount is taken, capped the same way. Example: Amount 50, cardPayAmount
                        // 0 and AmountWaitPay 15 take 15 and leave 35.
                        if (AmountWaitPay > 0)
                        {
                            decimal nowPaid = 0;
                            if (feeCard.Amount > 0)
                            {
                                if (cardPayAmount > 0)
                                {
                                    if (feeCard.Amount >= cardPayAmount)

                                    {
                                        nowPaid = cardPayAmount;
                                    }
                                    else
                                    {
                                        nowPaid = feeCard.Amount;
                                    }
                                    cardPayAmount = cardPayAmount - nowPaid;

                                }
                                else if (feeRule.FeeRuleType != FeeRuleTypeEnum.FreeAmount)
                                {
                                    if (feeCard.Amount >= AmountWaitPay)
                                    {
                                        nowPaid = AmountWaitPay;
                                    }
                                    else
                                    {
                                        nowPaid = feeCard.Amount;
                                    }
                                }
                                // Each deduction is saved as a Store payment that references
                                // the card type Id. It lowers AmountWaitPay, raises AmountPaid,
                                // writes the new shared Amount back and copies AmountPaid into
                                // PaidMoney.
                                if (nowPaid > 0)
                                {
                                    AmountWaitPay = AmountWaitPay - nowPaid;
                                    AmountPaid = AmountPaid + nowPaid;
                                    ParkingOrder.SavePakingFees(parkIn.OrderId, nowPaid, PayTypeEnum.Store, parkIn.UpdateUser, feeCard.Id.ToString());
                                    CarArrivalHandling.WriteLog(outway, LocalizationHelper.GetString("KcGdczJe") + nowPaid.ToString());
                                    feeCard.Amount = feeCard.Amount - nowPaid;
                                    cardTypeManager.Update(feeCard);
                                    parkIn.PaidMoney = AmountPaid;

                                }

                            }
                            // The subscription balance covers what is still owed by the same rule.
                            // It is saved as a Store payment that references the vehicle Id.
                            if (AmountWaitPay > 0)
                            {
                                nowPaid = 0;
                                if (subscribe.Balance > 0)
                                {
                                    if (cardPayAmount > 0)
                                    {
                                        if (subscribe.Balance >= cardPayAmount)
                                        {
                                            nowPaid = cardPayAmount;
                                        }
                                        else
                                        {
                                            nowPaid = subscribe.Balance;
                                        }
                                    }
                                    else if (feeRule.FeeRuleType != FeeRuleTypeEnum.FreeAmount)
                                    {
                                        if (subscribe.Balance >= AmountWaitPay)
                                        {
                                            nowPaid = AmountWaitPay;
                                        }
                                        else
                                        {
                                            nowPaid = subscribe.Balance;
                                        }
                                    }

                                    if (nowPaid > 0)
                                    {
                                        AmountWaitPay = AmountWaitPay - nowPaid;
                                        AmountPaid = AmountPaid + nowPaid;
                                        ParkingOrder.SavePakingFees(parkIn.OrderId, nowPaid, PayTypeEnum.Store, parkIn.UpdateUser, subscribe.Id.ToString());
                                        subscribe.Balance = subscribe.Balance - nowPaid;
                                        new CarManager().Update(subscribe);
                                        parkIn.PaidMoney = AmountPaid;

                                    }
                                }
                            }
                        }
                    }
                    //储值卡优先
                    else
                    {
                        //判断是否有联储账户
                        List<Car> allcar = new List<Car>();
                        // In pooled mode, all vehicles with the subscription's UserTel for this
                        // card type are loaded. With no phone number the list stays empty, and
                        // neither arrears nor the fee are deducted.
                        if (!String.IsNullOrWhiteSpace(subscribe.UserTel))
                        {
                            allcar = new CarManager().GetByUserTel(feeCard.Id, subscribe.UserTel);
                        }
                        if (allcar.Count > 0)
                        {
                            //车辆欠款抵扣
                            var parkingArrears = new ParkingArrearsManager().GetByCarNo(parkIn.CarNo);
                            if (parkingArrears.Count > 0)
                            {
                                if (feeCard.Amount > 0)
                                {
                                    //历史欠款抵扣
                                    ParkingOrder.ArrearsByShareAmount(feeCard, parkingArrears, parkIn.UpdateUser);
                                }

                                if (parkingArrears.Count > 0)
                                {
                                    //通过储值卡抵扣
                                    ParkingOrder.ArrearsByValueCard(allcar, parkingArrears, parkIn.UpdateUser);
                                }
                            }
                            // Only vehicles with a positive balance take part. With none, the
                            // shared amount is not used either, because that step sits inside the
                            // same check.
                            List<Car> allcar1 = allcar.Where(o => o.Balance > 0).ToList();
                            if (AmountWaitPay > 0 && allcar1.Count > 0)
                            {
                                decimal nowPaid = 0;
                                if (feeCard.Amount > 0)
                                {
                                    if (cardPayAmount > 0)
                                    {
                                        if (feeCard.Amount >= cardPayAmount)

                                        {
                                            nowPaid = cardPayAmount;
                                        }
                                        else
                                        {
                                            nowPaid = feeCard.Amount;
                                        }
                                        cardPayAmount = cardPayAmount - nowPaid;

                                    }
                                    else if (feeRule.FeeRuleType != FeeRuleTypeEnum.FreeAmount)
                                    {
                                        if (feeCard.Amount >= AmountWaitPay)
                                        {
                                            nowPaid = AmountWaitPay;
                                        }
                                        else
                                        {
                                            nowPaid = feeCard.Amount;
                                        }
                                    }
                                    if (nowPaid > 0)
                                    {
                                        AmountWaitPay = AmountWaitPay - nowPaid;
                                        AmountPaid = AmountPaid + nowPaid;
                                        ParkingOrder.SavePakingFees(parkIn.OrderId, nowPaid, PayTypeEnum.Store, parkIn.UpdateUser, feeCard.Id.ToString());
                                        CarArrivalHandling.WriteLog(outway, LocalizationHelper.GetString("KcGdczJe") + nowPaid.ToString());
                                        feeCard.Amount = feeCard.Amount - nowPaid;
                                        cardTypeManager.Update(feeCard);
                                        parkIn.PaidMoney = AmountPaid;

                                    }

                                }
                                if (AmountWaitPay > 0)
                                {
                                    // Balances are drawn vehicle by vehicle in list order: toward
                                    // cardPayAmount while it is positive, then toward
                                    // AmountWaitPay until it reaches zero. Example: with no shared
                                    // amount, a wait amount of 30 and balances of 20 and 25 take
                                    // 20 and then 10, leaving 15 on the second vehicle.
                                    foreach (var car in allcar1)
                                    {
                                        nowPaid = 0;
                                        if (car.Balance > 0)
                                        {
                                            if (cardPayAmount > 0)
                                            {
                                                if (car.Balance >= cardPayAmount)
                                                {
                                                    nowPaid = cardPayAmount;
                                                }
                                                else
                                                {
                                                    nowPaid = car.Balance;
                                                }
                                                cardPayAmount = cardPayAmount - nowPaid;
                                            }
                                            else
                                            {
                                                if (AmountWaitPay <= 0)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    if (feeRule.FeeRuleType != FeeRuleTypeEnum.FreeAmount)
                                                    {
                                                        if (car.Balance >= AmountWaitPay)
                                                        {
                                                            nowPaid = AmountWaitPay;
                                                        }
                                                        else
                                                        {
                                                            nowPaid = car.Balance;
                                                        }
                                                    }
                                                }


                                            }

                                            if (nowPaid > 0)
                                            {
                                                AmountWaitPay = AmountWaitPay - nowPaid;
                                                AmountPaid = AmountPaid + nowPaid;
                                                ParkingOrder.SavePakingFees(parkIn.OrderId, nowPaid, PayTypeEnum.Store, parkIn.UpdateUser, car.Id.ToString());
                                                car.Balance = car.Balance - nowPaid;
                                                new CarManager().Update(car);
                                                parkIn.PaidMoney = AmountPaid;

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                //获取之前剩余欠款
                AmountArrears = new ParkingArrearsManager().GetMoneyByCar(parkIn.CarNo);
                outway.ArrearsMoney = AmountArrears;
                // A stored entry record is updated with every change made to it. Only when the
                // record has no positive Id and the lane has IsPaid 1 are the totals written onto
                // the lane instead.
                if (parkIn != null && parkIn.Id > 0)
                {
                    new ParkingInRecordManager().Update(parkIn);
                }
                else if (outway.IsPaid == 1)
                {
                    outway.Paid = AmountPaid;
                    outway.Amount = AmountParking;
                    outway.Discount = AmountDiscount;
                    outway.WaitPay = AmountWaitPay;
                    outway.ArrearsMoney = AmountArrears;
                    new ParkWayManager().Update(outway);
                }
                LogFee($"[DEBUG] CalculateFee完成: AmountParking={AmountParking}, AmountWaitPay={AmountWaitPay}, AmountPaid={AmountPaid}");
            }
            catch (Exception ex)
            {
                // The serialized entry record and the exception are logged. The amount properties
                // keep whatever values they had reached when the failure happened.
                Log.Error("计算费用错误" + JsonSerializer.Serialize(parkIn));
                Log.Error("计算费用错误", ex);
                LogFee("计算费用错误(异常被吞，金额保持0): " + ex.GetType().Name + " - " + ex.Message);
                LogFee(ex.ToString());
                // 兜底：异常但CardNo有效时，尝试简化计费，避免返回0
                try
                {
                    // The fallback prices the whole stay, from entry to now, with CardNo's card
                    // type, and only when CardNo and that type's FeeRuleId are positive. An entry
                    // time in the future is replaced by ten minutes before now.
                    if (parkIn != null && parkIn.CardNo > 0)
                    {
                        var cardTypeManager = new CardTypeManager();
                        var card = cardTypeManager.GetById(parkIn.CardNo);
                        if (card != null && card.FeeRuleId > 0)
                        {
                            DateTime fallbackInTime = parkIn.InTime.FromUnixTimeStamp();
                            DateTime fallbackEndTime = DateTime.Now;
                            if (fallbackInTime > fallbackEndTime)
                                fallbackInTime = fallbackEndTime.AddMinutes(-10);
                            decimal nowNeedPay;
                            decimal fallbackFee = GetPayAmount(parkIn, card.Id, fallbackInTime, fallbackEndTime, 0, false, out nowNeedPay, DateExtensions.DefaultDate);
                            // Only a positive result is kept, and only in AmountParking.
                            // Discounts, payments and deductions are not applied, and this block
                            // makes no Add or Update call of its own.
                            if (fallbackFee > 0)
                            {
                                AmountParking = fallbackFee;
                                LogFee("Fallback计算成功: AmountParking=" + fallbackFee.ToString("N2"));
                            }
                        }
                    }
                }
                catch (Exception fb2)
                {
                    // A failure in the fallback is only logged, so the constructor returns
                    // normally either way.
                    LogFee("Fallback计算也失败: " + fb2.Message);
                }
            }

        }
    }
}
