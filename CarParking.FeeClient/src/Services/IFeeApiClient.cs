/*
 * Declares every call the booth makes to the fee server. These cover login, handshake and unlock,
 * lane and space data, barrier and lane commands, fee recalculation and plate edits, lookups,
 * history queries and image upload. Most calls return either a tuple with an Ok flag, a Message
 * and the data, or an ApiResult, so callers check Ok before using any payload. SetSession receives
 * the user name and token, while UnlockAsync and LetGoAsync also take them as arguments.
 */
using CarParking.FeeClient.Models;

namespace CarParking.FeeClient.Services;

public interface IFeeApiClient
{
    void SetSession(string userName, string token);

    /// <summary>
    /// LoginAsync returns its own LoginApiResult type, unlike the tuple-style calls that follow.
    /// </summary>
    Task<LoginApiResult> LoginAsync(string userName, string password, CancellationToken ct = default);
    Task<(bool Ok, string Message, DeviceHandshakeDto? Dto)> HandshakeAsync(CancellationToken ct = default);
    Task<ApiResult> UnlockAsync(string userName, string token, string password, CancellationToken ct = default);
    /// <summary>
    /// Collections and SpaceDto in these tuples are non-nullable, but single DTOs such as the
    /// handshake result are nullable, so check both Ok and null before use.
    /// </summary>
    Task<(bool Ok, string Message, IReadOnlyList<WayDto> Ways)> GetWaysAsync(CancellationToken ct = default);
    Task<(bool Ok, string Message, SpaceDto Space)> GetSpaceAsync(CancellationToken ct = default);
    Task<(bool Ok, string Message, IReadOnlyList<RemainLedDeviceDto> Items)> GetRemainLedDevicesAsync(CancellationToken ct = default);
    Task<ApiResult> SaveLaneAsync(SaveLaneRequest request, CancellationToken ct = default);

    /// <summary>
    /// OpenAsync carries an int type code plus reason and remark text, while CloseAsync,
    /// TriggerAsync and the other lane commands need only the lane id.
    /// </summary>
    Task<ApiResult> OpenAsync(int wayId, int type, string reason, string remark, CancellationToken ct = default);
    Task<ApiResult> CloseAsync(int wayId, CancellationToken ct = default);
    Task<ApiResult> TriggerAsync(int wayId, CancellationToken ct = default);
    Task<ApiResult> TeamAsync(int wayId, CancellationToken ct = default);
    Task<ApiResult> ClearAsync(int wayId, CancellationToken ct = default);
    Task<ApiResult> SetAllowEnterAsync(int wayId, bool allow, CancellationToken ct = default);

    /// <summary>
    /// RecalcAsync, GetModifyContextAsync and ModifyAsync work on one lane. ModifyAsync also needs
    /// the parkingInId record id, the new plate text and a numeric cardNo.
    /// </summary>
    Task<(bool Ok, string Message, RecalcResultDto? Dto)> RecalcAsync(int wayId, CancellationToken ct = default);
    Task<(bool Ok, string Message, ModifyContextDto? Dto)> GetModifyContextAsync(int wayId, CancellationToken ct = default);
    Task<ApiResult> ModifyAsync(int wayId, int parkingInId, string carNo, int cardNo, CancellationToken ct = default);
    /// <summary>
    /// AddCarAsync takes the entry time as a string rather than a DateTime, so the caller chooses
    /// its format.
    /// </summary>
    Task<ApiResult> AddCarAsync(string carNo, int cardNo, string inTime, int wayId, CancellationToken ct = default);
    Task<(bool Ok, string Message, VideoUrlDto? Dto)> GetVideoUrlAsync(int wayId, CancellationToken ct = default);

    // 开闸原因
    Task<(bool Ok, string Message, IReadOnlyList<string> Items)> GetOpenReasonsAsync(int wayId, CancellationToken ct = default);

    // 车辆类型 / 收费员班次
    Task<(bool Ok, string Message, IReadOnlyList<IdNameDto> Items)> GetCardTypesAsync(CancellationToken ct = default);
    Task<(bool Ok, string Message, WorkInfoDto? Info)> GetWorkDetailAsync(CancellationToken ct = default);
    Task<ApiResult> WorkOffAsync(CancellationToken ct = default);

    // 历史识别记录 / 事件记录
    Task<(bool Ok, string Message, IReadOnlyList<WayOcrRecordDto> Items)> GetWayOcrRecordsAsync(int wayId, CancellationToken ct = default);
    Task<(bool Ok, string Message, IReadOnlyList<WayEventDto> Items)> GetWayEventsAsync(int wayId, CancellationToken ct = default);

    // 入库车辆 / 通行记录 / 记录详情
    Task<(bool Ok, string Message, IReadOnlyList<CarRowDto> Rows, int Total)> GetCarsAsync(
        string? search, int start, int length, int cardTypeId = -1,
        string? trueName = null, string? phone = null, CancellationToken ct = default);
    /// <summary>
    /// kind names the record category as a string. GetRecordDetailAsync takes the same kind
    /// together with a record id, and the time range bounds are optional.
    /// </summary>
    Task<(bool Ok, string Message, IReadOnlyList<RecordRowDto> Rows, int Total)> GetRecordsAsync(
        string kind, string? search, int start, int length,
        DateTime? startTime = null, DateTime? endTime = null, CancellationToken ct = default);
    Task<(bool Ok, string Message, RecordDetailDto? Detail)> GetRecordDetailAsync(string kind, int id, CancellationToken ct = default);

    /// <summary>
    /// OpenGateAsync returns a GateActionResult, which differs from the ApiResult returned by
    /// OpenAsync above.
    /// </summary>
    Task<GateActionResult> OpenGateAsync(int wayId, CancellationToken ct = default);
    Task<ApiResult> LetGoAsync(string userName, string token, CancellationToken ct = default);

    /// <summary>
    /// RelativePath is nullable, so an upload can report no path.
    /// </summary>
    Task<(bool Ok, string Message, string? RelativePath)> UploadPlateImageAsync(string filePath, CancellationToken ct = default);
}
