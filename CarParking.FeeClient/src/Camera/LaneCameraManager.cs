/*
 * Keeps one camera session per lane in step with the lane list and re-raises session events as
 * manager events tagged with the lane id. Each SyncWaysAsync call reuses a session whose IP and
 * vendor are unchanged, replaces any other session through the factory, then connects and starts
 * preview, and finally removes sessions for lanes that are no longer listed. Hook records the
 * delegates it attaches for each lane, so RemoveSessionAsync can detach exactly those before
 * disposing. Every WayInfo write is posted to the UI thread. Local device mode or disabled preview
 * removes all sessions.
 */
using System.Collections.Concurrent;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Threading;

namespace CarParking.FeeClient.Camera;

public sealed class CameraStatusEventArgs : EventArgs
{
    public required int WayId { get; init; }
    public required string Status { get; init; }
}

public sealed class CameraPreviewEventArgs : EventArgs
{
    public required int WayId { get; init; }
    public required byte[] JpegBytes { get; init; }
}

public sealed class LaneCameraManager : ILaneCameraManager
{
    private readonly ILaneCameraFactory _factory;
    private readonly FeeClientOptions _options;
    /// <summary>
    /// Sessions keyed by way id. The three handler dictionaries use the same keys and hold the
    /// delegates attached to the session under that key.
    /// </summary>
    private readonly ConcurrentDictionary<int, ILaneCameraSession> _sessions = new();
    private readonly ConcurrentDictionary<int, EventHandler> _previewHandlers = new();
    private readonly ConcurrentDictionary<int, EventHandler> _statusHandlers = new();
    private readonly ConcurrentDictionary<int, EventHandler<PlateRecognizedEventArgs>> _plateHandlers = new();

    public LaneCameraManager(ILaneCameraFactory factory, FeeClientOptions options)
    {
        _factory = factory;
        _options = options;
    }

    public event EventHandler<PlateRecognizedEventArgs>? PlateRecognized;

    public event EventHandler<CameraStatusEventArgs>? StatusChanged;

    public event EventHandler<CameraPreviewEventArgs>? PreviewFrameReady;

    public async Task SyncWaysAsync(IEnumerable<WayInfo> ways, CancellationToken ct = default)
    {
        var camOpts = _options.Camera ?? new CameraOptions();
        // Local mode is on when either Device.Mode or Camera.ControlMode equals "Local", ignoring
        // case.
        var deviceLocal = string.Equals(_options.Device?.Mode, "Local", StringComparison.OrdinalIgnoreCase)
            || string.Equals(camOpts.ControlMode, "Local", StringComparison.OrdinalIgnoreCase);

        // In local mode, or with preview disabled, no session is kept at all.
        if (deviceLocal || !camOpts.EnablePreview)
        {
            await DisposeAllAsync().ConfigureAwait(false);
            if (deviceLocal)
            {
                // Local mode only marks camera lanes to use the SDK video host; an existing
                // PreviewMode or PreviewStatus is kept and is filled only when blank.
                foreach (var way in ways)
                {
                    if (way.HasCamera != 1 || string.IsNullOrWhiteSpace(way.CameraIp))
                    {
                        continue;
                    }

                    var label = CameraVendorHelper.DisplayName(CameraVendorHelper.FromInt(way.CameraType));
                    var sdkStatus = LocalizationService.Instance["Cam.SdkVideo"];
                    UiDispatch.Post(() =>
                    {
                        way.CameraVendorLabel = label;
                        if (string.IsNullOrWhiteSpace(way.PreviewMode))
                        {
                            way.PreviewMode = "SDK";
                        }

                        if (string.IsNullOrWhiteSpace(way.PreviewStatus))
                        {
                            way.PreviewStatus = sdkStatus;
                        }

                        way.HasPreviewImage = false;
                        way.UseSdkVideoHost = true;
                    });
                }
            }

            return;
        }

        var wayList = ways.ToList();
        // Ids of lanes that have a camera; every other session is removed in the final sweep.
        var keep = new HashSet<int>();

        foreach (var way in wayList)
        {
            // A lane needs HasCamera exactly 1 and a non-blank IP. Other lanes get a no-camera
            // status and stay out of keep.
            if (way.HasCamera != 1 || string.IsNullOrWhiteSpace(way.CameraIp))
            {
                var noCam = LocalizationService.Instance["Cam.NoCamera"];
                UiDispatch.Post(() =>
                {
                    way.PreviewStatus = noCam;
                    way.CameraVendorLabel = "";
                    way.HasPreviewImage = false;
                });
                continue;
            }

            keep.Add(way.Id);
            var vendor = CameraVendorHelper.FromInt(way.CameraType);
            var vendorLabel = CameraVendorHelper.DisplayName(vendor);
            UiDispatch.Post(() => way.CameraVendorLabel = vendorLabel);

            // A session is reused only when its IP and vendor still match, so changes to the port,
            // key or credentials alone do not rebuild it.
            if (_sessions.TryGetValue(way.Id, out var existing)
                && existing.Ip == way.CameraIp
                && existing.Vendor == vendor)
            {
                // 预览帧只从 PreviewUpdated 推送，避免轮询时清空预览
                var stat = existing.StatusText;
                var mode = existing.PreviewMode;
                UiDispatch.Post(() =>
                {
                    way.PreviewStatus = stat;
                    way.PreviewMode = mode;
                });
                continue;
            }

            // Disposes the old session whose IP or vendor differs before its replacement is
            // created; this does nothing when there is none.
            await RemoveSessionAsync(way.Id).ConfigureAwait(false);

            var bind = new LaneCameraBindInfo
            {
                WayId = way.Id,
                Ip = way.CameraIp,
                Port = way.CameraPort,
                Vendor = vendor,
                User = camOpts.DefaultUser,
                Password = camOpts.DefaultPassword,
                CameraKey = way.CameraKey,
                HasCamera = true
            };

            // Null here means the vendor is disabled or unknown. The lane then gets a status but
            // no session.
            var session = _factory.Create(bind);
            var wayRef = way;
            if (session is null)
            {
                var disabled = LocalizationService.Instance.Format("Cam.VendorDisabled", vendorLabel);
                UiDispatch.Post(() => wayRef.PreviewStatus = disabled);
                continue;
            }

            // Hooked before connecting, so status changes made by ConnectAsync and
            // StartPreviewAsync already reach subscribers.
            Hook(session);
            _sessions[way.Id] = session;

            // On failure the session stays registered, so a later sync with the same IP and vendor
            // reuses it instead of building it again.
            try
            {
                await session.ConnectAsync(ct).ConfigureAwait(false);
                await session.StartPreviewAsync(ct).ConfigureAwait(false);
                var stat = session.StatusText;
                var mode = session.PreviewMode;
                UiDispatch.Post(() =>
                {
                    wayRef.PreviewStatus = stat;
                    wayRef.PreviewMode = mode;
                });
            }
            catch (Exception ex)
            {
                var fail = "连接失败：" + ex.Message;
                UiDispatch.Post(() => wayRef.PreviewStatus = fail);
            }
        }

        // A snapshot of the keys is needed because RemoveSessionAsync changes the dictionary while
        // the loop runs.
        foreach (var id in _sessions.Keys.ToList())
        {
            if (!keep.Contains(id))
            {
                await RemoveSessionAsync(id).ConfigureAwait(false);
            }
        }
    }

