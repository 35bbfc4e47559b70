/*
 * Stands in for a camera that cannot be bridged, so callers keep a single IDeviceCamera path. It
 * reports the binding's identity and a fixed reason, never connects, and every action completes at
 * once with false, null or no effect.
 */
namespace CarParking.FeeClient.Device;

/// <summary>非 Windows 或不支持 SDK 的占位相机。</summary>
public sealed class StubDeviceCamera : IDeviceCamera
{
    /// <summary>
    /// The given reason becomes the permanent StatusText; nothing here can change it later.
    /// </summary>
    public StubDeviceCamera(DeviceBindInfo bind, string reason)
    {
        WayId = bind.WayId;
        ParkId = bind.ParkId;
        Ip = bind.Ip;
        Port = bind.Port;
        CameraType = bind.CameraType;
        DeviceSn = bind.DeviceSn;
        VendorName = Camera.CameraVendorHelper.DisplayName(Camera.CameraVendorHelper.FromInt(bind.CameraType));
        StatusText = reason;
        ImplementationNote = "Stub";
    }

    public int WayId { get; }
    public int ParkId { get; }
    public string Ip { get; }
    public int Port { get; }
    public int CameraType { get; }
    public string DeviceSn { get; }
    public bool IsConnected => false;
    public string StatusText { get; }
    public string VendorName { get; }
    public string ImplementationNote { get; }

    /// <summary>
    /// The empty accessors drop every handler, so subscribing holds no reference to the subscriber
    /// and the handler never fires.
    /// </summary>
    public event EventHandler? StatusChanged { add { } remove { } }
    public event EventHandler<DevicePlateEventArgs>? PlateRecognized { add { } remove { } }

    public Task ConnectAsync(CancellationToken ct = default) => Task.CompletedTask;
    public Task DisconnectAsync(CancellationToken ct = default) => Task.CompletedTask;
    /// <summary>
    /// Gate, trigger, snapshot and display calls report failure instead of throwing, so callers
    /// treat a stub like a camera that is never connected.
    /// </summary>
    public Task<bool> OpenGateAsync(CancellationToken ct = default) => Task.FromResult(false);
    public Task<bool> CloseGateAsync(CancellationToken ct = default) => Task.FromResult(false);
    public Task<bool> TriggerAsync(CancellationToken ct = default) => Task.FromResult(false);
    public Task<string?> SnapAsync(CancellationToken ct = default) => Task.FromResult<string?>(null);
    public Task<bool> SendDisplayVoiceAsync(string display, string voice, CancellationToken ct = default) => Task.FromResult(false);
    public Avalonia.Media.Imaging.Bitmap? TryGetPreviewFrame() => null;

    // 实时预览（非 Windows / Stub 相机无 SDK 播放能力）
    public bool IsSdkPlaying => false;
    public bool StartSdkPlay(nint hwnd) => false;
    public void StopSdkPlay() { }

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
