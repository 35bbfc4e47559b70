/*
 * The device callback: the booth (or a lane box) posts each camera event here, with the shared
 * DeviceCallback:Token. A plate report runs the lane decision through WayService.Receive and
 * answers what the lane must do (open, display, voice, amount due); a plate id already handled
 * for that lane answers duplicate. Online, offline and data reports go to the lane's log. Each
 * lane change is pushed to the booths that show the lane.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using CarParking.Comm;
using CarParking.DAL;
using CarParking.DAL.Enums;
using CarParking.Service;
using CarParking.Service.Manager;

namespace CarParking.Web.Service
{
    public static class DeviceCallback
    {
        /// <summary>已处理的识别编号（车道+编号），用于识别重复上报</summary>
        private static readonly ConcurrentDictionary<string, DateTime> Handled = new();

        public static async Task<IResult> HandleAsync(HttpRequest request)
        {
            JsonElement body = default;
            if (request.HasJsonContentType())
                body = await request.ReadFromJsonAsync<JsonElement>();
            var call = new ApiCall(body);
            var token = AppSetting.Configuration?["DeviceCallback:Token"] ?? "";
            var given = request.Headers["X-Callback-Token"].FirstOrDefault() ?? call.Str("token");
            if (token != "" && given != token)
                return Results.Json(new { ok = false, message = "回调令牌不正确" }, statusCode: 401);
            var wayId = call.Int("wayId");
            var way = new ParkWayManager().GetById(wayId);
            if (way == null)
                return Results.Json(new { ok = false, message = "WayId 或 Ip 无效" }, statusCode: 400);

            var kind = call.Str("event").ToLowerInvariant();
            if (kind is "online" or "offline" or "data")
            {
                new SystemLogManager().Way(wayId, way.OrderId, kind, call.Str("message") + " " + call.Str("ip"), call.Str("plateNo"));
                return Results.Json(new { ok = true, message = "ok" });
            }
            if (kind is not ("" or "plate"))
                return Results.Json(new { ok = false, message = "未知事件" }, statusCode: 400);

            var plateNo = call.Str("plateNo");
            if (plateNo == "")
                return Results.Json(new { ok = false, message = "参数缺失" }, statusCode: 400);
            var resultId = call.Str("resultId");
            if (resultId != "" && !Handled.TryAdd(wayId + "/" + resultId, DateTime.Now))
                return Results.Json(new { ok = true, duplicate = true, message = "duplicate" });

            var response = new WayService().Receive(wayId, plateNo, call.Int("plateColor"), call.Int("plateType"), call.Str("imagePath"),
                CarNoSourceEnum.Video, call.Str("userName"), resultId);
            way = new ParkWayManager().GetById(wayId);
            await UserHub.PushWay(wayId);
            await UserHub.PushSpace();
            return Results.Json(new
            {
                ok = response.Status,
                duplicate = false,
                code = (int)response.Code,
                isOpen = response.IsOpen,
                display = response.Display,
                voice = response.Voice,
                needPayMoney = response.NeedPayMoney,
                cardName = DataService.GetCardTypeById(way.CarTypeId)?.CardName ?? "",
                carTypeId = way.CarTypeId,
                remark = response.Remark,
                message = response.Message,
            });
        }
    }
}
