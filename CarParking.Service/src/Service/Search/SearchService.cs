/*
 * The LAN device search behind the lane-config search dialog. GetInstance returns the one
 * process-wide instance. StartFind clears the last results and runs the vendors' discoveries side
 * by side on background tasks: ZS and QY through their SDK search calls, HX through
 * HxSdkLifecycle's raw search, XLT through XltDeviceSearcher. Each camera found goes into
 * camearaArray, which readers get as a copy. A vendor whose library is missing or does not start
 * is skipped with a code in GetSearchSkips (QySdkMissing, ZsSdkMissing, HxSdkMissing,
 * HxSdkInitFail, XltInitFail); a vendor that fails while searching leaves HxSearchFail or
 * XltSearchWarn in GetSearchErrors. Nothing here throws to the caller. StopFind ends the
 * searches still waiting for replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CarParking.Comm.Logs;
using CarParking.Service.Device.SDK;
using CarParking.Service.Service.Search.Model;

namespace CarParking.Service.Service.Search
{
    public class SearchService
    {
        private static readonly SearchService _instance = new SearchService();
        private readonly ILogServices _log = new LogServices();

        /// <summary>
        /// How long the ZS, QY and XLT searches wait for replies before they stop by themselves.
        /// </summary>
        public const int FindWindowMs = 8000;

        private readonly object _lock = new object();
        private readonly List<CameraModel> _cameras = new List<CameraModel>();
        private readonly List<string> _skips = new List<string>();
        private readonly List<string> _errors = new List<string>();
        private CancellationTokenSource _cts;
        private XltDeviceSearcher _xlt;

        /// <summary>
        /// Held in a field while the ZS search runs, so the callback handed to native code is not
        /// collected.
        /// </summary>
        private ZsSDK.VZLPRC_FIND_DEVICE_CALLBACK _zsFound;
        private QySDK.FSearchDeviceCB _qyFound;

        private SearchService()
        {
        }

        public static SearchService GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// 已搜索到的设备（副本，可在任意线程枚举）
        /// </summary>
        public List<CameraModel> camearaArray
        {
            get
            {
                lock (_lock)
                {
                    return _cameras.ToList();
                }
            }
        }

        public List<string> GetSearchErrors()
        {
            lock (_lock)
            {
                return _errors.ToList();
            }
        }

        public List<string> GetSearchSkips()
        {
            lock (_lock)
            {
                return _skips.ToList();
            }
        }

        /// <summary>
        /// 开始搜索：清空上次结果，各厂商并行搜索，立即返回
        /// </summary>
        public void StartFind()
        {
            CancellationToken token;
            lock (_lock)
            {
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                token = _cts.Token;
                _cameras.Clear();
                _skips.Clear();
                _errors.Clear();
            }
            Task.Run(() => FindZs(token));
            Task.Run(() => FindQy(token));
            Task.Run(() => FindHx(token));
            Task.Run(() => FindXlt(token));
        }

        /// <summary>
        /// 停止搜索；已找到的设备与提示保留到下一次 StartFind
        /// </summary>
        public void StopFind()
        {
            lock (_lock)
            {
                _cts?.Cancel();
            }
            try { _xlt?.StopSearch(); } catch { }
        }

        private void AddSkip(string code)
        {
            lock (_lock)
            {
                if (!_skips.Contains(code)) _skips.Add(code);
            }
        }

        private void AddError(string code)
        {
            lock (_lock)
            {
                if (!_errors.Contains(code)) _errors.Add(code);
            }
        }

        /// <summary>
        /// A device already listed with the same type and IP replaces nothing and is dropped.
        /// </summary>
        private void AddCamera(CameraModel model)
        {
            if (model == null || string.IsNullOrWhiteSpace(model.Ip))
                return;
            lock (_lock)
            {
                if (_cameras.Any(c => c.Type == model.Type && c.Ip == model.Ip))
                    return;
                _cameras.Add(model);
            }
        }

        private static bool IsLibraryMissing(Exception ex)
        {
            return ex is DllNotFoundException || ex is BadImageFormatException || ex is EntryPointNotFoundException;
        }

        private void FindZs(CancellationToken token)
        {
            try
            {
                _zsFound = (name, ip, port1, port2, sl, sh, netmask, gateway, user) =>
                {
                    AddCamera(new CameraModel
                    {
                        Type = "ZS",
                        Ip = ip,
                        Port = port1 > 0 ? port1 : 80,
                        Gate = gateway,
                        NetMask = netmask,
                        ZsSnL = sl,
                        ZsSnH = sh,
                        SerialNo = $"{sh:X8}{sl:X8}",
                    });
                };
                ZsSDK.VzLPRClient_StartFindDevice(_zsFound, IntPtr.Zero);
                try
                {
                    token.WaitHandle.WaitOne(FindWindowMs);
                }
                finally
                {
                    ZsSDK.VzLPRClient_StopFindDevice();
                }
            }
            catch (Exception ex) when (IsLibraryMissing(ex))
            {
                AddSkip("ZsSdkMissing");
            }
            catch (Exception ex)
            {
                _log.LogError("臻识SDK搜索失败", ex);
                AddError("臻识SDK搜索失败: " + ex.Message);
            }
        }

        /// <summary>
        /// QY's library exists only for Windows, so elsewhere it is skipped without a call.
        /// </summary>
        private void FindQy(CancellationToken token)
        {
            if (!OperatingSystem.IsWindows())
            {
                AddSkip("QySdkMissing");
                return;
            }
            try
            {
                _qyFound = (info, len, user) =>
                {
                    try
                    {
                        if (info == IntPtr.Zero || len < Marshal.SizeOf<QySDK.T_DeviceSearchInfo>())
                            return;
                        var bytes = new byte[len];
                        Marshal.Copy(info, bytes, 0, len);
                        var dev = (QySDK.T_DeviceSearchInfo)QyHelper.BytesToStruct(bytes, typeof(QySDK.T_DeviceSearchInfo));
                        // Addresses arrive in network byte order.
                        AddCamera(new CameraModel
                        {
                            Type = "QY",
                            Ip = QyHelper.IntToIp(QyHelper.Reverse_uint(dev.uiIp)),
                            Port = dev.usPort > 0 ? dev.usPort : 30000,
                            NetMask = QyHelper.IntToIp(QyHelper.Reverse_uint(dev.uiNetmask)),
                            Gate = QyHelper.IntToIp(QyHelper.Reverse_uint(dev.uiGateway)),
                            MacAddress = QyHelper.ByteToMac(dev.ucMac),
                            SerialNo = QyHelper.ToStringWithNullTerminator(dev.szSerialNo),
                        });
                    }
                    catch (Exception ex)
                    {
                        _log.LogError("芊熠搜索结果解析失败", ex);
                    }
                };
                if (!token.IsCancellationRequested)
                    QySDK.Net_SearchAllCameras((uint)FindWindowMs, _qyFound, IntPtr.Zero);
            }
            catch (Exception ex) when (IsLibraryMissing(ex))
            {
                AddSkip("QySdkMissing");
            }
            catch (Exception ex)
            {
                _log.LogError("芊熠SDK搜索失败", ex);
                AddError("芊熠SDK搜索失败: " + ex.Message);
            }
        }

        /// <summary>
        /// The raw search answers with text; every IPv4 address in it is one camera, with the MAC
        /// address that follows it on the same line when there is one.
        /// </summary>
        private void FindHx(CancellationToken token)
        {
            bool present;
            try
            {
                present = HxSdkLifecycle.IsNativePresent();
            }
            catch
            {
                present = false;
            }
            if (!present)
            {
                AddSkip("HxSdkMissing");
                return;
            }
            if (!HxSdkLifecycle.AddRef("SearchService"))
            {
                AddSkip("HxSdkInitFail");
                return;
            }
            try
            {
                if (token.IsCancellationRequested)
                    return;
                var text = HxSdkLifecycle.SearchDevicesRaw();
                foreach (var line in text.Split(new[] { '\r', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var ip = Regex.Match(line, @"\b\d{1,3}(\.\d{1,3}){3}\b");
                    if (!ip.Success || !CarParking.Comm.Util.IsIP(ip.Value))
                        continue;
                    var mac = Regex.Match(line, @"\b[0-9A-Fa-f]{2}([:-][0-9A-Fa-f]{2}){5}\b");
                    AddCamera(new CameraModel
                    {
                        Type = "HX",
                        Ip = ip.Value,
                        Port = 80,
                        MacAddress = mac.Success ? mac.Value.ToUpperInvariant() : "",
                        SerialNo = mac.Success ? mac.Value.Replace(":", "").Replace("-", "").ToUpperInvariant() : "",
                    });
                }
            }
            catch (Exception ex)
            {
                _log.LogError("华夏SDK搜索失败", ex);
                AddError("HxSearchFail");
            }
            finally
            {
                HxSdkLifecycle.Release("SearchService");
            }
        }

        /// <summary>
        /// XltDeviceSearcher reports through events: device JSON through OnDeviceFound (read back
        /// from its Devices list), problems through OnError. A problem before the search server
        /// is up means the library could not start (XltInitFail); any later one is a warning,
        /// except the note that no device answered, which is no fault of the search.
        /// </summary>
        private void FindXlt(CancellationToken token)
        {
            var searcher = new XltDeviceSearcher();
            _xlt = searcher;
            var done = new ManualResetEventSlim(false);
            bool serverUp = false;
            searcher.OnDeviceFound += msg =>
            {
                if (msg != null && msg.StartsWith("diagnostic: 服务已开启"))
                    serverUp = true;
            };
            searcher.OnError += msg =>
            {
                _log.LogInfo("信路通搜索", msg);
                if (msg != null && msg.StartsWith("搜索完成但未发现"))
                    return;
                if (serverUp)
                    AddError("XltSearchWarn");
                else
                    AddSkip("XltInitFail");
            };
            searcher.OnSearchComplete += () => done.Set();
            try
            {
                searcher.StartSearch(FindWindowMs);
                WaitHandle.WaitAny(new[] { done.WaitHandle, token.WaitHandle }, FindWindowMs + 2000);
                foreach (var dev in searcher.Devices.ToList())
                {
                    AddCamera(new CameraModel
                    {
                        Type = "XLT",
                        Ip = dev.IP,
                        Port = dev.Port,
                        SerialNo = dev.SN ?? "",
                        Gate = dev.Gate ?? "",
                        NetMask = dev.NetMask ?? "",
                        MacAddress = dev.MacAddress ?? "",
                    });
                }
            }
            catch (Exception ex)
            {
                _log.LogError("信路通搜索失败", ex);
                AddError("XltSearchWarn");
            }
            finally
            {
                searcher.Dispose();
            }
        }
    }
}
