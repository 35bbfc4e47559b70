/*
 * Declares one lane camera connection: its lane, address, vendor and connection status, the latest
 * preview bitmap, and events for preview, status and recognized plates.
 */
using Avalonia.Media.Imaging;

namespace CarParking.FeeClient.Camera;

public interface ILaneCameraSession : IAsyncDisposable
{
    int WayId { get; }
    string Ip { get; }
    CameraVendor Vendor { get; }
    bool IsConnected { get; }
    string StatusText { get; }
    Bitmap? PreviewFrame { get; }
    string PreviewMode { get; }
    bool SupportsEmbeddedPreview { get; }
    /// <summary>
    /// PreviewUpdated and StatusChanged carry no data. Handlers read PreviewFrame or StatusText
    /// instead, and PreviewFrame may be null.
    /// </summary>
    event EventHandler? PreviewUpdated;
    event EventHandler? StatusChanged;
    event EventHandler<PlateRecognizedEventArgs>? PlateRecognized;

    Task ConnectAsync(CancellationToken ct = default);
    Task StartPreviewAsync(CancellationToken ct = default);
    Task StopPreviewAsync();
    /// <summary>
    /// Gate and trigger commands return a bool success flag rather than a result object.
    /// </summary>
    Task<bool> TryOpenGateAsync(CancellationToken ct = default);
    Task<bool> TryCloseGateAsync(CancellationToken ct = default);
    Task<bool> TryTriggerAsync(CancellationToken ct = default);
}
