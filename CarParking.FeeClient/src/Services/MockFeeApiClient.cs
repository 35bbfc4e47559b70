/*
 * Answers every booth call of IFeeApiClient in memory, with no network. A shared list of four
 * lanes, held in _ways, is the only state that lasts between calls besides the session name and
 * token. Gate, clear, fleet, plate-change, allow-enter and lane-save calls change that list in
 * place, so a later GetWaysAsync, GetModifyContextAsync or RecalcAsync shows their effect. The
 * other queries build fresh rows on each call, often timed from DateTime.Now. Results are
 * already-completed tasks, and the cancellation tokens are never checked.
 */
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;

namespace CarParking.FeeClient.Services;

/// <summary>离线 Mock 实现（演示用）。</summary>
public sealed class MockFeeApiClient : IFeeApiClient
{
    /// <summary>
    /// Lane table that the lane-based methods share. They find a lane by Id, which here equals
    /// WayId, and edit it in place. Lane 2 is the exit with a car waiting: AmountWaitPay 12 is
    /// Amount 15 minus Paid 3 minus Discount 0. Its InTime is two hours before this instance was
    /// constructed, so the stay it shows grows as the instance lives on.
    /// </summary>
    private readonly List<WayDto> _ways =
    [
        new() { Id = 1, WayId = 1, Name = "东门入口", WayType = 0, WayTypeName = "入口", CarNo = "粤B12345", CarType = "临时车",
            AmountWaitPay = 0, Remark = "演示入场", HasCamera = 1, CameraIp = "192.168.1.101", CameraPort = 80,
            CameraType = 0, CameraTypeName = "ZS" },
        new()
        {
            Id = 2,
            WayId = 2,
            Name = "东门出口",
            WayType = 1,
            WayTypeName = "出口",
            CarNo = "粤B67890",
            CarType = "临时车",
            AmountWaitPay = 12.00m,
            Amount = 15m,
            Paid = 3m,
            Discount = 0m,
            Remark = "待缴费",
            OrderId = "MOCK001",
            CarInId = 101,
            InTime = DateTimeOffset.Now.AddHours(-2).ToUnixTimeSeconds(),
            HasCamera = 1,
            CameraIp = "192.168.1.102",
            CameraPort = 80,
            CameraType = 1,
            CameraTypeName = "HX"
        },
        new() { Id = 3, WayId = 3, Name = "南门入口", WayType = 0, WayTypeName = "入口", HasCamera = 1,
            CameraIp = "192.168.1.103", CameraPort = 30000, CameraType = 2, CameraTypeName = "QY" },
        new() { Id = 4, WayId = 4, Name = "南门出口", WayType = 1, WayTypeName = "出口", HasCamera = 1,
            CameraIp = "192.168.1.104", CameraPort = 80, CameraType = 6, CameraTypeName = "XLT" }
    ];

    /// <summary>
    /// Written by LoginAsync, SetSession and UnlockAsync. GetWorkDetailAsync reads it as the
    /// shift's user name and falls back to an empty string before any sign-in.
    /// </summary>
    private string? _userName;
    /// <summary>
    /// Stored on sign-in and reused by UnlockAsync when that call passes a blank token. No other
    /// method reads it.
    /// </summary>
    private string? _token;

    /// <summary>
    /// Overwrites both session values as given, with no trimming or checks. UnlockAsync routes
    /// through here as well.
    /// </summary>
    public void SetSession(string userName, string token)
    {
        _userName = userName;
        _token = token;
    }

    /// <summary>
    /// Any non-blank user name and password succeed, and a blank or whitespace-only value in either
    /// one fails before the session changes.
    /// </summary>
    public Task<LoginApiResult> LoginAsync(string userName, string password,  CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
        {
            return Task.FromResult(new LoginApiResult
            {
                Status = false,
                Message = "请输入用户名和密码（演示模式任意非空即可）"
            });
        }

        _userName = userName.Trim();
        // The "N" format gives 32 hex digits without hyphens, so each successful sign-in replaces
        // the previous token with a new one.
        _token = Guid.NewGuid().ToString("N");
        return Task.FromResult(new LoginApiResult
        {
            Status = true,
            Message = "Success",
            Token = _token,
            DeviceOwnership = "Avalonia",
            SkipCameraConnect = true,
            CallbackTokenRequired = true,
            MinClientVersion = "1.0.0",
            CallbackTokenFingerprint = null
        });
    }

