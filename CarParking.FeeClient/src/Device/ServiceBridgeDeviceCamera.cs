/*
 * Wraps one lane's plate-recognition camera behind IDeviceCamera. It builds a CarParking.Service
 * iCamera for the bound vendor and drives it through a per-instance gate, which runs every
 * blocking SDK call on the thread pool one at a time. ConnectAsync has to come first: it prepares
 * native loading, creates the camera, hooks plate callbacks and sets IsConnected. Gate, trigger,
 * snapshot, display and preview calls all check IsConnected before touching the SDK. StatusChanged
 * and PlateRecognized fire on pool threads, never on the UI thread. DisposeAsync disconnects once
 * and then disposes the gate, after which gated calls return defaults.
 */
using CarParking.DAL.Enums;
using CarParking.Comm;
using CarParking.Comm.Logs;
using CarParking.FeeClient.Camera;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Localization;
using CarParking.Service.Device.SDK;

namespace CarParking.FeeClient.Device;

/// <summary>
/// 复用 <see cref="CarParking.Service"/> 桥接半导体相机 SDK（摄像头通道，与继电器分离）。
/// 同步 SDK 调用一律走 Task.Run，绝不阻塞 UI。
/// </summary>
public sealed class ServiceBridgeDeviceCamera : IDeviceCamera
{
    /// <summary>
    /// Binding the SDK camera is built from; it also supplies CameraKey, LedType and the IP used as
    /// the log tag.
    /// </summary>
    private readonly DeviceBindInfo _bind;
    private readonly FeeClientOptions _options;
    /// <summary>
    /// Capture folder handed to the SDK camera; EnsurePicturePath guarantees it ends with a
    /// directory separator.
    /// </summary>
    private readonly string _picturePath;

    /// <summary>
    /// Null until ConnectCore builds it, and null again after any disconnect or a connect
    /// exception; every SDK-facing method checks it first.
    /// </summary>
    private iCamera? _camera;
    // 实时预览：记录 LibVLC SDK 模式当前嵌入到哪个宿主 HWND。
    // null/IntPtr.Zero / 设备已断开 时视同未在播。
    private nint _sdkPlayHwnd = nint.Zero;

    // 串行 SDK 调用——所有 ZsCamera.Connection/Io/Snap/Trigger/DisConnection
    // 进 Task.Run 线程池各自阻塞 ~5s RPC 超时，HttpConnect/GET/sock_* 并发会彼此绕死,
    // 表现为 IO 抬杆要 5-10s。SemaphoreSlim(1,1) 让本相机实例的 SDK 调用串行排队。
    // 不放全局静态锁: 多台相机是不同桥接实例, 各自维护一个网络栈, 不相互阻塞。
    private readonly SemaphoreSlim _sdkGate = new(1, 1);

    /// <summary>
    /// Waits for the gate, then runs the blocking call on the pool, so only one SDK call per
    /// instance is ever in flight. If the gate is already disposed it returns default (false or
    /// null) instead of throwing. A cancelled token throws from the wait or from Task.Run.
    /// Exceptions from the action reach the caller after the gate is released.
    /// </summary>
    private async Task<T> RunSdkAsync<T>(Func<T> action, CancellationToken ct = default)
    {
        try { await _sdkGate.WaitAsync(ct).ConfigureAwait(false); }
        catch (ObjectDisposedException) { return default!; }
        try
        {
            return await Task.Run(action, ct).ConfigureAwait(false);
        }
        finally
        {
            // Release is wrapped so that a gate disposed in the meantime cannot turn a finished
            // call into an exception.
            try { _sdkGate.Release(); } catch (ObjectDisposedException) { }
        }
    }

    /// <summary>
    /// Wraps the action to return true, so void calls share the same gate path; the bool result is
    /// discarded.
    /// </summary>
    private Task RunSdkAsync(Action action, CancellationToken ct = default) =>
        RunSdkAsync<bool>(() => { action(); return true; }, ct);

