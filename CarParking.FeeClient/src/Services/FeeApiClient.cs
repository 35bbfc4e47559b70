/*
 * Talks to the fee server's booth API. Every IFeeApiClient member is one call
 * POST {ApiBaseUrl}/api/ClientApi/{Method}, Method being the member's name without Async. The JSON
 * body holds the call's parameters under their names in camelCase, plus the session from
 * SetSession as "user" and "token"; the plate image upload goes as multipart form data instead.
 * The reply {status, message, data} is read into FeeApiEnvelope<T> and mapped onto the member's
 * result (status → Ok, message → Message, data → the payload); paged lists come as {rows, total}
 * and the login reply is flat. A network failure, a timeout or an HTTP error never escapes: it
 * becomes a failed result carrying the server's message when the reply has one, else "HTTP {code}"
 * or the exception's message. ApiBaseUrl is read on every call, so a change made in the settings
 * window takes effect at once.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Models;

namespace CarParking.FeeClient.Services;

/// <summary>收费服务器接口（HTTP）。</summary>
public sealed class FeeApiClient : IFeeApiClient
{
    /// <summary>
    /// The Web defaults rename class properties to camelCase and read replies case-insensitively.
    /// Dictionary keys built by Body are sent exactly as written. A nested object such as
    /// SaveLaneRequest does get camelCase property names.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// Supplied by the caller and never disposed here; every JSON call and the upload go through
    /// it.
    /// </summary>
    private readonly HttpClient _http;
    private readonly FeeClientOptions _options;
    /// <summary>
    /// Empty rather than null until SetSession, so every request body and upload form carries a
    /// user field and a token field.
    /// </summary>
    private string _userName = "";
    private string _token = "";

    public FeeApiClient(HttpClient http, FeeClientOptions options)
    {
        _http = http;
        _options = options;
    }

    public void SetSession(string userName, string token)
    {
        // Nulls are turned into empty strings so Body and the upload form never send a null user
        // or token.
        _userName = userName ?? "";
        _token = token ?? "";
    }

    public async Task<LoginApiResult> LoginAsync(string userName, string password, CancellationToken ct = default)
    {
        // The body also carries whatever session SetSession last set, or empty strings before any
        // login.
        var (ok, message, reply) = await PostAsync<LoginApiResult>("Login", Body(("userName", userName), ("password", password)), ct)
            .ConfigureAwait(false);
        // A null reply means the request threw or the body was not readable as a LoginApiResult;
        // message then holds the exception text or "HTTP {code}".
        if (reply == null)
            return new LoginApiResult { Status = false, Message = message };
        // The server's own message is kept when it sent one; otherwise the transport message such
        // as "HTTP 500" is filled in.
        if (!ok && string.IsNullOrWhiteSpace(reply.Message))
            reply.Message = message;
        // An HTTP error fails the login even if the body said status true. Example: a 500 reply
        // with {"status":true} gives ok false, so Status becomes false and Message becomes "HTTP
        // 500".
        reply.Status = ok && reply.Status;
        return reply;
    }

    public Task<(bool Ok, string Message, DeviceHandshakeDto? Dto)> HandshakeAsync(CancellationToken ct = default)
        => CallAsync<DeviceHandshakeDto>("Handshake", Body(), ct);

    public Task<ApiResult> UnlockAsync(string userName, string token, string password, CancellationToken ct = default)
        => CallAsync("Unlock", Body(("userName", userName), ("user", userName), ("token", token), ("password", password)), ct);

    public async Task<(bool Ok, string Message, IReadOnlyList<WayDto> Ways)> GetWaysAsync(CancellationToken ct = default)
    {
        var (ok, message, data) = await CallAsync<List<WayDto>>("GetWays", Body(), ct).ConfigureAwait(false);
        // Callers always get a list to iterate, even when ok is false.
        return (ok, message, data ?? new List<WayDto>());
    }

    public async Task<(bool Ok, string Message, SpaceDto Space)> GetSpaceAsync(CancellationToken ct = default)
    {
        var (ok, message, data) = await CallAsync<SpaceDto>("GetSpace", Body(), ct).ConfigureAwait(false);
        // A missing payload becomes a default SpaceDto instead of null.
        return (ok, message, data ?? new SpaceDto());
    }

    public Task<(bool Ok, string Message, IReadOnlyList<RemainLedDeviceDto> Items)> GetRemainLedDevicesAsync(CancellationToken ct = default)
        => ListAsync<RemainLedDeviceDto>("GetRemainLedDevices", Body(), ct);

    public Task<ApiResult> SaveLaneAsync(SaveLaneRequest request, CancellationToken ct = default)
        => CallAsync("SaveLane", Body(("request", request)), ct);

    public Task<ApiResult> OpenAsync(int wayId, int type, string reason, string remark, CancellationToken ct = default)
        => CallAsync("Open", Body(("wayId", wayId), ("type", type), ("reason", reason ?? ""), ("remark", remark ?? "")), ct);

    public Task<ApiResult> CloseAsync(int wayId, CancellationToken ct = default)
        => CallAsync("Close", Body(("wayId", wayId)), ct);

    public Task<ApiResult> TriggerAsync(int wayId, CancellationToken ct = default)
        => CallAsync("Trigger", Body(("wayId", wayId)), ct);

    public Task<ApiResult> TeamAsync(int wayId, CancellationToken ct = default)
        => CallAsync("Team", Body(("wayId", wayId)), ct);

    public Task<ApiResult> ClearAsync(int wayId, CancellationToken ct = default)
        => CallAsync("Clear", Body(("wayId", wayId)), ct);

    public Task<ApiResult> SetAllowEnterAsync(int wayId, bool allow, CancellationToken ct = default)
        => CallAsync("SetAllowEnter", Body(("wayId", wayId), ("allow", allow)), ct);

    public Task<(bool Ok, string Message, RecalcResultDto? Dto)> RecalcAsync(int wayId, CancellationToken ct = default)
        => CallAsync<RecalcResultDto>("Recalc", Body(("wayId", wayId)), ct);

    public Task<(bool Ok, string Message, ModifyContextDto? Dto)> GetModifyContextAsync(int wayId, CancellationToken ct = default)
        => CallAsync<ModifyContextDto>("GetModifyContext", Body(("wayId", wayId)), ct);

    public Task<ApiResult> ModifyAsync(int wayId, int parkingInId, string carNo, int cardNo, CancellationToken ct = default)
        => CallAsync("Modify", Body(("wayId", wayId), ("parkingInId", parkingInId), ("carNo", carNo ?? ""), ("cardNo", cardNo)), ct);

    public Task<ApiResult> AddCarAsync(string carNo, int cardNo, string inTime, int wayId, CancellationToken ct = default)
        => CallAsync("AddCar", Body(("carNo", carNo ?? ""), ("cardNo", cardNo), ("inTime", inTime ?? ""), ("wayId", wayId)), ct);

    public Task<(bool Ok, string Message, VideoUrlDto? Dto)> GetVideoUrlAsync(int wayId, CancellationToken ct = default)
        => CallAsync<VideoUrlDto>("GetVideoUrl", Body(("wayId", wayId)), ct);

    public Task<(bool Ok, string Message, IReadOnlyList<string> Items)> GetOpenReasonsAsync(int wayId, CancellationToken ct = default)
        => ListAsync<string>("GetOpenReasons", Body(("wayId", wayId)), ct);

    public Task<(bool Ok, string Message, IReadOnlyList<IdNameDto> Items)> GetCardTypesAsync(CancellationToken ct = default)
        => ListAsync<IdNameDto>("GetCardTypes", Body(), ct);

    public Task<(bool Ok, string Message, WorkInfoDto? Info)> GetWorkDetailAsync(CancellationToken ct = default)
        => CallAsync<WorkInfoDto>("GetWorkDetail", Body(), ct);

    public Task<ApiResult> WorkOffAsync(CancellationToken ct = default)
        => CallAsync("WorkOff", Body(), ct);

    public Task<(bool Ok, string Message, IReadOnlyList<WayOcrRecordDto> Items)> GetWayOcrRecordsAsync(int wayId, CancellationToken ct = default)
        => ListAsync<WayOcrRecordDto>("GetWayOcrRecords", Body(("wayId", wayId)), ct);

    public Task<(bool Ok, string Message, IReadOnlyList<WayEventDto> Items)> GetWayEventsAsync(int wayId, CancellationToken ct = default)
        => ListAsync<WayEventDto>("GetWayEvents", Body(("wayId", wayId)), ct);

    /// <summary>
    /// search, trueName and phone are sent as JSON null when null. start and length go to the
    /// server unchanged, and the reply's total is returned beside the rows.
    /// </summary>
    public Task<(bool Ok, string Message, IReadOnlyList<CarRowDto> Rows, int Total)> GetCarsAsync(
        string? search, int start, int length, int cardTypeId = -1,
        string? trueName = null, string? phone = null, CancellationToken ct = default)
        => PageAsync<CarRowDto>("GetCars", Body(("search", search), ("start", start), ("length", length),
            ("cardTypeId", cardTypeId), ("trueName", trueName), ("phone", phone)), ct);

    /// <summary>
    /// A null startTime or endTime is sent as JSON null; a set one is written as ISO 8601 text by
    /// System.Text.Json.
    /// </summary>
    public Task<(bool Ok, string Message, IReadOnlyList<RecordRowDto> Rows, int Total)> GetRecordsAsync(
        string kind, string? search, int start, int length,
        DateTime? startTime = null, DateTime? endTime = null, CancellationToken ct = default)
        => PageAsync<RecordRowDto>("GetRecords", Body(("kind", kind), ("search", search), ("start", start), ("length", length),
            ("startTime", startTime), ("endTime", endTime)), ct);

    public Task<(bool Ok, string Message, RecordDetailDto? Detail)> GetRecordDetailAsync(string kind, int id, CancellationToken ct = default)
        => CallAsync<RecordDetailDto>("GetRecordDetail", Body(("kind", kind), ("id", id)), ct);

    public async Task<GateActionResult> OpenGateAsync(int wayId, CancellationToken ct = default)
    {
        var r = await CallAsync("OpenGate", Body(("wayId", wayId)), ct).ConfigureAwait(false);
        // The single call status is copied into both Status and Success.
        return new GateActionResult { Status = r.Status, Success = r.Status, Message = r.Message };
    }

    public Task<ApiResult> LetGoAsync(string userName, string token, CancellationToken ct = default)
        => CallAsync("LetGo", Body(("userName", userName), ("user", userName), ("token", token)), ct);

    public async Task<(bool Ok, string Message, string? RelativePath)> UploadPlateImageAsync(string filePath, CancellationToken ct = default)
    {
        try
        {
            using var form = new MultipartFormDataContent();
            // A missing or locked file throws here; the catch below turns that into a failed
            // result with the exception message.
            await using var stream = File.OpenRead(filePath);
            var file = new StreamContent(stream);
            // Sent as image/jpeg whatever the file's extension.
            file.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
            // Only the file name goes with the part, never the directory.
            form.Add(file, "file", Path.GetFileName(filePath));
            form.Add(new StringContent(_userName), "user");
            form.Add(new StringContent(_token), "token");
            using var resp = await _http.PostAsync(Url("UploadPlateImage"), form, ct).ConfigureAwait(false);
            // The data of the envelope is read as a plain string, returned as RelativePath.
            return await ReadEnvelopeAsync<string>(resp, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return (false, ex.Message, null);
        }
    }

    // ---------------- 请求与应答 ----------------

    private string Url(string method) => $"{(_options.ApiBaseUrl ?? "").TrimEnd('/')}/api/ClientApi/{method}";

    /// <summary>调用参数加上会话的 user / token；参数同名时以参数为准。</summary>
    private Dictionary<string, object?> Body(params (string Name, object? Value)[] args)
    {
        // Session fields are written first so an argument of the same name overwrites them.
        // Example: Body(("user", "a")) sends user "a" with the session token.
        var body = new Dictionary<string, object?> { ["user"] = _userName, ["token"] = _token };
        foreach (var (name, value) in args)
            body[name] = value;
        return body;
    }

    private async Task<ApiResult> CallAsync(string method, Dictionary<string, object?> body, CancellationToken ct)
    {
        // The payload is read as JsonElement so any data shape parses; it is then discarded.
        var (ok, message, _) = await CallAsync<JsonElement>(method, body, ct).ConfigureAwait(false);
        return new ApiResult { Status = ok, Message = message };
    }

    private async Task<(bool Ok, string Message, IReadOnlyList<T> Items)> ListAsync<T>(string method,
        Dictionary<string, object?> body, CancellationToken ct)
    {
        var (ok, message, data) = await CallAsync<List<T>>(method, body, ct).ConfigureAwait(false);
        return (ok, message, data ?? new List<T>());
    }

    private async Task<(bool Ok, string Message, IReadOnlyList<T> Rows, int Total)> PageAsync<T>(string method,
        Dictionary<string, object?> body, CancellationToken ct)
    {
        var (ok, message, data) = await CallAsync<PageData<T>>(method, body, ct).ConfigureAwait(false);
        // A reply without data gives an empty list and a Total of 0.
        return (ok, message, data?.Rows ?? new List<T>(), data?.Total ?? 0);
    }

    private async Task<(bool Ok, string Message, T? Data)> CallAsync<T>(string method, Dictionary<string, object?> body,
        CancellationToken ct)
    {
        try
        {
            using var resp = await _http.PostAsJsonAsync(Url(method), body, Json, ct).ConfigureAwait(false);
            return await ReadEnvelopeAsync<T>(resp, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // This also catches OperationCanceledException, so a cancelled ct returns a failed
            // result instead of throwing.
            return (false, ex.Message, default);
        }
    }

    /// <summary>登录应答为平铺结构，直接读成 T。</summary>
    private async Task<(bool Ok, string Message, T? Reply)> PostAsync<T>(string method, Dictionary<string, object?> body,
        CancellationToken ct) where T : ApiResult
    {
        try
        {
            using var resp = await _http.PostAsJsonAsync(Url(method), body, Json, ct).ConfigureAwait(false);
            // The body is read as text first so a non-JSON reply, such as an error page, can still
            // be examined.
            var text = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            T? reply = null;
            try
            {
                // A parse failure is ignored and reply stays null; the text "null" also yields
                // null.
                reply = JsonSerializer.Deserialize<T>(text, Json);
            }
            catch (JsonException)
            {
            }

            // Success needs both a 2xx status and a parsed reply; ok is then the server's own
            // status.
            if (resp.IsSuccessStatusCode && reply != null)
                return (reply.Status, reply.Message, reply);
            // Example: a 404 with an unparseable body gives "HTTP 404".
            var message = !string.IsNullOrWhiteSpace(reply?.Message) ? reply!.Message : $"HTTP {(int)resp.StatusCode}";
            return (false, message, reply);
        }
        catch (Exception ex)
        {
            return (false, ex.Message, null);
        }
    }

    private static async Task<(bool Ok, string Message, T? Data)> ReadEnvelopeAsync<T>(HttpResponseMessage resp, CancellationToken ct)
    {
        var text = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        FeeApiEnvelope<T>? envelope = null;
        Exception? parseError = null;
        try
        {
            // An empty or malformed body throws JsonException; the text "null" gives a null
            // envelope without an exception.
            envelope = JsonSerializer.Deserialize<FeeApiEnvelope<T>>(text, Json);
        }
        catch (JsonException ex)
        {
            parseError = ex;
        }

        // An HTTP error status wins over anything the envelope says, including status true.
        if (!resp.IsSuccessStatusCode)
        {
            var message = !string.IsNullOrWhiteSpace(envelope?.Message) ? envelope!.Message : $"HTTP {(int)resp.StatusCode}";
            return (false, message, default);
        }

        if (envelope == null)
            return (false, parseError?.Message ?? $"HTTP {(int)resp.StatusCode}", default);
        // A null message is passed on as an empty string.
        return (envelope.Status, envelope.Message ?? "", envelope.Data);
    }

    /// <summary>分页应答的 data：{rows, total}。</summary>
    private sealed class PageData<T>
    {
        /// <summary>
        /// Null when the server omits rows; PageAsync substitutes an empty list.
        /// </summary>
        public List<T>? Rows { get; set; }
        public int Total { get; set; }
    }
}
