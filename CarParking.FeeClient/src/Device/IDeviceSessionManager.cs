/*
 * Declares the manager of per-lane device cameras. It syncs cameras to the lane list, passes on
 * their plate and status events, and routes gate, trigger and display-voice commands by lane id.
 * It also records a native video window handle for each lane so that SDK playback can be restarted
 * onto it.
 */
using CarParking.FeeClient.Models;

namespace CarParking.FeeClient.Device;

public interface IDeviceSessionManager : IAsyncDisposable
{
    event EventHandler<DevicePlateEventArgs>? PlateRecognized;
    event EventHandler<DeviceStatusEventArgs>? StatusChanged;

    bool IsLocalMode { get; }

    /// <summary>记录某车道的原生播放窗口句柄（视频区控件）。</summary>
    void AttachVideoHost(int wayId, nint hwnd);
    /// <summary>
    /// DetachVideoHost undoes AttachVideoHost for the same lane id.
    /// </summary>
    void DetachVideoHost(int wayId);
    void RestartSdkPlay(int? wayId = null);

    Task SyncWaysAsync(IEnumerable<WayInfo> ways, CancellationToken ct = default);
    /// <summary>
    /// The nullable return allows a lane id with no camera.
    /// </summary>
    IDeviceCamera? GetCamera(int wayId);
    Task<bool> TryOpenGateAsync(int wayId, CancellationToken ct = default);
    Task<bool> TryCloseGateAsync(int wayId, CancellationToken ct = default);
    Task<bool> TryTriggerAsync(int wayId, CancellationToken ct = default);
    Task<bool> TrySendDisplayVoiceAsync(int wayId, string display, string voice, CancellationToken ct = default);
}
