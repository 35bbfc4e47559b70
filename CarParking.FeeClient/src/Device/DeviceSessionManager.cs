/*
 * Keeps one camera connection per lane (way) ID while the client runs in Local mode. It binds each
 * connected camera's SDK video to the window handle the view registers, and forwards camera status
 * and plate events to subscribers. SyncWaysAsync is the entry point: it reuses unchanged live
 * connections, reconnects the others in parallel and removes cameras of lanes no longer listed.
 * Leaving Local mode tears everything down. Online reports to the callback client are throttled to
 * one per lane per 30 seconds, and an offline report goes out only after an online one.
 */
using System.Collections.Concurrent;
using CarParking.FeeClient.Camera;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Services;
using CarParking.FeeClient.Threading;
using CarParking.Service.Device.SDK;

namespace CarParking.FeeClient.Device;

/// <summary>
/// 本地设备会话：按通道 IP 建连，管理视频播放并上报设备在线状态。
/// </summary>
public sealed class DeviceSessionManager : IDeviceSessionManager, IAsyncDisposable
{
    private readonly IDeviceCameraFactory _factory;
    private readonly FeeClientOptions _options;
    private readonly IDeviceCallbackClient? _callback;
    /// <summary>
    /// Maps lane ID to its active camera. The two handler dictionaries keep the exact delegates
    /// attached in Hook so RemoveAsync can detach them.
    /// </summary>
    private readonly ConcurrentDictionary<int, IDeviceCamera> _cameras = new();
    private readonly ConcurrentDictionary<int, EventHandler> _statusHandlers = new();
    private readonly ConcurrentDictionary<int, EventHandler<DevicePlateEventArgs>> _plateHandlers = new();
    /// <summary>
    /// Maps lane ID to a native window handle. The handle is kept even while the lane has no
    /// camera, so playback starts as soon as one connects.
    /// </summary>
    private readonly ConcurrentDictionary<int, nint> _videoHosts = new();
    // 每路设备独立记录最近一次上报在线时间，用于节流。
    private readonly ConcurrentDictionary<int, DateTime> _lastOnlineReportUtc = new();
    /// <summary>
    /// True after an online report for the lane. Offline is sent only while this is true, so a lane
    /// never reports offline twice in a row or without first reporting online.
    /// </summary>
    private readonly ConcurrentDictionary<int, bool> _lastReportedOnline = new();
    private readonly Timer _heartbeatTimer;
    /// <summary>
    /// 0 until DisposeAsync swaps in 1; the heartbeat reads it to stop reporting after disposal.
    /// </summary>
    private int _disposed;
    private static readonly TimeSpan OnlineReportMinInterval = TimeSpan.FromSeconds(30);

    public DeviceSessionManager(
        IDeviceCameraFactory factory,
        FeeClientOptions options,
        IDeviceCallbackClient? callback = null)
    {
        _factory = factory;
        _options = options;
        _callback = callback;
        // The heartbeat first fires after 30 seconds and then every 30 seconds on a thread-pool
        // thread. Throttling lets it report only lanes whose last report is at least 30 seconds
        // old.
        _heartbeatTimer = new Timer(_ => PulseOnlineReports(), null, OnlineReportMinInterval, OnlineReportMinInterval);
    }

    public event EventHandler<DevicePlateEventArgs>? PlateRecognized;
    public event EventHandler<DeviceStatusEventArgs>? StatusChanged;

    /// <summary>
    /// Either option set to "Local", in any case, enables local sessions.
    /// </summary>
    public bool IsLocalMode =>
        string.Equals(_options.Device?.Mode, "Local", StringComparison.OrdinalIgnoreCase)
        || string.Equals(_options.Camera?.ControlMode, "Local", StringComparison.OrdinalIgnoreCase);

    public void AttachVideoHost(int wayId, nint hwnd)
    {
        // Non-positive lane IDs and zero handles are ignored.
        if (wayId <= 0 || hwnd == nint.Zero)
            return;
        _videoHosts[wayId] = hwnd;
        // Playback starts here only if the camera is already connected; otherwise ConnectOneAsync
        // starts it after connecting.
        TryStartPlay(wayId);
    }

