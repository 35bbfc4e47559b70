/*
 * Static helpers for one arrival at a lane. The first step is card resolution: GetCarCardType
 * chooses between GetCarCardNo_In and GetCarCardNo_Out from the lane type and whether the plate
 * already has an in-lot record. The blocking checks come next, and each returns an empty string or
 * false to let the car through. Nothing is cached: every call creates fresh manager instances and
 * reads current rows, and several checks also write to the database (Update, Add, Delete) as a
 * side effect. The passed ParkWay is the shared state. MatchCarNo can rewrite its CarNo, CarTypeId
 * and ChangedCarNo, and the record builders copy those fields later, so matching must run before
 * any record is built.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Model;
using CarParking.Service.Helper;
using CarParking.Service.Manager;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;


namespace CarParking.Service.Way
{
    /// <summary>
    /// Holds no instance state, so every method can be called on its own. Callers carry state
    /// between steps through the ParkWay, ParkingInRecord and CardType objects they pass in.
    /// </summary>
    public class CarArrivalHandling
    {
        #region 工具方法
        /// <summary>
        /// Clamps the difference at zero. For example, EqualToZero(8, 5) gives 3 and EqualToZero(5,
        /// 8) gives 0.
        /// </summary>
        public static decimal EqualToZero(decimal number1, decimal number2)
        {
            decimal num = number1 - number2;
            if (num < 0) num = 0;
            return num;
        }

        /// <summary>
        /// Applies the same clamp to ints, which CheckParkingFull uses for free-lot counts. With
        /// TotalCars 200 and UsedLots 203, it returns 0 rather than -3. In C#'s default unchecked
        /// context, a subtraction that overflows wraps before the clamp is applied.
        /// </summary>
        public static int EqualToZero(int number1, int number2)
        {
            int num = number1 - number2;
            if (num < 0) num = 0;
            return num;
        }
        #endregion

        #region 判断是否是有效卡

        /// <summary>
        /// Picks which card-resolution path applies. A WayType 0 lane always uses the entry logic.
        /// Any other lane first looks for the plate's in-lot record: a manually changed record
        /// keeps its stored card, an unchanged one goes through the exit logic with that record,
        /// and a missing one falls back to the entry logic.
        /// </summary>
        public static CardTypeResult GetCarCardType(ParkWay way, String carNo, int carColor, int carType)
        {
            // Starts from cardId 0 and noPass false. The manual-change branch below only sets
            // cardId, so noPass stays false there.
            CardTypeResult cardTypeResult = new CardTypeResult();
            cardTypeResult.noPass = false;
            cardTypeResult.cardId = 0;
            if (way.WayType == 0)
            {
                //在场里进行操作
                cardTypeResult = GetCarCardNo_In(way, carNo, carColor, carType);
            }
            else
            {
                // Looks the plate up among cars currently recorded inside. A null result means the
                // car left no in-record, so the exit lane resolves the card as if the car were
                // arriving.
                ParkingInRecord carIn = new ParkingInRecordManager().GetByCarNo(carNo);
                if (carIn != null)
                {
                    // A nonzero IncpChanged marks an in-record whose plate or type was corrected.
                    // Its CardNo is returned unchanged, so the vehicle registry and validity dates
                    // are not consulted.
                    if (carIn.IncpChanged != 0)
                    {
                        cardTypeResult.cardId = carIn.CardNo;
                        WriteLog(way, LocalizationHelper.GetString("ShouDongXiuGaiGuoRuChangDeCheLeiXing")); //手动修改过入场的车类型
                    }
                    else
                    {
                        // The in-record is passed on because the exit logic may read it and write
                        // CardChangeTime, CardNo and OriginCardNo back to it.
                        cardTypeResult = GetCarCardNo_Out(way, carNo, carColor, carType, carIn);
                    }
                }
                else
                {
                    cardTypeResult = GetCarCardNo_In(way, carNo, carColor, carType);
                }
            }
            return cardTypeResult;
        }
        #endregion

        #region 阻挡车辆
        /// <summary>
        /// 区间停车超时，禁止通行
        /// </summary>
        /// <param name="carCard"></param>
        /// <param name="wayId"></param>
        /// <param name="carIn"></param>
        /// <returns></returns>
        public static string CheckParkingSection(CardType carCard, int wayId, ParkingInRecord carIn)
        {
            // An empty string means the car may pass. Any other value is the localized refusal
            // text shown for the lane.
            string Message = "";
            // A car with no card, no in-record or an unsaved in-record (Id 0 or below) is never
            // blocked by section rules.
            if (carCard == null || carIn == null || carIn.Id <= 0)
            {
                return Message;
            }
            // A card without a fee rule (FeeRuleId 0) skips the section check entirely.
            if (carCard.FeeRuleId > 0)
            {
                FeeRule rule = new FeeRuleManager().GetById(carCard.FeeRuleId);
                if (rule == null)
                {
                    // A card pointing at a deleted fee rule is refused here rather than passed.
                    return LocalizationHelper.GetString("ShouFeiGuiZeBuCunZai");
                }
                if (rule.FeeRuleType == FeeRuleTypeEnum.Section)
                {
                    // Only sections whose OutWay is this lane matter. The break at the end of the
                    // matching branch means only the first matching section is checked, even if
                    // several share this exit.
                    foreach (FeeRuleSection item in new FeeRuleSectionManager().GetByRuleId(rule.Id))
                    {
                        if (item.OutWay == wayId)
                        {
                            // A matching section with any nonzero OvertimeType ends the scan with
                            // no message, so the car passes.
                            if (item.OvertimeType != 0)
                            {
                                break;
                            }
                            // Area records are fetched by the in-record's OrderId, so only
                            // transits of this parking visit count.
                            List<ParkingAreaRecord> areaRecords = new ParkingAreaRecordManager().GetByOrderId(carIn.OrderId);
                            // Keeps only transits at least ParkingTime minutes old. With
                            // ParkingTime 30 at 10:45, a transit at 10:00 qualifies and one at
                            // 10:20 does not. A qualifying transit through the section's InWay
                            // then triggers the overtime message.
                            foreach (ParkingAreaRecord par in areaRecords.Where(o => o.TranTime.FromUnixTimeStamp() <= DateTime.Now.AddMinutes(-item.ParkingTime)))
                            {
                                if (par.WayId == item.InWay)
                                {
                                    if (par.TranTime.FromUnixTimeStamp().AddMinutes(item.ParkingTime) < DateTime.Now)
                                    {
                                        Message = LocalizationHelper.GetString("QuJianChaoShi-JingZhiTongXing");
                                        break;
                                    }
                                }
                            }
                            // Stops after the first section that matches this exit, whether or not
                            // an overtime was found.
                            break;
                        }
                    }
                }
            }
            return Message;
        }

        /// <summary>
        /// 空余车位不足，不能进入停车场
        /// </summary>
        /// <param name="parkSet"></param>
        /// <param name="carCard"></param>
        /// <param name="carNo"></param>
        /// <param name="way"></param>
        /// <returns></returns>
        public static string CheckParkingFull(ParkSetting parkSet, CardType carCard, String carNo, ParkWay way)
        {
            // Only entry lanes (WayType 0) are checked. Any other lane returns an empty string.
            string Message = "";
            if (way.WayType == 0)
            {
                //临时车是否优先
                bool HasBlock = false;
                int usedLots = 0;
                // ParkingFull 1 applies the full-lot rule to every card, and 2 applies it only to
                // temporary cards. Any other value skips the first stage.
                if (parkSet.ParkingFull == 1)
                {
                    HasBlock = true;
                }
                else if (parkSet.ParkingFull == 2)
                {
                    if (carCard.Cardtype == CardTypeEnum.Temp)
                    {
                        HasBlock = true;
                    }
                }
                //停车场己进入车辆数过零
                if (HasBlock)
                {
                    // Blocks once free lots reach zero. For example, TotalCars 300 with UsedLots
                    // 300 or more gives 0 free.
                    if (EqualToZero(parkSet.TotalCars, parkSet.UsedLots) <= 0)
                    {
                        Message = LocalizationHelper.GetString("CheWeiYiMang-JingZhiTongXing"); //车位已满,禁止通行
                    }
                }
                // The upper-limit stage runs only if the full-lot stage did not already refuse the
                // car.
                if (Message == "")
                {
                    // CarUpperLimitProcess 0 disables the second stage. Values 1 to 3 choose how a
                    // car is blocked once the count reaches CarUpperLimit.
                    if (parkSet.CarUpperLimitProcess > 0)//停车场己进入车辆数满上限数后处理
                    {
                        HasBlock = false;
                        // Mode 3 compares only the temporary-car count (UsedLots_TempCar) with the
                        // limit. Modes 1 and 2 use the overall UsedLots.
                        if (parkSet.CarUpperLimitProcess == 3)
                        {
                            usedLots = parkSet.UsedLots_TempCar;
                        }
                        else
                        {
                            if (usedLots == 0)
                            {
                                usedLots = parkSet.UsedLots;
                            }
                        }
                        // The limit is inclusive: with CarUpperLimit 250, a count of 250 already
                        // triggers the rule.
                        if (usedLots >= parkSet.CarUpperLimit)
                        {
                            //第1种
                            if (parkSet.CarUpperLimitProcess == 1 || parkSet.CarUpperLimitProcess == 3)
                            {
                                //临时车禁止进入
                                if (carCard.Cardtype == CardTypeEnum.Temp)
                                {
                                    HasBlock = true;
                                }
                            }
                            //第2种
                            else if (parkSet.CarUpperLimitProcess == 2)
                            {
                                // Mode 2 refuses plates shorter than eight characters, whatever
                                // their card type. Plates of eight or more characters are let in.
                                if (carNo.Length < 8)
                                {
                                    HasBlock = true;
                                }
                            }
                            if (HasBlock)
                            {
                                Message = LocalizationHelper.GetString("CheWeiYiMang-JingZhiTongXing");
                            }
                        }
                    }
                }
            }
            return Message;
        }

        /// <summary>
        /// Checks the inner area this entry lane feeds (AreaId above 0). Lanes with no area, and
        /// non-entry lanes, always get an empty string.
        /// </summary>
        public static string CheckParkingFullArea(ParkWay way, CardType carCard)
        {
            string Message = "";
            if (way.WayType == 0 && way.AreaId > 0)
            {
                ParkArea pa = new ParkAreaManager().GetById(way.AreaId);
                // An area id that returns no row, or a row with Id 0, is treated as unrestricted.
                if (pa != null && pa.Id > 0)
                {
                    // LotUpperLimit 3 turns the area into a one-way passage managed by direction.
                    // Modes 1 and 2 count occupancy instead.
                    if (pa.LotUpperLimit != 3)
                    {
                        // The area counts as full when UsedCars has reached TotalCars. Mode 1 then
                        // refuses everyone, and mode 2 refuses only temporary cards.
                        if (pa.TotalCars <= pa.UsedCars)
                        {
                            if (pa.LotUpperLimit == 1)
                            {
                                Message = LocalizationHelper.GetString("NeiChangCheWeiYiMang-JingZhiTongXing");   //内场车位已满,禁止通行
                            }
                            else if (pa.LotUpperLimit == 2 && carCard.Cardtype == CardTypeEnum.Temp)
                            {
                                Message = LocalizationHelper.GetString("NeiChangCheWeiYiMang-LinShiCheJingZhiTongXing"); //内场车位已满,临时车禁止通行
                            }
                        }
                    }
                    else
                    {
                        //单向道(等待)
                        List<ParkingAreaRecord> parkAreas = new ParkingAreaRecordManager().GetDatasByArea(way.AreaId);
                        // With records present for the area, the first returned record's WayId
                        // decides direction. A car arriving at a different lane must wait until
                        // that side has cleared.
                        if (parkAreas.Count > 0)
                        {
                            if (parkAreas[0].WayId != way.Id)
                            {
                                Message = LocalizationHelper.GetString("DanXingDao-DengDaiDuiMianCheTongGuo");
                            }
                        }
                    }
                }
            }
            return Message;
        }

        /// <summary>
        /// Handles an exit lane when the lot runs in ParkingFull mode 1 and at least one lot is
        /// free. It returns the first entry lane that currently holds a plate, so a queued car can
        /// be admitted. In every other case it returns a new, empty ParkWay, which callers can tell
        /// apart by its default Id.
        /// </summary>
        public static ParkWay ParkingFullLetCarEnter(int parkID, int wayType, ParkWay outWay)
        {

            ParkWay way = new ParkWay();
            ParkSettingModel sm = new ParkSettingManager().GetData();
            if (wayType == 1)
            {
                if (sm.ParkingFull == 1)
                {
                    if (Formatter.CanNotLessZero(sm.TotalCars, sm.UsedLots) > 0)
                    {
                        // The lane list comes back in the manager's order, and that order decides
                        // which waiting entry lane wins.
                        List<ParkWay> waylist = new ParkWayManager().GetData();
                        foreach (ParkWay w in waylist)
                        {
                            if (w.WayType == 0 && !string.IsNullOrWhiteSpace(w.CarNo))
                            {
                                way = w;
                                break;
                            }
                        }
                    }
                }
            }
            return way;
        }



        #endregion

        #region 识别车牌不一致处理


        /// <summary>
        /// 匹配寻找车牌，当车牌相似度符合要求，将自动纠正
        /// </summary>
        /// <param name="way"></param>
        /// <param name="AutoMatch"></param>
        /// <param name="NewCarNo"></param>
        /// <returns></returns>
        public static ParkingInRecord MatchCarNo(ParkWay way, int AutoMatch, String NewCarNo)
        {
            // The method never returns null. On no match or an exception, callers get a new
            // ParkingInRecord whose Id is 0.
            ParkingInRecord TempCarIn = new ParkingInRecord();
            try
            {
                ParkingInRecordManager rm = new ParkingInRecordManager();
                // An explicitly supplied plate is looked up as-is, with no fuzzy correction and no
                // change to the lane.
                if (NewCarNo != "")
                {
                    TempCarIn = rm.GetByCarNo(NewCarNo);
                }
                else
                {
                    TempCarIn = rm.GetByCarNo(way.CarNo);
                    // Fuzzy matching runs only when the exact plate has no in-record, AutoMatch is
                    // 1, and the lane plate lacks the localized marker under key "Lin".
                    if (TempCarIn == null && AutoMatch == 1 && !way.CarNo.Contains(LocalizationHelper.GetString("Lin"))) //"临"
                    {
                        TempCarIn = rm.GetMatchParkingByCarNo(way.CarNo, way.CarNoColor, way.CarNoType);
                        // A match only counts when it has a saved Id. A match with Id 0 leaves the
                        // lane untouched.
                        if (TempCarIn != null && TempCarIn.Id > 0)
                        {
                            bool isProcess = true;
                            CardTypeManager ctm = new CardTypeManager();
                            CardType card = ctm.GetById(TempCarIn.CardNo);
                            if (card != null)
                            {
                                // Handles a car that entered as temporary but is now read with a
                                // non-temporary card. The stored in-record is rewritten to the
                                // currently read plate, colour, type and card and saved. The lane
                                // keeps its own plate.
                                if (card.Cardtype == CardTypeEnum.Temp)
                                {
                                    CardType newCard = ctm.GetById(way.CarTypeId);
                                    if (newCard != null)
                                    {
                                        if (newCard.Cardtype != CardTypeEnum.Temp)
                                        {
                                            TempCarIn.CarColor = way.CarNoColor;
                                            TempCarIn.CarType = way.CarNoType;
                                            TempCarIn.CarNo = way.CarNo;
                                            TempCarIn.CardNo = way.CarTypeId;
                                            rm.Update(TempCarIn);
                                            isProcess = false;
                                        }
                                    }
                                }
                            }
                            // In every other match case the lane adopts the stored plate. Its card
                            // is then resolved again through GetCarCardType, and ChangedCarNo 1
                            // flags the correction for later record builders and CheckCarInExists.
                            if (isProcess)
                            {
                                way.CarNo = TempCarIn.CarNo;
                                // This runs the full card resolution again, which on an exit lane
                                // finds the matched in-record and can update it through
                                // GetCarCardNo_Out.
                                CardTypeResult cr = GetCarCardType(way, way.CarNo, way.CarNoColor, way.CarNoType);
                                way.CarTypeId = cr.cardId;
                                way.ChangedCarNo = 1;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception during matching is logged and swallowed. The caller then gets
                // whatever TempCarIn held, or an empty record.
                Log.Error("模糊匹配错误", exception);
            }
            if (TempCarIn == null) TempCarIn = new ParkingInRecord();
            return TempCarIn;
        }
        #endregion

        #region 进出场时间异常
        /// <summary>
        /// 无通道组下的入场记录
        /// </summary>
        /// <param name="carIn"></param>
        /// <param name="way"></param>
        /// <param name="carCard"></param>
        /// <param name="parkAbnormalSetting"></param>
        /// <returns></returns>

        public static bool NoParkingInRecord(ParkingInRecord carIn, ParkWay way, CardType carCard, int parkAbnormalSetting)
        {
            // A lane without a resolved card is given a synthetic blacklist card, so the card-type
            // test below has an object to read.
            if (way.CarTypeId == 0)
            {
                carCard = new CardType();
                carCard.Cardtype = CardTypeEnum.Black;
            }
            if (carCard == null)
            {
                return false;
            }
            bool isBlackCar = false;
            // Repair applies only to ordinary cars (SpecialCar 0) that have no in-record (Id 0)
            // and a resolved card.
            if (way.SpecialCar == 0 && carIn.Id == 0 && way.CarTypeId != 0)
            {
                // Monthly cards with neither a fee rule nor a holiday fee rule are exempt. Every
                // other card type, and monthly cards that carry fees, go through the missing-entry
                // handling.
                if (carCard.Cardtype != CardTypeEnum.Month || (carCard.FeeRuleId != 0 || carCard.FeeRuleHolidayId != 0))
                {
                    //无入场记录出场
                    if (parkAbnormalSetting == 0)
                    {
                        // Setting 0 makes the car blacklisted for this exit. It is the only path
                        // that returns true.
                        isBlackCar = true;
                    }
                    else
                    {
                        bool pass = false;
                        //尝试寻找最近的出场记录
                        if (parkAbnormalSetting == -2)
                        {
                            // Setting -2 tries to rebuild the missing entry from this plate's most
                            // recent exit record. If no exit record is found, the code falls
                            // through to the plain placeholder below.
                            ParkingOutRecord carOutLast = new ParkingOutRecordManager().GetByCarLast(way.CarNo);
                            if (carOutLast != null && carOutLast.Id > 0)
                            {
                                carIn.OrderId = way.OrderId;
                                // UpdateParkingIn is reused to copy the plate, lane, image, card
                                // and colour from the last exit. It stamps the current time, which
                                // the lines below replace.
                                UpdateParkingIn(carIn, carOutLast.InWayId, way.CarNo, carOutLast.InImg, carOutLast.CardNo, carOutLast.InCarColor, carOutLast.InCarType);

                                // If the last visit was paid, the rebuilt entry starts at the
                                // latest fee time. For example, an InTime of 1000 with fees at
                                // 1500 and 1800 gives 1800, so paid time is not charged twice.
                                if (carOutLast.PaidMoney > 0)
                                {
                                    List<ParkingFees> feelist = new ParkingFeesManager().GetByOrderId(carOutLast.OrderId);
                                    long finishTime = carOutLast.InTime;
                                    foreach (ParkingFees fees in feelist)
                                    {
                                        if (finishTime < fees.FeeTime) finishTime = fees.FeeTime;
                                    }
                                    carIn.InTime = finishTime;
                                }
                                else
                                {
                                    carIn.InTime = carOutLast.InTime;
                                }
                                carIn.UpdateDate = DateExtensions.ToUnixTimeStamp(DateTime.Now);
                                carIn.InOperatorId = carOutLast.InOperatorId;
                                carIn.UpdateUser = carOutLast.InOperatorId;
                                carIn.InType = carOutLast.InType;
                                carIn.Remark = LocalizationHelper.GetString("YzjycCcjlldRcxxJl");  //依据最近出场记录联动入场信息记录
                                // The saved record returned by Add replaces the local reference.
                                // The caller's own carIn object keeps the in-memory values, and
                                // only the local variable points at the saved row.
                                carIn = new ParkingInRecordManager().Add(carIn);
                                WriteLog(way, LocalizationHelper.GetString("Wrcjl-YzjycCcjlLdRcxxJlRcjl")); //无入场记录-依据最近出场记录联动入场信息记录入场记录
                            }
                            else
                            {
                                WriteLog(way, LocalizationHelper.GetString("Wrcjl-CbdZjycCcjl"));//无入场记录-查不到最近出场记录
                                pass = true;
                            }
                        }
                        // A positive setting, or -2 without a usable exit record, creates a manual
                        // placeholder entry for this lane's order.
                        if (parkAbnormalSetting > 0 | pass)
                        {
                            carIn.OrderId = way.OrderId;
                            // The placeholder has no entry lane (0), no image, and card number -1.
                            UpdateParkingIn(carIn, 0, way.CarNo, "", -1, way.CarNoColor, way.CarNoType);
                            // InTime 0 clears the current time stamped by UpdateParkingIn, so the
                            // placeholder carries no real entry time.
                            carIn.InTime = 0;
                            carIn.UpdateUser = way.Watcher;
                            carIn.InOperatorId = way.Watcher;
                            carIn.InType = TranTypeEnum.Manual;
                            carIn.CalculateOutTime = 0;
                            carIn = new ParkingInRecordManager().Add(carIn);
                            WriteLog(way, LocalizationHelper.GetString("Wrcjl-XtBlRcjl"));
                        }
                    }
                }
            }
            return isBlackCar;
        }

        /// <summary>
        /// 出场时间比入场时间小处理
        /// </summary>
        /// <param name="way"></param>
        /// <param name="preCarIn"></param>
        /// <param name="unSaveInAbnormal"></param>
        /// <returns></returns>
        public static void ProcessCarInAbnormal(ParkWay way, ParkingInRecord preCarIn, int unSaveInAbnormal)
        {
            // Handles a plate that arrives while it already has an in-record. The old record is
            // always deleted at the end. Before that, the method may log an abnormal entry, record
            // arrears, or both, depending on the payment state and unSaveInAbnormal.
            string AbnormalRemark = LocalizationHelper.GetString("RcsYycnJl-ScscRcjl"); //入场时录入车牌不一致，删除原入场记录
            string ProcessResult = AbnormalRemark;
            // Mode 0 logs an abnormal entry for the current arrival, using this lane's data.
            if (unSaveInAbnormal == 0)
            {
                ParkingOrder.SaveParkingAbnormal(way.Id, way.ChangedCarNo, AbnormalTypeEnum.NoOutRecord, preCarIn.InImg, preCarIn.InTime, way.CarNo, way.OrderId, way.Watcher, AbnormalRemark, way.CarTypeId, way.CarNoColor, way.CarNoType, TranTypeEnum.Auto);
            }
            // An old record that was already paid is logged as an abnormal entry under its own
            // lane, plate and operator. The arrears branch below is then skipped.
            if (preCarIn.PaidMoney > 0)
            {
                AbnormalRemark = LocalizationHelper.GetString("ClwccQyZfjl"); //车辆误触，产生异常记录
                ProcessResult += LocalizationHelper.GetString("Qyzfjl"); //，该入场记录有支付记录
                ParkingOrder.SaveParkingAbnormal(preCarIn.InWayId, way.ChangedCarNo, AbnormalTypeEnum.NoOutRecord, preCarIn.InImg, preCarIn.InTime, preCarIn.CarNo, preCarIn.OrderId, preCarIn.UpdateUser, AbnormalRemark, preCarIn.CardNo, preCarIn.CarColor, preCarIn.CarType, preCarIn.InType);
            }
            else
            {
                // Mode 2 tries to turn an unpaid old record into arrears before it is deleted.
                // Other modes only delete it.
                if (unSaveInAbnormal == 2)
                {
                    bool need = false;
                    // A stored AmountMoney above zero is saved as arrears as-is, and the order's
                    // warnings are cleared.
                    if (preCarIn.AmountMoney > 0)
                    {
                        ProcessResult = ProcessResult + LocalizationHelper.GetString("Ccsbwc-Sfwzf") + preCarIn.AmountMoney.ToString("N2") + "。";    //，出场时间异常未处理-收费未支付
                        ParkingOrder.SaveParkingArrears(preCarIn, preCarIn.AmountMoney, true);
                        ParkingWarnManager wm = new ParkingWarnManager();
                        wm.Clear(preCarIn.OrderId);
                    }
                    else
                    {
                        // With no stored amount, the order's warnings are used instead. The fee is
                        // recalculated from the old InTime to the first warning's CreateDate,
                        // using the lane of that warning.
                        List<ParkingWarn> w = new ParkingWarnManager().GetByOrderId(preCarIn.OrderId);
                        if (w.Count > 0)
                        {
                            decimal tatalDeduction = 0;
                            CalculateFee cal = new CalculateFee(w[0].WayId);
                            decimal amount = cal.GetPayAmount(preCarIn, preCarIn.CardNo, preCarIn.InTime.FromUnixTimeStamp(), w[0].CreateDate.FromUnixTimeStamp(), 0, false, out tatalDeduction, DateExtensions.DefaultDate);
                            // A positive recalculated fee becomes arrears. A zero fee is logged as
                            // an abnormal entry instead, through need.
                            if (amount > 0)
                            {
                                ProcessResult = ProcessResult + LocalizationHelper.GetString("Ccsbwc-Qf") + amount.ToString("N2") + "。";    //，出场时间异常未处理-欠费
                                ParkingOrder.SaveParkingArrears(preCarIn, amount, true);
                            }
                            else
                            {
                                AbnormalRemark = LocalizationHelper.GetString("Clwcc-Ccysb-Tcf0y");
                                ProcessResult += AbnormalRemark;
                                need = true;
                            }
                            ParkingWarnManager wm = new ParkingWarnManager();
                            wm.Clear(preCarIn.OrderId);
                        }
                        else
                        {
                            // With no warnings at all, there is nothing to charge, so only an
                            // abnormal entry is written.
                            AbnormalRemark = LocalizationHelper.GetString("Clwcc-Ccmysb"); //车辆误触，产生异常记录-出场没有识别到入场记录
                            ProcessResult += AbnormalRemark;
                            need = true;
                        }
                    }
                    if (need)
                    {
                        ParkingOrder.SaveParkingAbnormal(preCarIn.InWayId, way.ChangedCarNo, AbnormalTypeEnum.NoOutRecord, preCarIn.InImg, preCarIn.InTime, preCarIn.CarNo, preCarIn.OrderId, preCarIn.UpdateUser, AbnormalRemark, preCarIn.CardNo, preCarIn.CarColor, preCarIn.CarType, preCarIn.InType);
                    }


                }
            }
            // Deletion runs for every branch, so a caller always ends with no in-record for this
            // plate. A failed delete is logged, not rethrown.
            try
            {
                new ParkingInRecordManager().Delete(preCarIn.Id);
            }
            catch (Exception e)
            {
                CarArrivalHandling.WriteLog(LocalizationHelper.GetString("SelectCheckCarInExists"), LocalizationHelper.GetString("ScYzcndCwjl"), e);
            }
            // The log line appends the old order id, entry time, image and money fields, so the
            // deleted record can be traced afterwards.
            WriteLog(way, ProcessResult + preCarIn.OrderId + "," + preCarIn.InTime.ToString() + "," + preCarIn.InImg + "," + preCarIn.AmountMoney.ToString() + "," + preCarIn.PaidMoney.ToString());
        }
        #endregion

        #region 入场时间异常
        /// <summary>
        /// 判断入场车牌是否入场
        /// </summary>
        /// <param name="way"></param>
        /// <param name="UnSaveInAbnormal"></param>
        /// <param name="TempCarManager">临时车场内重进</param>
        /// <returns></returns>
        public static ParkingInRecord CheckCarInExists(ParkWay way, int UnSaveInAbnormal, int TempCarManager = 0)
        {
            // Plates containing the localized marker under key "Wu" skip the lookup and always get
            // an empty record.
            ParkingInRecord PreCarIn = new ParkingInRecord();
            if (!way.CarNo.Contains(LocalizationHelper.GetString("Wu"))) //"无"
            {
                PreCarIn = new ParkingInRecordManager().GetByCarNo(way.CarNo);
            }

            // GetByCarNo can return null. Only an existing record can start the abnormal-entry
            // handling.
            if (PreCarIn != null)
            {
                // Applies to lanes with no area, or to area lanes whose FromToAreaFlag is -1.
                // Other area lanes keep the existing record untouched.
                if (way.AreaId == 0 || (way.AreaId > 0 && way.FromToAreaFlag == -1))
                {
                    bool IsProcess = false;
                    // Mode 3 never removes the old record. A plate corrected by MatchCarNo
                    // (ChangedCarNo nonzero) is also left alone, because its record is the match
                    // itself.
                    if (UnSaveInAbnormal != 3 && way.ChangedCarNo == 0)
                    {
                        // Special cars and TempCarManager 2 always remove the old record. So do
                        // lanes without a resolved card, and cards whose InCheck is 1.
                        if (way.SpecialCar == 1 || TempCarManager == 2)
                        {
                            IsProcess = true;
                        }
                        else
                        {
                            if (way.CarTypeId == 0)
                            {
                                IsProcess = true;
                            }
                            else
                            {
                                CardType card = new CardTypeManager().GetById(way.CarTypeId);
                                if (card != null)
                                {
                                    if (card.InCheck == 1)
                                    {
                                        IsProcess = true;
                                    }
                                }
                            }
                        }
                        if (IsProcess)
                        {
                            // After ProcessCarInAbnormal deletes the old row, an empty record is
                            // returned, so the caller treats the car as newly arriving.
                            ProcessCarInAbnormal(way, PreCarIn, UnSaveInAbnormal);
                            PreCarIn = new ParkingInRecord();
                        }
                    }
                }
            }
            // The result is never null. An Id of 0 means no record remains to continue with.
            if (PreCarIn == null) PreCarIn = new ParkingInRecord();
            return PreCarIn;
        }
        #endregion

        #region 通道组

        /// <summary>
        /// Returns true when the car came through a lane grouped before this one less than
        /// BlankingTime seconds ago. A null in-record always returns false.
        /// </summary>
        public static bool CheckWayGroup(ParkWay carWay, ParkingInRecord parkIn)
        {
            if (parkIn == null) return false;
            bool isProcess = false;
            ParkingOutRecord LastParkOut = new ParkingOutRecord();
            bool searchLastOut = false;

            // Every group is loaded and scanned, and only groups whose NextWayId is this lane are
            // checked.
            List<ParkWayGroupModel> groups = new ParkWayGroupManager().GetAll();
            List<ParkWay> waysAll = new ParkWayManager().GetData();
            foreach (ParkWayGroup pwg in groups)
            {
                if (pwg.NextWayId == carWay.Id)
                {
                    ParkWay prevWay = waysAll.Where(o => o.Id == pwg.PreWayId).FirstOrDefault();
                    if (prevWay != null)
                    {
                        // A preceding entry lane is timed from the in-record's InTime. Without a
                        // saved in-record (Id 0), that group is skipped.
                        if (prevWay.WayType == 0)
                        {
                            //在场
                            if (parkIn.Id > 0)
                            {
                                // For example, BlankingTime 60 with InTime 40 seconds ago gives
                                // true, and 90 seconds ago gives false.
                                double times = (DateTime.Now - parkIn.InTime.FromUnixTimeStamp()).TotalSeconds;
                                if (times < pwg.BlankingTime)
                                {
                                    isProcess = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            //出场
                            if (!searchLastOut)
                            {
                                // A preceding non-entry lane is timed from the plate's most recent
                                // exit record, taken from OutTime.
                                LastParkOut = new ParkingOutRecordManager().GetByCarLast(carWay.CarNo);
                            }
                            if (LastParkOut != null)
                            {
                                double times = (DateTime.Now - LastParkOut.OutTime.FromUnixTimeStamp()).TotalSeconds;
                                if (times < pwg.BlankingTime)
                                {
                                    isProcess = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // The first group that matches ends the scan, so true means at least one group
            // applies.
            return isProcess;
        }
        #endregion

        #region 禁止通行时间检查

        /// <summary>
        /// Returns true while the car is still inside the delay window after its entry, for
        /// non-entry lanes only. A delay of zero or less disables the check.
        /// </summary>
        public static bool CheckCarInTime(ParkWay way, int packSettingDelayTime, ParkingInRecord parkIn)
        {
            try
            {
                if (packSettingDelayTime <= 0) return false;
                if (way.WayType == 0) return false;
                // 检测入场时间
                DateTime cTime;
                // For an area lane, the entry time comes from the plate's latest area transit. No
                // transit, or a transit through this same lane, lets the car pass.
                if (way.AreaId != 0)
                {
                    ParkingAreaRecord par = new ParkingAreaRecordManager().GetByCarLast(way.CarNo);
                    if (par == null || par.WayId == way.Id)
                    {
                        return false;
                    }
                    cTime = par.TranTime.FromUnixTimeStamp();
                }
                else
                {
                    // Without an area, the in-record's InTime is used. A null record lets the car
                    // pass.
                    if (parkIn == null) return false;
                    cTime = parkIn.InTime.FromUnixTimeStamp();
                }
                TimeSpan ts = DateTime.Now - cTime;
                // The window is exclusive. With a delay of 120, a car that entered 119 seconds ago
                // is held and one that entered 120 seconds ago passes.
                if (ts.TotalSeconds < packSettingDelayTime)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a failed lookup, is logged, and the car is allowed
                // through.
                Log.Error("CheckCarInTime", e);
            }
            return false;
        }


        #endregion

        #region 开闸记录

        /// <summary>
        /// Builds a gate-opening record with the lane, image, user, reason and current time, and
        /// saves it. If saving fails, the error is logged and null is returned.
        /// </summary>
        public static OpenGateRecord CreateOpenRecord(String User, ParkWay way, String reason, String imagePath)
        {
            OpenGateRecord record = new OpenGateRecord();
            try
            {
                record.WayId = way.Id;
                record.ImageUrl = imagePath;
                record.Username = User;
                record.Reason = reason;
                record.CreateDate = DateExtensions.NowStamp;
                record = new OpenGateRecordManager().Add(record);
            }
            catch (Exception e)
            {
                Log.Error("建立开闸记录错误(" + User + ":" + reason + ")," + "错误：" + e.Message + "\r\n" + e.StackTrace);
            }
            return record;

        }
        #endregion

        #region 入场记录

        /// <summary>
        /// Resets an entry record for a new visit. Plate, lane, image and card are set from the
        /// arguments, InTime and UpdateDate are stamped with the current time, and every money,
        /// open-type and change flag goes back to zero. An existing OrderId is kept, and a new one
        /// is generated only when it is blank.
        /// </summary>
        public static void UpdateParkingIn(ParkingInRecord carIn, int wayId, String carNo, String image, int cardNo, int carColor, int carType)
        {
            if (String.IsNullOrWhiteSpace(carIn.OrderId) && string.IsNullOrWhiteSpace(carIn.OrderId))
            {
                carIn.OrderId = RecordHelper.GetOrderId(wayId);
            }
            carIn.CarNo = carNo;
            carIn.CarColor = carColor;
            carIn.CarType = carType;
            carIn.InWayId = wayId;
            carIn.CardNo = cardNo;
            // OriginCardNo is set to the same card, so later card changes during the visit can be
            // compared against it.
            carIn.OriginCardNo = cardNo;
            carIn.InTime = DateExtensions.ToUnixTimeStamp(DateTime.Now);
            carIn.UpdateDate = carIn.InTime;
            carIn.InImg = image;
            carIn.IncpChanged = 0;
            carIn.OpenType = 0;
            carIn.CalculateOutTime = 0;
            carIn.AmountMoney = 0;
            carIn.DiscountMoney = 0;
            carIn.PaidMoney = 0;
            carIn.RecStatus = 0;
        }



        /// <summary>
        /// Fills an entry record entirely from the lane state: order id, plate, card, time,
        /// operator, image, remark and PlateId. ChangedCarNo is carried over as IncpChanged.
        /// GetCarCardType later reads that flag to keep the entry card on exit.
        /// </summary>
        public static void UpdateParkingIn(ParkingInRecord carIn, ParkWay way)
        {
            carIn.OrderId = way.OrderId;
            carIn.CarNo = way.CarNo;
            carIn.CarColor = way.CarNoColor;
            carIn.CarType = way.CarNoType;
            carIn.InWayId = way.Id;
            carIn.CardNo = way.CarTypeId;
            carIn.OriginCardNo = way.CarTypeId;
            // The entry time is the lane's InTime rather than the current clock, so the record
            // matches the moment the car was read.
            carIn.InTime = way.InTime;
            carIn.InOperatorId = way.Watcher;
            carIn.UpdateUser = way.Watcher;
            carIn.UpdateDate = way.InTime;
            carIn.InImg = way.InImage;
            carIn.IncpChanged = way.ChangedCarNo;
            carIn.OpenType = 0;
            carIn.CalculateOutTime = 0;
            carIn.AmountMoney = 0;
            carIn.DiscountMoney = 0;
            carIn.PaidMoney = 0;
            carIn.RecStatus = 0;
            carIn.Remark = way.Remark;
            carIn.PlateId = way.PlateId;

        }


        /// <summary>
        /// Builds an unsaved area-entry row (IsIn 1) from an in-record. The transit time is the
        /// current time, not the in-record's InTime, and the order id comes from the caller.
        /// </summary>
        public static ParkingAreaRecord UpdateParkingAreaIn(ParkingInRecord parkIn, String orderId)
        {
            ParkingAreaRecord par =
                new ParkingAreaRecord
                {
                    IsIn = 1,
                    CarNoColor = parkIn.CarColor,
                    CarNoType = parkIn.CarType,
                    UpdateDate = DateExtensions.ToUnixTimeStamp(DateTime.Now),
                    CarNo = parkIn.CarNo,
                    CardNo = parkIn.CardNo,
                    UpdateUser = parkIn.UpdateUser,
                    CpChanged = parkIn.IncpChanged,
                    Img = parkIn.InImg,
                    OperatorId = parkIn.InOperatorId
                };
            // TranTime and UpdateDate share one timestamp. CheckCarInTime and CheckParkingSection
            // later time section stays from TranTime.
            par.TranTime = par.UpdateDate;
            par.TranType = parkIn.InType;
            par.WayId = parkIn.InWayId;
            par.OrderId = orderId;
            par.RecStatus = parkIn.RecStatus;
            par.Remark = parkIn.Remark;
            return par;
        }

        /// <summary>
        /// Builds an unsaved area-exit row (IsIn 0) from an out-record. Its transit time is the
        /// out-record's OutTime, so the area history matches the exit record.
        /// </summary>
        public static ParkingAreaRecord UpdateParkingAreaOut(ParkingOutRecord parkOut)
        {
            ParkingAreaRecord par = new ParkingAreaRecord
            {
                IsIn = 0,
                CardNo = parkOut.CardNo,
                CarNo = parkOut.CarNo,
                UpdateUser = parkOut.UpdateUser,
                UpdateDate = parkOut.UpdateDate,
                OrderId = parkOut.OrderId,
                CarNoColor = parkOut.OutCarColor,
                CarNoType = parkOut.OutCarType,
                CpChanged = parkOut.OutCpChanged,
                Img = parkOut.OutImg,
                OperatorId = parkOut.OutOperatorId,
                TranTime = parkOut.OutTime,
                TranType = parkOut.OutType,
                WayId = parkOut.OutWayId,
                RecStatus = parkOut.RecStatus,
                Remark = parkOut.Remark
            };
            return par;
        }


        #endregion

        #region 出场记录

        public static void UpdateParkingOut(ParkingOutRecord carOut, ParkingInRecord carIn)
        {
            // Runs only for a saved in-record. A null record or Id 0 leaves the order and entry
            // fields untouched and sets InTime to 0.
            if(carIn?.Id > 0)
            {
                carOut.OrderId = carIn.OrderId;
                carOut.InImg = carIn.InImg;
                carOut.InOperatorId = carIn.InOperatorId;
                carOut.InTime = carIn.InTime;
                carOut.InType = carIn.InType;
                carOut.InWayId = carIn.InWayId;
                carOut.InCarColor = carIn.CarColor;
                carOut.InCarType = carIn.CarType;
                carOut.InCpChanged = carIn.IncpChanged;
                carOut.InRemark = carIn.Remark;
                // A precomputed CalculateOutTime, when nonzero, replaces the exit time already on
                // the record.
                if (carIn.CalculateOutTime != 0)
                {
                    carOut.OutTime = carIn.CalculateOutTime;
                }
            }
            else
            {
                carOut.InTime = 0;
            }

        }



        /// <summary>
        /// Fills the exit fields from the lane first, then calls the overload above. A saved
        /// in-record's OrderId and CalculateOutTime therefore override the lane's OrderId and
        /// InTime, so this order of steps must be kept.
        /// </summary>
        public static void UpdateParkingOut(ParkingOutRecord carOut, ParkingInRecord carIn, ParkWay way, CarPayEnum chargeType)
        {
            carOut.OrderId = way.OrderId;
            carOut.CarNo = way.CarNo;
            carOut.ChargeType = chargeType;
            carOut.OutCarColor = way.CarNoColor;
            carOut.OutCarType = way.CarNoType;
            carOut.OutWayId = way.Id;
            carOut.CardNo = way.CarTypeId;
            // The lane's InTime holds the moment this car was read at the exit lane, so it becomes
            // the exit time.
            carOut.OutTime = way.InTime;
            carOut.OutImg = way.InImage;
            carOut.OutCpChanged = way.ChangedCarNo;
            carOut.OutOperatorId = way.Watcher;
            carOut.UpdateUser = way.Watcher;
            carOut.UpdateDate = DateExtensions.ToUnixTimeStamp(DateTime.Now);
            carOut.AmountMoney = way.Amount;
            carOut.DiscountMoney = way.Discount;
            carOut.PaidMoney = way.Paid;
            carOut.RecStatus = 0;
            carOut.Remark = way.Remark;
            carOut.PlateId = way.PlateId;
            UpdateParkingOut(carOut, carIn);
        }

        #endregion

        #region 日志
        /// <summary>
        /// Writes an error entry in the form "ModelName(Tip)" followed by the exception.
        /// </summary>
        public static void WriteLog(String ModelName, String Tip, Exception error)
        {
            ILogServices Ls = new LogServices();
            Ls.LogError(ModelName + "(" + Tip + ")错误", error);
        }

        /// <summary>
        /// Tags info messages as |lane id|plate|order id|in-record id| so all entries for one
        /// arrival can be grouped.
        /// </summary>
        public static void WriteLog(ParkWay way, String Message)
        {
            ILogServices Ls = new LogServices();
            String tip = "|" + way.Id.ToString() + "|" + way.CarNo + "|" + way.OrderId + "|" + way.CarInId.ToString() + "|";
            Ls.LogInfo(tip, Message);
        }

        /// <summary>
        /// Uses the same tag layout with lane id fixed at 0, for messages written without a lane.
        /// </summary>
        public static void WriteLog(String carNo, String orderId, String Message, int parkingId = 0)
        {
            ILogServices Ls = new LogServices();
            String tip = "|0|" + carNo + "|" + orderId + "|" + parkingId.ToString() + "|";
            Ls.LogInfo(tip, Message);
        }
        #endregion

        #region 获取进场卡类型
        /// <summary>
        /// 获取入场卡类型
        /// </summary>
        /// <param name="way"></param>
        /// <param name="carNo"></param>
        /// <param name="carColor"></param>
        /// <returns>卡ID</returns>
        public static CardTypeResult GetCarCardNo_In(ParkWay way, String carNo, int carColor, int carType)
        {
            // A cardId of 0 is also what a plate on the frozen list gets, because that branch
            // returns this untouched result.
            CardTypeResult cardTypeResult = new CardTypeResult();
            cardTypeResult.cardId = 0;
            cardTypeResult.noPass = false;
            // The park settings read here decide default cards, multi-space handling, overflow
            // cards and the value-card rule below.
            ParkSettingModel ps = new ParkSettingManager().GetData();

            //当卡号为空时(匹配不到车牌，已手工确定)
            if (carNo.Contains(LocalizationHelper.GetString("Wu")) || carNo.Contains(LocalizationHelper.GetString("Lin")))
            {
                // Plates containing either localized marker go straight to the default card for
                // the colour and type.
                cardTypeResult.cardId = GetParkDefaultCardNo(ps, way, carColor, carType);

            }
            else
            {
                //是否在冻结名单中
                CarFreeManager cfm = new CarFreeManager();
                // A plate found on the frozen list returns at once with cardId 0 and noPass false.
                CarFree cf = cfm.GetByCarNoOne(carNo);
                if (cf != null)
                {
                    return cardTypeResult;
                }
                CarManager carm = new CarManager();
                Car parkCar = carm.GetbyCarNoOne(carNo);


                //无匹配到车牌，采取默认卡权限
                if (parkCar == null)
                {
                    // Colour and type both 0 skip the default-card table and use the lot-wide
                    // default.
                    if (carColor == 0 && carType == 0)
                    {
                        cardTypeResult.cardId = GetParkDefaultCardNo(ps, way);
                    }
                    else
                    {
                        cardTypeResult.cardId = GetParkDefaultCardNo(ps, way, carColor, carType);
                    }
                }
                else
                {
                    int cardId = 0;

                    //根据车牌获取车卡类型
                    CardTypeManager ctm = new CardTypeManager();
                    CardType ct = ctm.GetById(parkCar.CardId);
                    if (ct == null)
                    {
                        // A registered car whose card type no longer exists gets the default card,
                        // and the dangling CardId is logged.
                        cardTypeResult.cardId = GetParkDefaultCardNo(ps, way, carColor, carType);
                        WriteLog(way, LocalizationHelper.GetString("WeiZhiLeiXing") + $" CardId={parkCar.CardId}");
                    }
                    else
                    {
                        // With MulSpaceExpired 1, a monthly car that shares spaces by owner (type
                        // 2) may first have expired vehicles removed from the group. The space
                        // type is then computed again, since the reduction can turn it into type
                        // 1.
                        int parkSpaceType = GetParkSpaceType(parkCar);
                        if (ps.MulSpaceExpired == 1 && ct.Cardtype == CardTypeEnum.Month && parkSpaceType == 2)
                        {
                            parkCar = CarExpirationLotDecrease(way, parkCar, carNo);
                        }
                        parkSpaceType = GetParkSpaceType(parkCar);

                        //根据车卡类型判断卡权限
                        switch (ct.Cardtype)
                        {
                            case CardTypeEnum.Month:
                                // The validity window is inclusive at both ends. Outside it, the
                                // car falls to ct.ExpireCard below.
                                if (parkCar.ValidFrom.FromUnixTimeStamp() <= DateTime.Now && parkCar.ValidEnd.FromUnixTimeStamp() >= DateTime.Now)
                                {
                                    cardId = parkCar.CardId;
                                    WriteLog(way, LocalizationHelper.GetString("DjczYxqn-Lx") + cardId.ToString());
                                    // A card type with CarSpace set limits how many of its cars
                                    // may be parked at once.
                                    if (ct.CarSpace > 0)
                                    {
                                        int parkedCount = new ParkingInRecordManager().GetCarCardParkinCount(ct.Id, carNo);
                                        WriteLog(way, LocalizationHelper.GetString("Ykgxc-Ytcls") + parkedCount.ToString());
                                        // For example, with CarSpace 2 and two cars of this card
                                        // already inside, the next entry hits the limit.
                                        if (parkedCount >= ct.CarSpace)
                                        {
                                            // At the limit, MulSpace 0 refuses entry, and any
                                            // other MulSpace value is used directly as the card id
                                            // to switch to.
                                            if (ps.MulSpace == 0)
                                            {
                                                WriteLog(way, LocalizationHelper.GetString("Ykgxc-Ccyxcw-Jzrn"));
                                                cardTypeResult.noPass = true;
                                            }
                                            else
                                            {
                                                WriteLog(way, LocalizationHelper.GetString("Ykgxc-Ccyxcw-TccSzdLx") + ps.MulSpace.ToString());
                                                cardId = ps.MulSpace;
                                            }
                                        }

                                    }
                                    else if (IsAreaMouthCar(way, parkCar.CardId))
                                    {
                                        // Space type 1 means several cars share one named space
                                        // (ParkSpace). The cars of that space already parked
                                        // decide the card.
                                        if (parkSpaceType == 1)
                                        {
                                            List<ParkingInRecord> pirs = new List<ParkingInRecord>();
                                            String tip = LocalizationHelper.GetString("Cllx-Ywdc-Tcw") + parkCar.ParkSpace;
                                            // OneLotMoreCarEnter above 1 counts cars in the lane's
                                            // inner area when it has one. Without an area, values
                                            // above 3 count lot-wide, and 2 or 3 only log.
                                            if (ps.OneLotMoreCarEnter > 1)
                                            {
                                                if (way.AreaId > 0)
                                                {
                                                     pirs = new ParkingInRecordManager().GetDataForInArea(carNo, parkCar.ParkSpace, parkCar.CardId, false);
                                                    tip = tip + LocalizationHelper.GetString("NeiChangYiTingYuekaChe") + pirs.Count.ToString() + LocalizationHelper.GetString("Liang");   //内场已停月卡车
                                                }
                                                else if (ps.OneLotMoreCarEnter > 3)
                                                {
                                                    pirs = new ParkingInRecordManager().GetDataForInArea(carNo, parkCar.ParkSpace, parkCar.CardId, true);
                                                    tip = tip + LocalizationHelper.GetString("YiTingYuekaChe") + pirs.Count.ToString() + LocalizationHelper.GetString("Liang"); ;   //已停月卡车
                                                }
                                                else
                                                {
                                                    // 未加载到月卡车在场计数
                                                    tip += LocalizationHelper.GetString("GjszJrwcBbLx"); //，该机设置加入未成编类型
                                                }
                                            }
                                            else
                                            {
                                                // Settings of 1 or below count lot-wide cars on the
                                                // same space.
                                                pirs = new ParkingInRecordManager().GetDataForInArea(carNo, parkCar.ParkSpace, parkCar.CardId, true);
                                                tip = tip + LocalizationHelper.GetString("YiTingYuekaChe") + pirs.Count.ToString() + LocalizationHelper.GetString("Liang"); ;   //已停月卡车
                                            }


                                            // Any car already parked on the shared space triggers
                                            // handling. On entry lanes, settings 1 and 3 (or 5
                                            // inside an area) refuse the car. Otherwise it
                                            // switches to ct.OverCard and the parked cars are
                                            // listed in the log.
                                            if (pirs.Count > 0)
                                            {
                                                //lane,1临时，2防压，3临时且防压，4本场本车重复，5内场本车重复   ,注意  lane 1和3 本场本车重复方案需要作为第二参数，剩项为第一参数
                                                if (way.WayType == 0 && (ps.OneLotMoreCarEnter == 1 || ps.OneLotMoreCarEnter == 3 || (way.AreaId > 0 && ps.OneLotMoreCarEnter == 5)))
                                                {
                                                    cardTypeResult.noPass = true;
                                                    tip += LocalizationHelper.GetString("YwdcYtYl-DelcByxJr");  //，一位多车已停一辆，拒绝该车进入
                                                }
                                                else
                                                {
                                                    cardId = ct.OverCard;
                                                    tip = tip + LocalizationHelper.GetString("LeixingZhuanWei") + ct.OverCard.ToString() + "。"; //卡类型转为
                                                    foreach (ParkingInRecord pir in pirs)
                                                    {
                                                        tip = tip + LocalizationHelper.GetString("ChangNeiYueKaChe") + pir.CarNo + LocalizationHelper.GetString("RuChangShiJian") + pir.InTime.FromUnixTimeStamp().ToString("yyyy-MM-dd hh:mm:ss");//场内月卡车，入场时间
                                                    }
                                                }
                                            }
                                            tip = LocalizationHelper.GetString("CheLiangRuC") + tip; //车辆入场时处理
                                            WriteLog(way, tip);
                                        }
                                        else if (parkSpaceType == 2)
                                        {
                                            // Space type 2 means vehicles grouped by the owner's
                                            // phone number share ParkSpaceType spaces. The count
                                            // of the group's cars already inside decides the
                                            // outcome.
                                            int hasParkedDwdc = 0;
                                            String tip = LocalizationHelper.GetString("Cllx-Dwdc-Cws") + parkCar.ParkSpaceType.ToString();
                                            // MulSpace -1 counts only inside an area and otherwise
                                            // just logs. -2 counts inside an area, and any other
                                            // value counts lot-wide.
                                            if (ps.MulSpace == -1)
                                            {
                                                if (way.AreaId > 0)
                                                {
                                                     hasParkedDwdc = new ParkingInRecordManager().GetDataForInAreaMulti(carNo, parkCar.UserTel, parkCar.CardId, true).Count;
                                                    tip = tip + LocalizationHelper.GetString("NeiChangYiTingYuekaChe") + hasParkedDwdc.ToString() + LocalizationHelper.GetString("Liang"); ;   //内场已停月卡车
                                                }
                                                else
                                                {
                                                    tip += LocalizationHelper.GetString("GjszJrwcBbLx");
                                                    //未加载到月卡车在场计数
                                                }
                                            }
                                            else if (way.AreaId > 0 && ps.MulSpace == -2)
                                            {
                                                hasParkedDwdc = new ParkingInRecordManager().GetDataForInAreaMulti(carNo, parkCar.UserTel, parkCar.CardId, true).Count;
                                                tip += LocalizationHelper.GetString("NeiChangYiTingYuekaChe") + hasParkedDwdc.ToString() + LocalizationHelper.GetString("Liang"); ;   //内场已停月卡车
                                            }
                                            else
                                            {
                                                hasParkedDwdc = new ParkingInRecordManager().GetDataForInAreaMulti(carNo, parkCar.UserTel, parkCar.CardId, false).Count;
                                                tip += LocalizationHelper.GetString("YiTingYuekaChe") + hasParkedDwdc.ToString() + LocalizationHelper.GetString("Liang"); ;   //已停月卡车
                                            }



                                            // For example, ParkSpaceType 2 with two group cars
                                            // inside makes the third arrival overflow.
                                            if (hasParkedDwdc >= parkCar.ParkSpaceType)
                                            {
                                                //lane,1临时，2防压，3临时且防压，-1为第2车卡转移到超出车辆设置卡类型，-2为本车转移到超出车辆设置卡类型
                                                if (way.WayType == 0 && (ps.MulSpace == 0 || ps.MulSpace == -1 || (way.AreaId > 0 && ps.MulSpace == -2)))
                                                {
                                                    cardTypeResult.noPass = true;
                                                    tip += LocalizationHelper.GetString("DwdcTcsDyCws-jzRn"); //，一位多车停车数等于车位数-拒绝入场
                                                }
                                                else
                                                {
                                                    if (ps.MulSpace == -2)
                                                    {
                                                        cardId = ct.OverCard;
                                                    }
                                                    else
                                                    {
                                                        cardId = ps.MulSpace;
                                                    }
                                                    tip = tip + LocalizationHelper.GetString("DwdcTcsDyCws-CcszZdlx") + cardId.ToString();    //一位多车停车数等于车位数-超出设置转到类型
                                                }
                                            }
                                            tip = LocalizationHelper.GetString("CheLiangRuC") + tip;
                                            WriteLog(way, tip);
                                        }
                                    }
                                    else
                                    {
                                        cardId = ct.OverCard;
                                    }
                                }
                                else
                                {
                                    // An expired monthly car enters under its card type's
                                    // ExpireCard, and the validity dates are logged.
                                    cardId = ct.ExpireCard;
                                    String tip = LocalizationHelper.GetString("Rcsysx-Yxqc") +
                                        Formatter.DateToString(parkCar.ValidFrom.FromUnixTimeStamp()) + LocalizationHelper.GetString("Dao") +
                                        Formatter.DateToString(parkCar.ValidEnd.FromUnixTimeStamp()) + LocalizationHelper.GetString("GenJuSheZheZhuanWei") + cardId.ToString();
                                    WriteLog(way, tip);
                                }
                                break;
                            case CardTypeEnum.Stored:
                                // A value card keeps its own card when the card type has an Amount
                                // or the car has a positive Balance. Otherwise, ValueCardDeduction
                                // 0 sends it to ExpireCard.
                                if (ct.Amount > 0)//金额
                                {
                                    cardId = parkCar.CardId;
                                }
                                else if (parkCar.Balance > 0)
                                {
                                    cardId = parkCar.CardId;
                                }
                                else if (ps.ValueCardDeduction == 0)
                                {
                                    cardId = ct.ExpireCard;
                                }
                                else
                                {
                                    // With deduction enabled, any car of the same card and owner
                                    // phone lets this car keep its own card. No such car sends it
                                    // to ExpireCard.
                                    List<Car> modelPcs = new CarManager().GetByUserTel(ct.Id, parkCar.UserTel);
                                    if (modelPcs.Count > 0)
                                    {
                                        cardId = parkCar.CardId;
                                    }
                                    else
                                    {
                                        cardId = ct.ExpireCard;
                                    }
                                }
                                break;
                            default:
                                // Card types other than monthly and value cards always keep the
                                // registered card.
                                cardId = parkCar.CardId;
                                break;
                        }
                    }
                    cardTypeResult.cardId = cardId;
                }
            }
            return cardTypeResult;
        }

        /// <summary>
        /// Motorbike lanes (WayCarType 1) always use the motorbike default. Otherwise the first
        /// table row that fits is used, in this order: exact colour and type, then any colour (-1)
        /// with the type, then any type (-1) with the colour, then the full wildcard. The lot
        /// default is the last fallback.
        /// </summary>
        public static int GetParkDefaultCardNo(ParkSetting parkSet, ParkWay way, int carColor, int carType)
        {
            //获取默认卡号
            if (way.WayCarType == 1)
            {
                return parkSet.MotorbikeDefaultCard;
            }
            else
            {
                // Rows are scanned in the manager's order, so among rows at the same level the
                // first one wins.
                List<ParkSettingCardModel> defaultCards = new ParkSettingCardManager().GetAll();
                if (defaultCards != null)
                {

                    foreach (ParkSettingCard psc in defaultCards)
                    {
                        if (psc.CarColor == carColor && psc.CarType == carType)
                        {
                            return psc.CardNo;
                        }
                    }
                    foreach (ParkSettingCard psc in defaultCards)
                    {
                        if (psc.CarColor == -1 && psc.CarType == carType)
                        {
                            return psc.CardNo;
                        }
                    }
                    foreach (ParkSettingCard psc in defaultCards)
                    {
                        if (psc.CarType == -1 && psc.CarColor == carColor)
                        {
                            return psc.CardNo;
                        }
                    }

                    foreach (ParkSettingCard psc in defaultCards)
                    {
                        if (psc.CarType == -1 && psc.CarColor == -1)
                        {
                            return psc.CardNo;
                        }
                    }
                }
            }
            // No matching row, or a null table, falls through to the lot-wide default card.
            return GetParkDefaultCardNo(parkSet, way);
        }

        /// <summary>
        /// Ignores colour and type, and returns the motorbike default or DefaultCardId.
        /// </summary>
        public static int GetParkDefaultCardNo(ParkSetting parkSet, ParkWay way)
        {
            //获取默认卡号
            if (way.WayCarType == 1)
            {
                return parkSet.MotorbikeDefaultCard;
            }
            return parkSet.DefaultCardId;
        }

        #endregion

        #region 获取出场卡类型
        /// <summary>
        /// 获取出场卡类型
        /// </summary>
        /// <param name="way"></param>
        /// <param name="carNo"></param>
        /// <param name="carColor"></param>
        /// <returns>卡类型</returns>
        public static CardTypeResult GetCarCardNo_Out(ParkWay way, string carNo, int carColor, int carType, ParkingInRecord parkIn)
        {
            // Mirrors GetCarCardNo_In for exit lanes, but a valid monthly car keeps the card it
            // entered with. For an expired car it records on the in-record when the card type
            // changed, so the fee can be split at that point.
            CardTypeResult cardTypeResult = new CardTypeResult();
            cardTypeResult.noPass = false;
            cardTypeResult.cardId = 0;
            // The exit logic reads the same park settings as the entry logic.
            ParkSettingModel ps = new ParkSettingManager().GetData();

            //当卡号为空时(匹配不到车牌)
            if (carNo.Contains(LocalizationHelper.GetString("Wu")) || carNo.Contains(LocalizationHelper.GetString("Lin")))
            {
                // Plates with either localized marker get the default card, exactly as on entry.
                cardTypeResult.cardId = GetParkDefaultCardNo(ps, way, carColor, carType);
            }
            else
            {
                //是否在冻结名单中
                CarFreeManager cfm = new CarFreeManager();
                CarFree cf = cfm.GetByCarNoOne(carNo);
                if (cf != null)
                {
                    // A frozen plate returns cardId 0 here as well.
                    return cardTypeResult;
                }
                CarManager carm = new CarManager();
                Car parkCar = carm.GetbyCarNoOne(carNo);

                //无匹配到车牌，采取默认卡权限
                if (parkCar == null)
                {
                    if (carColor == 0 && carType == 0)
                    {
                        cardTypeResult.cardId = GetParkDefaultCardNo(ps, way);
                    }
                    else
                    {
                        cardTypeResult.cardId = GetParkDefaultCardNo(ps, way, carColor, carType);
                    }
                }
                else
                {
                    int cardId = 0;

                    //根据车牌获取车卡类型
                    CardTypeManager ctm = new CardTypeManager();
                    CardType ct = ctm.GetById(parkCar.CardId);
                    if (ct == null)
                    {
                        cardTypeResult.cardId = GetParkDefaultCardNo(ps, way, carColor, carType);
                        WriteLog(way, LocalizationHelper.GetString("WeiZhiLeiXing") + $" CardId={parkCar.CardId}");
                    }
                    else
                    {
                        int parkSpaceType = GetParkSpaceType(parkCar);
                        if (ps.MulSpaceExpired == 1 && ct.Cardtype == CardTypeEnum.Month && parkSpaceType == 2)
                        {
                            parkCar = CarExpirationLotDecrease(way, parkCar, carNo);
                        }
                        // The space type is computed again after a possible reduction, as on
                        // entry.
                        parkSpaceType = GetParkSpaceType(parkCar);

                        //根据车卡类型判断卡权限
                        switch (ct.Cardtype)
                        {
                            case CardTypeEnum.Month:
                                if (parkCar.ValidFrom.FromUnixTimeStamp() <= DateTime.Now && parkCar.ValidEnd.FromUnixTimeStamp() >= DateTime.Now)
                                {
                                    // A valid monthly car whose card type limits CarSpace leaves
                                    // with the card stored on entry. That may be the overflow card
                                    // given at the gate, so the fee matches the entry decision.
                                    if (ct.CarSpace > 0)
                                    {
                                        cardId = parkIn.CardNo;
                                        CardType cardType = new CardTypeManager().GetById(parkIn.CardNo);
                                        WriteLog(way, LocalizationHelper.GetString("Ykgxc-Bgblx-Dqlx") + cardType?.CardName);   //月卡更新车卡类型为当前类型
                                    }
                                    else
                                    {
                                        // Shared-space monthly cars (space type 1 or 2) also keep
                                        // the entry card for the same reason.
                                        if (parkSpaceType == 1 || parkSpaceType == 2)
                                        {
                                            cardId = parkIn.CardNo;
                                            CardType cardType = new CardTypeManager().GetById(parkIn.CardNo);
                                            WriteLog(way, LocalizationHelper.GetString("Ycdw-Dwdc-Bgblx-Dqlx") + cardType?.CardName);   //一车多位月卡更新车卡类型为当前类型
                                        }
                                        else if (IsAreaMouthCar(way, parkCar.CardId))
                                        {
                                            cardId = parkCar.CardId;
                                            // If the car entered under another card before its
                                            // monthly validity began, CardChangeTime is set to
                                            // ValidFrom and saved, so time before that point can
                                            // be charged under the entry card.
                                            if (parkIn.CardNo != cardId && parkCar.ValidFrom > parkIn.InTime)
                                            {
                                                parkIn.CardChangeTime = parkCar.ValidFrom;
                                                ParkingInRecordManager pirm = new ParkingInRecordManager();
                                                pirm.Update(parkIn);
                                            }
                                        }
                                        else
                                        {
                                            cardId = ct.OverCard;
                                        }
                                    }
                                }
                                else
                                {
                                    // An expired car leaves under ExpireCard. CardChangeTime
                                    // records when its monthly coverage stopped applying, and the
                                    // in-record is then saved.
                                    cardId = ct.ExpireCard;
                                    // For a validity window that started after entry: if the
                                    // window has already ended, the change time is ValidEnd. If it
                                    // is still running, the change time is ValidFrom.
                                    if (parkIn.InTime < parkCar.ValidFrom)
                                    {
                                        if (parkCar.ValidEnd.FromUnixTimeStamp() < DateTime.Now)
                                        {
                                            parkIn.CardChangeTime = parkCar.ValidEnd;
                                        }
                                        else if (DateTime.Now > parkCar.ValidFrom.FromUnixTimeStamp())
                                        {
                                            parkIn.CardChangeTime = parkCar.ValidFrom;
                                        }
                                    }
                                    else if (parkCar.ValidEnd > parkIn.InTime)
                                    {
                                        // For a car that entered while still valid, the change
                                        // time is ValidEnd, and the entry card is reset to the
                                        // registered monthly card. For example, entry on day 1 and
                                        // ValidEnd on day 3 make only the time after day 3
                                        // chargeable.
                                        parkIn.CardChangeTime = parkCar.ValidEnd;
                                        if (parkIn.CardNo != parkCar.CardId)
                                        {
                                            parkIn.CardNo = parkCar.CardId;
                                            parkIn.OriginCardNo = parkCar.CardId;
                                        }
                                    }
                                    else
                                    {
                                        // For a car that entered after expiry, the change time
                                        // equals InTime, so the whole stay falls after the change.
                                        parkIn.CardChangeTime = parkIn.InTime;
                                    }
                                    ParkingInRecordManager pirm = new ParkingInRecordManager();
                                    pirm.Update(parkIn);
                                    String tip = LocalizationHelper.GetString("YueKaShiXiao-BianLeiXingShiJian") + Formatter.DateToString(parkIn.CardChangeTime.FromUnixTimeStamp());
                                    WriteLog(way, tip); //月卡失效且出场时间小于月卡服务时间-变类型时间
                                }
                                break;
                            case CardTypeEnum.Stored:
                                // Stored cards follow the same rule as on entry.
                                if (ct.Amount > 0)//金额
                                {
                                    cardId = parkCar.CardId;
                                }
                                else if (parkCar.Balance > 0)
                                {
                                    cardId = parkCar.CardId;
                                }
                                else if (ps.ValueCardDeduction == 0)
                                {
                                    cardId = ct.ExpireCard;
                                }
                                else
                                {
                                    List<Car> modelPcs = new CarManager().GetByUserTel(ct.Id, parkCar.UserTel);
                                    if (modelPcs.Count > 0)
                                    {
                                        cardId = parkCar.CardId;
                                    }
                                    else
                                    {
                                        cardId = ct.ExpireCard;
                                    }
                                }
                                break;
                            default:
                                cardId = parkCar.CardId;
                                break;
                        }
                    }
                    cardTypeResult.cardId = cardId;
                }

            }
            return cardTypeResult;
        }

        #endregion

        #region 检查同组1卡两车等于车位数
        /// <summary>
        /// Returns 1 when ParkSpaceType is 1 and a ParkSpace name exists, and 2 when ParkSpaceType
        /// is above 1 and a UserTel exists. Everything else, including a missing name or phone,
        /// returns 0.
        /// </summary>
        public static int GetParkSpaceType(Car parkCar)
        {
            int ParkSpaceType = 0;
            if (parkCar.ParkSpaceType == 1 && !string.IsNullOrWhiteSpace(parkCar.ParkSpace))
            {
                ParkSpaceType = 1;
            }
            else if (parkCar.ParkSpaceType > 1 && !string.IsNullOrWhiteSpace(parkCar.UserTel))
            {
                ParkSpaceType = 2;
            }
            return ParkSpaceType;
        }

        /// <summary>
        /// Returns true for any lane and card id.
        /// </summary>
        public static bool IsAreaMouthCar(ParkWay way, int cardID)
        {

            return true;
        }
        #endregion

        #region 禁止停车时间

        /// <summary>
        /// 获取是否禁止停车
        /// </summary>
        /// <param name="way"></param>
        /// <param name="cardId"></param>
        /// <returns></returns>
        public static bool StopTime(ParkWay way, int cardId)
        {
            // Returns true when this lane bans the given card at the current time, on a weekday
            // listed in a rule.
            bool Result = false;
            List<ParkWayStopTime> reList = new ParkWayStopTimeManager().GetByWayId(way.Id);
            if (reList.Count > 0)
            {
                var week = (int)DateTime.Now.DayOfWeek; // 0=周日，1=周一...6=周六
                // Only rules for this exact card id and for today's weekday number are kept.
                var list = reList
                    .Where(o => WeeksContainsDay(o.Weeks, week) && o.CardId == cardId)
                    .ToList();

                if (list != null)
                {
                    foreach (ParkWayStopTime r in list)
                    {
                        // Each rule's hours and minutes are turned into today's start and end
                        // times by building a date string and parsing it.
                        DateTime now = DateTime.Now.Date;
                        String nowStr = now.ToString("yyyy-MM-dd") + " ";
                        DateTime start = Convert.ToDateTime(nowStr + r.StopStartHour.ToString() + ":" + r.StopStartMinute.ToString() + ":00");
                        DateTime end = Convert.ToDateTime(nowStr + r.StopEndHour.ToString() + ":" + r.StopEndMinute.ToString() + ":00");
                        // A window that crosses midnight is shifted by one day. For 22:00 to
                        // 06:00, at 23:00 the end moves to tomorrow 06:00. At 05:00 the start
                        // moves to yesterday 22:00, and both times fall inside.
                        if (end < start)
                        {
                            if (DateTime.Now < start)
                            {
                                start = start.AddDays(-1);
                            }
                            else
                            {
                                end = end.AddDays(1);
                            }
                        }
                        // Both bounds are exclusive, so a car at exactly the start or end minute
                        // is not blocked.
                        if (DateTime.Now > start && DateTime.Now < end)
                        {
                            Result = true;
                            break;
                        }
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Splits a comma list of weekday numbers and trims each one. "7" also counts as Sunday, so
        /// "1, 3,7" matches Monday, Wednesday and Sunday. An empty or blank list matches nothing.
        /// </summary>
        private static bool WeeksContainsDay(string weeks, int dayOfWeek)
        {
            if (string.IsNullOrWhiteSpace(weeks)) return false;
            var target = dayOfWeek.ToString(); // 0=周日，1=周一...6=周六
            foreach (var tok in weeks.Split(','))
            {
                var t = tok?.Trim();
                if (string.IsNullOrEmpty(t)) continue;
                if (t == "7") t = "0"; // 兼容老数据里的 7(周日)
                if (t == target) return true;
            }
            return false;
        }
        #endregion



        /// <summary>
        /// 车道上一辆车与现在车辆相同，且时间距离小于设置值，描述禁止此辆车经过
        /// </summary>
        /// <param name="way"></param>
        /// <param name="carNo"></param>
        /// <param name="times"></param>
        /// <returns></returns>
        public static bool WayLastCar_IsSame(ParkWay way, string carNo, int times)
        {
            // Returns true only when the lane's last plate is this same plate, read less than the
            // given number of seconds ago.
            if (string.IsNullOrWhiteSpace(way.LastCarNo))
            {
                return false;
            }
            if (way.LastCarNo != carNo)
            {
                return false;
            }
            // Zero or a negative window falls back to 30 seconds, so the check can never be
            // switched off this way.
            if (times <= 0)
            {
                times = 30;
            }
            // For example, a last read 20 seconds ago with a 30 second window gives true, and 30
            // seconds or more gives false.
            return (DateTime.Now - (way.LastCarTime).FromUnixTimeStamp()).TotalSeconds < times;
        }

        #region 检查车牌唯一性

        /// <summary>
        /// 检查车牌是否与在场车牌重复
        /// </summary>
        /// <param name="carNo"></param>
        /// <param name="plateID"></param>
        /// <returns></returns>
        public static bool PlateList_CheckPlateRepeat(String carNo, String plateID, int wayType)
        {
            bool result = false;

            // A blank PlateId is never treated as a repeat.
            if (string.IsNullOrWhiteSpace(plateID))
            {
                return result;
            }
            try
            {

                // Entry lanes compare against the plate's in-record, and other lanes against its
                // latest exit record. A repeat means the same PlateId was already used for that
                // record.
                if (wayType == 0)
                {
                    //in
                    ParkingInRecord parkIn = new ParkingInRecordManager().GetByCarNo(carNo);
                    if (parkIn != null)
                    {
                        if (parkIn.PlateId == plateID)
                        {
                            result = true;
                        }
                    }
                }
                else
                {
                    //出
                    ParkingOutRecord parkOut = new ParkingOutRecordManager().GetByCarLast(carNo);
                    if (parkOut != null)
                    {
                        if (parkOut.PlateId == plateID)
                        {
                            result = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Lookup errors are logged and reported as not repeated.
                Log.Error("PlateList_CheckPlateRepeat", e);
            }
            return result;
        }
        #endregion

        #region 显示区域剩余车位

        /// <summary>
        /// Returns the lane's area only when it has area display enabled (ShowAreaLot 1). Every
        /// other case returns null.
        /// </summary>
        public static ParkArea ShowAreaRemainLots(int wayId)
        {
            // The lane and area lookups are used directly, so both rows must exist when this is
            // called.
            ParkWay way = new ParkWayManager().GetById(wayId);
            if (way.AreaId > 0)
            {
                ParkArea pa = new ParkAreaManager().GetById(way.AreaId);
                if (pa.Id > 0)
                {
                    if (pa.ShowAreaLot == 1)
                    {
                        return pa;
                    }
                }
            }
            return null;
        }

        #endregion

        #region 停车位到期减

        /// <summary>
        /// 月卡车停车位到期自动减位
        /// </summary>
        /// <returns></returns>
        public static Car CarExpirationLotDecrease(ParkWay way, Car parkCar, string carNo)
        {
            //查找车辆
            List<Car> mCars = new CarManager().GetByUserTel(parkCar.CardId, parkCar.UserTel);
            // Applies only to an owner group with more than one vehicle under the same card and
            // phone.
            if (mCars.Count > 1)
            {
                List<Car> cCars = mCars.Where(o => o.ValidEnd.FromUnixTimeStamp() <= DateTime.Now).ToList();
                if (cCars == null || cCars.Count == 0)
                {
                    return parkCar;
                }
                else
                {
                    // Nothing changes when no vehicle has expired, or when all of them have, so
                    // the group keeps its space count.
                    if (cCars.Count == mCars.Count)
                    {
                        return parkCar;
                    }
                    // Space count falls by the number of expired vehicles, with a minimum of 1.
                    // For example, 3 spaces with 1 expired give 2, and 3 with 2 expired give 1.
                    int newParkSpaceType = parkCar.ParkSpaceType - cCars.Count;
                    if (newParkSpaceType < 1) newParkSpaceType = 1;
                    Car cModel = new Car();
                    // The first still-valid vehicle supplies the validity dates and phone number
                    // copied to the group.
                    foreach (Car c in mCars)
                    {
                        if (c.ValidEnd.FromUnixTimeStamp() > DateTime.Now)
                        {
                            cModel = c;
                            break;
                        }
                    }
                    if (cModel.Id > 0)
                    {
                        long validFrom = cModel.ValidFrom;
                        long validEnd = cModel.ValidEnd;
                        String userTel = cModel.UserTel;
                        // Every vehicle in the group is updated. Expired ones get the valid dates,
                        // and all get the new space count. At a count of 1, the phone moves into
                        // ParkSpace, so GetParkSpaceType reports type 1 afterwards.
                        foreach (Car c in mCars)
                        {
                            if (c.ValidEnd.FromUnixTimeStamp() <= DateTime.Now)
                            {
                                c.ValidFrom = validFrom;
                                c.ValidEnd = validEnd;
                            }
                            c.ParkSpaceType = newParkSpaceType;
                            if (c.ParkSpaceType == 1)
                            {
                                c.ParkSpace = userTel;
                                c.UserTel = "";
                            }
                            c.UpdateUser = "";
                            CarManager cm = new CarManager();
                            cm.Update(c);
                            // The caller's car is replaced by its updated copy, so the space type
                            // computed after this call reflects the reduction.
                            if (c.Id == parkCar.Id)
                            {
                                parkCar = c;
                            }
                        }
                        WriteLog(way, LocalizationHelper.GetString("CheWeiJian") + cCars.Count.ToString() + LocalizationHelper.GetString("XianYouCheWei") + newParkSpaceType.ToString());
                    }
                }

            }
            return parkCar;
        }

        #endregion
    }
}
