/*
 * Polls an HTTP snapshot URL for a QY lane camera and shows each JPEG as the preview. Embedded
 * preview needs QY enabled, global preview on and a SnapshotUrlTemplate. The template's {ip},
 * {port}, {user} and {pass} are filled in once when the loop starts. The loop runs on a background
 * task until its linked token is cancelled by StopPreviewAsync or by the caller.
 */
using Avalonia.Media.Imaging;

namespace CarParking.FeeClient.Camera;

/// <summary>QY：可选 HTTP 快拍嵌入预览（需配置快拍 URL 模板）。</summary>
public sealed class QyLaneCameraSession : LaneCameraSessionBase
{
    private CancellationTokenSource? _previewCts;
    private Task? _previewLoop;

    public QyLaneCameraSession(LaneCameraBindInfo bind, Configuration.CameraOptions options, HttpClient http)
        : base(bind, options, http)
    {
    }

    public override string PreviewMode => !string.IsNullOrWhiteSpace(Options.Qy.SnapshotUrlTemplate) && SupportsEmbeddedPreview
        ? "Embedded(JPEG)"
        : "Placeholder+Browser";

    public override bool SupportsEmbeddedPreview => Options.Qy.Enabled
                                                    && Options.EnablePreview
                                                    && !string.IsNullOrWhiteSpace(Options.Qy.SnapshotUrlTemplate);

    public override Task ConnectAsync(CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(Ip))
        {
            StatusText = Loc["Cam.NoIp"];
            IsConnected = false;
            return Task.CompletedTask;
        }

        IsConnected = true;
        // The status separates a camera ready for snapshots from one that is bound but still needs
        // a snapshot template.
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
            var port = Bind.Port > 0 ? Bind.Port : Options.Qy.DefaultPort;
            var url = Options.Qy.SnapshotUrlTemplate!
                .Replace("{ip}", Ip)
                .Replace("{port}", port.ToString())
                .Replace("{user}", Bind.User)
                .Replace("{pass}", Bind.Password);

            while (!token.IsCancellationRequested)
            {
                // The result is ignored: a failed fetch keeps the last frame and is retried after
                // the interval.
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
        // Set as soon as the loop is scheduled, before any frame has arrived.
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
                // Waits for the loop to finish before disposing the token source it observes.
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