    /// <summary>Fire-and-forget SDK task for UI notifications. Observes failures without blocking UI.</summary>
    private void QueueSdk(Action action)
    {
        // The continuation runs only on fault and marks the exception as observed, so
        // fire-and-forget failures never surface as unobserved task exceptions.
        _ = RunSdkAsync(action, CancellationToken.None).ContinueWith(t =>
        {
            t.Exception?.Handle(_ => true);
        }, CancellationToken.None,
        TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
        TaskScheduler.Default);
    }
    private string _status = "";
    /// <summary>
    /// Set only at the end of DisposeAsync; StartSdkPlayCore also checks _disposeOnce, which flips
    /// earlier, so playback is refused during teardown.
    /// </summary>
    private bool _disposed;
    // Interlocked guard：DisposeAsync 只能执行一次。
    private int _disposeOnce;

    /// <summary>
    /// Copies the binding's identity onto read-only properties and creates the capture folders
    /// eagerly. No SDK work happens here, so construction needs no native libraries, and the status
    /// starts as not connected.
    /// </summary>
    public ServiceBridgeDeviceCamera(DeviceBindInfo bind, FeeClientOptions options)
    {
        _bind = bind;
        _options = options;
        _picturePath = EnsurePicturePath(options);

        WayId = bind.WayId;
        ParkId = bind.ParkId;
        Ip = bind.Ip;
        Port = bind.Port;
        CameraType = bind.CameraType;
        DeviceSn = bind.DeviceSn;
        VendorName = CameraVendorHelper.DisplayName(CameraVendorHelper.FromInt(bind.CameraType));
        ImplementationNote = ResolveNote(bind.CameraType);
        _status = Loc["Cam.NotConnected"];
    }

    private static LocalizationService Loc => LocalizationService.Instance;

