/*
 * Reports what the booth's own lane cameras see to the fee server's device callback:
 * POST {Device.BoxApiBaseUrl, or ApiBaseUrl when that is blank}{Device.CallbackPath}, a JSON body
 * with the event ("plate", "online", "offline" or "data"), the lane, the plate fields, the
 * operator, a message and Device.CallbackToken, sent through the named "DeviceCallback" client.
 * The reply is read as a PlateCallbackResult. A refusal (HTTP 4xx) comes back as a failed result
 * whose message starts "HTTP {code}" followed by the server's own message. A report that cannot be
 * delivered (no connection, a timeout, a server error) is put in the offline queue, keyed by its
 * plate result id, and OfflineQueueWorker sends it again later through PostRawAsync, which never
 * queues.
 */
using System.Net.Http.Json;
using System.Text.Json;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Device;

namespace CarParking.FeeClient.Services;

/// <summary>设备回调上报（识别、在线、离线、数据）。</summary>
public sealed class DeviceCallbackClient : IDeviceCallbackClient
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly IHttpClientFactory _httpFactory;
    private readonly FeeClientOptions _options;
    private readonly IOfflineEventQueue _queue;

    public DeviceCallbackClient(IHttpClientFactory httpFactory, FeeClientOptions options, IOfflineEventQueue queue)
    {
        _httpFactory = httpFactory;
        _options = options;
        _queue = queue;
    }

    public Task<PlateCallbackResult> ReportPlateAsync(DevicePlateEventArgs plate, string? userName = null, CancellationToken ct = default)
    {
        var body = NewBody("plate", plate.WayId, plate.ParkId, plate.Ip, userName);
        body["plateNo"] = plate.PlateNo;
        body["plateColor"] = plate.PlateColor;
        body["plateType"] = plate.PlateType;
        body["imagePath"] = plate.ImagePath ?? "";
        body["smallImagePath"] = plate.SmallImagePath ?? "";
        body["resultId"] = plate.ResultId ?? "";
        body["deviceSn"] = plate.DeviceSn ?? "";
        body["cameraType"] = plate.CameraType;
        body["isIoTrigger"] = plate.IsIoTrigger;
        body["timestampUtc"] = plate.TimestampUtc.ToString("O");
        return SendAsync(body, plate.ResultId, queueOnFailure: true, ct);
    }

    public Task ReportOnlineAsync(int wayId, int parkId, string ip, CancellationToken ct = default)
        => SendAsync(NewBody("online", wayId, parkId, ip, null), null, queueOnFailure: true, ct);

    public Task ReportOfflineAsync(int wayId, int parkId, string ip, CancellationToken ct = default)
        => SendAsync(NewBody("offline", wayId, parkId, ip, null), null, queueOnFailure: true, ct);

    public Task ReportDataAsync(int wayId, int parkId, string ip, string message, string? plateNo = null, CancellationToken ct = default)
    {
        var body = NewBody("data", wayId, parkId, ip, null);
        body["message"] = message ?? "";
        body["plateNo"] = plateNo ?? "";
        return SendAsync(body, null, queueOnFailure: true, ct);
    }

    public Task<PlateCallbackResult> PostRawAsync(Dictionary<string, object?> body, CancellationToken ct = default)
        => SendAsync(body, null, queueOnFailure: false, ct);

    private Dictionary<string, object?> NewBody(string kind, int wayId, int parkId, string ip, string? userName) => new()
    {
        ["event"] = kind,
        ["wayId"] = wayId,
        ["parkId"] = parkId,
        ["ip"] = ip ?? "",
        ["plateNo"] = "",
        ["timestampUtc"] = DateTime.UtcNow.ToString("O"),
        ["userName"] = userName ?? "",
        ["message"] = "",
        ["token"] = _options.Device?.CallbackToken ?? ""
    };

    private string CallbackUrl()
    {
        var box = _options.Device?.BoxApiBaseUrl;
        var baseUrl = string.IsNullOrWhiteSpace(box) ? _options.ApiBaseUrl ?? "" : box;
        var path = _options.Device?.CallbackPath;
        if (string.IsNullOrWhiteSpace(path))
            path = "/api/Device/Callback";
        return baseUrl.TrimEnd('/') + "/" + path.TrimStart('/');
    }

    private async Task<PlateCallbackResult> SendAsync(Dictionary<string, object?> body, string? plateId, bool queueOnFailure,
        CancellationToken ct)
    {
        try
        {
            var http = _httpFactory.CreateClient("DeviceCallback");
            using var resp = await http.PostAsJsonAsync(CallbackUrl(), body, Json, ct).ConfigureAwait(false);
            var text = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            PlateCallbackResult? reply = null;
            try
            {
                reply = string.IsNullOrWhiteSpace(text) ? null : JsonSerializer.Deserialize<PlateCallbackResult>(text, Json);
            }
            catch (JsonException)
            {
            }

            if (resp.IsSuccessStatusCode)
                return reply ?? new PlateCallbackResult { Ok = false, Message = $"HTTP {(int)resp.StatusCode}" };

            var code = (int)resp.StatusCode;
            var failed = new PlateCallbackResult
            {
                Ok = false,
                Message = string.IsNullOrWhiteSpace(reply?.Message) ? $"HTTP {code}" : $"HTTP {code} {reply!.Message}"
            };
            // 5xx 视为暂时故障，留待补发；4xx 为拒收，补发也不会成功
            if (queueOnFailure && code >= 500)
                await EnqueueAsync(body, plateId).ConfigureAwait(false);
            return failed;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            return new PlateCallbackResult { Ok = false, Message = "canceled" };
        }
        catch (Exception ex)
        {
            if (queueOnFailure)
                await EnqueueAsync(body, plateId).ConfigureAwait(false);
            return new PlateCallbackResult { Ok = false, Message = ex.Message };
        }
    }

    private async Task EnqueueAsync(Dictionary<string, object?> body, string? plateId)
    {
        try
        {
            await _queue.EnqueueAsync(body, plateId ?? "").ConfigureAwait(false);
        }
        catch
        {
            // 离线队列写入失败不影响调用方
        }
    }
}