    /// <summary>
    /// Reports the same ownership, camera-skip, callback-token and minimum-version values that
    /// LoginAsync returns, so both paths give the booth one configuration.
    /// </summary>
    public Task<(bool Ok, string Message, DeviceHandshakeDto? Dto)> HandshakeAsync(
         CancellationToken ct = default)
    {
        return Task.FromResult<(bool, string, DeviceHandshakeDto?)>((true, "ok", new DeviceHandshakeDto
        {
            DeviceOwnership = "Avalonia",
            SkipCameraConnect = true,
            CallbackTokenRequired = true,
            MinClientVersion = "1.0.0",
            CallbackTokenFingerprint = null,
            RecommendedPath = true,
            RecommendedPathDoc = "部署路径与运行时.md",
            ShowTodayIncome = 1,
            IsNeedReason = 1
        }));
    }

    /// <summary>
    /// Checks the user name before the password, so a call with both blank reports the missing user
    /// name.
    /// </summary>
    public Task<ApiResult> UnlockAsync(string userName, string token, string password,  CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(userName))
            return Task.FromResult(new ApiResult { Status = false, Message = "用户名不能为空" });
        if (string.IsNullOrWhiteSpace(password))
            return Task.FromResult(new ApiResult { Status = false, Message = "请输入密码" });