    public int WayId { get; }
    public int ParkId { get; }
    public string Ip { get; }
    public int Port { get; }
    public int CameraType { get; }
    public string DeviceSn { get; }
    /// <summary>
    /// Written only inside gated SDK calls, but read by every guard, including IsSdkPlaying from
    /// any thread.
    /// </summary>
    public bool IsConnected { get; private set; }
    public string VendorName { get; }
    public string ImplementationNote { get; }
    public string StatusText
    {
        get => _status;
        private set
        {
            // Assigning the same text raises no StatusChanged.
            if (_status == value)
            {
                return;
            }

            _status = value;
            // Raised on whichever thread set the status, usually a gate or plate-callback pool
            // thread, so subscribers must marshal to the UI themselves.
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler? StatusChanged;
    public event EventHandler<DevicePlateEventArgs>? PlateRecognized;

    /// <summary>
    /// Goes through the gate, so connecting cannot overlap a disconnect, gate pulse or snapshot on
    /// the same camera.
    /// </summary>
    public Task ConnectAsync(CancellationToken ct = default)
        => RunSdkAsync(ConnectCore, ct);

    /// <summary>
    /// Runs its steps in order, and each failure stops with a status message. The native search
    /// path and bootstrap come first, then the platform check, then the vendor switch in options,
    /// and only then is the SDK camera created.
    /// </summary>
    private void ConnectCore()
    {
        NativeSdkPathHelper.EnsureDllSearchPath(_options);
        try
        {
            NativeSdkBootstrap.Initialize();
        }
        catch (Exception ex)
        {
            StatusText = Loc.Format("Cam.InitFail", VendorName, ex.Message);
            IsConnected = false;
            return;
        }

        // Off Windows no SDK camera is ever created. QY gets its own message; every other vendor
        // reports pending, with the runtime identifier.
        if (!OperatingSystem.IsWindows())
        {
            var rid = NativeSdkPathHelper.ResolveRid();
            if (CameraVendorHelper.FromInt(CameraType) == CameraVendor.QY)
            {
                StatusText = Loc["Cam.QyNoLinux"];
                IsConnected = false;
                return;
            }

            StatusText = Loc.Format("Cam.LinuxPending", VendorName, rid);
            IsConnected = false;
            return;
        }

        // Both the camera section and the device SDK section of the options must enable the
        // vendor.
        if (!IsVendorEnabled(CameraType))
        {
            StatusText = Loc.Format("Cam.SdkDisabled", VendorName);
            IsConnected = false;
            return;
        }

        try
        {
            _camera = CreateCamera(_bind, _picturePath);
            if (_camera == null)
            {
                StatusText = Loc.Format("Cam.CreateFail", VendorName);
                return;
            }

            // CameraKey and the plate handler are attached before Connection, so the handler is
            // already in place once the camera connects.
            _camera.CameraKey = _bind.CameraKey ?? "";
            _camera.onPlateReceive += OnPlate;

            // A zero handle means failure. A non-zero handle is then confirmed with IsConnection,
            // falling back to the handle check if that property throws.
            var handle = _camera.Connection();
            IsConnected = handle != nint.Zero;
            if (IsConnected)
            {
                try
                {
                    IsConnected = _camera.IsConnection;
                }
                catch
                {
                    IsConnected = handle != nint.Zero;
                }
            }

            StatusText = IsConnected
                ? Loc.Format("Cam.Connected", VendorName, Ip, Port)
                : Loc.Format("Cam.ConnectFail", VendorName, Ip, Port);

            if (IsConnected)
            {
                // LED initialisation errors are swallowed, so the camera still counts as
                // connected.
                try { _camera.InitLed(); } catch { }
            }
        }
        catch (DllNotFoundException ex)
        {
            // Missing-DLL and wrong-bitness errors only record their own message. The general
            // catch below also attempts DisConnection and clears _camera.
            IsConnected = false;
            StatusText = Loc.Format("Cam.MissingNative", VendorName, ex.Message);
        }
        catch (BadImageFormatException ex)
        {
            IsConnected = false;
            StatusText = Loc.Format("Cam.ArchMismatch", VendorName, ex.Message);
        }
        catch (Exception ex)
        {
            IsConnected = false;
            StatusText = Loc.Format("Cam.ConnectException", VendorName, ex.GetType().Name, ex.Message);
            try { _camera?.DisConnection(); } catch { }
            _camera = null;
        }
    }

    public Task DisconnectAsync(CancellationToken ct = default)
        => RunSdkAsync(DisconnectCore, ct);

    /// <summary>
    /// Always ends disconnected with _camera cleared, even if StopPlay, unsubscribing or
    /// DisConnection throws. Preview is stopped before the connection closes.
    /// </summary>
    private void DisconnectCore()
    {
        try
        {
            if (_camera != null)
            {
                try { StopSdkPlayCore(); } catch { }
                // Detaches the handler, so this instance no longer raises plates from the released
                // camera object.
                _camera.onPlateReceive -= OnPlate;
                _camera.DisConnection();
            }
        }
        catch
        {
        }
        finally
        {
            _camera = null;
            IsConnected = false;
            StatusText = Loc.Format("Cam.Disconnected", VendorName);
        }
    }

    /// <summary>
    /// Gate pulses go through Io: open passes 0, close passes 1, and success means the SDK returned
    /// 0.
    /// </summary>
    public Task<bool> OpenGateAsync(CancellationToken ct = default)
        => RunSdkAsync(() => Io(0), ct);

    public Task<bool> CloseGateAsync(CancellationToken ct = default)
        => RunSdkAsync(() => Io(1), ct);

    /// <summary>
    /// Manual capture trigger. It returns false when not connected, when the SDK returns non-zero,
    /// or when the SDK throws.
    /// </summary>
    public Task<bool> TriggerAsync(CancellationToken ct = default) => RunSdkAsync(() =>
    {
        if (_camera == null || !IsConnected)
        {
            return false;
        }

        try
        {
            return _camera.Trigger() == 0;
        }
        catch
        {
            return false;
        }
    }, ct);

    /// <summary>
    /// Returns the path the SDK saved the image to. A blank path or any exception becomes null.
    /// </summary>
    public Task<string?> SnapAsync(CancellationToken ct = default) => RunSdkAsync<string?>(() =>
    {
        if (_camera == null || !IsConnected)
        {
            return null;
        }

        try
        {
            var path = _camera.Snap();
            return string.IsNullOrWhiteSpace(path) ? null : path;
        }
        catch
        {
            return null;
        }
    }, ct);

    public Task<bool> SendDisplayVoiceAsync(string display, string voice, CancellationToken ct = default)
        => RunSdkAsync(() => SendDisplayVoiceCore(display, voice), ct);

    /// <summary>
    /// Builds LED packets according to the board's driver type, logs each one as hex, then sends
    /// them all in one SendLed call. Returns false when disconnected, when display and voice are
    /// both blank, for an Android-board (YB) driver, when nothing was packed, or on any exception.
    /// </summary>
    private bool SendDisplayVoiceCore(string display, string voice)
    {
        if (_camera == null || !IsConnected)
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(display) && string.IsNullOrWhiteSpace(voice))
        {
            return false;
        }

        // RS485 尾板组包诊断：每个 LedData 的 pos/字节列表完整打到日志，
        // 文件 logs/LogError.log.txt 可复制，供开发对照"协议文档"排查显示/语音乱码。
        ILogServices log = new LogServices();
        try
        {
            log.LogInfo($"[Fee][{_bind.Ip}][485]", $"准备下发 display=\"{OneLine(display)}\" voice=\"{OneLine(voice)}\" ledType={_bind.LedType}");

            List<LedData> ledDataList = new();
            if (_camera.Led is LedForYb)
            {
                // 安卓主板屏无需 RS485 组包：
                // SendLed(YB) 只消费 TempText/TempVoice 并由 DealDisplay 到期下发，
                // 传 ledDataList 反而会走错路径变成"文本+二进制语音帧"混发、播报失败。
                log.LogInfo($"[Fee][{_bind.Ip}][485]", "LedType=YB(安卓主板)，跳过 RS485 组包");
                // No camera here takes the text for such a board, so nothing is shown and the
                // send is reported as skipped.
                return false;
            }
            else if (_camera.Led is LedForLcdDt lcdDt)
            {
                // 麦高 LCD_DT 固定 4 行，一次下发整条 0x0E 帧（语音塞第 1 行）。
                var lcdLines = SplitDisplayLines(display ?? "");
                while (lcdLines.Count < 4) lcdLines.Add("");
                // Padding to four and then trimming to four fixes the list at exactly four lines.
                // For example, "A@B" becomes A, B, "", "", and "1|2|3|4|5" drops 5.
                if (lcdLines.Count > 4) lcdLines = lcdLines.Take(4).ToList();
                log.LogInfo($"[Fee][{_bind.Ip}][485][显示拆行]", $"L1=\"{lcdLines[0]}\" | L2=\"{lcdLines[1]}\" | L3=\"{lcdLines[2]}\" | L4=\"{lcdLines[3]}\"");
                var lcdList = new List<LedDisplay>();
                for (int i = 0; i < 4; i++)
                {
                    // type=0（固定显示），不滚动。
                    lcdList.Add(new LedDisplay(i, 0, lcdLines[i] ?? "", 1, 60));
                }
                // Lines and voice go into a single driver call; a null or empty result adds
                // nothing, and null entries are filtered out.
                var lcdPackets = lcdDt.SetDisplayWithVoice(lcdList, voice ?? "");
                if (lcdPackets != null && lcdPackets.Count > 0)
                {
                    ledDataList.AddRange(lcdPackets.Where(p => p != null)!);
                }
            }
            else
            {
                // For other drivers, display and voice become separate packets, each built only
                // when its text is non-blank and a driver exists. A voice-only message therefore
                // still sends.
                if (!string.IsNullOrWhiteSpace(display) && _camera.Led != null)
                {
                    var lines = SplitDisplayLines(display);
                    while (lines.Count < 4) lines.Add("");
                    if (lines.Count > 4) lines = lines.Take(4).ToList();
                    log.LogInfo($"[Fee][{_bind.Ip}][485][显示拆行]", $"L1=\"{lines[0]}\" | L2=\"{lines[1]}\" | L3=\"{lines[2]}\" | L4=\"{lines[3]}\"");
                    var modes = new List<LedDisplay>();
                    for (int i = 0; i < 4; i++)
                    {
                        var text = lines[i] ?? "";
                        // type=1 仅当 length>8，否则 type=0。
                        int ledType = text.Length > 8 ? 1 : 0;
                        // For example, "Welcome" (7 chars) gets type 0 and "Plate AB1234" (12
                        // chars) gets type 1. The last argument here is 30, where the LCD branch
                        // passes 60.
                        modes.Add(new LedDisplay(i, ledType, text, 1, 30));
                    }

                    var displayPackets = _camera.Led.SetDisplay(modes);
                    if (displayPackets != null && displayPackets.Count > 0)
                    {
                        ledDataList.AddRange(displayPackets.Where(p => p != null)!);
                    }
                }

                if (!string.IsNullOrWhiteSpace(voice) && _camera.Led != null)
                {
                    log.LogInfo($"[Fee][{_bind.Ip}][485][语音]", $"voice=\"{OneLine(voice)}\"");
                    // Voice is trimmed here; display lines were already trimmed by
                    // SplitDisplayLines.
                    var voicePacket = _camera.Led.SetVoice(voice.Trim());
                    if (voicePacket != null)
                    {
                        ledDataList.Add(voicePacket);
                    }
                }
            }

            // Nothing was packed, for example because there is no LED driver, so SendLed is
            // skipped and the result is false.
            if (ledDataList.Count == 0)
            {
                log.LogInfo($"[Fee][{_bind.Ip}][485]", "组包结果为空，未调用 SendLed");
                return false;
            }
            for (int i = 0; i < ledDataList.Count; i++)
            {
                var p = ledDataList[i];
                // Only packets with a buffer and a positive length are logged, but every packet in
                // the list is still sent.
                if (p?.text != null && p.pos > 0)
                {
                    log.LogInfo($"[Fee][{_bind.Ip}][485] 组包#{i + 1}", $"{LedPacketLog.SummarizeCmd(p.text, p.pos)} {LedPacketLog.DescribePayload(p.text, p.pos)} HEX={LedPacketLog.ToHex(p.text, p.pos)}");
                }
            }
            // The SendLed result becomes the method's result; exceptions go to the error log and
            // return false.
            bool result = _camera.SendLed(ledDataList);
            log.LogInfo($"[Fee][{_bind.Ip}][485]", $"SendLed 完成 ok={result} packets={ledDataList.Count}");
            return result;
        }
        catch (Exception ex)
        {
            log.LogError($"[Fee][{_bind.Ip}][485] SendDisplayVoice 异常", ex);
            return false;
        }
    }

    /// <summary>日志单行展示：换行转义，避免撑爆 LogError.log.txt。</summary>
    private static string OneLine(string? s)
    {
        if (string.IsNullOrEmpty(s)) return "";
        // "\r\n" becomes a literal \n, and a lone \n or \r becomes ↵, so "A\r\nB\nC" logs as
        // A\nB↵C.
        return s.Replace("\r\n", "\\n").Replace('\n', '↵').Replace('\r', '↵');
    }

    /// <summary>按说明书 4 行屏拆行；兼容 @ / | / ; 作为换行符。</summary>
    private static List<string> SplitDisplayLines(string display)
    {
        // Unifies line breaks to \n, then splits on \n, @, | and ;, trims each part and drops
        // trailing empty parts. For example, " P1 @ P2 ||" gives P1, P2, and inner gaps stay, so
        // "A||B" gives A, "", B. If every part is empty, the trimmed input comes back as one line,
        // so "@@" yields "@@".
        var normalized = display
            .Replace("\r\n", "\n")
            .Replace('\r', '\n');
        var parts = normalized.Split(new[] { '\n', '@', '|', ';' }, StringSplitOptions.None);
        var list = parts.Select(s => (s ?? "").Trim()).ToList();
        while (list.Count > 0 && list[^1].Length == 0)
        {
            list.RemoveAt(list.Count - 1);
        }

        if (list.Count == 0)
        {
            return new List<string> { display.Trim() };
        }

        return list;
    }

    /// <summary>
    /// No frames are offered here; preview runs only through the SDK player below.
    /// </summary>
    public Avalonia.Media.Imaging.Bitmap? TryGetPreviewFrame() => null;

    // ---- 实时预览（工作主要）----
    // 走官方 SDK 自带的 LibVLC 播放：应用层只负责把 LibVLC 视频窗嵌入到宿主 HWND 里。
    // 这样不依赖 RTSP/RDT/httpNotify，对 八方(ZS)/宏晰(HX)/Quanying(QY) 三种协议都通用。

    public bool IsSdkPlaying => IsConnected
        && _sdkPlayHwnd != nint.Zero
        && _camera != null
        && _camera.PlayHandle != 0
        && _camera.PlayHandle != -1;

    /// <summary>
    /// Returns true once the request is queued, not once playback starts. The outcome shows up
    /// later in IsSdkPlaying and StatusText. A zero handle is rejected at once.
    /// </summary>
    public bool StartSdkPlay(nint hwnd)
    {
        if (hwnd == nint.Zero)
        {
            return false;
        }

        // UI only asks to start playback; SDK calls run on the SDK thread.
        QueueSdk(() => StartSdkPlayCore(hwnd));
        return true;
    }

    private bool StartSdkPlayCore(nint hwnd)
    {
        // The checks are repeated on the gate thread because disposal or a disconnect may have
        // happened between queueing and running.
        if (_disposeOnce != 0 || _disposed || _camera == null || !IsConnected || hwnd == nint.Zero)
        {
            return false;
        }

        try
        {
            // If the same window is already playing there is nothing to do. Otherwise the current
            // player is stopped first, so only one host window is ever bound.
            if (IsSdkPlaying && _sdkPlayHwnd == hwnd)
            {
                return true;
            }

            StopSdkPlayCore();
            // A StartPlay result above zero counts as success, and only then is the host handle
            // remembered. IsSdkPlaying additionally requires a valid PlayHandle.
            bool ok = _camera.StartPlay(hwnd) > 0;
            if (ok)
            {
                _sdkPlayHwnd = hwnd;
                StatusText = Loc.Format("Cam.Playing", VendorName, Ip);
            }
            else
            {
                _sdkPlayHwnd = nint.Zero;
                StatusText = Loc.Format("Cam.PlayFail", VendorName, Ip);
            }
            return ok;
        }
        catch (Exception ex)
        {
            _sdkPlayHwnd = nint.Zero;
            StatusText = Loc.Format("Cam.PlayException", VendorName, ex.Message);
            return false;
        }
    }

    public void StopSdkPlay()
    {
        // Queued on the same gate, so a stop runs after any start queued earlier.
        QueueSdk(StopSdkPlayCore);
    }

    private void StopSdkPlayCore()
    {
        // The handle is cleared first, so IsSdkPlaying reads false even if StopPlay throws.
        _sdkPlayHwnd = nint.Zero;
        if (_camera == null)
        {
            return;
        }

        try { _camera.StopPlay(); } catch { }
    }

    /// <summary>
    /// Shared by open and close gate. It returns false when there is no camera, when not connected,
    /// or when the SDK throws.
    /// </summary>
    private bool Io(int port)
    {
        if (_camera == null || !IsConnected)
        {
            return false;
        }

        try
        {
            return _camera.Io(port) == 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// SDK callback. Falls back to this camera's way ID when the reported one is not positive, and
    /// to the bound IP when the reported IP is blank. ResultId is built from the raw callback IP,
    /// the Unix second and the normalized plate, so the same plate reported twice within one second
    /// gets the same ID.
    /// </summary>
    private void OnPlate(string ip, string carNo, string imagePath,
        int carNoColor, int carNoType, bool isIo, int wayId)
    {
        var plate = CarParking.Comm.Helper.PlateNoHelper.Normalize(carNo);
        var args = new DevicePlateEventArgs
        {
            WayId = wayId > 0 ? wayId : WayId,
            ParkId = ParkId,
            Ip = string.IsNullOrWhiteSpace(ip) ? Ip : ip,
            PlateNo = plate,
            PlateColor = carNoColor,
            PlateType = carNoType,
            ImagePath = imagePath,
            ResultId = $"{ip}_{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}_{plate}",
            DeviceSn = DeviceSn,
            CameraType = CameraType,
            TimestampUtc = DateTime.UtcNow,
            IsIoTrigger = isIo
        };

        // Do not dispatch to UI in bridge callback. Fire event on
        // the thread pool to avoid SDK thread stalls.
        ThreadPool.UnsafeQueueUserWorkItem(_ =>
        {
            try
            {
                // The status uses the raw callback way ID, which can differ from args.WayId when
                // it is not positive. Subscriber exceptions are swallowed, so they never escape on
                // the pool thread.
                StatusText = Loc.Format("Cam.PlateDetected", VendorName, plate, wayId);
                PlateRecognized?.Invoke(this, args);
            }
            catch
            {
            }
        }, null);
    }

    /// <summary>
    /// Missing option sections fall back to default-constructed ones. ZS and HX share their
    /// switches with their _HW variants, and any other vendor is disabled.
    /// </summary>
    private bool IsVendorEnabled(int cameraType)
    {
        var cam = _options.Camera ?? new CameraOptions();
        var dev = _options.Device ?? new DeviceOptions();
        var vendor = CameraVendorHelper.FromInt(cameraType);

        return vendor switch
        {
            CameraVendor.ZS or CameraVendor.ZS_HW => cam.Zs.Enabled && dev.Sdk.Zs.Enabled,
            CameraVendor.HX or CameraVendor.HX_HW => cam.Hx.Enabled && dev.Sdk.Hx.Enabled,
            CameraVendor.QY => cam.Qy.Enabled && dev.Sdk.Qy.Enabled,
            CameraVendor.XLT => cam.Xlt.Enabled && dev.Sdk.Xlt.Enabled,
            _ => false
        };
    }

    /// <summary>
    /// Exposed as ImplementationNote; it depends only on the vendor, and unknown vendors get
    /// "Stub".
    /// </summary>
    private static string ResolveNote(int cameraType)
    {
        return CameraVendorHelper.FromInt(cameraType) switch
        {
            CameraVendor.ZS or CameraVendor.ZS_HW => "Full（Service ZsCamera 桥接；需实机验证海外 DLL）",
            CameraVendor.XLT => "Full（Service XinLuTongCamera 桥接；需实机验证）",
            CameraVendor.HX or CameraVendor.HX_HW => "Partial（Service HxCamera；WinPcap/DLL 依赖需实机验证）",
            CameraVendor.QY => "Partial（Service QyCamera；仅 Windows，无 Linux）",
            _ => "Stub"
        };
    }

    /// <summary>
    /// Maps the bound type to a bridge class. A blank user or password becomes admin, a
    /// non-positive port becomes the vendor default (30000 for QY, 80 otherwise), and unknown types
    /// fall back to ZsCamera. XinLuTongCamera takes its arguments in a different order and also
    /// receives the park ID.
    /// </summary>
    private static iCamera? CreateCamera(DeviceBindInfo bind, string picturePath)
    {
        var camType = (CameraTypeEnum)bind.CameraType;
        var ledType = DeviceFactory.NormalizeLedType(bind.LedType);
        var port = bind.Port > 0 ? bind.Port : DefaultPort(camType);
        var user = string.IsNullOrWhiteSpace(bind.User) ? "admin" : bind.User;
        var pwd = string.IsNullOrWhiteSpace(bind.Password) ? "admin" : bind.Password;

        return camType switch
        {
            CameraTypeEnum.ZS or CameraTypeEnum.ZS_HW =>
                new ZsCamera(bind.Ip, port, user, pwd, ledType, bind.WayId, picturePath),
            CameraTypeEnum.HX or CameraTypeEnum.HX_HW =>
                new HxCamera(bind.Ip, port, user, pwd, ledType, bind.WayId, picturePath),
            CameraTypeEnum.QY =>
                new QyCamera(bind.Ip, port > 0 ? port : 30000, user, pwd, ledType, bind.WayId, picturePath),
            CameraTypeEnum.XLT =>
                new XinLuTongCamera(bind.Ip, port, user, pwd, picturePath, ledType, bind.WayId, bind.ParkId),
            _ => new ZsCamera(bind.Ip, port, user, pwd, ledType, bind.WayId, picturePath)
        };
    }

    private static int DefaultPort(CameraTypeEnum type) => type switch
    {
        CameraTypeEnum.QY => 30000,
        _ => 80
    };

    /// <summary>
    /// Creates the shared picture folder and, when set, the CapturePath folder; errors creating
    /// CapturePath are ignored, and that path is not returned. The shared path gets a trailing
    /// separator, so "pics" becomes "pics\" on Windows.
    /// </summary>
    private static string EnsurePicturePath(FeeClientOptions options)
    {
        var path = AppSetting.PicFullPath();
        Directory.CreateDirectory(path);
        try
        {
            var fee = options.Device?.CapturePath;
            if (!string.IsNullOrWhiteSpace(fee))
            {
                Directory.CreateDirectory(fee);
            }
        }
        catch
        {
        }

        return path.EndsWith(Path.DirectorySeparatorChar) || path.EndsWith('/')
            ? path
            : path + Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Runs only once, guarded by Interlocked. The disconnect goes through the gate, so it waits
    /// behind running SDK calls. Disposing the gate afterwards makes later RunSdkAsync calls return
    /// default.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (Interlocked.Exchange(ref _disposeOnce, 1) != 0)
        {
            return;
        }
        try
        {
            await DisconnectAsync().ConfigureAwait(false);
        }
        catch
        {
        }

        _disposed = true;
        try { _sdkGate.Dispose(); } catch { }
        GC.SuppressFinalize(this);
    }
}
