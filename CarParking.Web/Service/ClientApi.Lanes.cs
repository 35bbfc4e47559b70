/*
 * The lane console's booth calls. A lane's recent plate reads come from WayRecordHelper and its
 * log from SystemLogManager; the open-gate reasons are those of the lane's direction and of a lane
 * with or without a car. Opening the gate settles a waiting car through WayProcess.LetGo (free,
 * arrears or cash), writes the OpenGateRecord and clears the lane. Close, capture, long-open,
 * clearing the vehicle and allowing or forbidding entry change the lane and go to its log: the
 * barrier and the camera are devices the server only records the commands for. Recalc prices the
 * waiting car again through CalculateFee; Modify corrects the plate and card type of the lane's
 * in-park record and runs the lane decision again for the corrected plate; AddCar writes an
 * in-park record by hand; UploadPlateImage stores a capture in the picture folder and answers its
 * /car/ address. Every change to a lane is pushed to the booths that show it.
 */
using CarParking.Comm;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.Service;
using CarParking.Service.Manager;
using CarParking.Service.Service.Device;
using CarParking.Service.Way;

namespace CarParking.Web.Service
{
    public static partial class ClientApi
    {
        /// <summary>车道最近识别记录，新的在前</summary>
        private static object GetWayOcrRecords(ApiCall call) =>
            ApiCall.Ok(WayRecordHelper.GetItem(call.Int("wayId")).Reverse()
                .Select(r => new { r.WayId, r.CarNo, r.Card, r.Time, r.Date, r.Image }).ToList());

        /// <summary>车道日志，新的在前，按当前语言替换日志中的资源键</summary>
        private static object GetWayEvents(ApiCall call) =>
            ApiCall.Ok(new SystemLogManager().GetRecentByWay(call.Int("wayId")).Select(e => new
            {
                e.Id,
                title = LocalizationHelper.LocalizeLogContent(e.LogTitle),
                desc = LocalizationHelper.LocalizeLogContent(e.LogDesc),
                e.CreateDate,
                e.CreateDateName,
                orderId = e.LogKey,
            }).ToList());

        /// <summary>开闸原因：按车道方向（入口/出口）与车道上有无车辆</summary>
        private static object GetOpenReasons(ApiCall call)
        {
            // The lane is looked up on each call, and an unknown wayId fails before any reasons
            // are read.
            var way = new ParkWayManager().GetById(call.Int("wayId"));
            if (way == null)
                return ApiCall.Fail("车道不存在");
            // Only WayType 0 counts as the entry side (IsOut 0). Every other lane type is matched
            // against the exit reasons (IsOut 1).
            var isOut = way.WayType == 0 ? 0 : 1;
            // A lane with a blank plate offers the no-car reasons, so opening an empty lane shows
            // a different list than opening one with a car on it.
            var gateType = string.IsNullOrWhiteSpace(way.CarNo) ? OpenGateTypeEnum.NoCar : OpenGateTypeEnum.HasCar;
            // The full reason list is filtered in memory, and only the reason texts are returned.
            return ApiCall.Ok(new OpenGateReasonManager().GetAll()
                .Where(r => r.IsOut == isOut && r.OpenGateType == gateType).Select(r => r.Reason).ToList());
        }

