/*
 * Defines the contract that a lane camera session offers to the manager and the UI, plus the
 * payload of plate events. A session is async-disposable, raises events when its frame, status or
 * recognized plate changes, and exposes gate commands that report success as a bool.
 */
using Avalonia.Media.Imaging;

namespace CarParking.FeeClient.Camera;

/// <summary>
/// Payload of a plate event: the lane id, the plate text, and an image path that may be absent.
/// </summary>
public sealed class PlateRecognizedEventArgs : EventArgs
{
    public required int WayId { get; init; }

    public required string CarNo { get; init; }

    public string? ImagePath { get; init; }
}

/// <summary>客户端侧当前车道摄像头会话（预览 + SDK 能力入口）。</summary>
public interface ILaneCameraSession : IAsyncDisposable
{
    int WayId { get; }

    string Ip { get; }

    CameraVendor Vendor { get; }

    string PreviewMode { get; }

    /// <summary>当前是否可用嵌入预览（JPEG）；否则 UI 显示占位卡片。</summary>
    bool SupportsEmbeddedPreview { get; }

    bool IsConnected { get; }

    string StatusText { get; }

    Bitmap? PreviewFrame { get; }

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
    /// The gate commands return false when the session cannot perform the action.
    /// </summary>
    Task<bool> TryOpenGateAsync(CancellationToken ct = default);

    Task<bool> TryCloseGateAsync(CancellationToken ct = default);

    Task<bool> TryTriggerAsync(CancellationToken ct = default);
}
