/*
 * The booth's look-up and set-up calls: traffic records of each kind (in-park, exits, arrears,
 * abnormal) paged from their managers with the plate search and time range, one record's detail,
 * the card types, the registered cars (or the black list) paged with their filters, and saving a
 * lane's settings with its device. Paged calls take start and length and answer {rows, total};
 * rows carry the member names of the booth's RecordRowDto, RecordDetailDto, IdNameDto and
 * CarRowDto. Black-list rows have no owner, so a name or phone filter matches none of them. A
 * stored camera key sent back as the mask "********", or left blank, is kept.
 */
using System.Globalization;
using System.Text.Json;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Request;
using CarParking.Service.Manager;

namespace CarParking.Web.Service
{
    public static partial class ClientApi
    {
        /// <summary>车道配置中表示"保持原密钥"的掩码</summary>
        private const string MaskedKey = "********";

        /// <summary>
        /// 通行记录分页：kind 为 in（场内）/ out（出场）/ arrear（未结欠费）/ ab（异常）
        /// </summary>
        private static object GetRecords(ApiCall call)
        {
            var kind = call.Str("kind");
            var carNo = call.Str("search").Trim();
            // start and length come from the booth's table paging, and length defaults to 50 when
            // absent.
            var (page, size) = Paging(call.Int("start"), call.Int("length", 50));
            // Either time bound may be absent, and a missing one leaves that request property
            // unset.
            var startTime = call.Date("startTime");
            var endTime = call.Date("endTime");
            switch (kind)
            {
                case "in":
                {
                    // The plate text filters the in-park list, which is sorted by InTime
                    // descending so the newest entry comes first.
                    var request = new ParkingInRecordRequest { CarTypeId = -1, CarNo = carNo, Page = page, PageSize = size, SortName = "InTime", IsDesc = true };
                    if (startTime != null) request.StartTime = startTime.Value;
                    if (endTime != null) request.EndTime = endTime.Value;
                    var result = new ParkingInRecordManager().GetAllPaged(request);
                    // In-park rows have no exit time, so timeInfo shows the entry time alone.
                    return Page(result.Items.Select(r => RecordRow(r.Id, r.CarNo, r.CardName, r.InTimeName, "", r.AmountMoney, r.Remark)), result.TotalCount);
                }
                case "out":
                {
                    // Exit records are sorted by OutTime descending, and the time range is set on
                    // StartTime/EndTime as for in-park records.
                    var request = new ParkingOutRecordRequest { CarTypeId = -1, OutType = -1, CarNo = carNo, Page = page, PageSize = size, SortName = "OutTime", IsDesc = true };
                    if (startTime != null) request.StartTime = startTime.Value;
                    if (endTime != null) request.EndTime = endTime.Value;
                    var result = new ParkingOutRecordManager().GetAllPaged(request);
                    return Page(result.Items.Select(r => RecordRow(r.Id, r.CarNo, r.CardName, r.InTimeName, r.OutTimeName, r.AmountMoney, r.Remark)), result.TotalCount);
                }
                case "arrear":
                {
                    // RecStatus 0 limits the list to unsettled arrears. The time range filters on
                    // exit time rather than entry time.
                    var request = new ParkingArrearsRequest { RecStatus = 0, CarNo = carNo, Page = page, PageSize = size, SortName = "OutTime", IsDesc = true };
                    if (startTime != null) request.StartOutTime = startTime.Value;
                    if (endTime != null) request.EndOutTime = endTime.Value;
                    var result = new ParkingArrearsManager().GetAllPaged(request);
                    // An arrears row shows the owed Fee as its amount and the exit remark as its
                    // remark.
                    return Page(result.Items.Select(r => RecordRow(r.Id, r.CarNo, r.CardName, r.InTimeName, r.OutTimeName, r.Fee, r.OutRemark)), result.TotalCount);
                }
                case "ab":
                {
                    // Abnormal records are sorted by their last update, and the range goes to
                    // StartDateTime/EndDateTime.
                    var request = new ParkingAbnormalRequest { CarNo = carNo, Page = page, PageSize = size, SortName = "UpdateDate", IsDesc = true };
                    if (startTime != null) request.StartDateTime = startTime.Value;
                    if (endTime != null) request.EndDateTime = endTime.Value;
                    var result = new ParkingAbnormalManager().GetAllPaged(request);
                    // A null amount leaves the abnormal row's amount text empty and makes
                    // hasAmount false.
                    return Page(result.Items.Select(r => RecordRow(r.Id, r.CarNo, r.CardName, r.InTimeName, "", null, r.Remark)), result.TotalCount);
                }
                default:
                    // An unknown kind fails with the kind echoed back in the message.
                    return ApiCall.Fail("未知记录类型: " + kind);
            }
        }

