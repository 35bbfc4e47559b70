/*
 * Declares one plate recognition camera tied to a lane and a park. It exposes the camera's
 * address, type and serial number, its connection state, and commands for the barrier, snapshots
 * and display-voice output. Live video comes either as a polled preview bitmap or as SDK playback
 * drawn directly into a native window handle.
 */
using Avalonia.Media.Imaging;

namespace CarParking.FeeClient.Device;

/// <summary>
/// 单车道车牌识别相机。
/// </summary>
public interface IDeviceCamera : IAsyncDisposable
{
    int WayId { get; }
    int ParkId { get; }
    string Ip { get; }
    int Port { get; }
    int CameraType { get; }
    string DeviceSn { get; }
    bool IsConnected { get; }
    string StatusText { get; }
    string VendorName { get; }
    string ImplementationNote { get; }

    event EventHandler? StatusChanged;
    event EventHandler<DevicePlateEventArgs>? PlateRecognized;

    /// <summary>
    /// ConnectAsync and DisconnectAsync form a pair. The gate, trigger and display-voice commands
    /// each return a bool success flag.
    /// </summary>
    Task ConnectAsync(CancellationToken ct = default);
    Task DisconnectAsync(CancellationToken ct = default);
    Task<bool> OpenGateAsync(CancellationToken ct = default);
    Task<bool> CloseGateAsync(CancellationToken ct = default);
    Task<bool> TriggerAsync(CancellationToken ct = default);
    /// <summary>
    /// SnapAsync returns a nullable string, so a snapshot can return no result.
    /// </summary>
    Task<string?> SnapAsync(CancellationToken ct = default);
    Task<bool> SendDisplayVoiceAsync(string display, string voice, CancellationToken ct = default);

    /// <summary>返回最近一帧画面；无画面返回 null。</summary>
    Bitmap? TryGetPreviewFrame();

    /// <summary>是否正在进行 SDK 实时播放。</summary>
    bool IsSdkPlaying { get; }

    /// <summary>把实时画面开播到指定窗口句柄上。</summary>
    bool StartSdkPlay(IntPtr hwnd);

    /// <summary>停止实时播放。</summary>
    void StopSdkPlay();
}