        /// <summary>
        /// 开闸：type 0 确认/免费，1 欠费，2 现金，4 POS 收费中（车辆留在车道）。车道上有待放行的车辆时
        /// 经 LetGo 结算放行；随后写开闸记录并清空车道
        /// </summary>
        private static object Open(ApiCall call)
        {
            var way = new ParkWayManager().GetById(call.Int("wayId"));
            if (way == null)
                return ApiCall.Fail("车道不存在");
            var type = call.Int("type");
            // The reason is trimmed first, so a reason of only spaces counts as missing when the
            // park setting IsNeedReason is 1.
            var reason = call.Str("reason").Trim();
            if (new ParkSettingManager().GetEntity().IsNeedReason == 1 && reason == "")
                return ApiCall.Fail("请填写开闸原因");
            // Reason and remark are joined with a comma and blank parts are dropped. Reason "A"
            // with an empty remark gives "A", both given gives "A,B", and neither gives an empty
            // text that Desc then leaves out.
            var text = string.Join(",", new[] { reason, call.Str("remark").Trim() }.Where(s => s != ""));
            way.Watcher = call.OperatorName;
            // 操作员存入车道：WayProcess 与计费都会重新载入车道
            new ParkWayManager().Update(way);
            var message = "开闸成功";
            // A car is settled only when the lane holds a plate whose status is neither Welcome
            // nor GoodTrip. Otherwise the gate is opened for the record and the log alone.
            if (!string.IsNullOrWhiteSpace(way.CarNo) && way.CarStatus is not (WayCarStatus.Welcome or WayCarStatus.GoodTrip))
            {
                // LetGo gets the caller's type as its settle mode and the joined text as its
                // remark. A failed settlement returns its message before any open record is
                // written or the lane is cleared.
                var result = new WayProcess(way.Id).LetGo(way, way.CarNo, TranTypeEnum.Manual, type, 0, text);
                if (!result.Status)
                    return ApiCall.Fail(result.Message);
                // Type 4 returns right after the push, with no open record, no gate log and no
                // clearing, so the car stays on the lane.
                if (type == 4)
                    return Pushed(way.Id, ApiCall.Ok(null, result.Message));
                // A non-empty LetGo message replaces the default success text once its resource
                // keys are localized.
                if (!string.IsNullOrWhiteSpace(result.Message))
                    message = LocalizationHelper.LocalizeLogContent(result.Message);
            }
            // The open record and the log are written before the lane is cleared, so they still
            // read the lane's plate, order id and entry image.
            CarArrivalHandling.CreateOpenRecord(call.OperatorName, way, text, way.InImage);
            new SystemLogManager().Way(way.Id, way.OrderId, "开闸", Desc(call, text), way.CarNo);
            new ParkWayManager().ClearWayInfomation(way);
            // The booths get the cleared lane and the space count before the answer is returned.
            return Pushed(way.Id, ApiCall.Ok(null, message));
        }

        /// <summary>
        /// Close changes nothing on the lane. It only saves it, logs the close title and answers
        /// the fixed message.
        /// </summary>
        private static object Close(ApiCall call) =>
            WayCommand(call, _ => "关闸", "关闸指令已记录");

        /// <summary>
        /// TriggerFlag 1 is saved with the lane, and the log entry carries the capture title.
        /// </summary>
        private static object Trigger(ApiCall call) =>
            WayCommand(call, way => { way.TriggerFlag = 1; return "抓拍"; }, "抓拍指令已记录");

        /// <summary>车队模式（常开）：每次调用切换 IsLock</summary>
        private static object Team(ApiCall call) =>
            WayCommand(call, way => (way.IsLock = !way.IsLock) ? "车队模式开" : "车队模式关");

        /// <summary>
        /// ClearWayInfomation runs inside the delegate, and WayCommand then saves the lane again.
        /// The log still names the car, because WayCommand read the plate before the change.
        /// </summary>
        private static object Clear(ApiCall call) =>
            WayCommand(call, way => { new ParkWayManager().ClearWayInfomation(way); return "清除车辆"; }, "清除成功");

        /// <summary>
        /// The allow flag is stored as IsAllowEnter 1 or 0, and the stored value picks the
        /// localized log title. With no message given, that title is also the answer.
        /// </summary>
        private static object SetAllowEnter(ApiCall call) =>
            WayCommand(call, way => LocalizationHelper.GetString((way.IsAllowEnter = call.Bool("allow") ? 1 : 0) == 1 ? "YuanXuJinRu" : "BuYuanXuJinRu"));

        /// <summary>
        /// 车道指令：change 改动车道并给出日志标题；保存车道，写车道日志，推送车道，以 message（未给出时为日志标题）作答
        /// </summary>
        private static object WayCommand(ApiCall call, Func<ParkWay, string> change, string? message = null)
        {
            var ways = new ParkWayManager();
            var way = ways.GetById(call.Int("wayId"));
            if (way == null)
                return ApiCall.Fail("车道不存在");
            // The plate is read before change runs, because a change such as Clear empties it and
            // the log must name the car that was on the lane.
            var carNo = way.CarNo;
            // change edits the loaded lane and returns the log title. It runs before Update so
            // that its edits are what gets saved.
            var title = change(way);
            ways.Update(way);
            new SystemLogManager().Way(way.Id, way.OrderId, title, Desc(call, ""), carNo);
            // The answer falls back to the log title when no message was passed, as for Team and
            // SetAllowEnter.
            return Pushed(way.Id, ApiCall.Ok(null, message ?? title));
        }

