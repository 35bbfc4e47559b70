/*
 * Decides what happens when a plate read arrives at one lane. Receive writes the read onto the
 * lane row loaded by the constructor, then runs an ordered chain of checks, each able to return
 * early with a status: lane closed, repeated read, re-sent plate id, lane group, minimum stay,
 * blacklist, card type, time ban, area and park capacity, and inner-area rules. Reads that pass
 * every check go to CarEnter on WayType 0 lanes and to CarGoOut on any other, which price the stay
 * with CalculateFee and write in, out, area, warn and abnormal records. LetGo is the operator path
 * that forces an entry or exit with cash, arrears or terminal settlement. All paths mutate the
 * shared way object and save it through wayManager.Update, and its CarStatus decides whether the
 * gate opens.
 */
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.Service.Helper;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Linq;
using System.Text;
using CarParking.DAL.Enums;
using CarParking.Service.Way;
using CarParking.Comm.Logs;
using CarParking.Comm.Extension;
using CarParking.Service.Manager;

namespace CarParking.Service
{
    /// <summary>
    /// One instance serves one lane: every non-static method reads and changes the same way object,
    /// so the results of calls on one instance depend on each other and on the order they are made
    /// in.
    /// </summary>
    public class WayProcess
    {
        private CarParking.Comm.Logs.ILogServices Log = new CarParking.Comm.Logs.LogServices();

        /// <summary>
        /// Loaded by id in the constructor and replaced by a fresh read inside Receive. It is null
        /// when the id is unknown, which Receive, CarEnter and CarGoOut report as WayNotExsit.
        /// LetGo works on its own parameter of the same name, not on this property.
        /// </summary>
        public ParkWay way { get; set; }

        #region managers

        /// <summary>
        /// Each manager is created per WayProcess instance; some methods still build their own
        /// CardTypeManager, WhiteCarManager, CarManager or ParkWayManager inline instead of using
        /// these fields.
        /// </summary>
        ParkWayManager wayManager = new ParkWayManager();

        SystemLogManager logManager = new SystemLogManager();

        ParkingInRecordManager inManager = new ParkingInRecordManager();

        ParkingOutRecordManager outMananger = new ParkingOutRecordManager();

        ParkingArrearsManager arrearsManager = new ParkingArrearsManager();

        ParkSettingManager settingManager = new ParkSettingManager();

        BlackCarManager blackCarManager = new BlackCarManager();

        ParkingAreaRecordManager parkingAreaRecordManager = new ParkingAreaRecordManager();

        ParkAreaManager parkAreaManager = new ParkAreaManager();

        ParkWayCardManager parkWayCardManager = new ParkWayCardManager();

        CardTypeManager cardTypeManager = new CardTypeManager();

        CarManager carManager = new CarManager();

        WhiteCarManager whiteCarManager = new WhiteCarManager();

        ParkingWarnManager warnManager = new ParkingWarnManager();

        ParkingAbnormalManager abnormalManager = new ParkingAbnormalManager();
        #endregion

        /// <summary>
        /// Only loads the lane. A missing id leaves way null and is detected later, when Receive
        /// runs, not here.
        /// </summary>
        public WayProcess(int wayId)
        {
            way = wayManager.GetById(wayId);
        }