        // A blank token keeps the token from the last sign-in, and a non-blank one replaces it.
        SetSession(userName.Trim(), string.IsNullOrWhiteSpace(token) ? _token! : token);
        return Task.FromResult(new ApiResult { Status = true, Message = "解锁成功" });
    }

    public Task<(bool Ok, string Message, IReadOnlyList<WayDto>? Ways)> GetWaysAsync(
         CancellationToken ct = default)
    {
        // ToList gives the caller a new list, but the WayDto objects inside are the same instances
        // held in _ways. Editing a returned lane therefore changes what later calls see.
        return Task.FromResult<(bool, string, IReadOnlyList<WayDto>?)>((true, "Mock 车道列表", _ways.ToList()));
    }

    /// <summary>
    /// Copies the lane editor's fields onto the matching lane. An unknown WayId fails before any
    /// field is touched.
    /// </summary>
    public Task<ApiResult> SaveLaneAsync(SaveLaneRequest request,  CancellationToken ct = default)
    {
        var w = _ways.FirstOrDefault(x => x.Id == request.WayId);
        if (w == null)
            return Task.FromResult(new ApiResult { Status = false, Message = "车道不存在" });

        // A blank name keeps the current one. Every other text field is trimmed, and null becomes
        // an empty string.
        w.Name = string.IsNullOrWhiteSpace(request.WayName) ? w.Name : request.WayName.Trim();
        w.WayNo = request.WayNo?.Trim() ?? "";
        w.WayType = request.WayType;
        // Only WayType 1 is named as an exit. Any other value, such as 0 or 3, is named as an
        // entrance, while the raw number is still stored.
        w.WayTypeName = request.WayType == 1 ? "出口" : "入口";
        w.Note = request.Note?.Trim() ?? "";
        w.Display = w.Note;
        // On/off flags are normalised to 0 or 1, so a request value of 5 is stored as 1.
        w.HasCamera = request.HasCamera != 0 ? 1 : 0;
        var cameraKey = request.CameraKey?.Trim() ?? "";
        // Only camera types 0, 1, 2 and 6 get past this point, which matches the names assigned
        // below.
        if (request.CameraType is not (0 or 1 or 2 or 6))
            return Task.FromResult(new ApiResult { Status = false, Message = "不支持的相机类型，请选择臻识/华夏/芊熠/信路通" });
        w.CameraType = request.CameraType;
        w.CameraTypeName = request.CameraType switch
        {
            0 => "臻识",
            1 => "华夏",
            2 => "芊熠",
            6 => "信路通",
            _ => request.CameraType.ToString()
        };
        w.CameraIp = request.CameraIp?.Trim() ?? "";
        w.CameraPort = request.CameraPort;
        w.CameraSn = request.CameraSn?.Trim() ?? "";
        // A blank key or the masked value "********" keeps the stored camera key. That lets the
        // editor send back the masked key it showed without wiping the real one.
        if (!string.IsNullOrEmpty(cameraKey) && cameraKey != "********")
            w.CameraKey = cameraKey;
        w.Camera485 = request.Camera485;
        w.CameraIo = request.CameraIo;
        w.CameraRecomeFilter = request.CameraRecomeFilter;
        w.AllowCloseGate = request.AllowCloseGate != 0 ? 1 : 0;
        w.HasOffline = request.HasOffline != 0 ? 1 : 0;
        w.TwoGate = request.TwoGate;
        // An LED type of zero or less is stored as 1.
        w.LedType = request.LedType > 0 ? request.LedType : 1;
        w.LedIp = request.LedIp?.Trim() ?? "";
        w.LedLines = request.LedLines;
        w.LedDisplay = request.LedDisplay?.Trim() ?? "";
        w.QrCode = request.QrCode != 0 ? 1 : 0;
        w.SetVoice = request.SetVoice != 0 ? 1 : 0;
        return Task.FromResult(new ApiResult { Status = true, Message = "[Mock] 车道配置已保存" });
    }

    /// <summary>
    /// Used 86 plus Remain 114 equals Total 200.
    /// </summary>
    public Task<(bool Ok, string Message, SpaceDto? Space)> GetSpaceAsync(
         CancellationToken ct = default)
        => Task.FromResult<(bool, string, SpaceDto?)>((true, "ok", new SpaceDto
        {
            Total = 200,
            Used = 86,
            Remain = 114,
            TodayIncome = 126.50m,
            ShowTodayIncome = 1,
            CurrencyDisplayType = 0
        }));

    public Task<(bool Ok, string Message, IReadOnlyList<RemainLedDeviceDto>? Items)> GetRemainLedDevicesAsync(
         CancellationToken ct = default)
        => Task.FromResult<(bool, string, IReadOnlyList<RemainLedDeviceDto>?)>((true, "ok", Array.Empty<RemainLedDeviceDto>()));

    /// <summary>
    /// Type 4 starts a POS charge and leaves the lane untouched. Every other type counts as a
    /// release and clears the plate, pending fee and order on the lane.
    /// </summary>
    public Task<ApiResult> OpenAsync(int wayId, int type, string reason, string remark,  CancellationToken ct = default)
    {
        var w = _ways.FirstOrDefault(x => x.Id == wayId);
        if (w != null && type != 4)
        {
            w.CarNo = "";
            w.AmountWaitPay = 0;
            w.Remark = $"已放行 type={type}";
            w.OrderId = "";
        }

        // Reports success even when no lane has this id.
        return Task.FromResult(new ApiResult
        {
            Status = true,
            Message = type == 4
                ? $"[Mock] 已发起POS收费 way={wayId}"
                : $"[Mock] 开闸成功 way={wayId} type={type}"
        });
    }

    public Task<ApiResult> CloseAsync(int wayId,  CancellationToken ct = default)
        => Task.FromResult(new ApiResult { Status = true, Message = $"[Mock] 关闸 {wayId}" });

    public Task<ApiResult> TriggerAsync(int wayId,  CancellationToken ct = default)
        => Task.FromResult(new ApiResult { Status = true, Message = $"[Mock] 抓拍 {wayId}" });

    /// <summary>
    /// Each call flips IsLock, so two calls restore the first state.
    /// </summary>
    public Task<ApiResult> TeamAsync(int wayId,  CancellationToken ct = default)
    {
        var w = _ways.FirstOrDefault(x => x.Id == wayId);
        if (w != null)
            w.IsLock = !w.IsLock;
        return Task.FromResult(new ApiResult
        {
            Status = true,
            Message = "[Mock] 车队模式 " + (w?.IsLock == true ? "开" : "关")
        });
    }

    /// <summary>
    /// Removes the current vehicle's plate, type, fee, remark, order and entry id from the lane.
    /// Lane settings, IsLock and IsAllowEnter stay as they were.
    /// </summary>
    public Task<ApiResult> ClearAsync(int wayId,  CancellationToken ct = default)
    {
        var w = _ways.FirstOrDefault(x => x.Id == wayId);
        if (w != null)
        {
            w.CarNo = "";
            w.CarType = "";
            w.AmountWaitPay = 0;
            w.Remark = "";
            w.OrderId = "";
            w.CarInId = 0;
        }

        return Task.FromResult(new ApiResult { Status = true, Message = $"[Mock] 清场 {wayId}" });
    }

    public Task<ApiResult> SetAllowEnterAsync(int wayId, bool allow,  CancellationToken ct = default)
    {
        var way = _ways.FirstOrDefault(x => x.Id == wayId);
        if (way != null)
            way.IsAllowEnter = allow ? 1 : 0;
        return Task.FromResult(new ApiResult { Status = true, Message = "Success" });
    }

    public Task<(bool Ok, string Message, ModifyContextDto? Dto)> GetModifyContextAsync(int wayId,  CancellationToken ct = default)
    {
        var w = _ways.FirstOrDefault(x => x.Id == wayId);
        // Plate correction needs a vehicle on the lane, so a cleared or released lane returns
        // failure with no data.
        if (w == null || string.IsNullOrWhiteSpace(w.CarNo))
            return Task.FromResult<(bool, string, ModifyContextDto?)>((false, "车辆不存在", null));
        return Task.FromResult<(bool, string, ModifyContextDto?)>((true, "ok", new ModifyContextDto
        {
            WayId = wayId,
            ParkingInId = w.CarInId > 0 ? w.CarInId : 1,
            CarNo = w.CarNo,
            CardNo = w.CarTypeId
        }));
    }

    /// <summary>
    /// Sets only the plate, CarTypeId and remark. The CarType text is not updated, so a later
    /// RecalcAsync reports the old card name with the new type id.
    /// </summary>
    public Task<ApiResult> ModifyAsync(int wayId, int parkingInId, string carNo, int cardNo,  CancellationToken ct = default)
    {
        var w = _ways.FirstOrDefault(x => x.Id == wayId);
        if (w != null)
        {
            w.CarNo = carNo;
            w.CarTypeId = cardNo;
            w.Remark = "已改牌";
        }
        return Task.FromResult(new ApiResult { Status = true, Message = "[Mock] 改牌成功" });
    }

    /// <summary>
    /// Requires a plate on the lane, the same rule as GetModifyContextAsync.
    /// </summary>
    public Task<(bool Ok, string Message, RecalcResultDto? Dto)> RecalcAsync(int wayId,  CancellationToken ct = default)
    {
        var w = _ways.FirstOrDefault(x => x.Id == wayId);
        if (w == null || string.IsNullOrWhiteSpace(w.CarNo))
            return Task.FromResult<(bool, string, RecalcResultDto?)>((false, "当前车道无车牌", null));

        w.Remark = "已重新计费";
        // The fee is not recomputed. The lane's current AmountWaitPay is returned as it is, so
        // lane 2 reports 12.00.
        return Task.FromResult<(bool, string, RecalcResultDto?)>((true, "[Mock] 重新计费完成", new RecalcResultDto
        {
            CarNo = w.CarNo,
            NeedPayMoney = w.AmountWaitPay,
            CardName = w.CarType,
            CarTypeId = w.CarTypeId
        }));
    }

    public Task<ApiResult> AddCarAsync(string carNo, int cardNo, string inTime, int wayId,  CancellationToken ct = default)
        => Task.FromResult(new ApiResult { Status = true, Message = "[Mock] 补录 " + carNo });

    public Task<(bool Ok, string Message, VideoUrlDto? Dto)> GetVideoUrlAsync(int wayId,  CancellationToken ct = default)
    {
        return Task.FromResult<(bool, string, VideoUrlDto?)>((true, "ok", new VideoUrlDto
        {
            AbsoluteUrl = "https://example.com/video-placeholder",
            RelativeUrl = "/video/zs/index.html?ip=127.0.0.1",
            DebugUrl = "https://example.com/debug"
        }));
    }

    public Task<(bool Ok, string Message, IReadOnlyList<string>? Items)> GetOpenReasonsAsync(int wayId,  CancellationToken ct = default)
        => Task.FromResult<(bool, string, IReadOnlyList<string>?)>((true, "ok", new[] { "手动放行", "设备故障", "特殊车辆" }));

    /// <summary>
    /// These ids are the card types the plate-change and back-fill calls take as cardNo.
    /// </summary>
    public Task<(bool Ok, string Message, IReadOnlyList<IdNameDto>? Items)> GetCardTypesAsync(
         CancellationToken ct = default)
    {
        return Task.FromResult<(bool, string, IReadOnlyList<IdNameDto>?)>((true, "ok", new IdNameDto[]
        {
            new() { Id = 0, Name = "免费车辆" },
            new() { Id = 1, Name = "临时车" },
            new() { Id = 2, Name = "月卡车" }
        }));
    }

    /// <summary>
    /// The shift starts four hours before the call. TotalFee 126 is CashFee 86 plus PhoneFee 40.
    /// </summary>
    public Task<(bool Ok, string Message, WorkInfoDto? Info)> GetWorkDetailAsync(
         CancellationToken ct = default)
    {
        var start = DateTime.Now.AddHours(-4);
        return Task.FromResult<(bool, string, WorkInfoDto?)>((true, "ok", new WorkInfoDto
        {
            Id = 1,
            UserName = _userName ?? "",
            StartDate = new DateTimeOffset(start).ToUnixTimeSeconds(),
            StartDateName = CultureDateTime.FormatDateTime(start),
            IsFinished = 0,
            InCar = 12,
            OutCar = 10,
            CashFee = 86.00m,
            PhoneFee = 40.00m,
            TotalFee = 126.00m,
            PrintUrl = "/ServiceWeb/Member/WorkInfo_Print/1"
        }));
    }

    public Task<ApiResult> WorkOffAsync( CancellationToken ct = default)
        => Task.FromResult(new ApiResult { Status = true, Message = "[Mock] 下班成功" });

    /// <summary>
    /// Returns the same two reads for any lane, tagged with the requested wayId and timed three
    /// minutes and one minute before the call.
    /// </summary>
    public Task<(bool Ok, string Message, IReadOnlyList<WayOcrRecordDto>? Items)> GetWayOcrRecordsAsync(int wayId,  CancellationToken ct = default)
        => Task.FromResult<(bool, string, IReadOnlyList<WayOcrRecordDto>?)>((
            true,
            "ok",
            new[]
            {
                new WayOcrRecordDto { WayId = wayId, CarNo = "粤B12345", Card = "临时车", Time = CultureDateTime.FormatTime(DateTime.Now.AddMinutes(-3)), Image = "", Date = DateTime.Now.AddMinutes(-3) },
                new WayOcrRecordDto { WayId = wayId, CarNo = "无牌车", Card = "临时车", Time = CultureDateTime.FormatTime(DateTime.Now.AddMinutes(-1)), Image = "", Date = DateTime.Now.AddMinutes(-1) }
            }));

    public Task<(bool Ok, string Message, IReadOnlyList<WayEventDto>? Items)> GetWayEventsAsync(int wayId,  CancellationToken ct = default)
    {
        // Titles come from LocalizationService on each call, so they follow the current language.
        // The times use the "G" format of the current culture.
        IReadOnlyList<WayEventDto> list = new[]
        {
            new WayEventDto { Id = 1, Title = LocalizationService.Instance["Event.PlateRead"], Desc = LocalizationService.Instance["Event.Plate"] + ":粤B12345", CreateDateName = DateTime.Now.AddMinutes(-3).ToString("G") },
            new WayEventDto { Id = 2, Title = LocalizationService.Instance["Event.OpenGate"], Desc = LocalizationService.Instance["Event.FreePass"], CreateDateName = DateTime.Now.AddMinutes(-2).ToString("G") }
        };
        return Task.FromResult<(bool, string, IReadOnlyList<WayEventDto>?)>((true, "ok", list));
    }

    /// <summary>
    /// Filters a fixed vehicle roster, then pages it. Total is the count after filtering and before
    /// paging.
    /// </summary>
    public Task<(bool Ok, string Message, IReadOnlyList<CarRowDto>? Rows, int Total)> GetCarsAsync(
        string? search,
        int start,
        int length,
        int cardTypeId = -1,
        string? trueName = null,
        string? phone = null,
         CancellationToken ct = default)
    {
        // The roster covers monthly, free, expiring, expired, blacklisted and stored-value cases.
        // One monthly row ends three days after today, so it always looks close to expiry.
        var rows = new CarRowDto[]
        {
            new()
            {
                Id = 1, CardTypeId = 1, CardKind = 1, CarNo = "粤B11111", CardName = "月卡车", TrueName = "张三", Phone = "13800000000",
                StartDate = "2026-01-01", EndDate = "2026-12-31", Balance = "0.00", Remark = ""
            },
            new()
            {
                Id = 2, CardTypeId = 0, CardKind = 3, CarNo = "粤B22222", CardName = "免费车辆", TrueName = "李四", Phone = "",
                StartDate = "", EndDate = "", Balance = "0.00", Remark = "内部车"
            },
            new()
            {
                Id = 3, CardTypeId = 1, CardKind = 1, CarNo = "粤B33333", CardName = "月卡车", TrueName = "王五", Phone = "13900000000",
                StartDate = "2025-01-01", EndDate = CultureDateTime.FormatDate(DateTime.Today.AddDays(3)), Balance = "50.00", Remark = ""
            },
            new()
            {
                Id = 4, CardTypeId = 1, CardKind = 1, CarNo = "粤B44444", CardName = "月卡车", TrueName = "赵六", Phone = "",
                StartDate = "2024-01-01", EndDate = "2025-01-01", Balance = "0.00", Remark = "已过期样例"
            },
            // ① A 黑名单车（CardTypeId = -2）
            new()
            {
                Id = 5, CardTypeId = -2, CardKind = 5, CarNo = "粤B55555", CardName = "黑名单车辆", TrueName = "", Phone = "",
                StartDate = "2026-01-01", EndDate = "2026-12-31", Balance = "0.00", Remark = "欠费逃逸"
            },
            // ② B 储值车已到期但仍有余额（Balance=88 > 0）
            new()
            {
                Id = 6, CardTypeId = 9, CardKind = 2, CarNo = "粤B66666", CardName = "储值车", TrueName = "钱七", Phone = "",
                StartDate = "2024-01-01", EndDate = "2025-01-01", Balance = "88.00",
                Remark = "到期仍有余额应有效"
            },
            // ③ C 储值车余额为 0
            new()
            {
                Id = 7, CardTypeId = 9, CardKind = 2, CarNo = "粤B77777", CardName = "储值车", TrueName = "孙八", Phone = "",
                StartDate = "2024-01-01", EndDate = "2026-12-31", Balance = "0.00", Remark = "无余额应失效"
            },
        };

        // The filters combine, so a row must pass every one that is set. The text filters are
        // case-insensitive substring matches, and a null, empty or whitespace filter is skipped.
        IEnumerable<CarRowDto> filtered = rows;
        if (!string.IsNullOrWhiteSpace(search))
            filtered = filtered.Where(r =>
                r.CarNo.Contains(search, StringComparison.OrdinalIgnoreCase));
        // A value of -1 means any card type. Any other value, including -2 for the blacklist row,
        // must match exactly.
        if (cardTypeId != -1)
            filtered = filtered.Where(r => r.CardTypeId == cardTypeId);
        if (!string.IsNullOrWhiteSpace(trueName))
            filtered = filtered.Where(r => r.TrueName.Contains(trueName, StringComparison.OrdinalIgnoreCase));
        if (!string.IsNullOrWhiteSpace(phone))
            filtered = filtered.Where(r => r.Phone.Contains(phone, StringComparison.OrdinalIgnoreCase));

        var list = filtered.ToList();
        // A length of zero or less means 50. For example, cardTypeId 1 matches rows 1, 3 and 4, so
        // Total is 3, and start 2 with length 0 returns only row 4.
        var take = length <= 0 ? 50 : length;
        var page = list.Skip(start).Take(take).ToList();
        return Task.FromResult<(bool, string, IReadOnlyList<CarRowDto>?, int)>((true, "ok", page, list.Count));
    }

    /// <summary>
    /// Returns two rows whatever the search, paging or time range. Only kind changes their content,
    /// and Total is always 2.
    /// </summary>
    public Task<(bool Ok, string Message, IReadOnlyList<RecordRowDto>? Rows, int Total)> GetRecordsAsync(
        string kind,
        string? search,
        int start,
        int length,
        DateTime? startTime = null,
        DateTime? endTime = null,
         CancellationToken ct = default)
    {
        var inT = CultureDateTime.FormatDateTime(DateTime.Now.AddHours(-1));
        var inT2 = CultureDateTime.FormatDateTime(DateTime.Now.AddHours(-3));
        var outT = CultureDateTime.NowDateTime();
        // The "arrear" kind shows 28.00 on row 2, and every other kind shows 12.00.
        var amt = kind == "arrear" ? "28.00" : "12.00";
        var rows = new[]
        {
            new RecordRowDto
            {
                // Row 1 is always an open visit with no amount. StatusKind echoes the requested
                // kind back.
                Id = 1, CarNo = "粤B12345", CardName = "临时车", InTime = inT, OutTime = "",
                Amount = "0.00", AmountInfo = "0.00", TimeInfo = inT, Remark = kind, StatusKind = kind, HasAmount = false
            },
            new RecordRowDto
            {
                Id = 2, CarNo = "粤B67890", CardName = "临时车", InTime = inT2,
                OutTime = kind == "out" || kind == "arrear" ? outT : "", Amount = amt, AmountInfo = amt,
                TimeInfo = kind == "out" || kind == "arrear" ? inT2 + " → " + outT : inT2, Remark = kind, StatusKind = kind,
                HasAmount = true
            }
        };
        return Task.FromResult<(bool, string, IReadOnlyList<RecordRowDto>?, int)>((true, "ok", rows, rows.Length));
    }

    /// <summary>
    /// Returns the requested id and kind with the same vehicle every time. Exit lane and operator
    /// are filled in only for "out" and "arrear".
    /// </summary>
    public Task<(bool Ok, string Message, RecordDetailDto? Detail)> GetRecordDetailAsync(string kind, int id,  CancellationToken ct = default)
    {
        var d = new RecordDetailDto
        {
            Kind = kind,
            Id = id,
            CarNo = "粤B12345",
            CardName = "临时车",
            InTime = CultureDateTime.FormatDateTime(DateTime.Now.AddHours(-2)),
            OutTime = kind == "out" || kind == "arrear" ? CultureDateTime.NowDateTime() : "",
            InWayName = "入口1",
            OutWayName = kind == "out" || kind == "arrear" ? "出口1" : "",
            InOperator = "admin",
            OutOperator = kind == "out" || kind == "arrear" ? "admin" : "",
            PaidMoney = 12m,
            AmountMoney = 12m,
            Remark = "mock"
        };
        return Task.FromResult<(bool, string, RecordDetailDto?)>((true, "ok", d));
    }

    /// <summary>
    /// A plain release (type 0) through OpenAsync, so it also clears the lane's vehicle. The
    /// ApiResult status is copied into both Status and Success.
    /// </summary>
    public Task<GateActionResult> OpenGateAsync(int wayId,  CancellationToken ct = default)
        => OpenAsync(wayId, 0, "mock", "",  ct).ContinueWith(t => new GateActionResult
        {
            Status = t.Result.Status, Success = t.Result.Status, Message = t.Result.Message
        },  ct);

    /// <summary>
    /// Always releases lane 2 as type 2, clearing its car and pending fee. The user name and token
    /// are not used.
    /// </summary>
    public Task<ApiResult> LetGoAsync(string userName, string token, CancellationToken ct = default)
        => OpenAsync(2, 2, "mock现金", "",  ct);

    /// <summary>
    /// The file is never read. The same relative image path is returned for any file path.
    /// </summary>
    public Task<(bool Ok, string Message, string RelativePath)> UploadPlateImageAsync(
        string filePath,
         CancellationToken ct = default)
        => Task.FromResult<(bool, string, string)>((true, "Mock模式跳过上传", "/car/mock.jpg"));
}