        /// <summary>
        /// 单条通行记录详情：进出通道、操作员、进出方式、金额、停车时长、备注与进出场图片
        /// </summary>
        private static object GetRecordDetail(ApiCall call)
        {
            var kind = call.Str("kind");
            var id = call.Int("id");
            // detail stays null when the id finds nothing, and the final line turns that into a
            // not-found failure.
            object? detail = null;
            switch (kind)
            {
                case "in":
                {
                    var manager = new ParkingInRecordManager();
                    var entity = manager.GetById(id);
                    // A missing record breaks out of the switch instead of returning, so all four
                    // kinds share one not-found answer.
                    if (entity == null) break;
                    var r = manager.ToModel(entity);
                    // Every kind answers the same member set, with empty strings or 0 where a kind
                    // has no such value, so the booth reads a single RecordDetailDto shape.
                    detail = new
                    {
                        kind, id = r.Id, carNo = r.CarNo, cardName = r.CardName ?? "", inTime = r.InTimeName, outTime = "",
                        inWayName = r.InWayIdName, outWayName = "", inOperator = r.InOperatorId, outOperator = "",
                        inTypeName = r.InTypeName, outTypeName = "", amountMoney = r.AmountMoney, paidMoney = r.PaidMoney,
                        discountMoney = r.DiscountMoney, fee = 0m, parkingTime = r.ParkingTime, remark = r.Remark, inRemark = "",
                        inImg = r.InImg, outImg = "",
                    };
                    break;
                }
                case "out":
                {
                    var manager = new ParkingOutRecordManager();
                    var entity = manager.GetById(id);
                    if (entity == null) break;
                    var r = manager.ToModel(entity);
                    detail = new
                    {
                        kind, id = r.Id, carNo = r.CarNo, cardName = r.CardName ?? "", inTime = r.InTimeName, outTime = r.OutTimeName,
                        inWayName = r.InWayIdName, outWayName = r.OutWayIdName, inOperator = r.InOperatorId, outOperator = r.OutOperatorId,
                        inTypeName = r.InTypeName, outTypeName = r.OutTypeName, amountMoney = r.AmountMoney, paidMoney = r.PaidMoney,
                        discountMoney = r.DiscountMoney, fee = 0m, parkingTime = r.ParkingTime, remark = r.Remark, inRemark = r.InRemark,
                        inImg = r.InImg, outImg = r.OutImg,
                    };
                    break;
                }
                case "arrear":
                {
                    var manager = new ParkingArrearsManager();
                    var entity = manager.GetById(id);
                    if (entity == null) break;
                    var r = manager.ToModel(entity);
                    // Only arrears fill fee, with the owed amount, and their remark is the exit
                    // remark.
                    detail = new
                    {
                        kind, id = r.Id, carNo = r.CarNo, cardName = r.CardName ?? "", inTime = r.InTimeName, outTime = r.OutTimeName,
                        inWayName = r.InWayIdName, outWayName = r.OutWayIdName, inOperator = r.InOperatorId, outOperator = r.OutOperatorId,
                        inTypeName = r.InTypeName, outTypeName = r.OutTypeName, amountMoney = r.AmountMoney, paidMoney = r.PaidMoney,
                        discountMoney = r.DiscountMoney, fee = r.Fee, parkingTime = r.ParkingTime, remark = r.OutRemark, inRemark = r.InRemark,
                        inImg = r.InImg, outImg = r.OutImg,
                    };
                    break;
                }
                case "ab":
                {
                    var manager = new ParkingAbnormalManager();
                    var entity = manager.GetById(id);
                    if (entity == null) break;
                    var r = manager.ToModel(entity);
                    detail = new
                    {
                        kind, id = r.Id, carNo = r.CarNo, cardName = r.CardName, inTime = r.InTimeName, outTime = "",
                        inWayName = r.InWayIdName, outWayName = "", inOperator = "", outOperator = "",
                        inTypeName = EnumDescription.GetFieldText(r.InType), outTypeName = "",
                        amountMoney = 0m, paidMoney = 0m, discountMoney = 0m, fee = 0m, parkingTime = "", remark = r.Remark, inRemark = "",
                        inImg = r.InImg, outImg = "",
                    };
                    break;
                }
                default:
                    return ApiCall.Fail("未知记录类型: " + kind);
            }
            return detail == null ? ApiCall.Fail("记录不存在") : ApiCall.Ok(detail);
        }

