/*
 * Shared base for the vendor sessions. It holds the binding, options and HttpClient, owns the
 * current preview Bitmap, and raises the change events. Subclasses supply connect and preview
 * logic and deliver frames through TryLoadJpegAsync, which fetches an HTTP snapshot, or
 * SetPreviewFromBytes, which takes raw JPEG bytes. Both decode off the UI thread and assign
 * PreviewFrame on the Avalonia UI thread. DisposeAsync stops preview once, then clears the frame
 * and the connected flag.
 */
using System.Net.Http.Headers;
using System.Text;
using Avalonia.Threading;
using Avalonia.Media.Imaging;
using CarParking.FeeClient.Configuration;

namespace CarParking.FeeClient.Camera;

public abstract class LaneCameraSessionBase : ILaneCameraSession
{
    protected readonly CameraOptions Options;
    protected readonly HttpClient Http;
    private Bitmap? _previewFrame;
    private bool _disposed;

    protected static Localization.LocalizationService Loc => Localization.LocalizationService.Instance;

    protected LaneCameraSessionBase(LaneCameraBindInfo bind, CameraOptions options, HttpClient http)
    {
        Bind = bind;
        Options = options;
        Http = http;
        WayId = bind.WayId;
        Ip = bind.Ip;
        Vendor = bind.Vendor;
        // Written to the field directly, so construction raises no StatusChanged.
        _statusText = Loc["Cam.NotConnected"];
    }

    protected string VendorCode => CameraVendorHelper.ShortCode(Vendor);

    protected LaneCameraBindInfo Bind { get; }

    public int WayId { get; }

    public string Ip { get; }

    public CameraVendor Vendor { get; }

    public virtual bool IsConnected { get; protected set; }

    private string _statusText = "";

    public string StatusText
    {
        get => _statusText;
        // Raises StatusChanged only when the text actually changes; setting the same text again is
        // silent.
        protected set
        {
            if (_statusText == value)
            {
                return;
            }

            _statusText = value;
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public Bitmap? PreviewFrame
    {
        get => _previewFrame;
        // The old bitmap is disposed right after it is replaced, so a handler that needs a frame
        // must copy it during PreviewUpdated. Every assignment raises the event, null included.
        protected set
        {
            var old = _previewFrame;
            _previewFrame = value;
            old?.Dispose();
            PreviewUpdated?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler? PreviewUpdated;

    public event EventHandler? StatusChanged;

    public event EventHandler<PlateRecognizedEventArgs>? PlateRecognized;

    public abstract string PreviewMode { get; }

    public abstract bool SupportsEmbeddedPreview { get; }

    public abstract Task ConnectAsync(CancellationToken ct = default);

    public abstract Task StartPreviewAsync(CancellationToken ct = default);

    public abstract Task StopPreviewAsync();

    /// <summary>
    /// By default a session has no gate control and reports false.
    /// </summary>
    public virtual Task<bool> TryOpenGateAsync(CancellationToken ct = default) => Task.FromResult(false);

    public virtual Task<bool> TryCloseGateAsync(CancellationToken ct = default) => Task.FromResult(false);

    public virtual Task<bool> TryTriggerAsync(CancellationToken ct = default) => Task.FromResult(false);

    /// <summary>
    /// Lets subclasses raise a plate event stamped with this lane's id.
    /// </summary>
    protected void RaisePlate(string carNo, string? imagePath = null)
    {
        PlateRecognized?.Invoke(this, new PlateRecognizedEventArgs
        {
            WayId = WayId,
            CarNo = carNo,
            ImagePath = imagePath
        });
    }

    protected async Task<bool> TryLoadJpegAsync(string url, CancellationToken ct)
    {
        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Get, url);
            // Basic credentials built from the binding's User:Password, which is admin:admin when
            // the binding keeps its defaults.
            var auth = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{Bind.User}:{Bind.Password}"));
            req.Headers.Authorization = new AuthenticationHeaderValue("Basic", auth);
            // The body is read as a stream and copied fully into memory before decoding.
            using var resp = await Http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct)
                .ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode)
            {
                return false;
            }

            await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            await using var ms = new MemoryStream();
            await stream.CopyToAsync(ms, ct).ConfigureAwait(false);
            ms.Position = 0;
            // A body under 100 bytes is treated as no frame.
            if (ms.Length < 100)
            {
                return false;
            }

            var bmp = new Bitmap(ms);
            // Awaited, so true is returned only after the frame has been set on the UI thread.
            await Dispatcher.UIThread.InvokeAsync(() => PreviewFrame = bmp);
            return true;
        }
        catch
        {
            // Any HTTP, network or decode failure gives false; the polling loops ignore the result
            // and try again.
            return false;
        }
    }

    protected void SetPreviewFromBytes(byte[] jpeg)
    {
        try
        {
            using var ms = new MemoryStream(jpeg);
            var bmp = new Bitmap(ms);
            // Posted rather than awaited, so the receive loop never waits on the UI. Bytes that
            // cannot be decoded are skipped.
            Dispatcher.UIThread.Post(() => PreviewFrame = bmp);
        }
        catch
        {
            /* ignore */
        }
    }

    public virtual async ValueTask DisposeAsync()
    {
        // The _disposed flag turns a second call into a no-op.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        try
        {
            // A failure while stopping is ignored, so the frame and connected state are still
            // reset.
            await StopPreviewAsync().ConfigureAwait(false);
        }
        catch
        {
            /* ignore */
        }

        await Dispatcher.UIThread.InvokeAsync(() => PreviewFrame = null);
        IsConnected = false;
        GC.SuppressFinalize(this);
    }
}
