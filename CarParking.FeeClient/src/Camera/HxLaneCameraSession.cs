using System.IO;
using System.Net.WebSockets;
using Avalonia.Media.Imaging;

namespace CarParking.FeeClient.Camera;

/// <summary>HX：WebSocket 嵌入预览（WS 端口默认 9999）</summary>
public sealed class HxLaneCameraSession : LaneCameraSessionBase
{
    /// <summary>
    /// Stops the preview loop. It is linked to the caller's token, so either source can end the
    /// loop.
    /// </summary>
    private CancellationTokenSource? _previewCts;
    private Task? _previewLoop;
    private ClientWebSocket? _ws;

    public HxLaneCameraSession(LaneCameraBindInfo bind, Configuration.CameraOptions options, HttpClient http)
        : base(bind, options, http)
    {
    }

    public override string PreviewMode => SupportsEmbeddedPreview ? "Embedded(WS-JPEG)" : "Placeholder";

    /// <summary>
    /// Both the HX vendor switch and the global preview switch must be on; otherwise
    /// StartPreviewAsync only sets a status text.
    /// </summary>
    public override bool SupportsEmbeddedPreview => Options.Hx.Enabled && Options.EnablePreview;

    public override Task ConnectAsync(CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(Ip))
        {
            StatusText = Loc["Cam.NoIp"];
            IsConnected = false;
            return Task.CompletedTask;
        }

        // No network work happens here: the session counts as connected whenever an IP is present,
        // and the socket is opened only by the preview loop.
        IsConnected = true;
        StatusText = Loc.Format("Cam.Ready", VendorCode, Ip);
        return Task.CompletedTask;
    }

    public override Task StartPreviewAsync(CancellationToken ct = default)
    {
        if (!SupportsEmbeddedPreview || string.IsNullOrWhiteSpace(Ip))
        {
            StatusText = Loc.Format("Cam.PreviewNeedBrowser", VendorCode);
            return Task.CompletedTask;
        }

        // Signals any loop from an earlier start to stop before the fields are replaced.
        _previewCts?.Cancel();
        _previewCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var token = _previewCts.Token;
        _previewLoop = Task.Run(() => PreviewLoopAsync(token), token);
        StatusText = Loc.Format("Cam.PreviewConnecting", VendorCode, Ip);
        return Task.CompletedTask;
    }

    private async Task PreviewLoopAsync(CancellationToken ct)
    {
        var wsPort = Options.Hx.PreviewPort > 0 ? Options.Hx.PreviewPort : 9999;
        var uri = new Uri($"ws://{Ip}:{wsPort}/");

        while (!ct.IsCancellationRequested)
        {
            try
            {
                // A ClientWebSocket cannot reconnect, so each attempt disposes the previous socket
                // and makes a new one.
                _ws?.Dispose();
                _ws = new ClientWebSocket();
                await _ws.ConnectAsync(uri, ct).ConfigureAwait(false);
                StatusText = Loc.Format("Cam.PreviewOn", VendorCode, $"{Ip}:{wsPort}");

                // Messages larger than this 512 KB buffer are still received whole, because they
                // are collected in ms over several reads.
                var buffer = new byte[512 * 1024];
                using var ms = new MemoryStream();
                while (_ws.State == WebSocketState.Open && !ct.IsCancellationRequested)
                {
                    // Clears the stream for each message so consecutive frames are not joined
                    // together.
                    ms.SetLength(0);
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await _ws.ReceiveAsync(buffer, ct).ConfigureAwait(false);
                        // A close frame ends the read; the socket then leaves the Open state, so
                        // the outer loop exits to the reconnect delay.
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            break;
                        }

                        ms.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);

                    // Only binary payloads longer than 100 bytes count as frames; text messages
                    // and tiny payloads are dropped.
                    if (result.MessageType == WebSocketMessageType.Binary && ms.Length > 100)
                    {
                        SetPreviewFromBytes(ms.ToArray());
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation from StopPreviewAsync or from the caller ends the loop without
                // changing the status.
                break;
            }
            catch (Exception ex)
            {
                // Any other failure is shown as a disconnected status, and the loop retries after
                // the delay.
                StatusText = Loc.Format("Cam.PreviewDisconnected", VendorCode, ex.Message);
            }

            try
            {
                // There is a 2 s pause before each reconnect, including after a normal close by
                // the camera.
                await Task.Delay(2000, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    public override async Task StopPreviewAsync()
    {
        if (_previewCts is null)
        {
            return;
        }

        // Cancel first so the loop does not reconnect once the socket closes.
        _previewCts.Cancel();
        try
        {
            if (_ws is { State: WebSocketState.Open })
            {
                // Uses CancellationToken.None so the close handshake is not cut off by the source
                // that was just cancelled; errors are ignored because the socket may already be
                // aborted.
                await _ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "stop", CancellationToken.None).ConfigureAwait(false);
            }
        }
        catch
        {
            /* ignore */
        }

        _ws?.Dispose();
        _ws = null;

        try
        {
            if (_previewLoop is not null)
            {
                // Waits for the loop to exit before disposing the token source it is still
                // observing.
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