    public void DetachVideoHost(int wayId)
    {
        _videoHosts.TryRemove(wayId, out _);
        try
        {
            // Stops playback but keeps the connection; SDK exceptions are ignored.
            GetCamera(wayId)?.StopSdkPlay();
        }
        catch { }
    }

    private void TryStartPlay(int wayId, bool forceRestart = false)
    {
        // Needs both a registered handle and a connected camera; without either the call does
        // nothing, so callers may invoke it at any time.
        if (!_videoHosts.TryGetValue(wayId, out var hwnd) || hwnd == nint.Zero)
            return;
        if (!_cameras.TryGetValue(wayId, out var camera) || !camera.IsConnected)
            return;
        try
        {
            // A forced restart stops first so the SDK binds to the handle again at its new size.
            if (forceRestart)
                camera.StopSdkPlay();
            camera.StartSdkPlay(hwnd);
        }
        catch { }
    }

    /// <summary>控件尺寸变化后刷新 SDK 绑定句柄。</summary>
    public void RestartSdkPlay(int? wayId = null)
    {
        if (wayId != null && wayId.Value > 0)
        {
            TryStartPlay(wayId.Value, forceRestart: true);
            return;
        }
        // The keys are copied first, so hosts added or removed during the loop don't change which
        // lanes restart.
        foreach (var id in _videoHosts.Keys.ToList())
            TryStartPlay(id, forceRestart: true);
    }

    public async Task SyncWaysAsync(IEnumerable<WayInfo> ways, CancellationToken ct = default)
    {
        if (!IsLocalMode)
        {
            await DisposeAllAsync().ConfigureAwait(false);
            return;
        }

        // The sequence is materialised so it is enumerated only once.
        var list = ways.ToList();
        var keep = new HashSet<int>();
        var cam = _options.Camera ?? new CameraOptions();
        var pending = new List<Task>();

        foreach (var way in list)
        {
            // Only lanes with HasCamera == 1 and an IP are kept; the cleanup loop below removes
            // cameras of any other lane.
            if (way.HasCamera != 1 || string.IsNullOrWhiteSpace(way.CameraIp))
                continue;

            keep.Add(way.Id);
            var vendor = CameraVendorHelper.FromInt(way.CameraType);
            // Example: a lane with CameraPort 0 whose type maps to QY uses cam.Qy.DefaultPort, or
            // 30000 if that setting is not positive.
            var port = way.CameraPort > 0 ? way.CameraPort : ResolveDefaultPort(vendor, cam);

            // A connection is reused only if IP, type and resolved port all match and it is still
            // connected. A disconnected camera with identical settings is rebuilt.
            if (_cameras.TryGetValue(way.Id, out var existing)
                && existing.Ip == way.CameraIp
                && existing.CameraType == way.CameraType
                && existing.Port == port
                && existing.IsConnected)
            {
                // 已连接且参数未变：补报在线，并把最新状态推给 UI。
                TryReportOnline(existing, ct);
                if (!existing.IsSdkPlaying)
                    TryStartPlay(way.Id);
                var status = existing.StatusText;
                // Lane properties are bound to the UI, so they are set on the UI thread. The
                // status is read before posting so the UI gets the value as of this moment.
                UiDispatch.Post(() =>
                {
                    way.PreviewStatus = status;
                    way.PreviewMode = "SDK";
                    way.UseSdkVideoHost = true;
                });
                continue;
            }

            // Connections run concurrently; each one first removes any older camera for its lane.
            pending.Add(ConnectOneAsync(way, port, cam, ct));
        }

        if (pending.Count > 0)
            await Task.WhenAll(pending).ConfigureAwait(false);

        // Unlisted lanes are removed only after all connects finish, one lane at a time.
        foreach (var id in _cameras.Keys.ToList())
        {
            if (!keep.Contains(id))
                await RemoveAsync(id).ConfigureAwait(false);
        }
    }