        /// <summary>
        /// Returns a response whose Code mirrors the lane status it sets. Status is false only for
        /// a missing lane or a caught exception, and every refusal path still returns Status true
        /// with IsOpen false. isPlateModify only ever sets ChangedCarNo to 1, and later abnormal
        /// records copy that flag.
        /// </summary>
        public DeviceResponse Receive(string carNo, int carNoColor, int carNoType, string image, string userName, string plateId, bool isPlateModify = false)
        {
            var result = new DeviceResponse();
            try
            {
                Log.LogInfo($"[Receive] ========== 开始处理车辆: carNo={carNo}, wayId={way?.Id}, plateId={plateId}, isPlateModify={isPlateModify}", "WayProcess");
                // Checked before any use of way, because a bad lane id in the constructor leaves
                // it null.
                if (way == null)
                {
                    Log.LogInfo("[Receive] return: 通道为空 WayNotExsit", "WayProcess");
                    result.Status = false;
                    result.Code = WayCarStatus.WayNotExsit;
                    return result;
                }
                // Drops whatever the previous car left on this lane before the new read is written
                // over it.
                wayManager.ClearWayInfomation(way);
                // If a conversion rule maps the read plate to another plate, the converted plate
                // replaces carNo for every later step, and both plates are logged together.
                var convertedCarNo = new CarConvertManager().GetConvertCarNo(carNo);
                if (!string.Equals(convertedCarNo, carNo, StringComparison.Ordinal))
                {
                    logManager.Way(way.Id, "", LocalizationHelper.GetString("ZhuanHuan"), LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ChePaiHaoMa", carNo), LocalizationHelper.LogPart("ZhuanHuanWei", convertedCarNo)));
                    carNo = convertedCarNo;
                }
                way.CarNo = carNo;
                way.CarNoColor = carNoColor;
                way.CarNoType = carNoType;
                way.InImage = image;
                way.PlateId = plateId;
                // -1 marks the card type as not yet resolved. ApplyCardTypeForDisplay resolves it
                // on the early-return paths, while -2 is kept for blacklisted cars.
                way.CarTypeId = -1;
                if (isPlateModify) way.ChangedCarNo = 1;
                // InTime and OcrTime both get the moment of the read as a Unix timestamp; InTime
                // later becomes the entry time of a new in-record, through UpdateParkingIn.
                way.InTime = DateTime.Now.ToUnixTimeStamp();
                way.OcrTime = DateTime.Now.ToUnixTimeStamp();
                // Saved at once, so the read is stored on the lane even if a later check returns
                // early or throws.
                wayManager.Update(way);
                result.CarNo = carNo;
                // Entry-lane housekeeping of earlier in-records for the same plate. What is done
                // with them depends on UnsaveInAbnormal: 2 settles pending warn records as
                // arrears, 0 moves the records into the abnormal table, and other values leave
                // them in place.
                if (way.WayType == 0)
                {
                    logManager.Way(way.Id, "", LocalizationHelper.GetString("way.WayType"), LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ChePaiHaoMa", carNo), LocalizationHelper.LogPart("way.WayType", "")));
                    var settingInRule0 = settingManager.GetData();
                    // With UnsaveInAbnormal 2, each warn record for the plate becomes an arrears
                    // row. The row takes the newest in-record's order, fees and entry data, and
                    // the warn's wait-pay, image and lane as the exit side.
                    if (settingInRule0.UnsaveInAbnormal == 2)
                    {
                        logManager.Way(way.Id, "", LocalizationHelper.GetString("parkSet.UnsaveInAbnormal"), LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ChePaiHaoMa", carNo), LocalizationHelper.LogPart("parkSet.UnsaveInAbnormal", "")));
                        var carInRecords = inManager.LoadAll(d=> d.CarNo == convertedCarNo).ToList();
                        if (carInRecords.Any())
                        {
                            // Only the newest in-record by InTime feeds the arrears rows; older
                            // duplicates are used only for the deletion below.
                            var carIn = carInRecords.OrderByDescending(d => d.InTime).First();
                            var arrears = warnManager.GetByCarNo(convertedCarNo);
                            foreach (var arrear in arrears)
                            {
                                // Only warns with a positive id produce an arrears row, but Delete
                                // is called for every warn returned.
                                if (arrear.Id >0)
                                {
                                    arrearsManager.Add(new ParkingArrears()
                                    {
                                        CarNo = carIn.CarNo,
                                        Fee = arrear.WaitPay,
                                        OrderId = carIn.OrderId,
                                        OutTime = arrear.CreateDate,
                                        AmountMoney = carIn.AmountMoney,
                                        CarColor = carIn.CarColor,
                                        CarType = carIn.CarType,
                                        CardNo = carIn.CardNo,
                                        DiscountMoney = carIn.DiscountMoney,
                                        PaidMoney = carIn.PaidMoney,
                                        InImg = carIn.InImg,
                                        InRemark = carIn.Remark,
                                        InTime = carIn.InTime,
                                        InType = carIn.InType,
                                        InWayId = carIn.InWayId,
                                        OutImg = arrear.CarImage,
                                        OutRemark = carIn.Remark,
                                        OutType = TranTypeEnum.Manual,
                                        OutWayId = arrear.WayId,
                                        InOperatorId = carIn.InOperatorId,
                                    });
                                }
                                warnManager.Delete(arrear.Id);
                            }
                            // In-records are deleted only when at least one warn existed. A car
                            // with two in-records and no warns keeps both, and they are handled
                            // later by the duplicate-entry rules.
                            if (arrears.Any())
                            {
                                foreach (var d in carInRecords)
                                {
                                    inManager.Delete(d.Id);
                                }
                            }
                        }
                    }
                    else if (settingInRule0.UnsaveInAbnormal == 0)
                    {
                        // With UnsaveInAbnormal 0, every in-record for the plate whose InTime lies
                        // between ten years ago and now is copied into the abnormal table as
                        // NoOutRecord, deleted, and stripped of its area records through
                        // DealAreaRecord.
                        var tenYearTimeStamp = DateTime.Now.AddYears(-10).ToUnixTimeStamp();
                        var nowTimeTimeStamp = DateTime.Now.ToUnixTimeStamp();
                        var inrecord = inManager.LoadAll(d => d.CarNo == convertedCarNo && d.InTime >= tenYearTimeStamp && d.InTime < nowTimeTimeStamp).ToList();
                        foreach (var d in inrecord)
                        {
                            // ToModel is used only to get CardName; a null model gives an empty
                            // name.
                            var inModel = inManager.ToModel(d);
                            var ymd = new ParkingAbnormal
                            {
                                OrderId = d.OrderId,
                                AbnormalType = AbnormalTypeEnum.NoOutRecord,
                                CardName = inModel?.CardName ?? "",
                                CarNo = d.CarNo,
                                CarColor = d.CarColor,
                                CarType = d.CarType,
                                InType = d.InType,
                                InTime = d.InTime,
                                InImg = d.InImg,
                                InCpChanged = d.IncpChanged,
                                InWayId = d.InWayId,
                                Remark = LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ChangNeiCheLiangJiLuWeiYiChangCheLiang", d.CarNo)),
                                UpdateDate = DateTime.Now.ToUnixTimeStamp(),
                            };
                            abnormalManager.Add(ymd);
                            inManager.Delete(d.Id);
                            DealAreaRecord(d.AreaId, d.CarNo);
                        }
                    }
                }
                // A plate may be shown on only one lane: every other lane still holding this plate
                // is cleared, so a car read here leaves no stale data on a lane it passed earlier.
                var wayList = wayManager.GetData();
                if (wayList != null)
                {
                    foreach (var w in wayList)
                    {
                        if (w == null) continue;
                        if (string.IsNullOrWhiteSpace(w.CarNo)) continue;
                        if (w.Id == way.Id) continue;
                        if (w.CarNo != carNo) continue;
                        wayManager.ClearWayInfomation(w);
                    }
                }
                logManager.Way(way.Id, "", LocalizationHelper.GetString("wayManager.ClearWayInfomation"), LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ChePaiHaoMa", carNo), LocalizationHelper.LogPart("wayManager.ClearWayInfomation", "")));
                // A closed lane still resolves a card type so the display can show one. When
                // GetCarCardType gives a negative id, the park's default card from
                // GetParkDefaultCardNo is used instead.
                if (way.IsAllowEnter == 0)
                {
                    var strNotAllow = LocalizationHelper.GetString("CheDaoGuanBi");
                    var desRemark = LocalizationHelper.GetString("JingZhiTongXing");
                    var earlyZyCard = CarArrivalHandling.GetCarCardType(way, carNo, carNoColor, carNoType);
                    way.CarTypeId = earlyZyCard.cardId;
                    if (way.CarTypeId < 0)
                    {
                        way.CarTypeId = CarArrivalHandling.GetParkDefaultCardNo(settingManager.GetData(), way);
                    }
                    way.CarStatus = WayCarStatus.NoThrough_Way;
                    way.Remark = strNotAllow;
                    wayManager.Update(way);
                    var remkey = strNotAllow + "," + desRemark;
                    result.Status = true;
                    result.Code = WayCarStatus.NoThrough_Way;
                    result.IsOpen = false;
                    // Card type reported for the closed lane. Id 0 gives Free; a positive id gives
                    // that card's type; an id whose card row is missing, or a negative id, gives
                    // Temp. For example, CarTypeId 7 with no card row 7 is reported as Temp.
                    var cardType0 = way.CarTypeId > 0 ? (new CardTypeManager()).GetById(way.CarTypeId) : null;
                    result.CardType = way.CarTypeId == 0 ? CardTypeEnum.Free : (cardType0?.Cardtype ?? CardTypeEnum.Temp);
                    result.Data = way;
                    result.Remark = strNotAllow;
                    result.Display = remkey;
                    result.Voice = remkey;
                    logManager.Way(way.Id, "", LocalizationHelper.GetString("DuQu"), LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ChePaiHaoMa", carNo), LocalizationHelper.LogPart("CheDaoGuanBi", "")));
                    Log.LogInfo($"[Receive] return: 车道已关闭 NoThrough_Way, wayId={way?.Id}, IsAllowEnter={way?.IsAllowEnter}, CarTypeId={way.CarTypeId}", "WayProcess");
                    return result;
                }
                // Picks the order id. On an entry lane with AreaId above 0, an existing in-record
                // lends its order, so an inner-area entry joins the same stay. On an exit lane,
                // the in-record's order is reused. With no in-record, the lane's stored order is
                // reused only if the lane shows the same plate. Any id still empty is made new by
                // RecordHelper.GetOrderId from the lane id.
                string orderId = "";
                var parkIn = inManager.GetByCarNo(carNo);
                if (parkIn != null)
                {
                    if (way.WayType == 0)
                    {
                        if (way.AreaId > 0)
                        {
                            orderId = parkIn.OrderId;
                        }
                        else if (way.CarNo != carNo || string.IsNullOrWhiteSpace(way.OrderId))
                        {
                            // An outer entry lane that already has an in-record for this plate
                            // starts a new order id here, instead of reusing the old one.
                            orderId = RecordHelper.GetOrderId(way.Id);
                        }
                    }
                    else
                    {
                        orderId = parkIn.OrderId;
                    }
                }
                else if (!string.IsNullOrWhiteSpace(way.OrderId) && way.CarNo == carNo)
                {
                    orderId = way.OrderId;
                }
                if (string.IsNullOrWhiteSpace(orderId))
                {
                    orderId = RecordHelper.GetOrderId(way.Id);
                }
                // Reloads the lane before stamping the order id onto the stored row. A lane
                // deleted in the meantime ends as WayNotExsit. Fields held only in memory are
                // replaced by the stored values, which is why InImage is set again before entering
                // or exiting.
                way = wayManager.GetById(way.Id);
                if (way == null)
                {
                    Log.LogInfo("[Receive] return: 重新获取车道失败 WayNotExsit", "WayProcess");
                    result.Status = false;
                    result.Code = WayCarStatus.WayNotExsit;
                    return result;
                }
                way.OrderId = orderId;
                wayManager.Update(way);
                result.OrderId = way.OrderId;
                var settingData = settingManager.GetData();
                // Re-scan window in seconds from ResCanOpenTime. A negative value falls back to
                // 30; zero is kept as it is.
                var reScanSeconds = settingData.ResCanOpenTime;
                if (reScanSeconds < 0)
                    reScanSeconds = 30;
                // When CarArrivalHandling sees the same car read again on this lane inside the
                // window, the car is answered from existing records and nothing new is written.
                // Every branch below returns through FillEarlyPassResult, which saves the lane.
                if (CarArrivalHandling.WayLastCar_IsSame(way, carNo, reScanSeconds))
                {
                    Log.LogInfo($"[Receive] 检测到重复识别: carNo={carNo}, wayType={way?.WayType}, reScanOpenTime={reScanSeconds}", "WayProcess");
                    // Fills CarTypeId only if it is still unresolved, so the early answer can show
                    // a card type.
                    ApplyCardTypeForDisplay(way, carNo, carNoColor, carNoType);
                    // On an exit lane, the card from the plate's last out record takes precedence.
                    // The gate opens again if that exit happened on this lane inside the window,
                    // or if the car passes as free or fixed.
                    if (way.WayType == 1)
                    {
                        var recentOut = outMananger.GetByCarLast(carNo);
                        if (recentOut != null && recentOut.CardNo >= 0)
                            way.CarTypeId = recentOut.CardNo;
                        bool freeOrFixed = IsFreeOrFixedPass(carNo, way.CarTypeId);
                        bool recentOutDup = false;
                        if (recentOut != null)
                        {
                            // For example, with a 30 s window, an out record 10 s old on this lane
                            // counts as a repeat and reuses its order id; one 40 s old, or on
                            // another lane, does not.
                            recentOutDup = (DateTime.Now - recentOut.OutTime.FromUnixTimeStamp()).TotalSeconds < reScanSeconds
                                && recentOut.OutWayId == way.Id;
                            if (recentOutDup)
                            {
                                way.OrderId = recentOut.OrderId;
                            }
                        }
                        if (recentOutDup || freeOrFixed)
                        {
                            way.CarStatus = WayCarStatus.GoodTrip;
                            way.Remark = LocalizationHelper.LogPart("ChongFuRuChang");
                            FillEarlyPassResult(result, way, carNo, openGate: true);
                            Log.LogInfo($"[Receive] return: 出口重复识别直接放行 GoodTrip, freeOrFixed={freeOrFixed}, recentOut={recentOutDup}", "WayProcess");
                            return result;
                        }
                        // A paying car read twice at the exit is not opened; it gets
                        // WayLastCarSame and the gate stays closed.
                        way.CarStatus = WayCarStatus.WayLastCarSame;
                        way.Remark = LocalizationHelper.LogPart("CpyZhylcXt");
                        FillEarlyPassResult(result, way, carNo);
                        Log.LogInfo("[Receive] return: 出口重复识别 WayLastCarSame（临时车等）", "WayProcess");
                        return result;
                    }
                    // UnsaveInAbnormal 3 on an entry lane refuses any car that already has an
                    // in-record, whatever its card, and shows that record's card and order.
                    if (settingData.UnsaveInAbnormal == 3 && parkIn != null && parkIn.Id > 0)
                    {
                        if (parkIn.CardNo >= 0)
                            way.CarTypeId = parkIn.CardNo;
                        way.OrderId = parkIn.OrderId;
                        way.CarStatus = WayCarStatus.ExistsParkingIn;
                        way.Remark = LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ChePaiHaoMa", carNo), LocalizationHelper.LogPart("YiZaiChangNei"));
                        FillEarlyPassResult(result, way, carNo);
                        Log.LogInfo("[Receive] return: 不允许入场(UnsaveInAbnormal=3) 重复识别拒入 YiZaiChangNei（全部车型）", "WayProcess");
                        return result;
                    }
                    // An in-record made on this same lane inside the window is treated as the same
                    // entry: the gate reopens with Welcome and the existing order, so no second
                    // record is written.
                    if (parkIn != null && parkIn.Id > 0 && parkIn.InWayId == way.Id)
                    {
                        // Seconds since that entry. For example, an entry 12 s ago with a 30 s
                        // window reopens the gate.
                        var inDupSeconds = (DateTime.Now - parkIn.InTime.FromUnixTimeStamp()).TotalSeconds;
                        if (inDupSeconds < reScanSeconds)
                        {
                            if (parkIn.CardNo >= 0)
                                way.CarTypeId = parkIn.CardNo;
                            way.CarStatus = WayCarStatus.Welcome;
                            way.Remark = LocalizationHelper.LogPart("ChongFuRuChang");
                            way.OrderId = parkIn.OrderId;
                            FillEarlyPassResult(result, way, carNo, openGate: true);
                            Log.LogInfo($"[Receive] return: 入口重复识别 Welcome, parkIn.Id={parkIn.Id}", "WayProcess");
                            return result;
                        }
                    }
                    // Repeated reads of whitelisted, free-car, free, monthly, certificate or
                    // funded stored-value cars open the gate; anything else falls through to
                    // WayLastCarSame with the gate closed.
                    if (IsFreeOrFixedPass(carNo, way.CarTypeId))
                    {
                        way.CarStatus = WayCarStatus.Welcome;
                        way.Remark = LocalizationHelper.LogPart("ChongFuRuChang");
                        FillEarlyPassResult(result, way, carNo, openGate: true);
                        Log.LogInfo("[Receive] return: 入口重复识别免费/固定车 Welcome", "WayProcess");
                        return result;
                    }
                    way.CarStatus = WayCarStatus.WayLastCarSame;
                    way.Remark = LocalizationHelper.LogPart("ChongFuRuChang");
                    FillEarlyPassResult(result, way, carNo);
                    Log.LogInfo("[Receive] return: 入口重复识别 WayLastCarSame", "WayProcess");
                    return result;
                }
                // Same decisions for a plate id the camera has sent before, but the
                // UnsaveInAbnormal 3 refusal applies only on entry lanes. A free or fixed pass
                // opens with Welcome or GoodTrip, depending on lane type, and anything else gets
                // CarPlateRepeat with its remark copied to Message.
                if (CarArrivalHandling.PlateList_CheckPlateRepeat(carNo, plateId, way.WayType))
                {
                    ApplyCardTypeForDisplay(way, carNo, carNoColor, carNoType);
                    if (settingData.UnsaveInAbnormal == 3 && way.WayType == 0 && parkIn != null && parkIn.Id > 0)
                    {
                        if (parkIn.CardNo >= 0)
                            way.CarTypeId = parkIn.CardNo;
                        way.OrderId = parkIn.OrderId;
                        way.CarStatus = WayCarStatus.ExistsParkingIn;
                        way.Remark = LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ChePaiHaoMa", carNo), LocalizationHelper.LogPart("YiZaiChangNei"));
                        FillEarlyPassResult(result, way, carNo);
                        Log.LogInfo("[Receive] return: 不允许入场 plateId重传拒入 YiZaiChangNei（全部车型）", "WayProcess");
                        return result;
                    }
                    if (IsFreeOrFixedPass(carNo, way.CarTypeId))
                    {
                        way.CarStatus = way.WayType == 0 ? WayCarStatus.Welcome : WayCarStatus.GoodTrip;
                        way.Remark = LocalizationHelper.LogPart("ChongFuRuChang");
                        FillEarlyPassResult(result, way, carNo, openGate: true);
                        Log.LogInfo("[Receive] return: plateId 重传免费/固定车直接放行", "WayProcess");
                        return result;
                    }
                    way.CarStatus = WayCarStatus.CarPlateRepeat;
                    way.Remark = LocalizationHelper.GetString("CfTsCp-Bcl");
                    FillEarlyPassResult(result, way, carNo);
                    result.Message = way.Remark;
                    Log.LogInfo("[Receive] return: 重传检测 CarPlateRepeat, plateId=" + plateId, "WayProcess");
                    return result;
                }
                // When CheckWayGroup returns true, the car is refused with
                // ParkingTimeLessThanSetting; no card type or lane data is added to the response.
                if (CarArrivalHandling.CheckWayGroup(way, parkIn))
                {
                    way.CarStatus = WayCarStatus.ParkingTimeLessThanSetting;
                    result.Status = true;
                    result.Code = WayCarStatus.ParkingTimeLessThanSetting;
                    Log.LogInfo("[Receive] return: 混进混出检测 ParkingTimeLessThanSetting", "WayProcess");
                    return result;
                }
                // When CheckCarInTime returns true for DelayTime, the lane status is
                // ParkingTimeLessThanSetting but the response code is CarPlateRepeat. The plate's
                // area records are also removed through DealAreaRecord.
                if (CarArrivalHandling.CheckCarInTime(way, settingData.DelayTime, parkIn))
                {
                    way.CarStatus = WayCarStatus.ParkingTimeLessThanSetting;
                    result.Status = true;
                    result.Code = WayCarStatus.CarPlateRepeat;
                    DealAreaRecord(parkIn.AreaId, parkIn.CarNo);
                    Log.LogInfo($"[Receive] return: 最小停车时间检测 CarPlateRepeat, DelayTime={settingData.DelayTime}", "WayProcess");
                    return result;
                }
                // A blacklist entry blocks only while its EndTime is in the future; an expired
                // entry lets the car continue.
                var bc = blackCarManager.GetbyCarNoOne(carNo);
                if (bc != null && bc.EndTime.FromUnixTimeStamp() > DateTime.Now)
                {
                    var remkBlacked = LocalizationHelper.GetString("HeiMingDanCheLiang");
                    way.CarStatus = WayCarStatus.NoThrough_Black;
                    // -2 marks a blacklisted car. ApplyResultCardType maps it to Black, and
                    // ApplyCardTypeForDisplay leaves it untouched.
                    way.CarTypeId = -2;
                    way.InImage = image;
                    way.Remark = remkBlacked;
                    wayManager.Update(way);
                    result.Status = true;
                    result.Code = WayCarStatus.NoThrough_Black;
                    result.CardType = CardTypeEnum.Black;
                    result.Data = way;
                    result.Remark = way.Remark;
                    result.IsOpen = false;
                    logManager.Way(way.Id, orderId, LocalizationHelper.GetString("DuQu"), LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ChePaiHaoMa", carNo), LocalizationHelper.LogPart("LeiXingWei", remkBlacked)));
                    Log.LogInfo($"[Receive] return: 黑名单车辆 NoThrough_Black, bc.Id={bc.Id}, EndTime={bc.EndTime}", "WayProcess");
                    return result;
                }
                // SpecialCar is 1 when the whitelist lets the car through. CarEnter and CarGoOut
                // then skip charging and operator confirmation, and the response Message gets the
                // fixed special-car text.
                way.SpecialCar = whiteCarManager.CarCanThrough(carNo);
                if (way.SpecialCar == 1)
                    Log.LogInfo($"[Receive] 命中白名单规则: carNo={carNo}, SpecialCar=1", "WayProcess");
                // GetCarCardType gives the card id and a noPass flag. When noPass is set, the car
                // is refused with NoThrough_LotOver_ParkSpace before its card type is even
                // checked.
                var zyCard = CarArrivalHandling.GetCarCardType(way, carNo, carNoColor, carNoType);
                int intCardNo = zyCard.cardId;
                way.CarTypeId = intCardNo;
                if (zyCard.noPass)
                {
                    way.CarStatus = WayCarStatus.NoThrough_LotOver_ParkSpace;
                    result.Status = true;
                    result.Code = WayCarStatus.NoThrough_LotOver_ParkSpace;
                    Log.LogInfo("[Receive] return: 车位已满 NoThrough_LotOver_ParkSpace", "WayProcess");
                    return result;
                }
                CardType cardType = null;
                // Maps the card id. A positive id with no card row falls back to 0, a free car. A
                // negative id stays on the lane but is still reported as Free, and it gets an
                // empty label in the log below.
                if (intCardNo > 0)
                {
                    cardType = new CardTypeManager().GetById(intCardNo);
                    if (cardType == null)
                    {
                        Log.LogInfo($"[Receive] 卡类不存在 intCardNo={intCardNo}，回退免费车", "WayProcess");
                        intCardNo = 0;
                        way.CarTypeId = 0;
                        result.CardType = CardTypeEnum.Free;
                    }
                    else
                    {
                        way.CarTypeId = intCardNo;
                        result.CardType = cardType.Cardtype;
                    }
                }
                else
                {
                    way.CarTypeId = intCardNo;
                    result.CardType = CardTypeEnum.Free;
                }
                string remkCardType = intCardNo == 0
                    ? LocalizationHelper.GetString("MianFeiCheLiang")
                    : (cardType != null ? cardType.CardName : "");
                logManager.Way(way.Id, orderId, LocalizationHelper.GetString("DuQu"), LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ChePaiHaoMa", carNo), LocalizationHelper.LogPart("LeiXingWei", remkCardType)));
                // StopTime reports a time ban on this card at this lane. The response then falls
                // back to Free for card 0 and Temp for an unknown card.
                if (CarArrivalHandling.StopTime(way, intCardNo))
                {
                    string reMark1 = LocalizationHelper.GetString("CiShiDuan");
                    string desRemark1 = LocalizationHelper.GetString("JingZhiTongXing");
                    string remkey1 = reMark1 + "," + desRemark1;
                    way.CarStatus = WayCarStatus.NoThrough_WayTime;
                    way.Remark = reMark1;
                    wayManager.Update(way);
                    result.Status = true;
                    result.Code = WayCarStatus.NoThrough_WayTime;
                    result.IsOpen = false;
                    result.CardType = cardType?.Cardtype ?? (intCardNo == 0 ? CardTypeEnum.Free : CardTypeEnum.Temp);
                    result.Data = way;
                    result.Remark = reMark1;
                    result.Display = remkey1;
                    result.Voice = remkey1;
                    Log.LogInfo($"[Receive] return: 车辆类型时间限制 NoThrough_WayTime, intCardNo={intCardNo}", "WayProcess");
                    return result;
                }
                // Area and park capacity checks need a card row, so cars resolved to card 0 or a
                // negative id skip both checks.
                string isFullCardType = cardType == null ? "" : CarArrivalHandling.CheckParkingFullArea(way, cardType);
                if (!string.IsNullOrWhiteSpace(isFullCardType))
                {
                    way.CarStatus = WayCarStatus.NoThrough_LotOver_In;
                    result.Status = true;
                    result.Code = WayCarStatus.NoThrough_LotOver_In;
                    Log.LogInfo("[Receive] return: 区域满位 NoThrough_LotOver_In, isFullCardType=" + isFullCardType, "WayProcess");
                    return result;
                }
                // Runs even when cardType is null; any non-empty text refuses the car with
                // NoThrough_Way.
                string isOverTime = CarArrivalHandling.CheckParkingSection(cardType, way.Id, parkIn);
                if (isOverTime != "")
                {
                    way.CarStatus = WayCarStatus.NoThrough_Way;
                    result.Status = true;
                    result.Code = WayCarStatus.NoThrough_Way;
                    Log.LogInfo("[Receive] return: 区间收费超时 NoThrough_Way, isOverTime=" + isOverTime, "WayProcess");
                    return result;
                }
                string isFullPark = cardType == null ? "" : CarArrivalHandling.CheckParkingFull(settingData, cardType, carNo, way);
                if (isFullPark != "")
                {
                    way.CarStatus = WayCarStatus.NoThrough_LotOver_In;
                    result.Status = true;
                    result.Code = WayCarStatus.NoThrough_LotOver_In;
                    Log.LogInfo("[Receive] return: 停车场满位 NoThrough_LotOver_In, isFullPark=" + isFullPark, "WayProcess");
                    return result;
                }

                // Inner-area entry rule. When the area is flagged TempCarFullCanIn, cards other
                // than Temp and Month may enter it only when the outer park has no room for
                // them and the area itself still has space.
                if (way.WayType == 0 && way.AreaId > 0)
                {
                    Log.LogInfo($"[Receive] 检查内场车位: WayType={way.WayType}, AreaId={way.AreaId}", "WayProcess");
                    var parkArea = parkAreaManager.GetById(way.AreaId);
                    if (parkArea != null && parkArea.TempCarFullCanIn && cardType != null && cardType.Cardtype != CardTypeEnum.Temp && cardType.Cardtype != CardTypeEnum.Month)
                    {
                        var lastAreaRecord = parkingAreaRecordManager.GetByCarLast(carNo);
                        var carIn = new ParkingInRecord();
                        if (lastAreaRecord != null)
                        {
                            carIn = inManager.GetByOrderId(lastAreaRecord.OrderId);
                        }
                        // The rule applies when the car has no area record, when its in-record
                        // cannot be found, when its last area record is not an entry (IsIn other
                        // than 1), or when that record was made on the lane where the car entered
                        // the park.
                        if (lastAreaRecord == null || carIn == null || lastAreaRecord.IsIn != 1 || lastAreaRecord.WayId == carIn.InWayId)
                        {
                            // subUsedCars = (TotalCars − stats[4] − stats[2]) − (UsedLots −
                            // stats[3]) + 1. For example, TotalCars 100, stats[4] 10, stats[2] 20,
                            // UsedLots 80 and stats[3] 15 give 70 − 65 + 1 = 6, which is above 0,
                            // so the car is refused with NoThrough_CardNo.
                            var parkingStatistics = parkingAreaRecordManager.GetSubParkParkingStalls(intCardNo);
                            int prmCars = settingData.TotalCars - parkingStatistics[4] - parkingStatistics[2];
                            int usedCars = settingData.UsedLots - parkingStatistics[3];
                            var subUsedCars = prmCars - (usedCars) + 1;
                            if (subUsedCars > 0)
                            {
                                way.CarStatus = WayCarStatus.NoThrough_Way;
                                result.Status = true;
                                result.Code = WayCarStatus.NoThrough_CardNo;
                                result.Message = cardType.CardName + "," + LocalizationHelper.GetString("NeiChangJinZhiTongXing");
                                Log.LogInfo("[Receive] return: 外场有车位，内场禁行 NoThrough_CardNo", "WayProcess");
                                return result;
                            }
                            // The area's own room is TotalCars − UsedCars; 0 or less refuses the
                            // car. For example, 20 − 20 gives 0.
                            var overResult = parkArea.TotalCars - parkArea.UsedCars;
                            if (overResult <= 0)
                            {
                                way.CarStatus = WayCarStatus.NoThrough_Way;
                                result.Status = true;
                                result.Code = WayCarStatus.NoThrough_CardNo;
                                result.Message = cardType.CardName + "," + LocalizationHelper.GetString("NeiChangJinZhiTongXing");
                                Log.LogInfo("[Receive] return: 内场满位禁行 NoThrough_CardNo", "WayProcess");
                                return result;
                            }
                        }
                    }
                }
                Log.LogInfo($"[Receive] 开始入场或出场: WayType={way.WayType}, carNo={carNo}", "WayProcess");
                // Set again because the reload above replaced the lane object with the stored row.
                way.InImage = image;
                // Only WayType 0 means entry; every other lane type is handled as an exit.
                if (way.WayType == 0)
                {
                    logManager.Way(way.Id, "", LocalizationHelper.GetString("CarEnter"), LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ChePaiHaoMa", carNo), LocalizationHelper.LogPart("CarEnter", "")));
                    result = CarEnter(result, settingData);
                }
                else
                {
                    result = CarGoOut(result, settingData, "");
                }
                // The final response is copied from the lane. IsOpen is true only for Welcome or
                // GoodTrip, and NeedPayMoney is the lane's WaitPay, which CarEnter and CarGoOut
                // set to the stay fee plus arrears.
                result.Code = way.CarStatus;
                result.Data = way;
                result.Remark = way.Remark;
                result.IsOpen = way.CarStatus == WayCarStatus.Welcome || way.CarStatus == WayCarStatus.GoodTrip;
                result.NeedPayMoney = way.WaitPay;
                // Remaining balance and days come from GetCarCardInfo, using the card id resolved
                // above rather than the lane's current CarTypeId.
                var cardInfo = GetCarCardInfo(carNo, intCardNo);
                result.RemainAmount = Formatter.ToDecimal(cardInfo["RemainAmount"]);
                result.RemainDays = Formatter.ToInt(cardInfo["RemainDays"]);
                result.Status = true;
                if (way.SpecialCar == 1)
                    result.Message = "特殊车辆";
                // Saves every change CarEnter or CarGoOut made to the lane in memory.
                wayManager.Update(way);
                Log.LogInfo($"[Receive] ========== 处理完成: carNo={carNo}, CarStatus={way.CarStatus}, IsOpen={result.IsOpen}, NeedPayMoney={result.NeedPayMoney}", "WayProcess");
            }
            catch (Exception er)
            {
                Log.LogInfo("[Receive] !!! 异常: " + er.Message, "WayProcess");
                result.Status = false;
                result.Code = WayCarStatus.SystemError;
                result.Message = er.Message;
                // The error state is saved in its own try, so a failing save still returns the
                // error response to the caller.
                try
                {
                    if (way != null)
                    {
                        way.CarStatus = WayCarStatus.SystemError;
                        if (string.IsNullOrWhiteSpace(way.Remark))
                            way.Remark = LocalizationHelper.GetString("XiTongCuoWu");
                        wayManager.Update(way);
                        result.Data = way;
                        result.Remark = way.Remark;
                    }
                }
                catch { /* 保存失败时仍返回接口错误结果，避免异常上抛导致空响应 */ }
            }
            return result;
        }


        /// <summary>
        /// Returns a table with RemainAmount and RemainDays, both starting at 0. A free-car entry
        /// for the plate wins and gives only the days left. A plate with no car row gives zeros.
        /// Otherwise the balance is used when the passed card id is Stored, and the days to
        /// ValidEnd are used when the car's own card is Month.
        /// </summary>
        public static Hashtable GetCarCardInfo(string carNo, int cardId)
        {
            var cardTypeManager = new CardTypeManager();
            Hashtable hashtable = new Hashtable
            {
                {"RemainAmount", 0 },
                {"RemainDays", 0 }
            };
            var carFree = new CarFreeManager().GetByCarNoOne(carNo);
            if (carFree != null)
            {
                hashtable["RemainDays"] = RemainCalendarDays(carFree.EndTime);
                return hashtable;
            }
            var car = new CarManager().GetbyCarNoOne(carNo);
            if (car == null)
                return hashtable;
            // Two different cards are looked up: the stored-value test uses the card resolved for
            // this read, while the days test uses the card registered on the car.
            var cardType = cardTypeManager.GetById(cardId);
            var carCardType = cardTypeManager.GetById(car.CardId);
            if (cardType != null && cardType.Cardtype == CardTypeEnum.Stored)
            {
                hashtable["RemainAmount"] = car.Balance;
                hashtable["RemainDays"] = 0;
            }
            else if (carCardType != null)
            {
                if (carCardType.Cardtype == CardTypeEnum.Month)
                {
                    hashtable["RemainAmount"] = 0;
                    hashtable["RemainDays"] = RemainCalendarDays(car.ValidEnd);
                }
            }
            return hashtable;
        }

        /// <summary>
        /// Whole calendar days from today to the end date, never below 0. For example, an end on
        /// the next day at 00:30 gives 1, and an end earlier today gives 0.
        /// </summary>
        private static int RemainCalendarDays(long endUnix)
        {
            try
            {
                var endDate = DateExtensions.FromUnixTimeStamp(endUnix).Date;
                // An end date at or before DefaultDate counts as no end set, so it gives 0.
                if (endDate <= DateExtensions.DefaultDate.Date)
                    return 0;
                return Math.Max(0, (endDate - DateTime.Today).Days);
            }
            catch
            {
                // A timestamp that cannot be converted also gives 0, instead of failing the whole
                // response.
                return 0;
            }
        }

        /// <summary>
        /// 重复识别/重传成功识别时，补齐识别结果（包含车型、停车信息、过闸标志）。
        /// </summary>
        private void FillEarlyPassResult(DeviceResponse result, ParkWay way, string carNo, bool openGate = false)
        {
            // Card type, balance and days follow the lane's CarTypeId, which the caller has
            // already set from the matching record.
            ApplyResultCardType(result, way.CarTypeId);
            var cardInfo = GetCarCardInfo(carNo, way.CarTypeId);
            result.RemainAmount = Formatter.ToDecimal(cardInfo["RemainAmount"]);
            result.RemainDays = Formatter.ToInt(cardInfo["RemainDays"]);
            result.Data = way;
            result.Remark = way.Remark;
            result.Status = true;
            result.Code = way.CarStatus;
            // openGate forces the gate open even when the status is not Welcome or GoodTrip.
            // Without it, only those two statuses open the gate.
            result.IsOpen = openGate || way.CarStatus == WayCarStatus.Welcome || way.CarStatus == WayCarStatus.GoodTrip;
            if (way.SpecialCar == 1)
                result.Message = "特殊车辆";
            // Saves the lane so the early-return status, remark and order id are stored like a
            // full pass.
            wayManager.Update(way);
        }

        /// <summary>
        /// Resolves a card only for an unresolved lane: any id of 0 or more, and the blacklist
        /// marker -2, are left as they are.
        /// </summary>
        private void ApplyCardTypeForDisplay(ParkWay way, string carNo, int carNoColor, int carNoType)
        {
            if (way.CarTypeId >= 0 || way.CarTypeId == -2)
                return;
            try
            {
                var cardResult = CarArrivalHandling.GetCarCardType(way, carNo, carNoColor, carNoType);
                way.CarTypeId = cardResult.cardId;
            }
            catch (Exception ex)
            {
                // A failure while resolving the card is logged and treated as a free car (0), so
                // the early answer is still returned.
                Log.LogInfo("[ApplyCardTypeForDisplay] 解析车型失败: " + ex.Message, "WayProcess");
                way.CarTypeId = 0;
            }
        }

        /// <summary>
        /// Maps 0 to Free, -2 to Black, and a positive id with a card row to that card's type.
        /// Other negative ids, or a missing card row, leave result.CardType unchanged.
        /// </summary>
        private static void ApplyResultCardType(DeviceResponse result, int carTypeId)
        {
            if (carTypeId == 0)
            {
                result.CardType = CardTypeEnum.Free;
                return;
            }
            if (carTypeId == -2)
            {
                result.CardType = CardTypeEnum.Black;
                return;
            }
            if (carTypeId > 0)
            {
                var cardType = new CardTypeManager().GetById(carTypeId);
                if (cardType != null)
                    result.CardType = cardType.Cardtype;
            }
        }

        /// <summary>
        /// 重复识别时：若是免费/固定车则直接放行，不走"重复存在"提示并转客服。
        /// </summary>
        private bool IsFreeOrFixedPass(string carNo, int carTypeId)
        {
            // Checks run in this order: whitelist, free-car entry, card 0, then the card row's
            // type.
            if (whiteCarManager.CarCanThrough(carNo) == 1)
                return true;
            if (new CarFreeManager().GetByCarNoOne(carNo) != null)
                return true;
            if (carTypeId == 0)
                return true;
            // Negative ids, such as -1 for unresolved or -2 for blacklisted, never pass as free or
            // fixed.
            if (carTypeId <= 0)
                return false;
            var cardType = cardTypeManager.GetById(carTypeId);
            if (cardType == null)
                return false;
            if (cardType.Cardtype == CardTypeEnum.Month
                || cardType.Cardtype == CardTypeEnum.Free)
                return true;
            // A stored-value card passes only while the registered car's balance is above 0. For
            // example, a balance of 0 returns false.
            if (cardType.Cardtype == CardTypeEnum.Stored)
            {
                var car = carManager.GetbyCarNoOne(carNo);
                return car != null && car.Balance > 0;
            }
            return false;
        }

        #region car enter

        /// <summary>
        /// Completes an entry after Receive's checks. roadgate decides whether the gate opens.
        /// needDeleteCarIn marks an entry that operator confirmation or a save failure holds back:
        /// no in-record is kept, IsCsConfirm becomes 1 and Status becomes false. Receive overwrites
        /// Code with the lane status afterwards.
        /// </summary>
        private DeviceResponse CarEnter(DeviceResponse result, ParkSettingModel parkSet)
        {
            try
            {
                if (way == null)
                {
                    result.Status = false;
                    result.Code = WayCarStatus.WayNotExsit;
                    return result;
                }
                way.Remark = "";
                bool roadgate = false;
                bool needDeleteCarIn = false;

                // carIn is the record about to be written and is filled from the lane by
                // UpdateParkingIn. parkIn is whatever CheckCarInExists finds already stored for
                // this car.
                var parkIn = new ParkingInRecord();
                var carIn = new ParkingInRecord();
                way.SpecialCar = new WhiteCarManager().CarCanThrough(way.CarNo);
                parkIn = CarArrivalHandling.CheckCarInExists(way, parkSet.UnsaveInAbnormal, parkSet.TempCarManager);
                // An inner-area entry of a car already in the park keeps the outer stay's order
                // id.
                if (parkIn.Id > 0 && way.AreaId > 0)
                {
                    way.OrderId = parkIn.OrderId;
                }
                bool forcePartialPay = false;
                // With no stored record, the car is charged at entry only on a paying lane (IsPaid
                // 1) and when it is not whitelisted.
                if (parkIn.Id == 0)
                {
                    if (way.IsPaid == 1 && way.SpecialCar == 0)
                    {
                        forcePartialPay = true;
                    }
                }
                else if (way.AreaId == 0)
                {
                    // An existing record at an outer entry lane is a repeated entry, and it always
                    // needs confirmation. UnsaveInAbnormal 3 logs the car as already inside; 0
                    // also saves a NoOutRecord abnormal record.
                    needDeleteCarIn = true;
                    roadgate = false;
                    if (parkSet.UnsaveInAbnormal == 3)
                    {
                        way.Remark = LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ChePaiHaoMa", way.CarNo), LocalizationHelper.LogPart("YiZaiChangNei"));
                        way.CarStatus = WayCarStatus.ExistsParkingIn;
                        CarArrivalHandling.WriteLog(way,LocalizationHelper.GetString("YiZaiChangNei"));
                    }
                    else
                    {
                        way.Remark = LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ChePaiHaoMa", way.CarNo), LocalizationHelper.LogPart("Yzcn-Ddkfcl"));
                        way.CarStatus = WayCarStatus.ExistsParkingIn;
                        if (parkSet.UnsaveInAbnormal == 0)
                        {
                            ParkingOrder.SaveParkingAbnormal(way.Id, way.ChangedCarNo, AbnormalTypeEnum.NoOutRecord, way.InImage, way.InTime,
                                way.CarNo, way.OrderId, way.Watcher, way.Remark, way.CarTypeId, way.CarNoColor,
                                way.CarNoType, TranTypeEnum.Manual);
                        }
                    }
                }
                else
                {
                    // An inner-area entry with an outer record follows the same charging rule as a
                    // fresh entry.
                    if (way.IsPaid == 1 && way.SpecialCar == 0)
                    {
                        forcePartialPay = true;
                    }
                }
                // Copies the lane's plate, time, card and image into the new record before any fee
                // is worked out from it.
                CarArrivalHandling.UpdateParkingIn(carIn, way);
                if (forcePartialPay)
                {
                    wayManager.Update(way);
                    ParkingInRecord settlementIn;
                    // An inner-area entry with an outer record is priced against that record,
                    // covering the stay so far. Any other entry is priced against the new record,
                    // at this entry lane.
                    if (parkIn.Id > 0 && way.AreaId > 0)
                    {
                        settlementIn = parkIn;
                        CarArrivalHandling.WriteLog(way, LocalizationHelper.GetString("NcRkSf"));
                    }
                    else
                    {
                        settlementIn = carIn;
                    }
                    var parkFee = new CalculateFee(settlementIn, way.Id);
                    SetWayMoney(way, parkFee);
                    // Due now is the stay fee plus arrears. For example, fee 10 and arrears 5 set
                    // WaitPay to 15, and the remark shows both parts.
                    var curWaitPay = parkFee.AmountArrears + parkFee.AmountWaitPay;
                    var beforeArrWaitPay = parkFee.AmountWaitPay;
                    way.WaitPay = curWaitPay;
                    if (curWaitPay > 0)
                    {
                        var desRemark = LocalizationHelper.GetString("JsTcf-Yj") + way.Amount.ToString("N2")+ LocalizationHelper.GetString("YouHui") + way.Discount.ToString("N2") + LocalizationHelper.GetString("YiJiao") + way.Paid.ToString("N2") + LocalizationHelper.GetString("DaiJiao") + way.WaitPay.ToString("N2");
                        if (parkFee.AmountArrears > 0)
                        {
                            way.Remark = LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ShouFei", way.WaitPay.ToString("N2")), LocalizationHelper.LogPart("HanQianFei", parkFee.AmountArrears.ToString("N2")));
                            desRemark = desRemark + LocalizationHelper.GetString("BenCiTingCheFei") + beforeArrWaitPay.ToString("N2") + LocalizationHelper.GetString("QianFei") + parkFee.AmountArrears.ToString("N2");
                        }
                        else
                        {
                            way.Remark = LocalizationHelper.LogPart("ShouFei", way.WaitPay.ToString("N2"));
                        }
                        // WaitingPay keeps the gate closed; roadgate stays false for this car.
                        way.CarStatus = WayCarStatus.WaitingPay;
                        CarArrivalHandling.WriteLog(way,desRemark);//写日志
                    }
                    else if (!needDeleteCarIn)
                    {
                        // Nothing due opens the gate, unless the entry is a repeat already held
                        // for confirmation.
                        roadgate = true;
                    }
                }
                else if (!needDeleteCarIn)
                {
                    // A non-paying lane opens at once, unless the entry is a repeat.
                    roadgate = true;
                    way.Remark = LocalizationHelper.LogPart("HuanYingGuangLin");
                }
                // The lane asks for confirmation for this card, and whitelisted cars are exempt.
                // IsSelfEntry 1 or 2 sends the driver to self confirmation (WayConfirm, CameraIO
                // 1). Otherwise only a Temp card whose plate has a valid car registration, with
                // ChangeTempCar 0, keeps the earlier decision; all other cars wait for an
                // operator.
                if (parkWayCardManager.GetWayCardConfim(way.Id, way.CarTypeId) && way.SpecialCar == 0)
                {
                    if (parkSet.IsSelfEntry == 1 || parkSet.IsSelfEntry == 2)
                    {
                        roadgate = false;
                        way.Remark = LocalizationHelper.LogPart("QczSmQr");
                        way.CarStatus = WayCarStatus.WayConfirm;
                        way.CameraIO = 1;
                    }
                    else
                    {
                        bool carValidCheck = false;
                        var cardType = cardTypeManager.GetById(way.CarTypeId);
                        if (cardType != null && cardType.Cardtype == CardTypeEnum.Temp
                            && carManager.GetbyCarNoValid(carIn.CarNo) != null
                            && parkSet.ChangeTempCar == 0)
                        {
                            carValidCheck = true;
                            CarArrivalHandling.WriteLog(way, LocalizationHelper.GetString("Cdxyqr-YxdjcbLscldZdjc"));
                        }
                        if (!carValidCheck)
                        {
                            needDeleteCarIn = true;
                            roadgate = false;
                            if (string.IsNullOrWhiteSpace(way.Remark))
                            {
                                way.Remark = LocalizationHelper.LogPart("DengDaiKeFuChuLi");
                            }
                            else
                            {
                                way.Remark = LocalizationHelper.LogCombine(LocalizationHelper.LogPart("DengDaiKeFuChuLi"), way.Remark);
                            }
                            way.CarStatus = WayCarStatus.WaitingService;
                            way.CameraIO = 1;
                            CarArrivalHandling.WriteLog(way, LocalizationHelper.GetString("Cdxyqr"));
                        }
                    }
                }
                // Records are written only when the entry is not held. With TempCarManager 2 and a
                // plate that lacks the localized "Wu" text, the block is still entered, but only
                // to set CarInId.
                if (!needDeleteCarIn || (parkSet.TempCarManager == 2 && !way.CarNo.Contains(LocalizationHelper.GetString("Wu"))))
                {
                    if (!needDeleteCarIn)
                    {
                        carIn.InType = TranTypeEnum.Auto;
                        carIn.DiscountMoney = way.Discount;
                        carIn.AmountMoney = way.Amount;
                        carIn.PaidMoney = way.Paid;
                        carIn.Remark = way.Remark;
                        carIn.AreaId = way.AreaId;
                        bool isOldCarIn = true;
                        // Outer lanes, and inner lanes with no outer record, add a new in-record.
                        // An Id of 0 after Add means the save failed, and the entry is then held.
                        if (way.AreaId == 0 || (way.AreaId > 0 && parkIn.Id == 0))
                        {
                            carIn = inManager.Add(carIn);
                            if (carIn.Id == 0)
                            {
                                way.Remark = LocalizationHelper.LogPart("BcRcjlSb");
                                way.CarStatus = WayCarStatus.Error_SaveRecord;
                                needDeleteCarIn = true;
                            }
                            else
                            {
                                parkIn = carIn;
                                isOldCarIn = false;
                            }
                        }
                        // Inner-area entries point the outer record at this area and align its
                        // card, then add an area entry record under the outer order. A failed area
                        // save holds the entry.
                        if (way.AreaId > 0)
                        {
                            if (isOldCarIn)
                            {
                                parkIn.AreaId = way.AreaId;
                                if (parkIn.CardNo != carIn.CardNo)
                                {
                                    parkIn.CardNo = carIn.CardNo;
                                }
                                inManager.Update(parkIn);
                            }
                            else
                            {
                                if (parkIn.CardNo != carIn.CardNo)
                                {
                                    parkIn.CardNo = carIn.CardNo;
                                    inManager.Update(parkIn);
                                }
                            }
                            var areaIn = CarArrivalHandling.UpdateParkingAreaIn(carIn, parkIn.OrderId);
                            carIn.OrderId = parkIn.OrderId;
                            areaIn = parkingAreaRecordManager.Add(areaIn);
                            if (areaIn.Id == 0)
                            {
                                way.Remark = LocalizationHelper.LogPart("BcNcRcjlSb");
                                way.CarStatus = WayCarStatus.Error_SaveRecord;
                                needDeleteCarIn = true;
                            }
                        }
                    }
                    // CarInId is set whenever the gate opens or TempCarManager 2 applies, but
                    // Welcome is set only when nothing holds the entry.
                    if (roadgate || (parkSet.TempCarManager == 2 && !way.CarNo.Contains(LocalizationHelper.GetString("Wu"))))
                    {
                        way.CarInId = parkIn.Id;
                        if (!needDeleteCarIn)
                        {
                            way.Remark = LocalizationHelper.LogPart("HuanYingGuangLin");
                            way.CarStatus = WayCarStatus.Welcome;
                        }
                    }
                }
                way.IsCsConfirm = needDeleteCarIn == true ? 1 : 0;
                // Every held entry reports WayNotExsit with Status false and keeps the gate
                // closed.
                if (needDeleteCarIn)
                {
                    result.Status = false;
                    result.Code = WayCarStatus.WayNotExsit;
                    roadgate = false;
                    CarArrivalHandling.WriteLog(way, LocalizationHelper.GetString("XyKfQrBnFx"));
                }
                // The car becomes the lane's last passed car, only when the gate opens.
                if (roadgate)
                {
                    way.LastCarNo = carIn.CarNo;
                    way.LastCarTime = carIn.InTime;
                }
            }
            catch (Exception ex)
            {
                logManager.Way(way.Id, "", LocalizationHelper.GetString("ex" + ex.ToString()),
                    LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ChePaiHaoMa", way.LastCarNo), LocalizationHelper.LogPart("ex" + ex.ToString())));
                result.Status = false;
                result.Code = WayCarStatus.SystemError;
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Copies the five CalculateFee totals onto the lane. WaitPay here excludes arrears, and
        /// callers overwrite it with the sum of fee and arrears right after.
        /// </summary>
        private void SetWayMoney(ParkWay way, CalculateFee fee)
        {
            way.Amount = fee.AmountParking;
            way.Discount = fee.AmountDiscount;
            way.Paid = fee.AmountPaid;
            way.WaitPay = fee.AmountWaitPay;
            way.ArrearsMoney = fee.AmountArrears;
        }

        #endregion



        #region car goOut

        /// <summary>
        /// Completes an exit after Receive's checks; Receive passes an empty newCarNo. isConfirmCar
        /// holds the car for an operator and turns roadgate off. prmWaitPay keeps the fee without
        /// arrears, for the warn record written when the gate stays shut.
        /// </summary>
        private DeviceResponse CarGoOut(DeviceResponse result, ParkSettingModel parkSet, string newCarNo)
        {
            try
            {
                Log.LogInfo("[CarGoOut] ========== 开始出库处理 ==========", "WayProcess");
                Log.LogInfo($"[CarGoOut] 入库车牌号: {newCarNo}, wayId: {way?.Id}, wayCarNo: {way?.CarNo}", "WayProcess");

                if (way == null)
                {
                    Log.LogInfo("[CarGoOut] 通道为空，返回错误", "WayProcess");
                    result.Status = false;
                    result.Code = WayCarStatus.WayNotExsit;
                    return result;
                }
                way.Remark = "";
                decimal prmWaitPay = 0;
                bool roadgate = false;
                bool isConfirmCar = false;
                Log.LogInfo("[CarGoOut] 开始匹配入场记录...", "WayProcess");
                // MatchCarNo finds the in-record for this exit, using the park's AutoMatch
                // setting.
                var carIn = CarArrivalHandling.MatchCarNo(way, parkSet.AutoMatch, newCarNo);
                Log.LogInfo($"[CarGoOut] 匹配结果: carIn {(carIn != null ? $"Id={carIn.Id}, CarNo={carIn.CarNo}, InTime={carIn.InTime}" : "为空")}", "WayProcess");

                // A matched record lends its order id and record id to the lane, and its colour
                // and type are aligned with the current read.
                if (carIn != null && carIn.Id > 0)
                {
                    way.OrderId = carIn.OrderId;
                    way.CarInId = carIn.Id;
                    if (carIn.CarColor != way.CarNoColor)
                        carIn.CarColor = way.CarNoColor;
                    if (carIn.CarType != way.CarNoType)
                        carIn.CarType = way.CarNoType;
                    CarArrivalHandling.WriteLog(way, LocalizationHelper.GetString("JgCpHqCnjl"));
                    Log.LogInfo($"[CarGoOut] 已匹配到场内车辆，更新OrderId={carIn.OrderId}, CarInId={carIn.Id}", "WayProcess");
                }
                var carOut = new ParkingOutRecord();
                way.SpecialCar = whiteCarManager.CarCanThrough(way.CarNo);
                Log.LogInfo($"[CarGoOut] 特殊车辆检查: SpecialCar={way.SpecialCar}", "WayProcess");
                var cardType = cardTypeManager.GetById(way.CarTypeId);
                Log.LogInfo($"[CarGoOut] 卡类型: {(cardType != null ? $"Cardtype={cardType.Cardtype}, FeeRuleId={cardType.FeeRuleId}" : "为空")}", "WayProcess");

                // This result matters only in the branch where no in-record was found.
                bool blAbnormalThrough = CarArrivalHandling.NoParkingInRecord(carIn, way, cardType, parkSet.AbnormalSetting);
                Log.LogInfo($"[CarGoOut] 异常通行检查: blAbnormalThrough={blAbnormalThrough}", "WayProcess");
                // 先查通道确认配置：需要客服确认时也要照常计费、写应缴，不能因前面分支提前断链
                bool wayConfirm = parkWayCardManager.GetWayCardConfim(way.Id, way.CarTypeId);
                Log.LogInfo($"[CarGoOut] 通道确认(预读): wayConfirm={wayConfirm}, SpecialCar={way.SpecialCar}", "WayProcess");
                if (carIn.Id > 0)
                {
                    Log.LogInfo("[CarGoOut] ========== 有入场记录，开始处理收费逻辑 ==========", "WayProcess");
                    // An in-record whose CardNo is -1 keeps that value, and the exit card goes
                    // into OriginCardNo; any other mismatch is replaced by the exit card.
                    if (carIn.CardNo != way.CarTypeId)
                    {
                        if (carIn.CardNo != -1)
                            carIn.CardNo = way.CarTypeId;
                        else
                            carIn.OriginCardNo = way.CarTypeId;
                        bool retd = inManager.Update(carIn);
                        Log.LogInfo($"[CarGoOut] 更新入场记录卡号, ret={retd}", "WayProcess");
                    }
                    var retw = (new ParkWayManager()).Update(way);
                    Log.LogInfo($"[CarGoOut] 更新通道记录, retw={retw}", "WayProcess");

                    // A paying lane prices the stay at this lane through CalculateFee; whitelisted
                    // cars and non-paying lanes skip charging.
                    if (way.IsPaid == 1 && way.SpecialCar == 0)
                    {
                        Log.LogInfo($"[CarGoOut] 需要计算费用: IsPaid={way.IsPaid}, SpecialCar={way.SpecialCar}", "WayProcess");
                        var carFee = new CalculateFee(carIn, way.Id);
                        SetWayMoney(way, carFee);
                        // Due at exit is the stay fee plus arrears. For example, 12 + 3 gives
                        // WaitPay 15, and the remark lists the 3 of arrears separately.
                        var waitPay = carFee.AmountArrears + carFee.AmountWaitPay;
                         prmWaitPay = carFee.AmountWaitPay;
                        way.WaitPay = waitPay;
                        Log.LogInfo($"[CarGoOut] 费用计算: 应付={waitPay}, 待付={prmWaitPay}, 已付={way.Paid}, 优惠={way.Discount}", "WayProcess");

                        if (waitPay > 0)
                        {
                            var desRemark = LocalizationHelper.GetString("JsTcf-Yj") + way.Amount.ToString("N2") + LocalizationHelper.GetString("YouHui") + way.Discount.ToString("N2") + LocalizationHelper.GetString("YiJiao") + way.Paid.ToString("N2") + LocalizationHelper.GetString("DaiJiao") + way.WaitPay.ToString("N2");
                            if (carFee.AmountArrears > 0)
                            {
                                way.Remark = LocalizationHelper.GetString("ShouFei") + way.WaitPay.ToString("N2") + LocalizationHelper.GetString("HanQianFei") + carFee.AmountArrears.ToString("N2");
                                desRemark = desRemark + LocalizationHelper.GetString("BenCiTingCheFei") + prmWaitPay.ToString("N2") + LocalizationHelper.GetString("QianFei") + carFee.AmountArrears.ToString("N2");
                            }
                            else
                            {
                                way.Remark = LocalizationHelper.GetString("ShouFei") + way.WaitPay.ToString("N2");
                            }
                            way.CarStatus = WayCarStatus.WaitingPay;
                            CarArrivalHandling.WriteLog(way, desRemark);
                            Log.LogInfo($"[CarGoOut] 需要缴费, CarStatus=WaitingPay, Remark={way.Remark}", "WayProcess");
                        }
                        else
                        {
                            // Nothing due opens the gate.
                            way.Remark = LocalizationHelper.GetString("YiLuShunFeng");
                            roadgate = true; 
                            Log.LogInfo($"[CarGoOut] 已缴费，道路通行 roadgate=true", "WayProcess");
                        }
                    }
                    else
                    {
                        // A non-paying lane or a whitelisted car opens with the amounts stored on
                        // the in-record and nothing due. CalculateOutTime is reset to 0 so LetGo
                        // keeps the real out time.
                        roadgate = true;
                        way.Remark = way.SpecialCar == 1 ? LocalizationHelper.GetString("TeShuChe") : LocalizationHelper.GetString("CheDaoBuShouFei");
                        carIn.CalculateOutTime = 0;
                        way.Amount = carIn.AmountMoney;
                        way.Discount = carIn.DiscountMoney;
                        way.Paid = carIn.PaidMoney;
                        way.WaitPay = 0;
                        Log.LogInfo($"[CarGoOut] 免费车/月租车/特殊车辆，道路通行 roadgate=true, Remark={way.Remark}", "WayProcess");
                    }
                }
                else
                {
                    // Without an in-record, amounts are zero. When the lane needs confirmation and
                    // the car is not whitelisted, the whole decision is left to the confirmation
                    // block below.
                    Log.LogInfo("[CarGoOut] ========== 无入场记录，开始处理 ==========", "WayProcess");
                    way.Amount = 0;
                    way.Paid = 0;
                    way.Discount = 0;
                    way.WaitPay = 0;
                    way.ArrearsMoney = 0;
                    if (!wayConfirm || way.SpecialCar != 0)
                    {
                        // Whitelisted cars leave even without an entry record.
                        if (way.SpecialCar == 1)
                        {
                            roadgate = true;
                            way.Remark = LocalizationHelper.GetString("MyRcjl-TscFx");
                            Log.LogInfo("[CarGoOut] 特殊车辆直接放行, roadgate=true", "WayProcess");
                        }
                        else if (parkSet.AbnormalSetting == -1)
                        {
                            // AbnormalSetting -1 sends every other unmatched car to an operator. A
                            // NoInRecord abnormal record is saved unless UnsaveOutAbnormal is 1.
                            if (parkSet.UnsaveOutAbnormal != 1)
                            {
                                ParkingOrder.SaveParkingAbnormal(way.Id, way.ChangedCarNo, AbnormalTypeEnum.NoInRecord, way.InImage, 0L,
                                    way.CarNo, way.OrderId, way.Watcher, way.CarNo + LocalizationHelper.GetString("CcsZndRcjl"),
                                    way.CarTypeId, way.CarNoColor, way.CarNoType, TranTypeEnum.Manual);
                                Log.LogInfo("[CarGoOut] 保存异常车辆记录", "WayProcess");
                            }
                            way.Remark = LocalizationHelper.GetString("MyRcjl");
                            way.CarStatus = WayCarStatus.WaitingService;
                            isConfirmCar = true;
                            Log.LogInfo($"[CarGoOut] 无入场记录需要客服处理(AbnormalSetting=-1), IsConfirmCar=true", "WayProcess");
                        }
                        else
                        {
                            // A monthly card with no fee rule and no holiday fee rule, or card id
                            // 0, leaves freely. The test needs a card row, so card 0 with no row
                            // falls through.
                            if (cardType != null &&
                               ((cardType.Cardtype == CardTypeEnum.Month && cardType.FeeRuleId == 0 && cardType.FeeRuleHolidayId == 0) ||
                               way.CarTypeId == 0))
                            {
                                roadgate = true;
                                way.Remark = LocalizationHelper.GetString("MyRcjl-MfcFx");
                                Log.LogInfo("[CarGoOut] 免费车/月租车直接放行, roadgate=true", "WayProcess");
                            }
                            else if (blAbnormalThrough && parkSet.AbnormalSetting != -1)
                            {
                                // When abnormal passing is allowed, plates containing the
                                // localized "Lin" or "Wu" text get neither an open gate nor
                                // confirmation, and they end in a warn record below.
                                if (!way.CarNo.Contains(LocalizationHelper.GetString("Lin")) 
                                    && !way.CarNo.Contains(LocalizationHelper.GetString("Wu")))
                                {
                                    roadgate = true;
                                    way.Remark = LocalizationHelper.GetString("MyRcjl-CcszzjFx");
                                    Log.LogInfo("[CarGoOut] 异常通过设置直接放行, roadgate=true", "WayProcess");
                                }
                            }
                            else
                            {
                                // Any other unmatched car gets a NoInRecord abnormal record, unless
                                // UnsaveOutAbnormal is 1, and waits for an operator.
                                if (parkSet.UnsaveOutAbnormal != 1)
                                {
                                    ParkingOrder.SaveParkingAbnormal(way.Id, way.ChangedCarNo, AbnormalTypeEnum.NoInRecord, way.InImage, 0L,
                                        way.CarNo, way.OrderId, way.Watcher, way.CarNo + LocalizationHelper.GetString("CcsZndRcjl"),
                                        way.CarTypeId, way.CarNoColor, way.CarNoType, TranTypeEnum.Manual);
                                    Log.LogInfo("[CarGoOut] 保存异常车辆记录", "WayProcess");
                                }
                                way.Remark = LocalizationHelper.GetString("MyRcjl");
                                way.CarStatus = WayCarStatus.WaitingService;
                                isConfirmCar = true;
                                Log.LogInfo($"[CarGoOut] 无入场记录需要客服处理, IsConfirmCar=true", "WayProcess");
                            }
                        }
                    }
                }
                // Confirmation applies on top of any fee already worked out. With nothing due it
                // shows the waiting status WaitingService. With money due, the waiting tag is
                // added to the fee remark, only once.
                if (wayConfirm && way.SpecialCar == 0)
                {
                    isConfirmCar = true;
                    way.CameraIO = 1;
                    if (way.WaitPay <= 0 && way.CarStatus != WayCarStatus.WaitingPay)
                    {
                        way.Remark = LocalizationHelper.GetString("DengDaiKeFuChuLi");
                        way.CarStatus = WayCarStatus.WaitingService;
                    }
                    else if (!string.IsNullOrWhiteSpace(way.Remark))
                    {
                        var tag = LocalizationHelper.GetString("DengDaiKeFuChuLi");
                        if (!way.Remark.Contains(tag))
                            way.Remark = LocalizationHelper.LogCombine(way.Remark, tag);
                    }
                    CarArrivalHandling.WriteLog(way, LocalizationHelper.GetString("Cdxyqr"));
                    Log.LogInfo($"[CarGoOut] 通道需要客服确认，IsConfirmCar=true, WaitPay={way.WaitPay}, CarStatus={way.CarStatus}", "WayProcess");
                }
                // Out records are written only when the gate would open and no confirmation is
                // needed.
                if (!isConfirmCar)
                {
                    if (roadgate)
                    {
                        // Builds the out record from the matched in-record and the lane, as an
                        // automatic exit.
                        CarArrivalHandling.UpdateParkingOut(carOut, carIn, way, CarPayEnum.Normal);
                        carOut.OutType = TranTypeEnum.Auto;
                        bool forceSave = false;
                        // An outer exit adds the park out record; an Id of 0 after Add means the
                        // save failed, and the car is sent to an operator.
                        if (way.AreaId == 0)
                        {
                            Log.LogInfo($"[CarGoOut] >>>>> AreaId=0，执行outMananger.Add添加出场记录...", "WayProcess");
                            carOut = outMananger.Add(carOut);
                            Log.LogInfo($"[CarGoOut] 出场记录添加结果: carOut.Id={carOut.Id}", "WayProcess");

                            if (carOut.Id == 0)
                            {
                                way.Remark = LocalizationHelper.GetString("BaoCunChuChangJiLiShiBai");
                                way.CarStatus = WayCarStatus.Error_SaveRecord;
                                isConfirmCar = true;
                                Log.LogInfo("[CarGoOut] !!! 出场记录保存失败，需要转人工处理", "WayProcess");
                            }
                            else
                            {
                                forceSave = true;
                                Log.LogInfo("[CarGoOut] 出场记录保存成功，needDeleteCarIn=true", "WayProcess");
                            }
                        }
                        else
                        {
                            // An inner-area exit adds an area out record. Only when FromToAreaFlag
                            // is 1 is the park out record also added, and that result is not
                            // checked.
                            Log.LogInfo($"[CarGoOut] >>>>> AreaId={way.AreaId}，执行场内出场记录逻辑...", "WayProcess");
                            var areaOut = CarArrivalHandling.UpdateParkingAreaOut(carOut);
                            Log.LogInfo($"[CarGoOut] 更新场内停车区域出场记录完成", "WayProcess");
                            areaOut = parkingAreaRecordManager.Add(areaOut);
                            Log.LogInfo($"[CarGoOut] 场内停车区域出场记录添加结果: areaOut.Id={areaOut.Id}", "WayProcess");
                            if (areaOut.Id == 0)
                            {
                                way.Remark = LocalizationHelper.GetString("BaoCunNeiChangChuChangJiLiShiBai");
                                way.CarStatus = WayCarStatus.Error_SaveRecord;
                                isConfirmCar = true;
                                Log.LogInfo("[CarGoOut] !!! 场内出场记录保存失败，需要转人工处理", "WayProcess");
                            }
                            else if (way.FromToAreaFlag == 1)
                            {
                                Log.LogInfo($"[CarGoOut] >>>>> 直出到场出，执行outMananger.Add...", "WayProcess");
                                carOut = outMananger.Add(carOut);
                                forceSave = true;
                                Log.LogInfo($"[CarGoOut] 直出到场出记录添加结果: carOut.Id={carOut.Id}", "WayProcess");
                            }
                        }
                        if (!isConfirmCar)
                        {
                            way.Remark = LocalizationHelper.GetString("YiLuShunFeng");
                            way.CarStatus = WayCarStatus.GoodTrip;
                            Log.LogInfo($"[CarGoOut] >>>>> 出库成功，设置CarStatus=GoodTrip", "WayProcess");
                            // The in-record is closed only after a park out record was added, so a
                            // plain inner-area exit leaves the car inside the park.
                            if (forceSave)
                            {
                                Log.LogInfo($"[CarGoOut] >>>>> 执行删除入场记录: inManager.Delete(carIn.Id={carIn.Id})", "WayProcess");
                                CloseParkingInRecord(carIn);
                                Log.LogInfo("[CarGoOut] 删除入场/场内记录完成", "WayProcess");
                            }
                        }
                    }
                }
                // Confirmation always wins over an open gate.
                way.IsCsConfirm = isConfirmCar == true ? 1 : 0;
                if (isConfirmCar)
                {
                    roadgate = false;
                }
                Log.LogInfo($"[CarGoOut] 最终判断: IsConfirmCar={isConfirmCar}, roadgate={roadgate}", "WayProcess");
                if (roadgate)
                {
                    way.LastCarNo = way.CarNo;
                    way.LastCarTime = way.InTime;
                    Log.LogInfo($"[CarGoOut] >>>>> 放行车辆，更新LastCarNo={way.LastCarNo}, LastCarTime={way.LastCarTime}", "WayProcess");
                }
                else
                {
                    // A car that is not let out leaves a warn record with the fee without arrears,
                    // unless the order already has one. The lane's order id is tried first, then
                    // the in-record's.
                    var arrearOrderId = way?.OrderId ?? carIn?.OrderId;
                    var arrears = !string.IsNullOrEmpty(arrearOrderId) ? warnManager.GetByOrderId(arrearOrderId) : null;
                    if (arrears != null && arrears.Count > 0)
                    {
                        Log.LogInfo($"[CarGoOut] 同订单已有异常记录 count={arrears.Count}, orderId={arrearOrderId}，跳过重复 warnManager.Add", "WayProcess");
                    }
                    else
                    {
                        Log.LogInfo($"[CarGoOut] >>>>> 保存异常车辆记录: warnManager.Add", "WayProcess");
                        var ret = warnManager.Add(way, carIn, prmWaitPay);
                        Log.LogInfo($"[CarGoOut] 异常记录保存结果: ret={ret}", "WayProcess");
                    }
                }
            }
            catch (Exception er)
            {
                Log.LogInfo($"[CarGoOut] !!! 异常发生: {er.Message}", "WayProcess");
                result.Status = false;
                result.Code = WayCarStatus.SystemError;
                result.Message = er.Message;
            }
            // The special-car message is set even after an exception.
            if (way?.SpecialCar == 1)
                result.Message = "特殊车辆";
            Log.LogInfo($"[CarGoOut] ========== 出库处理完成，返回result: Status={result.Status}, Code={result.Code}, Message={result.Message}", "WayProcess");
            return result;
        }

        private void CloseParkingInRecord(ParkingInRecord carIn)
        {
            // A null record, or one with no Id, does nothing.
            if (carIn == null || carIn.Id <= 0)
                return;
            // Re-reads the record and deletes it as an entity. If that fails, it deletes by id. It
            // then removes the plate's area records and clears the order's warn records.
            var inRecord = inManager.GetById(carIn.Id) ?? carIn;
            bool retDelete = inRecord.Id > 0 ? inManager.Delete(inRecord) : false;
            if (!retDelete)
                retDelete = inManager.Delete(carIn.Id);
            Log.LogInfo($"[CloseParkingInRecord] 删除入场记录 Id={carIn.Id}, ret={retDelete}", "WayProcess");
            DealAreaRecord(carIn.AreaId, carIn.CarNo);
            if (!string.IsNullOrWhiteSpace(carIn.OrderId))
                warnManager.Clear(carIn.OrderId);
        }

        /// <summary>
        /// 使用 LETGO 出场时，按通道已绑定入场记录匹配，避免仅凭车牌误选历史入场单
        /// 而出现已带出异常/图片，却因错误入场 Id 导致出场立即关闸
        /// </summary>
        private ParkingInRecord ResolveInRecordForManualOut(ParkWay parkWay)
        {
            // Looks up in this order: the lane's bound CarInId, then its OrderId, then the trimmed
            // plate. The first record with a positive Id wins, and null means none was found.
            if (parkWay == null)
                return null;
            if (parkWay.CarInId > 0)
            {
                var byId = inManager.GetById(parkWay.CarInId);
                if (byId != null && byId.Id > 0)
                    return byId;
            }
            if (!string.IsNullOrWhiteSpace(parkWay.OrderId))
            {
                var byOrder = inManager.GetByOrderId(parkWay.OrderId);
                if (byOrder != null && byOrder.Id > 0)
                    return byOrder;
            }
            if (!string.IsNullOrWhiteSpace(parkWay.CarNo))
            {
                var plate = parkWay.CarNo.Trim();
                var byPlate = inManager.GetByCarNo(plate);
                if (byPlate != null && byPlate.Id > 0)
                    return byPlate;
            }
            return null;
        }

        private void DealAreaRecord(int areaId, string carNo)
        {
            Log.LogInfo($"[DealAreaRecord] >>>>> 进入删除场内记录方法, areaId={areaId}, carNo={carNo}", "WayProcess");
            // An empty plate does nothing, because records are matched by plate.
            if (string.IsNullOrWhiteSpace(carNo))
            {
                Log.LogInfo("[DealAreaRecord] 车牌为空，无需处理场内记录", "WayProcess");
                return;
            }

            // Every area record for the plate is deleted, whatever its area; areaId is only
            // written to the log.
            var parkAreaRecordList = parkingAreaRecordManager.GetByCarNo(carNo);
            Log.LogInfo($"[DealAreaRecord] 查询场内记录: parkAreaRecordList={(parkAreaRecordList != null ? "Count=" + parkAreaRecordList.Count : "null")}", "WayProcess");
            if (parkAreaRecordList != null && parkAreaRecordList.Count > 0)
            {
                foreach (var d in parkAreaRecordList)
                {
                    Log.LogInfo($"[DealAreaRecord] >>>>> 执行删除场内记录: Delete(id={d.Id})", "WayProcess");
                    parkingAreaRecordManager.Delete(d.Id);
                }
                Log.LogInfo("[DealAreaRecord] 场内记录删除完成", "WayProcess");
            }
            else
            {
                Log.LogInfo("[DealAreaRecord] 未找到场内记录，无需删除", "WayProcess");
            }
        }

        #endregion




        #region LetGo


        /// <summary>
        /// Operator release on the given lane object, not on the way property. An empty plate is
        /// refused with code None. releaseType selects the settlement: 2 or 3 cash, 1 fee recorded
        /// as arrears, 4 payment terminal, anything else remark only. The lane is saved at the end.
        /// </summary>
        public DeviceResponse LetGo(ParkWay way, string carNo, TranTypeEnum tranType, int releaseType, decimal cashAmount, string releasRemark)
        {
            DeviceResponse result = new DeviceResponse();
            try
            {
                result.CarNo = carNo;

                if (string.IsNullOrWhiteSpace(way.CarNo))
                {
                    result.Status = false;
                    result.Message = LocalizationHelper.GetString("CdsMyCyFx");
                    result.Code = WayCarStatus.None;
                    return result;
                }

                // Releases need an order id, so one is made from the lane id when the lane has
                // none.
                if (string.IsNullOrWhiteSpace(way.OrderId))
                {
                    way.OrderId = RecordHelper.GetOrderId(way.Id);
                }

                // A LongRange release is logged as a remote gate opening; any other type is logged
                // as an operator release with its remark.
                if (tranType == TranTypeEnum.LongRange)
                {
                    CarArrivalHandling.WriteLog(way, LocalizationHelper.GetString("YaoKongKaiZa"));
                }
                else
                {
                    CarArrivalHandling.WriteLog(way, LocalizationHelper.GetString("KeFuFangXing") + releasRemark);
                }
                var setting = settingManager.GetData();
                // Operator entry: the entry time becomes now, and the new record is filled from
                // the lane.
                if (way.WayType == 0)
                {
                    var carIn = new ParkingInRecord();
                    decimal WaitPay = 0;
                    way.InTime = DateExtensions.NowStamp;
                    way.Remark = "";

                    CarArrivalHandling.UpdateParkingIn(carIn, way);
                    // Fees are worked out only on a paying lane. WaitPay stays 0 otherwise, which
                    // turns the cash and arrears cases below into no-ops.
                    if (way.IsPaid == 1 && !way.Remark.Contains(LocalizationHelper.GetString("PaySccess-Welcom")))
                    {
                        var arrear = new CalculateFee(carIn, way.Id);
                        carIn.AmountMoney = arrear.AmountParking;
                        carIn.DiscountMoney = arrear.AmountDiscount;
                        WaitPay = arrear.AmountWaitPay;
                        SetWayMoney(way, arrear);
                    }
                    carIn.InType = tranType;
                    carIn.UpdateUser = way.Watcher;
                    carIn.InOperatorId = way.Watcher;
                    carIn.UpdateDate = DateExtensions.NowStamp;

                    // A car already inside, at an outer lane, is handed to ProcessCarInAbnormal
                    // under UnsaveInAbnormal, and its new record notes the forced entry.
                    var parkIn = inManager.GetByCarNo(carIn.CarNo);
                    if (parkIn != null && way.AreaId == 0)
                    {
                        carIn.Remark = LocalizationHelper.GetString("Qcmycc-Fxrc");
                        CarArrivalHandling.ProcessCarInAbnormal(way, parkIn, setting.UnsaveInAbnormal);
                    }
                    switch (releaseType)
                    {
                        case 2:
                        case 3:
                            // The cash split uses the record's plate, or the lane's plate if that
                            // is empty. A blank plate counts as no arrears.
                            string arrearCarNo = string.IsNullOrWhiteSpace(carIn.CarNo) ? way.CarNo : carIn.CarNo;
                            decimal arrearMoney = string.IsNullOrWhiteSpace(arrearCarNo) ? 0 : arrearsManager.GetMoneyByCar(arrearCarNo);
                            decimal paidNow, carryOver;
                            // SplitPaidAmount splits the cash between the current fee (paidNow)
                            // and earlier arrears (carryOver). The record then keeps only paidNow
                            // as paid.
                            ParkingOrder.SplitPaidAmount(WaitPay, arrearMoney, cashAmount, out paidNow, out carryOver);
                            WaitPay = paidNow;
                            if (WaitPay > 0 || carryOver > 0)
                            {
                                // The settled total is the cash given, or paidNow + carryOver when
                                // no cash amount was passed.
                                ParkingOrder.SettleCombinedPayment(arrearCarNo, carIn.OrderId, paidNow, arrearMoney, cashAmount > 0 ? cashAmount : paidNow + carryOver, PayTypeEnum.Cash, way.Watcher, "", null);
                                carIn.PaidMoney = WaitPay;
                                way.Paid = carIn.PaidMoney;
                                carIn.Remark = carIn.Remark + LocalizationHelper.GetString("ShouQuXianJin") + (paidNow + carryOver).ToString("G29");
                                if (carryOver > 0)
                                {
                                    carIn.Remark = carIn.Remark + "," + LocalizationHelper.GetString("ShouQuQianFei") + carryOver.ToString("G29");
                                }
                            }
                            else
                            {
                                // With nothing to collect, the operator's remark is appended,
                                // comma-separated from any existing remark.
                                if (carIn.Remark.Trim() != "")
                                {
                                    carIn.Remark += ",";
                                }
                                carIn.Remark += releasRemark;
                            }
                            break;
                        case 1:
                            // The unpaid entry fee is saved as arrears against the new record, and
                            // the car still enters.
                            if (WaitPay > 0)
                            {
                                carIn.Remark += LocalizationHelper.GetString("QianFeiRuChang");
                                ParkingOrder.SaveParkingArrears(carIn, WaitPay, false);
                            }
                            break;
                        case 4:
                            // Terminal payment: the lane shows the fee plus the plate's arrears as
                            // due, and the record notes the terminal transaction id. The entry is
                            // still written and marked Welcome.
                            if (WaitPay > 0)
                            {
                                if (string.IsNullOrWhiteSpace(carIn.OrderId))
                                    carIn.OrderId = RecordHelper.GetOrderId(way.Id);
                                way.OrderId = carIn.OrderId;
                                string arrCarNo = string.IsNullOrWhiteSpace(carIn.CarNo) ? way.CarNo : carIn.CarNo;
                                decimal arrEx = string.IsNullOrWhiteSpace(arrCarNo) ? 0 : arrearsManager.GetMoneyByCar(arrCarNo);
                                way.WaitPay = WaitPay + arrEx;
                                way.ArrearsMoney = arrEx;
                                carIn.Remark = carIn.Remark + "POS机收费中，交易ID:" + carIn.OrderId;
                            }
                            break;
                        default:
                            // Other release types only add the operator's remark.
                            carIn.Remark += releasRemark;
                            break;
                    }
                    // Outer lanes add the new in-record. Inner lanes add it only when the car has
                    // no outer record; otherwise they align the outer record's card. Either way,
                    // an area entry record is then added under the outer order.
                    if (!way.Remark.Contains(LocalizationHelper.GetString("PaySccess-Welcom")))
                    {
                        if (way.AreaId == 0)
                        {
                            carIn = inManager.Add(carIn);
                        }
                        else
                        {
                            if (parkIn == null)
                            {
                                carIn = inManager.Add(carIn);
                            }
                            else
                            {
                                if (parkIn.CardNo != carIn.CardNo)
                                {
                                    parkIn.CardNo = carIn.CardNo;
                                    inManager.Update(parkIn);
                                }
                            }
                            var areaOrderId = parkIn != null ? parkIn.OrderId : carIn.OrderId;
                            var areaIn = CarArrivalHandling.UpdateParkingAreaIn(carIn, areaOrderId);
                            areaIn = parkingAreaRecordManager.Add(areaIn);
                            carIn.OrderId = areaOrderId;
                        }
                    }
                    // An operator entry always ends as Welcome and becomes the lane's last passed
                    // car.
                    way.LastCarNo = carIn.CarNo;
                    way.LastCarTime = carIn.InTime;
                    way.Remark = carIn.Remark;
                    way.CarInId = carIn.Id;
                    way.CarStatus = WayCarStatus.Welcome;
                    // With self entry enabled, CameraIO is reset to 0 after a release.
                    if (setting.IsSelfEntry > 0)
                        way.CameraIO = 0;
                    CarArrivalHandling.WriteLog(way, LocalizationHelper.GetString("KeFuFangXing") + way.Remark);
                }
                else
                {
                    ParkingOutRecord carOut = new ParkingOutRecord();
                    way.Remark = "";
                    // The in-record is found from the lane's bound record id first, so a release
                    // does not pick an older stay by plate alone.
                    var carIn = ResolveInRecordForManualOut(way);
                    if (carIn != null && carIn.Id > 0)
                    {
                        way.OrderId = carIn.OrderId;
                        way.CarInId = carIn.Id;
                    }
                    CarArrivalHandling.UpdateParkingOut(carOut, carIn, way, CarPayEnum.Normal);
                    // Operator exits are recorded as Manual whatever tranType was passed.
                    carOut.OutType = TranTypeEnum.Manual;
                    carOut.UpdateDate = DateExtensions.NowStamp;
                    carOut.UpdateUser = way.Watcher;
                    carOut.OutOperatorId = way.Watcher;

                    decimal WaitPay = 0;

                    // Fees are worked out when the lane charges or the release is a terminal
                    // payment, and only when an in-record was found. Otherwise WaitPay stays 0.
                    if (carIn != null)
                    {
                        if (way.IsPaid == 1 || releaseType == 4)
                        {
                            var arrear = new CalculateFee(carIn, way.Id);
                            carOut.AmountMoney = arrear.AmountParking;
                            carOut.DiscountMoney = arrear.AmountDiscount;
                            carOut.PaidMoney = arrear.AmountPaid;
                            SetWayMoney(way, arrear);
                            WaitPay = arrear.AmountWaitPay;
                            // releaseType 0 with money due marks the out record as an arrears
                            // charge.
                            if (releaseType == 0 && WaitPay > 0)
                            {
                                carOut.ChargeType = CarPayEnum.Arrearage;
                            }
                            // A stored CalculateOutTime replaces the out time on the record.
                            if (carIn.CalculateOutTime != 0)
                            {
                                carOut.OutTime = carIn.CalculateOutTime;
                            }
                        }
                    }
                    switch (releaseType)
                    {
                        case 2:
                        case 3:
                            // Arrears are looked up by the first non-null plate of in-record, out
                            // record and lane; a blank plate counts as none.
                            string arrearCarNo = carIn?.CarNo ?? carOut.CarNo ?? way.CarNo ?? "";
                            way.ArrearsMoney = string.IsNullOrWhiteSpace(arrearCarNo) ? 0 : arrearsManager.GetMoneyByCar(arrearCarNo);
                            decimal paidNow, carryOver;
                            ParkingOrder.SplitPaidAmount(WaitPay, way.ArrearsMoney, cashAmount, out paidNow, out carryOver);
                            WaitPay = paidNow;
                            // The settled amount is the cash given when positive, otherwise the
                            // fee plus arrears taken. For example, cashAmount 0 with paidNow 8 and
                            // carryOver 2 settles 10.
                            decimal settleAmount = cashAmount > 0 ? cashAmount : paidNow + carryOver;
                            if (paidNow > 0 || carryOver > 0)
                            {
                                ParkingOrder.SettleCombinedPayment(arrearCarNo, carOut.OrderId, paidNow, way.ArrearsMoney, settleAmount, PayTypeEnum.Cash, way.Watcher, "", null);
                                // Cash toward the fee is added to what the record already had as
                                // paid, and the lane shows the new total.
                                if (paidNow > 0)
                                {
                                    carOut.Remark = LocalizationHelper.GetString("XianJinShouQuTingCheFei") + paidNow.ToString("G29");
                                    carOut.PaidMoney += paidNow;
                                    way.Paid = carOut.PaidMoney;
                                }
                                if (carryOver > 0)
                                {
                                    if (!string.IsNullOrWhiteSpace(carOut.Remark))
                                    {
                                        carOut.Remark += ",";
                                    }
                                    carOut.Remark = carOut.Remark + LocalizationHelper.GetString("ShouQuQianFei") + carryOver.ToString("G29");
                                }
                            }
                            break;
                        case 1:
                            // Money still due is saved as arrears on the out record, and the car
                            // leaves.
                            if (WaitPay > 0)
                            {
                                carOut.Remark = LocalizationHelper.GetString("JianFeiChuChang");
                                ParkingOrder.SaveParkingArrears(carOut, WaitPay);
                            }
                            break;
                        case 4:
                            // Terminal payment leaves the car waiting: the lane shows fee plus
                            // arrears as due, no out record is written and the status is left
                            // unchanged. Arrears are queried by plate only when none were found
                            // yet.
                            if (string.IsNullOrWhiteSpace(carOut.OrderId))
                            {
                                carOut.OrderId = RecordHelper.GetOrderId(way.Id);
                            }
                            way.OrderId = carOut.OrderId;
                            if (way.ArrearsMoney <= 0 && !string.IsNullOrWhiteSpace(carOut.CarNo))
                            {
                                way.ArrearsMoney = arrearsManager.GetMoneyByCar(carOut.CarNo);
                            }
                            // For example, fee 20 and arrears 5 show 25 as due at the terminal.
                            way.WaitPay = WaitPay + way.ArrearsMoney;
                            carOut.Remark = "POS机收费中，交易ID:" + carOut.OrderId + "，金额:" + CurrencyHelper.FormatAmount(way.WaitPay);
                            break;
                        default:
                            // Other release types keep only the operator's remark on the out
                            // record.
                            carOut.Remark = releasRemark;
                            break;
                    }
                    // Every non-terminal release writes the exit. Outer lanes add the out record
                    // and close the in-record. Inner lanes add an area out record, and they add
                    // the park out record and close the in-record only when FromToAreaFlag is 1.
                    if (releaseType != 4)
                    {
                        if (way.AreaId == 0)
                        {
                            carOut = outMananger.Add(carOut);
                            CloseParkingInRecord(carIn);
                        }
                        else
                        {
                            var areaOut = CarArrivalHandling.UpdateParkingAreaOut(carOut);
                            areaOut = parkingAreaRecordManager.Add(areaOut);
                            if (way.FromToAreaFlag == 1)
                            {
                                carOut = outMananger.Add(carOut);
                                CloseParkingInRecord(carIn);
                            }
                        }
                    }
                    way.Remark = carOut.Remark;
                    way.LastCarNo = carOut.CarNo;
                    way.LastCarTime = carOut.OutTime;
                    if (releaseType != 4)
                    {
                        way.CarStatus = WayCarStatus.GoodTrip;
                    }
                    CarArrivalHandling.WriteLog(way, LocalizationHelper.GetString("KeFuFangXing") + way.Remark);
                }
                // Saves the lane that was passed in; the response code and message come from its
                // final status and remark.
                wayManager.Update(way);
                result.Status = true;
                result.Code = way.CarStatus;
                result.Message = way.Remark;
            }
            catch (Exception ec)
            {
                result.Status = false;
                result.Code = WayCarStatus.SystemError;
                result.Message = ec.Message;
            }
            return result;
        }

        #endregion


    }
}
