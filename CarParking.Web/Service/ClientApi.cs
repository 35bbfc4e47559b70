/*
 * The booth API: POST /api/ClientApi/{Method}, where Method is the booth client's call name
 * without Async and the JSON body holds the call's parameters plus the session's user and token
 * (an image upload posts them as form fields, with the file).
 * Each method does its work through the service managers on the server's database and answers
 * the {status, message, data} envelope; Login answers flat, with the token and the handshake
 * fields. Every method but Login needs a valid session; the methods of each group of booth calls
 * sit in their own part of this class.
 */
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CarParking.Comm;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.Service.Manager;

namespace CarParking.Web.Service
{
    public static partial class ClientApi
    {
        /// <summary>
        /// Reads the parameters, then picks the handler: Login by name, any other method by
        /// reflection, and only then checks the session, so an unknown name answers 404 even
        /// without a session and a known one without a valid session answers 401.
        /// </summary>
        public static async Task<IResult> HandleAsync(string method, HttpRequest request)
        {
            JsonElement body = default;
            IFormFile? file = null;
            if (request.HasJsonContentType())
                body = await request.ReadFromJsonAsync<JsonElement>();
            else if (request.HasFormContentType)
            {
                // 表单提交（上传图片）：字段按参数读取，文件随调用传入
                var form = await request.ReadFormAsync();
                // Each form field becomes a JSON string through StringValues.ToString, which joins
                // repeated values with commas, so form and JSON bodies reach the handlers through
                // the same ApiCall reads.
                body = JsonSerializer.SerializeToElement(form.ToDictionary(f => f.Key, f => f.Value.ToString()));
                // Only the first uploaded file is kept; any further files are dropped.
                file = form.Files.FirstOrDefault();
            }
            var call = new ApiCall(body) { File = file };
            // Login is matched ignoring case like the reflection lookup, and skips the session
            // check because it is the call that issues the token.
            if (string.Equals(method, "Login", StringComparison.OrdinalIgnoreCase))
                return Results.Json(Login(call));
            // 每个接口是本类中同名、参数为 ApiCall 的静态方法
            var handler = typeof(ClientApi).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.IgnoreCase, [typeof(ApiCall)]);
            // The lookup needs a non-public static method with one ApiCall parameter, so
            // Fingerprint (public) and HandshakeFields (no parameter) can't be reached by name.
            if (handler == null)
                return Results.Json(ApiCall.Fail("未知接口: " + method), statusCode: 404);
            if (!call.Authenticate())
                return Results.Json(ApiCall.Fail("登录已失效，请重新登录"), statusCode: 401);
            // The handler is static, hence the null target; its object is serialized as returned,
            // and an exception it throws arrives wrapped in TargetInvocationException, not caught
            // here.
            return Results.Json(handler.Invoke(null, [call]));
        }

        /// <summary>
        /// 登录：密码按 MD5 比对，成功后签发新令牌并写入 User.Token，没有未交班的班次时开班
        /// </summary>
        private static object Login(ApiCall call)
        {
            var userName = call.Str("userName").Trim();
            var password = call.Str("password");
            // Only the user name is trimmed, so a name of spaces alone is refused while spaces in
            // the password count.
            if (userName == "" || password == "")
                return ApiCall.Fail("请输入用户名和密码");
            var users = new UserManager();
            var user = users.GetByUsername(userName);
            // An unknown user and a wrong password give the same message.
            if (user == null || user.PassWord != Md5Helper.Encrypt(password))
                return ApiCall.Fail("用户名或密码错误");
            // Format N gives 32 hex digits without hyphens; the new token replaces the stored one,
            // so UserHub.JoinWaysForUser stops accepting any token issued earlier to this user.
            user.Token = Guid.NewGuid().ToString("N");
            user.LoginDate = DateTime.Now.ToUnixTimeStamp();
            users.Update(user);
            StartShift(user.UserName);
            // The answer is flat, not the Ok envelope: handshake keys are copied in beside status,
            // message and token, and none of the keys HandshakeFields returns collides with those
            // three.
            var result = new Dictionary<string, object?> { ["status"] = true, ["message"] = "ok", ["token"] = user.Token };
            foreach (var kv in HandshakeFields())
                result[kv.Key] = kv.Value;
            return result;
        }