        /// <summary>重新计费：按车道当前车辆的入场记录经 CalculateFee 重算应缴；无须缴费时经 LetGo 放行并要求本机开闸</summary>
        private static object Recalc(ApiCall call)
        {
            var ways = new ParkWayManager();
            var way = ways.GetById(call.Int("wayId"));
            if (way == null)
                return ApiCall.Fail("车道不存在");
            if (string.IsNullOrWhiteSpace(way.CarNo))
                return ApiCall.Fail("当前车道无车牌");
            var inManager = new ParkingInRecordManager();
            // The lane's own CarInId is tried first. When it is 0 or finds nothing, the in-park
            // record is looked up by the plate instead.
            var carIn = (way.CarInId > 0 ? inManager.GetById(way.CarInId) : null) ?? inManager.GetByCarNo(way.CarNo);
            if (carIn == null)
                return ApiCall.Fail(LocalizationHelper.GetString("RuChangJiluBuCunZai"));
            // CalculateFee prices the record for this lane, and its amounts are copied onto the
            // lane so the booth shows the recalculated bill.
            var fee = new CalculateFee(carIn, way.Id);
            way.Amount = fee.AmountParking;
            way.Discount = fee.AmountDiscount;
            way.Paid = fee.AmountPaid;
            way.ArrearsMoney = fee.AmountArrears;
            // Outstanding arrears are added to the amount still due, so 12.00 waiting plus 3.00
            // arrears gives WaitPay 15.00.
            way.WaitPay = fee.AmountWaitPay + fee.AmountArrears;
            way.CarInId = carIn.Id;
            way.Watcher = call.OperatorName;
            var carNo = way.CarNo;
            // The remark is the localized fee word plus WaitPay in N2 format, for example 15 shown
            // with two decimals. It serves as the log text, the lane remark and the answer
            // message.
            var remark = LocalizationHelper.GetString("ShouFei") + way.WaitPay.ToString("N2");
            new SystemLogManager().Way(way.Id, way.OrderId, "重新计费", Desc(call, remark), carNo);
            // Nothing due (zero or below) releases the car, while any positive amount keeps it
            // waiting.
            var open = way.WaitPay <= 0;
            if (open)
            {
                // The release uses mode 0, the confirm/free mode of Open, with an empty remark. A
                // failure returns its message and nothing is pushed.
                var result = new WayProcess(way.Id).LetGo(way, carNo, TranTypeEnum.Manual, 0, 0, "");
                if (!result.Status)
                    return ApiCall.Fail(result.Message);
            }
            else
            {
                // With money due, the remark and the WaitingPay status are saved together with the
                // copied amounts. The release branch does not save the lane here.
                way.Remark = remark;
                way.CarStatus = WayCarStatus.WaitingPay;
                ways.Update(way);
            }
            // requireClientOpen tells the booth to raise the barrier itself. cardName is read from
            // the model of the updated lane.
            return Pushed(way.Id, ApiCall.Ok(new
            {
                carNo,
                needPayMoney = way.WaitPay,
                cardName = ways.ToModel(way).CardName,
                carTypeId = way.CarTypeId,
                requireClientOpen = open,
            }, remark));
        }

        /// <summary>改牌所需：车道上的车牌、其在场记录与车道当前车辆类型</summary>
        private static object GetModifyContext(ApiCall call)
        {
            var way = new ParkWayManager().GetById(call.Int("wayId"));
            if (way == null)
                return ApiCall.Fail("车道不存在");
            if (string.IsNullOrWhiteSpace(way.CarNo))
                return ApiCall.Fail("没有找到车牌");
            var inManager = new ParkingInRecordManager();
            // This is the same lookup as in Recalc: the lane's CarInId first, then the plate.
            var carIn = (way.CarInId > 0 ? inManager.GetById(way.CarInId) : null) ?? inManager.GetByCarNo(way.CarNo);
            // parkingInId is 0 when no in-park record was found. cardNo carries the lane's
            // CarTypeId, which Modify later writes as the record's CardNo.
            return ApiCall.Ok(new { wayId = way.Id, parkingInId = carIn?.Id ?? 0, carNo = way.CarNo, cardNo = way.CarTypeId });
        }

        /// <summary>
        /// 改牌：在场记录（给定的，或更正后车牌的）改为新车牌与车辆类型并标记已修改，再按更正后的车牌重新处理车道
        /// </summary>
        private static object Modify(ApiCall call)
        {
            var way = new ParkWayManager().GetById(call.Int("wayId"));
            if (way == null)
                return ApiCall.Fail("车道不存在");
            var carNo = call.Str("carNo").Trim();
            if (carNo == "")
                return ApiCall.Fail("车牌不能为空");
            var inManager = new ParkingInRecordManager();
            // The record id the booth sent back is tried first, then a record already filed under
            // the corrected plate. If neither exists, no record changes, but the log and the lane
            // decision still run.
            var carIn = inManager.GetById(call.Int("parkingInId")) ?? inManager.GetByCarNo(carNo);
            if (carIn != null)
            {
                carIn.CarNo = carNo;
                carIn.CardNo = call.Int("cardNo");
                // IncpChanged 1 marks the record as corrected by hand.
                carIn.IncpChanged = 1;
                if (!inManager.Update(carIn))
                    return ApiCall.Fail("车牌修改失败");
            }
            // The log text pairs the lane's old plate with the corrected one and is filed under
            // the corrected plate.
            new SystemLogManager().Way(way.Id, way.OrderId, "改牌", Desc(call, LocalizationHelper.LogCombine(
                LocalizationHelper.LogPart("ChePaiHaoMa", way.CarNo), LocalizationHelper.LogPart("ZhuanHuanWei", carNo))), carNo);
            // Receive runs the lane decision again for the corrected plate. It reuses the lane's
            // plate colour, plate type and entry image, with the source set to unknown.
            new WayService().Receive(way.Id, carNo, way.CarNoColor, way.CarNoType, way.InImage, CarNoSourceEnum.Unknown, call.OperatorName, "", true);
            return Pushed(way.Id, ApiCall.Ok(null, "数据保存成功"));
        }

