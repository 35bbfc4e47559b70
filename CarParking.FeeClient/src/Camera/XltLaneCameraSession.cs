/*
 * Polls an HTTP snapshot URL for an XLT lane camera and shows each returned JPEG as the preview
 * frame. Embedded preview needs XLT enabled, global preview on and a SnapshotUrlTemplate. The
 * {ip}, {port}, {user} and {pass} placeholders are replaced once when the loop starts. A
 * background task fetches and waits in turn until StopPreviewAsync or the caller's token cancels
 * it.
 */
using Avalonia.Media.Imaging;

namespace CarParking.FeeClient.Camera;

/// <summary>XLT：可选 HTTP 快拍嵌入预览（需配置快拍 URL 模板）。</summary>
public sealed class XltLaneCameraSession : LaneCameraSessionBase
{
    private CancellationTokenSource? _previewCts;
    private Task? _previewLoop;

    public XltLaneCameraSession(LaneCameraBindInfo bind, Configuration.CameraOptions options, HttpClient http)
        : base(bind, options, http)
    {
    }

    public override string PreviewMode => !string.IsNullOrWhiteSpace(Options.Xlt.SnapshotUrlTemplate) && SupportsEmbeddedPreview
        ? "Embedded(JPEG)"
        : "Placeholder+Browser";

    public override bool SupportsEmbeddedPreview => Options.Xlt.Enabled
                                                    && Options.EnablePreview
                                                    && !string.IsNullOrWhiteSpace(Options.Xlt.SnapshotUrlTemplate);

    public override Task ConnectAsync(CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(Ip))
        {
            StatusText = Loc["Cam.NoIp"];
            IsConnected = false;
            return Task.CompletedTask;
        }

        IsConnected = true;
        // The status tells a camera ready for snapshots apart from one that is bound but has no
        // snapshot template.
        StatusText = SupportsEmbeddedPreview
            ? Loc.Format("Cam.Ready", VendorCode, Ip)
            : Loc.Format("Cam.BoundNeedSnapshot", VendorCode, Ip);
        return Task.CompletedTask;
    }

    public override Task StartPreviewAsync(CancellationToken ct = default)
    {
        // Without embedded support or an IP, no loop starts and only a status is set.
        if (!SupportsEmbeddedPreview || string.IsNullOrWhiteSpace(Ip))
        {
            StatusText = Loc.Format("Cam.PreviewWaitConfig", VendorCode, Ip);
            return Task.CompletedTask;
        }

        // Signals any loop from an earlier start to stop before the fields are replaced.
        _previewCts?.Cancel();
        _previewCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var token = _previewCts.Token;
        _previewLoop = Task.Run(async () =>
        {
            // The binding port is used when positive; otherwise Options.Xlt.DefaultPort. With port
            // 0 and DefaultPort 8080, {port} becomes 8080.
            var port = Bind.Port > 0 ? Bind.Port : Options.Xlt.DefaultPort;
            var url = Options.Xlt.SnapshotUrlTemplate!
                .Replace("{ip}", Ip)
                .Replace("{port}", port.ToString())
                .Replace("{user}", Bind.User)
                .Replace("{pass}", Bind.Password);

            while (!token.IsCancellationRequested)
            {
                // The result is ignored: a failed fetch leaves the last frame showing and is
                // retried after the interval.
                await TryLoadJpegAsync(url, token).ConfigureAwait(false);
                try
                {
                    // SnapshotIntervalMs sets the gap between requests; cancellation during the
                    // wait ends the loop.
                    await Task.Delay(Options.SnapshotIntervalMs, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }, token);
        // Set as soon as the loop is scheduled, before the first frame has arrived.
        StatusText = Loc.Format("Cam.PreviewOn", VendorCode, Ip);
        return Task.CompletedTask;
    }

    public override async Task StopPreviewAsync()
    {
        if (_previewCts is null)
        {
            return;
        }

        _previewCts.Cancel();
        try
        {
            if (_previewLoop is not null)
            {
                // Waits for the loop to exit before disposing the token source it observes.
                await _previewLoop.ConfigureAwait(false);
            }
        }
        catch
        {
            /* ignore */
        }

        _previewCts.Dispose();
        _previewCts = null;
        _previewLoop = null;
    }
}