    private async Task ConnectOneAsync(WayInfo way, int port, CameraOptions camOpts, CancellationToken ct)
    {
        // Clears the old session, including its offline report, before a new camera takes the
        // lane.
        await RemoveAsync(way.Id).ConfigureAwait(false);

        var info = new DeviceBindInfo
        {
            WayId = way.Id,
            ParkId = way.ParkId,
            Ip = way.CameraIp,
            Port = port,
            CameraType = way.CameraType,
            User = camOpts.DefaultUser,
            Password = camOpts.DefaultPassword,
            CameraKey = way.CameraKey ?? "",
            DeviceSn = way.CameraSn,
            HasCamera = true,
            LedType = way.LedType > 0 ? (int)DeviceFactory.NormalizeLedType(way.LedType) : 2
        };

        var camera = _factory.Create(info);
        // The factory may return null, and the lane then simply has no camera.
        if (camera == null)
            return;

        // Hooking and registering happen before ConnectAsync. Status events raised while
        // connecting therefore reach subscribers and presence reporting, and the heartbeat can
        // already see the camera.
        Hook(camera);
        _cameras[way.Id] = camera;

        try
        {
            await camera.ConnectAsync(ct).ConfigureAwait(false);
            // 连接成功即视为设备已上线，立刻上报一次（不再等心跳定时器拉动）。
            if (camera.IsConnected && _callback != null)
            {
                // Stamping the time here makes status events and the heartbeat skip further online
                // reports for this lane for the next 30 seconds.
                _lastOnlineReportUtc[camera.WayId] = DateTime.UtcNow;
                _lastReportedOnline[camera.WayId] = true;
                // Started without awaiting; the task's outcome is never observed.
                _ = _callback.ReportOnlineAsync(camera.WayId, camera.ParkId, camera.Ip, CancellationToken.None);
            }
            TryStartPlay(way.Id);
            var status = camera.StatusText;
            UiDispatch.Post(() =>
            {
                way.PreviewStatus = status;
                way.PreviewMode = "SDK";
                way.UseSdkVideoHost = true;
            });
        }
        catch
        {
            // 连接失败静默忽略
        }
    }

    private void TryReportOnline(IDeviceCamera camera, CancellationToken ct)
    {
        if (_callback == null || !camera.IsConnected) return;
        var now = DateTime.UtcNow;
        // Example: after a report at 10:00:00, a call at 10:00:20 is skipped, and one at 10:00:31
        // sends a report and moves the stamp.
        if (_lastOnlineReportUtc.TryGetValue(camera.WayId, out var last)
            && (now - last) < OnlineReportMinInterval)
            return;
        _lastOnlineReportUtc[camera.WayId] = now;
        _lastReportedOnline[camera.WayId] = true;
        _ = _callback.ReportOnlineAsync(camera.WayId, camera.ParkId, camera.Ip, CancellationToken.None);
    }

    private void TryReportOffline(IDeviceCamera camera)
    {
        if (_callback == null) return;
        if (!_lastReportedOnline.TryGetValue(camera.WayId, out var online) || !online) return;
        _lastReportedOnline[camera.WayId] = false;
        // Dropping the stamp lets the next online report go out immediately when the camera
        // reconnects.
        _lastOnlineReportUtc.TryRemove(camera.WayId, out _);
        _ = _callback.ReportOfflineAsync(camera.WayId, camera.ParkId, camera.Ip, CancellationToken.None);
    }

    /// <summary>StatusChanged 集中上报在线/离线。</summary>
    private void OnCameraPresenceChanged(IDeviceCamera camera)
    {
        // Called from the status handler installed in Hook, after subscribers have received
        // StatusChanged.
        if (camera.IsConnected)
            TryReportOnline(camera, CancellationToken.None);
        else
            TryReportOffline(camera);
    }

    private void PulseOnlineReports()
    {
        // Does nothing after disposal, without a callback, or once the options no longer select
        // Local mode.
        if (Volatile.Read(ref _disposed) != 0 || _callback == null || !IsLocalMode)
            return;
        foreach (var camera in _cameras.Values)
        {
            if (camera.IsConnected)
                TryReportOnline(camera, CancellationToken.None);
        }
    }

    private static int ResolveDefaultPort(CameraVendor vendor, CameraOptions cam)
    {
        // The configured vendor default is used when positive, otherwise a fixed port. Vendors not
        // listed use the Zs settings.
        return vendor switch
        {
            CameraVendor.QY => cam.Qy.DefaultPort > 0 ? cam.Qy.DefaultPort : 30000,
            CameraVendor.HX or CameraVendor.HX_HW => cam.Hx.DefaultPort > 0 ? cam.Hx.DefaultPort : 80,
            CameraVendor.XLT => cam.Xlt.DefaultPort > 0 ? cam.Xlt.DefaultPort : 80,
            _ => cam.Zs.DefaultPort > 0 ? cam.Zs.DefaultPort : 80
        };
    }