        /// <summary>手工补录在场车辆：按给定车牌、车辆类型、进场时间与入口写入场记录</summary>
        private static object AddCar(ApiCall call)
        {
            var carNo = call.Str("carNo").Trim();
            if (carNo == "")
                return ApiCall.Fail("车牌不能为空");
            var way = new ParkWayManager().GetById(call.Int("wayId"));
            if (way == null)
                return ApiCall.Fail("车道不存在");
            var inTime = call.Date("inTime");
            if (inTime == null)
                return ApiCall.Fail("进场时间格式不正确");
            var inManager = new ParkingInRecordManager();
            // A plate that is already in the park is refused, so hand entry never creates a second
            // in-park record for the same plate.
            if (inManager.GetByCarNo(carNo) != null)
                return ApiCall.Fail(carNo + LocalizationHelper.GetString("YiZaiChangNei"));
            var carIn = new ParkingInRecord();
            // UpdateParkingIn fills the new record for this lane, plate and card type. The lines
            // after it then set the time, entry type, operator and remark.
            CarArrivalHandling.UpdateParkingIn(carIn, way.Id, carNo, "", call.Int("cardNo"), 0, 0);
            // The given entry time, not the current time, becomes both InTime and UpdateDate as a
            // Unix stamp.
            carIn.InTime = carIn.UpdateDate = inTime.Value.ToUnixTimeStamp();
            carIn.InType = TranTypeEnum.CustomerService;
            carIn.InOperatorId = carIn.UpdateUser = call.OperatorName;
            carIn.Remark = LocalizationHelper.GetString("KeFuBuLu");
            // Add returns the record, and an Id of 0 is treated as a failed save.
            if (inManager.Add(carIn).Id == 0)
                return ApiCall.Fail(LocalizationHelper.GetString("BcRcjlSb"));
            // The log shows the entry time in the general ("G") pattern of the current culture.
            new SystemLogManager().Way(way.Id, carIn.OrderId, carIn.Remark, Desc(call, carIn.InTime.FromUnixTimeStamp().ToString("G")), carNo);
            return Pushed(way.Id, ApiCall.Ok(null, carIn.Remark + " " + carNo));
        }

        /// <summary>上传抓拍图：存入图片目录，返回 /car/ 下的公开地址</summary>
        private static object UploadPlateImage(ApiCall call)
        {
            // A missing or zero-length upload is refused before any file is created.
            if (call.File == null || call.File.Length == 0)
                return ApiCall.Fail("没有上传图片");
            // The name is a timestamp to the millisecond plus the upload's file name.
            // Path.GetFileName drops any directory part the client sent, so the file is written in
            // the picture folder.
            var name = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Path.GetFileName(call.File.FileName);
            // File.Create replaces any file with the same name, and the using closes the stream
            // before the address is returned.
            using (var stream = File.Create(Path.Combine(AppSetting.PicFullPath(), name)))
                call.File.CopyTo(stream);
            return ApiCall.Ok(RecordImagePath.ToPublicUrlFromFileName(name));
        }

        /// <summary>
        /// For operator X with text "A,B" the result is "操作员:X，A,B". With empty text only the
        /// operator part remains.
        /// </summary>
        private static string Desc(ApiCall call, string text) =>
            text == "" ? "操作员:" + call.OperatorName : "操作员:" + call.OperatorName + "，" + text;

        /// <summary>推送车道与车位后作答</summary>
        private static object Pushed(int wayId, object reply)
        {
            // Both pushes are waited on synchronously, so the answer goes out only after the lane
            // and the space count have been pushed to the booths.
            UserHub.PushWay(wayId).GetAwaiter().GetResult();
            UserHub.PushSpace().GetAwaiter().GetResult();
            return reply;
        }
    }
}