        /// <summary>
        /// 车辆类型（卡类）列表
        /// </summary>
        private static object GetCardTypes(ApiCall call) =>
            ApiCall.Ok(new CardTypeManager().GetAll().Select(t => new { id = t.Id, name = t.CardName, cardName = t.CardName }).ToList());

        /// <summary>
        /// 入库车辆分页：车牌、卡类、姓名、电话过滤；cardTypeId 为 -2 时查黑名单
        /// </summary>
        private static object GetCars(ApiCall call)
        {
            var carNo = call.Str("search").Trim();
            var (page, size) = Paging(call.Int("start"), call.Int("length", 50));
            // -1 is the default card filter, and -2 switches the query to the black list.
            var cardTypeId = call.Int("cardTypeId", -1);
            var trueName = call.Str("trueName").Trim();
            var phone = call.Str("phone").Trim();
            if (cardTypeId == -2)
            {
                // 黑名单没有车主姓名与电话，按姓名或电话查询时没有匹配
                if (trueName != "" || phone != "")
                    return Page(Array.Empty<object>(), 0);
                // The black list is paged with the plate filter only.
                var black = new BlackCarManager().GetAllPaged(new BlackCarRequest { CarNo = carNo, Page = page, PageSize = size });
                var blackName = LocalizationHelper.GetString("HeiMingDanCheLiang");
                // Black-list rows take the car-row shape, with cardKind Black, the localized
                // black-list name, the ban reason as remark and no balance.
                return Page(black.Items.Select(b => new
                {
                    id = b.Id, cardTypeId = -2, cardKind = (int)CardTypeEnum.Black, carNo = b.CarNo, cardName = blackName,
                    trueName = "", phone = "", startDate = DateText(b.StartTime), endDate = DateText(b.EndTime),
                    balance = "", remark = b.Reason, hasBalance = false,
                }), black.TotalCount);
            }
            // Name and phone go to the car query as given, empty strings included.
            var request = new CarRequest
            {
                CarNo = carNo, CarTypeId = cardTypeId, Username = trueName, UserTel = phone,
                Page = page, PageSize = size,
            };
            var cars = new CarManager().GetAllPaged(request);
            // Balance uses two decimals in the invariant culture, so 8.5 gives "8.50". hasBalance
            // is true only above 0.
            return Page(cars.Items.Select(c => new
            {
                id = c.Id, cardTypeId = c.CardId, cardKind = (int)c.Cardtype, carNo = c.CarNo, cardName = c.CardName ?? "",
                trueName = c.Username, phone = c.UserTel, startDate = DateText(c.ValidFrom), endDate = DateText(c.ValidEnd),
                balance = c.Balance.ToString("0.00", CultureInfo.InvariantCulture), remark = c.Remark, hasBalance = c.Balance > 0,
            }), cars.TotalCount);
        }

        /// <summary>
        /// 保存车道配置：车道名称、编号、方向、备注写入车道，相机与显示屏参数写入车道设备（无则新建）
        /// </summary>
        private static object SaveLane(ApiCall call)
        {
            // The lane settings arrive as a JSON object in the "request" parameter and are read
            // through a nested ApiCall.
            var req = Nested(call, "request");
            var wayId = req.Int("wayId");
            var ways = new ParkWayManager();
            var way = ways.GetById(wayId);
            if (way == null)
                return ApiCall.Fail("车道不存在");
            var cameraType = req.Int("cameraType");
            // Only the four listed camera types are accepted. Anything else fails before the lane
            // or the device is touched.
            if (cameraType is not ((int)CameraTypeEnum.ZS or (int)CameraTypeEnum.HX or (int)CameraTypeEnum.QY or (int)CameraTypeEnum.XLT))
                return ApiCall.Fail("不支持的相机类型，请选择臻识/华夏/芊熠/信路通");

            var name = req.Str("wayName").Trim();
            // A blank name keeps the current lane name. Number, direction and note are overwritten
            // even when blank.
            if (name != "")
                way.WayName = name;
            way.WayNo = req.Str("wayNo").Trim();
            way.WayType = req.Int("wayType");
            way.Display = req.Str("note").Trim();
            way.UpdateDate = DateTime.Now.ToUnixTimeStamp();
            way.UpdateUser = call.OperatorName;
            // If the lane save fails, the method returns before the device is changed.
            if (!ways.Update(way))
                return ApiCall.Fail("车道保存失败");