    private void Hook(IDeviceCamera camera)
    {
        // The closure captures this camera, so each event carries its status at the moment the
        // event fires.
        EventHandler status = (_, _) =>
        {
            StatusChanged?.Invoke(this, new DeviceStatusEventArgs
            {
                WayId = camera.WayId,
                Status = camera.StatusText,
                IsConnected = camera.IsConnected
            });
            OnCameraPresenceChanged(camera);
        };
        EventHandler<DevicePlateEventArgs> plate = (_, e) => PlateRecognized?.Invoke(this, e);
        // Stored by lane ID so RemoveAsync can unsubscribe these same delegates; hooking a lane
        // again overwrites the stored entries.
        _statusHandlers[camera.WayId] = status;
        _plateHandlers[camera.WayId] = plate;
        camera.StatusChanged += status;
        camera.PlateRecognized += plate;
    }

    private async Task RemoveAsync(int wayId)
    {
        if (!_cameras.TryRemove(wayId, out var cam))
            return;

        // Clearing the stamp lets a new camera for this lane report online without waiting out the
        // throttle.
        _lastOnlineReportUtc.TryRemove(wayId, out _);

        if (_statusHandlers.TryRemove(wayId, out var status))
            cam.StatusChanged -= status;
        if (_plateHandlers.TryRemove(wayId, out var plate))
            cam.PlateRecognized -= plate;

        try
        {
            cam.StopSdkPlay();
        }
        catch { }

        try
        {
            // Offline is reported if online was the last report, or if the camera still claims a
            // connection.
            if (_callback != null
                && ((_lastReportedOnline.TryGetValue(wayId, out var online) && online)
                    || cam.IsConnected))
            {
                // Marked false before the await, so presence reporting running meanwhile doesn't
                // send a second offline report.
                _lastReportedOnline[wayId] = false;
                await _callback.ReportOfflineAsync(cam.WayId, cam.ParkId, cam.Ip, CancellationToken.None)
                    .ConfigureAwait(false);
            }
        }
        catch { }
        finally
        {
            // Always cleared, even when the report throws, so a later camera on this lane starts
            // with no record.
            _lastReportedOnline.TryRemove(wayId, out _);
        }

        try
        {
            // Disconnect errors are ignored and disposal still runs; exceptions from DisposeAsync
            // reach the caller.
            await cam.DisconnectAsync().ConfigureAwait(false);
        }
        catch { }
        await cam.DisposeAsync().ConfigureAwait(false);
    }

    public IDeviceCamera? GetCamera(int wayId)
        => _cameras.TryGetValue(wayId, out var c) ? c : null;

    public Task<bool> TryOpenGateAsync(int wayId, CancellationToken ct = default)
        => GetCamera(wayId)?.OpenGateAsync(ct) ?? Task.FromResult(false);

    public Task<bool> TryCloseGateAsync(int wayId, CancellationToken ct = default)
        => GetCamera(wayId)?.CloseGateAsync(ct) ?? Task.FromResult(false);

    public Task<bool> TryTriggerAsync(int wayId, CancellationToken ct = default)
        => GetCamera(wayId)?.TriggerAsync(ct) ?? Task.FromResult(false);

    public Task<bool> TrySendDisplayVoiceAsync(int wayId, string display, string voice, CancellationToken ct = default)
        => GetCamera(wayId)?.SendDisplayVoiceAsync(display, voice, ct)
            ?? Task.FromResult(false);

    private async Task DisposeAllAsync()
    {
        foreach (var id in _cameras.Keys.ToList())
            await RemoveAsync(id).ConfigureAwait(false);
        // Handles are dropped too, so the view must attach again once Local mode returns.
        _videoHosts.Clear();
    }

    public async ValueTask DisposeAsync()
    {
        // Only the first call tears down. The timer is stopped before cameras are removed, so no
        // heartbeat runs during removal.
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
            return;
        try { await _heartbeatTimer.DisposeAsync().ConfigureAwait(false); } catch { }
        await DisposeAllAsync().ConfigureAwait(false);
    }
}
