/*
 * Polls an HTTP snapshot URL for a ZS lane camera (and its ZS_HW variant) and shows each JPEG as
 * the preview. Embedded preview needs ZS enabled, global preview on and a SnapshotUrlTemplate; the
 * template's {ip}, {port}, {user} and {pass} are filled in once when the loop starts. A snapshot
 * that fails after a good one is reported in the status once, and the next good frame puts the
 * preview status back. The loop runs on a background task until StopPreviewAsync or the caller's
 * token cancels it.
 */
namespace CarParking.FeeClient.Camera;

/// <summary>ZS：可选 HTTP 快拍嵌入预览（需配置快拍 URL 模板）。</summary>
public sealed class ZsLaneCameraSession : LaneCameraSessionBase
{
    private CancellationTokenSource? _previewCts;
    private Task? _previewLoop;

    public ZsLaneCameraSession(LaneCameraBindInfo bind, Configuration.CameraOptions options, HttpClient http)
        : base(bind, options, http)
    {
    }

    public override string PreviewMode => !string.IsNullOrWhiteSpace(Options.Zs.SnapshotUrlTemplate) && SupportsEmbeddedPreview
        ? "Embedded(JPEG)"
        : "Placeholder+Browser";

    public override bool SupportsEmbeddedPreview => Options.Zs.Enabled
                                                    && Options.EnablePreview
                                                    && !string.IsNullOrWhiteSpace(Options.Zs.SnapshotUrlTemplate);

    public override Task ConnectAsync(CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(Ip))
        {
            StatusText = Loc["Cam.NoIp"];
            IsConnected = false;
            return Task.CompletedTask;
        }

        IsConnected = true;
        StatusText = SupportsEmbeddedPreview
            ? Loc.Format("Cam.Ready", VendorCode, Ip)
            : Loc.Format("Cam.BoundNeedSnapshot", VendorCode, Ip);
        return Task.CompletedTask;
    }

    public override Task StartPreviewAsync(CancellationToken ct = default)
    {
        // Preview switched off in the options is told apart from a missing snapshot template.
        if (!Options.EnablePreview || !Options.Zs.Enabled)
        {
            StatusText = Loc.Format("Cam.PreviewOff", VendorCode);
            return Task.CompletedTask;
        }

        if (!SupportsEmbeddedPreview || string.IsNullOrWhiteSpace(Ip))
        {
            StatusText = Loc.Format("Cam.PreviewWaitConfig", VendorCode, Ip);
            return Task.CompletedTask;
        }

        _previewCts?.Cancel();
        _previewCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var token = _previewCts.Token;
        _previewLoop = Task.Run(async () =>
        {
            var port = Bind.Port > 0 ? Bind.Port : Options.Zs.DefaultPort;
            var url = Options.Zs.SnapshotUrlTemplate!
                .Replace("{ip}", Ip)
                .Replace("{port}", port.ToString())
                .Replace("{user}", Bind.User)
                .Replace("{pass}", Bind.Password);
            var lastOk = true;

            while (!token.IsCancellationRequested)
            {
                var ok = await TryLoadJpegAsync(url, token).ConfigureAwait(false);
                if (ok != lastOk && !token.IsCancellationRequested)
                {
                    StatusText = ok
                        ? Loc.Format("Cam.PreviewOn", VendorCode, Ip)
                        : Loc.Format("Cam.SnapshotFail", VendorCode, Ip);
                    lastOk = ok;
                }

                try
                {
                    await Task.Delay(Math.Max(100, Options.SnapshotIntervalMs), token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }, token);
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