            var devices = new ParkDeviceManager();
            // The lane's existing device is edited. If there is none, a new one bound to this lane
            // is built and added below.
            var dev = devices.GetByWayId(wayId) ?? new ParkDevice { WayId = wayId };
            // Any non-zero hasCamera is stored as 1, and the same rule holds for the other on/off
            // flags.
            dev.HasCarmera = req.Int("hasCamera") != 0 ? 1 : 0;
            dev.CameraType = (CameraTypeEnum)cameraType;
            dev.CameraIp = req.Str("cameraIp").Trim();
            dev.CameraPort = req.Int("cameraPort");
            dev.CameraSn = req.Str("cameraSn").Trim();
            var key = req.Str("cameraKey").Trim();
            // A blank key or the mask keeps the stored key, so a form that shows "********" can be
            // sent back unchanged. For a new device the key is then left unset.
            if (key != "" && key != MaskedKey)
                dev.CameraKey = key;
            dev.Camera485 = req.Int("camera485");
            dev.CameraIo = req.Int("cameraIo");
            dev.CameraRecomeFilter = req.Int("cameraRecomeFilter");
            dev.AllowCloseGate = req.Int("allowCloseGate") != 0 ? 1 : 0;
            dev.HasOffline = req.Int("hasOffline") != 0 ? 1 : 0;
            dev.TwoGate = req.Int("twoGate");
            var ledType = req.Int("ledType");
            // A ledType of 0 or below falls back to LedTypeEnum.YB.
            dev.LedType = ledType > 0 ? (LedTypeEnum)ledType : LedTypeEnum.YB;
            dev.LedIp = req.Str("ledIp").Trim();
            dev.LedLines = req.Int("ledLines");
            dev.LedDisplay = req.Str("ledDisplay").Trim();
            dev.QrCode = req.Int("qrCode") != 0 ? 1 : 0;
            dev.SetVoice = req.Int("setVoice") != 0 ? 1 : 0;
            // A device with an Id above 0 already exists and is updated, and a failed update is
            // reported.
            if (dev.Id > 0)
            {
                if (!devices.Update(dev))
                    return ApiCall.Fail("车道设备保存失败");
            }
            else
            {
                devices.Add(dev);
            }
            // Only the lane is pushed here, unlike Pushed, which also sends the space count.
            UserHub.PushWay(wayId).GetAwaiter().GetResult();
            return ApiCall.Ok(null, "车道配置已保存");
        }

        /// <summary>start/length 换算为管理器的页码（从 1 起）与每页条数</summary>
        private static (int Page, int Size) Paging(int start, int length)
        {
            // A length of 0 or below falls back to 50 rows.
            var size = length > 0 ? length : 50;
            // A negative start counts as 0, and integer division gives a 1-based page. Start 100
            // with length 50 gives page 3, and start 120 also gives page 3 because the start
            // rounds down to its page.
            return (Math.Max(0, start) / size + 1, size);
        }

        /// <summary>
        /// Rows are turned into a list, so the answer holds the rows themselves rather than a
        /// deferred query.
        /// </summary>
        private static object Page<T>(IEnumerable<T> rows, int total) => ApiCall.Ok(new { rows = rows.ToList(), total });

        private static object RecordRow(int id, string carNo, string? cardName, string inTime, string outTime, decimal? amount, string remark)
        {
            // Amounts use two decimals in the invariant culture, so 12.5 gives "12.50". A null
            // amount gives an empty string.
            var money = amount?.ToString("0.00", CultureInfo.InvariantCulture) ?? "";
            // amount and amountInfo carry the same text. hasAmount compares the nullable amount,
            // so null gives false.
            return new
            {
                id, carNo, cardName = cardName ?? "", inTime, outTime, amount = money, amountInfo = money,
                timeInfo = outTime == "" ? inTime : inTime + " → " + outTime, remark, hasAmount = amount > 0,
            };
        }

        /// <summary>日期（yyyy-MM-dd）；未设置的起始日与"无截止日"（DateTime.MaxValue）为空</summary>
        private static string DateText(long stamp)
        {
            var time = stamp.FromUnixTimeStamp();
            // DateTime.MaxValue stands for no end date, and anything at or before DefaultDate
            // stands for an unset start. Both show as blank.
            if (time == DateTime.MaxValue || time <= DateExtensions.DefaultDate)
                return "";
            // Set dates are formatted as yyyy-MM-dd in the invariant culture.
            return time.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>读取请求中作为对象传入的参数（如 SaveLaneRequest）</summary>
        private static ApiCall Nested(ApiCall call, string name)
        {
            var text = call.Str(name);
            // A missing or empty parameter gives an ApiCall over a default JsonElement instead of
            // a parse error.
            if (text == "")
                return new ApiCall(default);
            using var doc = JsonDocument.Parse(text);
            // Clone copies the root out of the document, which the using disposes when the method
            // returns. The returned ApiCall therefore does not depend on the disposed document.
            return new ApiCall(doc.RootElement.Clone());
        }
    }
}
