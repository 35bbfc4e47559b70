/*
 * Handles each plate read raised by the device session manager. It uploads the image when a local
 * file can be found, reports the read to the server through the callback client, and then follows
 * the reply by opening the lane's gate and sending display and voice text. The outcome of each
 * report, and any exception, is published through PlateHandled. The handler subscribes in the
 * constructor and is removed by DisposeAsync, and SetUserName supplies the name sent with each
 * report.
 */
using System;
using System.Threading.Tasks;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.FeeClient.Device;

namespace CarParking.FeeClient.Services;

/// <summary>
/// 设备本地识别：查询回执后本地控闸、控 LED/语音。
/// </summary>
public sealed class LocalPlatePipeline : IAsyncDisposable
{
    private readonly IDeviceSessionManager _devices;
    private readonly IDeviceCallbackClient _callback;
    private readonly IFeeApiClient _apiClient;
    private string? _userName;
    /// <summary>
    /// Kept in a field so that DisposeAsync can remove the same delegate that was added.
    /// </summary>
    private EventHandler<DevicePlateEventArgs>? _handler;

    public event EventHandler<LocalPlateHandledEventArgs>? PlateHandled;

    public LocalPlatePipeline(IDeviceSessionManager devices, IDeviceCallbackClient callback, IFeeApiClient apiClient)
    {
        _devices = devices;
        _callback = callback;
        _apiClient = apiClient;
        _handler = OnPlate;
        _devices.PlateRecognized += _handler;
    }

    public void SetUserName(string? userName) => _userName = userName;

    /// <summary>
    /// Event handlers must be async void, so all work sits inside the try and no exception leaves
    /// this method.
    /// </summary>
    private async void OnPlate(object? sender, DevicePlateEventArgs e)
    {
        try
        {
            var imgLog = new LogServices();

            // ① 图片上传：把设备落盘原图上传到服务器，成功后用服务器返回的路径替换 ImagePath。
            var localPath = e.ImagePath;
            // A path that does not exist as given is passed to RecordImagePath.TryResolvePhysical,
            // and the result is used only if that file exists.
            if (!string.IsNullOrWhiteSpace(localPath) && !System.IO.File.Exists(localPath))
            {
                var physicalPath = RecordImagePath.TryResolvePhysical(localPath);
                if (!string.IsNullOrWhiteSpace(physicalPath) && System.IO.File.Exists(physicalPath))
                    localPath = physicalPath;
            }

            if (_apiClient is not null && !string.IsNullOrWhiteSpace(localPath) && System.IO.File.Exists(localPath))
            {
                try
                {
                    var (okImg, imgMsg, remote) = await _apiClient.UploadPlateImageAsync(localPath).ConfigureAwait(false);
                    if (okImg && !string.IsNullOrWhiteSpace(remote))
                    {
                        imgLog.LogInfo("[Fee][图片上传]", $"成功: {localPath} -> {remote}");
                        // The event args are changed in place, so e carries the server path into
                        // the report below.
                        e.ImagePath = remote;
                    }
                    else
                    {
                        imgLog.LogInfo("[Fee][图片上传]", $"失败: file={localPath}, 原因={imgMsg}");
                    }
                }
                catch (Exception ex)
                {
                    // A failed or throwing upload is only logged, and the read is still reported
                    // with its original path.
                    imgLog.LogInfo("[Fee][图片上传]", $"异常: file={localPath}, 错误={ex.Message}");
                }
            }

            // ② 识别回调：上报识别结果并取回执。
            var result = await _callback.ReportPlateAsync(e, _userName ?? "FeeClient").ConfigureAwait(false);
            // Listeners are told about every reply, including failures and duplicates, before
            // anything is done on the device.
            PlateHandled?.Invoke(this, new LocalPlateHandledEventArgs { Plate = e, Result = result });

            // A failed or duplicate read stops here: no gate, no display and no further reports.
            if (!result.Ok || result.Duplicate)
                return;

            var log = new LogServices();
            log.LogInfo($"[Fee][{e.Ip}][识别回执]",
                $"plate={e.PlateNo} ok={result.Ok} code={result.Code} isOpen={result.IsOpen} display=\"{result.Display}\" voice=\"{result.Voice}\"");

            // The gate and display commands are both started before either is awaited, so they run
            // at the same time.
            Task<bool>? gateTask = null;
            // 服务器返回的 isOpen=true 才能在设备本地发闸杆指令。
            if (result.IsOpen)
            {
                log.LogInfo($"[Fee][{e.Ip}][开闸]",
                    $"服务器 isOpen=true，开始开闸 plate={e.PlateNo} code={result.Code}");
                gateTask = _devices.TryOpenGateAsync(e.WayId);
            }
            else
            {
                log.LogInfo($"[Fee][{e.Ip}][开闸]",
                    $"服务器 isOpen=false，不开闸 plate={e.PlateNo} code={result.Code}");
            }

            Task<bool>? ledTask = null;
            if (!string.IsNullOrWhiteSpace(result.Display) || !string.IsNullOrWhiteSpace(result.Voice))
                ledTask = _devices.TrySendDisplayVoiceAsync(e.WayId, result.Display, result.Voice);

            if (gateTask is not null)
            {
                var gateOk = await gateTask.ConfigureAwait(false);
                // The gate outcome is always reported, while the display outcome below is reported
                // only on failure.
                await _callback.ReportDataAsync(e.WayId, e.ParkId, e.Ip,
                    gateOk ? "local_open_ok" : "local_open_fail", e.PlateNo).ConfigureAwait(false);
            }

            if (ledTask is not null)
            {
                var ledOk = await ledTask.ConfigureAwait(false);
                if (!ledOk)
                    await _callback.ReportDataAsync(e.WayId, e.ParkId, e.Ip, "local_led_skip_or_fail", e.PlateNo)
                        .ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one from the report, becomes a failed result carrying its
            // message; if it happens after the first PlateHandled, listeners see the same plate a
            // second time.
            PlateHandled?.Invoke(this, new LocalPlateHandledEventArgs
            {
                Plate = e,
                Result = new PlateCallbackResult { Ok = false, Message = ex.Message }
            });
        }
    }

    public ValueTask DisposeAsync()
    {
        // The field is set to null afterwards, so a second call does nothing.
        if (_handler is not null)
            _devices.PlateRecognized -= _handler;
        _handler = null;
        return ValueTask.CompletedTask;
    }
}

/// <summary>
/// Pairs a device plate read with the server's reply, or with a failed result built from an
/// exception.
/// </summary>
public sealed class LocalPlateHandledEventArgs : EventArgs
{
    public required DevicePlateEventArgs Plate { get; init; }

    public required PlateCallbackResult Result { get; init; }
}