    private void Hook(ILaneCameraSession session)
    {
        // Copies the current Bitmap into a byte array with Save, so consumers get data that stays
        // valid after the session disposes this bitmap on the next frame. Results under 100 bytes
        // and any exception are dropped.
        EventHandler onPreview = (_, _) =>
        {
            var bmp = session.PreviewFrame;
            if (bmp is null)
            {
                return;
            }

            try
            {
                using var ms = new MemoryStream();
                bmp.Save(ms);
                var bytes = ms.ToArray();
                if (bytes.Length < 100)
                {
                    return;
                }

                PreviewFrameReady?.Invoke(this, new CameraPreviewEventArgs
                {
                    WayId = session.WayId,
                    JpegBytes = bytes
                });
            }
            catch
            {
                /* ignore */
            }
        };

        EventHandler onStatus = (_, _) =>
            StatusChanged?.Invoke(this, new CameraStatusEventArgs
            {
                WayId = session.WayId,
                Status = session.StatusText
            });

        EventHandler<PlateRecognizedEventArgs> onPlate = (_, e) => PlateRecognized?.Invoke(this, e);

        // Replaces any handler stored for this way id; an older session for the same id has
        // already been removed before Hook runs.
        _previewHandlers[session.WayId] = onPreview;
        _statusHandlers[session.WayId] = onStatus;
        _plateHandlers[session.WayId] = onPlate;

        session.PreviewUpdated += onPreview;
        session.StatusChanged += onStatus;
        session.PlateRecognized += onPlate;
    }

    private async Task RemoveSessionAsync(int wayId)
    {
        // An unknown id returns at once, so removing the same lane twice does nothing.
        if (!_sessions.TryRemove(wayId, out var session))
        {
            return;
        }

        if (_previewHandlers.TryRemove(wayId, out var p))
        {
            session.PreviewUpdated -= p;
        }

        if (_statusHandlers.TryRemove(wayId, out var s))
        {
            session.StatusChanged -= s;
        }

        if (_plateHandlers.TryRemove(wayId, out var pl))
        {
            session.PlateRecognized -= pl;
        }

        // Handlers are detached before disposal, so the status and frame changes made while
        // stopping are not forwarded.
        await session.DisposeAsync().ConfigureAwait(false);
    }

    public ILaneCameraSession? GetSession(int wayId)
    {
        return _sessions.TryGetValue(wayId, out var s) ? s : null;
    }

    /// <summary>
    /// Returns false when the lane has no session.
    /// </summary>
    public Task<bool> TryLocalOpenAsync(int wayId, CancellationToken ct = default)
    {
        return GetSession(wayId)?.TryOpenGateAsync(ct) ?? Task.FromResult(false);
    }

    public Task<bool> TryLocalCloseAsync(int wayId, CancellationToken ct = default)
    {
        return GetSession(wayId)?.TryCloseGateAsync(ct) ?? Task.FromResult(false);
    }

    public Task<bool> TryLocalTriggerAsync(int wayId, CancellationToken ct = default)
    {
        return GetSession(wayId)?.TryTriggerAsync(ct) ?? Task.FromResult(false);
    }

    private async Task DisposeAllAsync()
    {
        // A snapshot of the keys, because each removal changes _sessions.
        foreach (var id in _sessions.Keys.ToList())
        {
            await RemoveSessionAsync(id).ConfigureAwait(false);
        }
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeAllAsync().ConfigureAwait(false);
    }
}