        /// <summary>
        /// 设备归属、回调令牌要求与指纹、客户端最低版本（来自配置），界面开关（来自停车场设置）
        /// </summary>
        private static Dictionary<string, object?> HandshakeFields()
        {
            var config = AppSetting.Configuration!;
            // A missing or empty token turns off the token check in DeviceCallback, which is why
            // callbackTokenRequired is false then and no fingerprint is sent.
            var token = config["DeviceCallback:Token"] ?? "";
            var setting = new ParkSettingManager().GetEntity();
            // skipCameraConnect is true only for the text true in any case; deviceOwnership falls
            // back to Avalonia and minClientVersion to an empty string.
            return new Dictionary<string, object?>
            {
                ["deviceOwnership"] = config["DeviceOwnership"] ?? "Avalonia",
                ["skipCameraConnect"] = string.Equals(config["SkipCameraConnect"], "true", StringComparison.OrdinalIgnoreCase),
                ["callbackTokenRequired"] = token != "",
                ["callbackTokenFingerprint"] = token == "" ? null : Fingerprint(token),
                ["minClientVersion"] = config["MinClientVersion"] ?? "",
                ["showTodayIncome"] = setting.ShowTodayIncome,
                ["isNeedReason"] = setting.IsNeedReason,
            };
        }

        /// <summary>
        /// Same fields as Login, inside the Ok envelope, for a client that already holds a session;
        /// unlike Login it goes through the session check.
        /// </summary>
        private static object Handshake(ApiCall call) => ApiCall.Ok(HandshakeFields());

        /// <summary>令牌指纹：SHA-256 十六进制小写的前 16 位，客户端以同一规则比对</summary>
        public static string Fingerprint(string token) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token))).ToLowerInvariant()[..16];

        private static object GetWays(ApiCall call)
        {
            var ways = new ParkWayManager();
            var devices = new ParkDeviceManager();
            var inManager = new ParkingInRecordManager();
            return ApiCall.Ok(ways.GetData().OrderBy(w => w.Id).Select(way =>
            {
                var model = ways.ToModel(way);
                // A lane with no device gets a default ParkDevice, so the device fields fall back
                // to defaults instead of failing on null.
                var dev = devices.GetByWayId(way.Id) ?? new ParkDevice();
                var carIn = way.CarInId > 0 ? inManager.GetById(way.CarInId) : null;
                // 车道上无车时没有入场时间（车道自身的时间不是入场时间）
                var inTime = string.IsNullOrWhiteSpace(way.CarNo) ? 0 : carIn?.InTime ?? way.InTime;
                // id and wayId, and entryTime and inTime, carry the same values under two names; a
                // set camera key is sent only as eight asterisks.
                return new
                {
                    id = way.Id, wayId = way.Id, wayType = way.WayType, wayTypeName = model.WayTypeName,
                    carTypeId = way.CarTypeId, amountWaitPay = way.WaitPay, amount = way.Amount, discount = way.Discount,
                    paid = way.Paid, carStatus = (int)way.CarStatus, name = way.WayName, wayNo = way.WayNo,
                    carNo = way.CarNo, carInId = way.CarInId, carType = model.CardName, remark = way.Remark,
                    entryTime = inTime, inTime, isLock = way.IsLock,
                    isAllowEnter = way.IsAllowEnter, allowCloseGate = dev.AllowCloseGate, ledType = (int)dev.LedType,
                    ledTypeName = dev.LedType.ToString(), ledIp = dev.LedIp, ledDisplay = dev.LedDisplay,
                    display = way.Display, ocrTime = way.OcrTime, orderId = way.OrderId, inImage = way.InImage,
                    entryImage = carIn?.InImg ?? "", entryWayName = carIn == null ? "" : DataService.GetWayNameById(carIn.InWayId),
                    hasCamera = dev.HasCarmera, cameraIp = dev.CameraIp, cameraPort = dev.CameraPort,
                    cameraType = (int)dev.CameraType, cameraTypeName = dev.CameraType.ToString(),
                    cameraKey = string.IsNullOrEmpty(dev.CameraKey) ? "" : "********", cameraSn = dev.CameraSn,
                    camera485 = dev.Camera485, cameraIo = dev.CameraIo, cameraRecomeFilter = dev.CameraRecomeFilter,
                    hasOffline = dev.HasOffline, twoGate = dev.TwoGate, ledLines = dev.LedLines, qrCode = dev.QrCode, setVoice = dev.SetVoice,
                };
            }).ToList());
        }

        private static object GetSpace(ApiCall call)
        {
            var setting = new ParkSettingManager().GetEntity();
            // remain is clamped at zero: 100 total with 103 used gives 0, not -3; todayIncome is
            // what SumManager.GetPaid reports for DateTime.Today.
            return ApiCall.Ok(new
            {
                total = setting.TotalCars,
                used = setting.UsedLots,
                remain = Math.Max(0, setting.TotalCars - setting.UsedLots),
                todayIncome = new SumManager().GetPaid(DateTime.Today),
                showTodayIncome = setting.ShowTodayIncome,
                currencyDisplayType = setting.CurrencyDisplayType,
            });
        }
    }
}
