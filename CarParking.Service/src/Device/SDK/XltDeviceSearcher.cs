/*
 * Discovers licence-plate cameras on the local network through the native HvDeviceSDK and reports
 * each one as a JSON string. StartSearch runs DoSearch on a thread-pool task. DoSearch loads the
 * monitor module, opens a search server on the first free port from 5000 to 5005, then tries up to
 * three discovery methods, each only while Devices is still empty. Found devices go into Devices
 * and out through OnDeviceFound, which also carries progress text. Every run ends by closing the
 * server and unloading the module, so each search starts the SDK from scratch.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace CarParking.Service.Device.SDK
{
    /// <summary>
    /// All events are raised from the background search task, not from the thread that called
    /// StartSearch, so handlers that touch a UI or other thread-bound state must switch context
    /// themselves.
    /// </summary>
    public class XltDeviceSearcher : IDisposable
    {
        /// <summary>
        /// Carries two kinds of text: device JSON starting with "{", and progress lines prefixed
        /// "diagnostic:" or a final "success:" line. Listeners tell them apart by that prefix.
        /// </summary>
        public event Action<string> OnDeviceFound;
        /// <summary>
        /// Raised once for each StartSearch call that is accepted. It comes after the task ends, or
        /// after the task fails to start, and it follows any OnError from that run.
        /// </summary>
        public event Action OnSearchComplete;
        public event Action<string> OnError;

        /// <summary>
        /// Cleared at each accepted StartSearch and then filled from the background task. Read it
        /// after OnSearchComplete to see one finished set of results.
        /// </summary>
        public List<XltDeviceInfo> Devices { get; private set; }
        public bool IsSearching => _isSearching;

        /// <summary>
        /// Guards against overlapping searches. StartSearch returns at once, with no events, while
        /// this is true.
        /// </summary>
        private bool _isSearching;
        private readonly object _lockObj = new object();
        /// <summary>
        /// _sdkInitialized and _serverOpened let DoSearch skip setup steps already done, and let
        /// CleanupSdk undo only the steps that succeeded. CleanupSdk resets both at the end of
        /// every search.
        /// </summary>
        private bool _sdkInitialized;
        private bool _serverOpened;

        public XltDeviceSearcher()
        {
            Devices = new List<XltDeviceInfo>();
        }

        /// <summary>
        /// Returns immediately. Results, errors and completion all arrive later through the events.
        /// </summary>
        public void StartSearch(int timeoutMs = 5000)
        {
            lock (_lockObj)
            {
                // A call made while a search is running is ignored, and Devices keeps the results
                // of the running search.
                if (_isSearching) return;
                _isSearching = true;
                Devices.Clear();

                try
                {
                    // The inner finally clears _isSearching and raises OnSearchComplete on every
                    // path: when DoSearch returns early, when it finishes, and when it throws.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        try { DoSearch(timeoutMs); }
                        catch (Exception ex) { OnError?.Invoke("搜索异常: " + ex.Message); }
                        finally { _isSearching = false; OnSearchComplete?.Invoke(); }
                    });
                }
                catch (Exception ex)
                {
                    // Reached only if scheduling the task itself throws. State is reset here
                    // because the task's finally block will never run.
                    _isSearching = false;
                    OnError?.Invoke("启动搜索失败: " + ex.Message);
                    OnSearchComplete?.Invoke();
                }
            }
        }

        /// <summary>
        /// The discovery methods run in order and each later one runs only if Devices is still
        /// empty, so one search never mixes results from different methods. The finally block
        /// always releases the SDK, even after an early return.
        /// </summary>
        private void DoSearch(int timeoutMs)
        {
            try
            {
                // 0. 先做环境检查
                OnDeviceFound?.Invoke("diagnostic: 检查SDK环境...");
                // Only reports a missing library file through OnError; the search continues. A
                // real load failure surfaces as the DllNotFoundException caught below, on the
                // first SDK call.
                CheckSdkEnvironment();

                // 1. 初始化 SDK (只初始化一次)
                if (!_sdkInitialized)
                {
                    OnDeviceFound?.Invoke("diagnostic: 初始化SDK模块...");
                    // A non-zero result stops the search. CleanupSdk then skips unloading, because
                    // _sdkInitialized was never set.
                    HRESULT initResult = HvDeviceSDK.HVAPI_LoadMonitor(1, "");
                    Console.WriteLine($"[XltSearcher] HVAPI_LoadMonitor result={initResult}");
                    if (initResult != 0)
                    {
                        OnError?.Invoke($"SDK初始化失败(错误码:{(int)initResult})。可能原因：1)HvDevice.so/dll文件不存在 2)32/64位不匹配 3)依赖库缺失");
                        return;
                    }
                    _sdkInitialized = true;
                }

                // 2. 开启搜索服务 (需要一个可用端口)
                if (!_serverOpened)
                {
                    OnDeviceFound?.Invoke("diagnostic: 开启搜索服务(端口5000)...");
                    // 尝试多个端口
                    HRESULT openResult = HRESULT.E_FAIL;
                    // Ports are tried in order and the first that returns 0 is kept. For example,
                    // if 5000 and 5001 fail, the server runs on 5002 and 5003 to 5005 are never
                    // tried.
                    int[] wsports = { 5000, 5001, 5002, 5003, 5004, 5005 };
                    bool opened = false;

                    foreach (int port in wsports)
                    {
                        openResult = HvDeviceSDK.HVAPI_OpenServer(port, 1, "");
                        Console.WriteLine($"[XltSearcher] HVAPI_OpenServer port={port} result={openResult}");
                        if (openResult == 0)
                        {
                            opened = true;
                            _serverOpened = true;
                            OnDeviceFound?.Invoke($"diagnostic: 服务已开启(端口{port})");
                            break;
                        }
                    }

                    // When every port fails, openResult holds the code from the last attempt, on
                    // port 5005, and that is the code reported.
                    if (!opened)
                    {
                        OnError?.Invoke($"SDK开启服务失败(错误码:{(int)openResult})。所有端口(5000-5005)均被占用或权限不足");
                        return;
                    }
                }

                // 3. 等待一小段时间让SDK内部处理
                OnDeviceFound?.Invoke("diagnostic: 等待设备响应...");
                // Gives the SDK time to collect replies before the list is queried. With a shorter
                // wait the first method may find nothing, and the search then falls through to the
                // other methods.
                System.Threading.Thread.Sleep(500);

                // 4. 方法一：直接获取设备列表
                OnDeviceFound?.Invoke("diagnostic: 尝试获取设备列表...");
                TryGetDeviceList();

                // 5. 方法二：设备计数 + 搜索 (如果获取列表失败)
                if (Devices.Count == 0)
                {
                    OnDeviceFound?.Invoke("diagnostic: 尝试主动搜索...");
                    SearchByCountAndEx();
                }

                // 6. 方法三：备用 - 枚举设备地址 (如果以上都失败)
                if (Devices.Count == 0)
                {
                    OnDeviceFound?.Invoke("diagnostic: 尝试枚举设备地址...");
                    FallbackSearchByAddr();
                }

                // Finding nothing is reported through OnError only. OnSearchComplete still follows
                // from StartSearch's task.
                if (Devices.Count == 0)
                {
                    OnError?.Invoke("搜索完成但未发现任何设备。请检查：1)设备已上电 2)与电脑在同一网段 3)网络畅通");
                }
                else
                {
                    OnDeviceFound?.Invoke($"success: 搜索完成，共发现 {Devices.Count} 台设备");
                }
            }
            catch (DllNotFoundException ex)
            {
                OnError?.Invoke("SDK DLL未找到: " + ex.Message + "。请确保 xlt/HvDevice.so (Linux) 或 xlt/HvDevice.dll (Windows) 存在于运行目录");
            }
            catch (BadImageFormatException ex)
            {
                OnError?.Invoke("SDK DLL格式错误: " + ex.Message + "。可能是32/64位不匹配");
            }
            catch (Exception ex)
            {
                OnError?.Invoke("搜索异常: " + ex.Message);
            }
            finally
            {
                // 清理SDK资源，避免下次调用失败
                CleanupSdk();
            }
        }

        /// <summary>检查SDK环境，包括DLL文件</summary>
        private void CheckSdkEnvironment()
        {
            // Either the .so or the .dll counts as present, so one check serves both Linux and
            // Windows. Exceptions from path handling are only written to the console.
            try
            {
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;

                string soPath = System.IO.Path.Combine(baseDir, "xlt", "HvDevice.so");
                string dllPath = System.IO.Path.Combine(baseDir, "xlt", "HvDevice.dll");

                bool exists = System.IO.File.Exists(soPath) || System.IO.File.Exists(dllPath);

                Console.WriteLine($"[XltSearcher] SDK DLL路径检查: {soPath}, 存在={exists}");
                if (!exists)
                {
                    OnError?.Invoke($"SDK DLL文件未找到。期望路径: {soPath} 或 {dllPath}。请将HvDevice.so/dll复制到运行目录的xlt子文件夹");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[XltSearcher] 环境检查异常: " + ex.Message);
            }
        }

        /// <summary>
        /// Any failure, a non-OK result or a size of zero leaves Devices untouched, so DoSearch
        /// goes on to SearchByCountAndEx.
        /// </summary>
        private void TryGetDeviceList()
        {
            try
            {
                int len = 0;
                HRESULT result = HvDeviceSDK.HVAPI_GetDeviceListSize(ref len, "");
                Console.WriteLine($"[XltSearcher] HVAPI_GetDeviceListSize result={result}, len={len}");

                if (result == HRESULT.S_OK && len > 0)
                {
                    // 分配足够大的buffer来存储设备列表
                    int bufLen = len * 256; // 每个设备信息预估最大256字节
                    // A StringBuilder of bufLen characters is the output buffer the SDK writes the
                    // list into. For example, a size of 3 gives room for 768 characters.
                    var devListBuf = new StringBuilder(bufLen);
                    int count = HvDeviceSDK.HVAPI_GetDeviceList(devListBuf, bufLen, "");
                    Console.WriteLine($"[XltSearcher] HVAPI_GetDeviceList count={count}");

                    if (count > 0)
                    {
                        ParseDeviceListString(devListBuf.ToString(), count);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[XltSearcher] TryGetDeviceList异常: " + ex.Message);
            }
        }

        /// <summary>
        /// Stops at the first blank line, or once deviceCount devices have been added. Lines beyond
        /// the count that the SDK returned are ignored.
        /// </summary>
        private void ParseDeviceListString(string devListBuffer, int deviceCount)
        {
            try
            {
                // 设备列表按行分隔
                string[] lines = devListBuffer.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                int added = 0;

                foreach (var line in lines)
                {
                    if (string.IsNullOrWhiteSpace(line) || added >= deviceCount)
                        break;

                    // 格式: "IP,Port,SN,Gate,NetMask,MacAddress"
                    string[] parts = line.Split(new[] { ',' }, StringSplitOptions.None);
                    if (parts.Length >= 2)
                    {
                        var info = new XltDeviceInfo
                        {
                            IP = parts[0].Trim(),
                            Port = int.TryParse(parts[1], out int port) ? port : 80,
                            SN = parts.Length > 2 ? parts[2].Trim() : "",
                            Gate = parts.Length > 3 ? parts[3].Trim() : "",
                            NetMask = parts.Length > 4 ? parts[4].Trim() : "",
                            MacAddress = parts.Length > 5 ? parts[5].Trim() : ""
                        };

                        // Entries whose IP is empty after trimming are dropped and do not count
                        // toward deviceCount.
                        if (!string.IsNullOrEmpty(info.IP))
                        {
                            Devices.Add(info);
                            OnDeviceFound?.Invoke(info.ToJson());
                            added++;
                            Console.WriteLine("[XltSearcher] GetDeviceList找到设备: IP=" + info.IP + ", SN=" + info.SN);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[XltSearcher] ParseDeviceListString异常: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks the SDK how many devices it knows, allocates an unmanaged array of that many
        /// CDevBasicInfo structures, and passes it to HVAPI_SearchDeviceEx. requestCount is passed
        /// by reference. Its returned value decides how many entries are parsed and, on S_FALSE,
        /// how large the second buffer is.
        /// </summary>
        private void SearchByCountAndEx()
        {
            uint count = 0;
            HRESULT result = HvDeviceSDK.HVAPI_SearchDeviceCount(ref count);
            Console.WriteLine($"[XltSearcher] HVAPI_SearchDeviceCount result={result}, count={count}");

            if (result == HRESULT.S_OK && count > 0)
            {
                int requestCount = (int)count;
                // The size comes from Marshal.SizeOf, so it follows CDevBasicInfo's marshalled
                // layout. For example, 4 devices allocate four times that size.
                int bufSize = requestCount * Marshal.SizeOf<CDevBasicInfo>();
                IntPtr buffer = IntPtr.Zero;
                try
                {
                    buffer = Marshal.AllocHGlobal(bufSize);
                    result = HvDeviceSDK.HVAPI_SearchDeviceEx(buffer, ref requestCount);
                    Console.WriteLine($"[XltSearcher] HVAPI_SearchDeviceEx result={result}, count={requestCount}");

                    if (result == HRESULT.S_OK && requestCount > 0)
                    {
                        ParseDeviceInfoBuffer(buffer, requestCount);
                    }
                    else if (result == HRESULT.S_FALSE)
                    {
                        // 缓冲区不够大，重新分配
                        bufSize = requestCount * Marshal.SizeOf<CDevBasicInfo>();
                        // The old block is freed and buffer is reassigned at once, so the finally
                        // block always frees the one block that is still live.
                        Marshal.FreeHGlobal(buffer);
                        buffer = Marshal.AllocHGlobal(bufSize);
                        result = HvDeviceSDK.HVAPI_SearchDeviceEx(buffer, ref requestCount);
                        if (result == HRESULT.S_OK && requestCount > 0)
                        {
                            ParseDeviceInfoBuffer(buffer, requestCount);
                        }
                    }
                }
                finally
                {
                    // Frees whichever block buffer points to, on every path, including when
                    // parsing throws.
                    if (buffer != IntPtr.Zero) Marshal.FreeHGlobal(buffer);
                }
            }
        }

        /// <summary>清理SDK资源，避免下次调用失败</summary>
        private void CleanupSdk()
        {
            // 关闭搜索服务（让端口释放）
            if (_serverOpened)
            {
                try
                {
                    HvDeviceSDK.HVAPI_CloseServer(1);
                    _serverOpened = false;
                }
                catch { }
            }

            // 卸载监视模块
            if (_sdkInitialized)
            {
                // The monitor module is unloaded only after the search server is closed, the
                // reverse of the order DoSearch set them up in.
                try
                {
                    HvDeviceSDK.HVAPI_UnLoadMonitor();
                    _sdkInitialized = false;
                }
                catch { }
            }
        }

        /// <summary>
        /// Reads each structure at an offset of i times the marshalled size from the start of the
        /// buffer. Trailing NULs are trimmed from every text field, and entries without an IP are
        /// skipped. A structure that fails to marshal is logged and skipped without stopping the
        /// rest, and Port is always set to 80.
        /// </summary>
        private void ParseDeviceInfoBuffer(IntPtr buffer, int count)
        {
            for (int i = 0; i < count; i++)
            {
                try
                {
                    int offset = i * Marshal.SizeOf<CDevBasicInfo>();
                    CDevBasicInfo info = Marshal.PtrToStructure<CDevBasicInfo>(IntPtr.Add(buffer, offset));

                    var deviceInfo = new XltDeviceInfo
                    {
                        IP = info.szIP?.TrimEnd('\0') ?? "",
                        SN = info.szSN?.TrimEnd('\0') ?? "",
                        Name = info.szDevType?.TrimEnd('\0') ?? "",
                        Gate = info.szGateway?.TrimEnd('\0') ?? "",
                        NetMask = info.szMask?.TrimEnd('\0') ?? "",
                        MacAddress = info.szMac?.TrimEnd('\0') ?? "",
                        Port = 80 // 默认 HTTP 端口
                    };

                    if (string.IsNullOrEmpty(deviceInfo.IP)) continue;
                    Devices.Add(deviceInfo);
                    OnDeviceFound?.Invoke(deviceInfo.ToJson());
                    Console.WriteLine($"[XltSearcher] 找到设备: IP={deviceInfo.IP}, SN={deviceInfo.SN}, Gate={deviceInfo.Gate}, Mask={deviceInfo.NetMask}, MAC={deviceInfo.MacAddress}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[XltSearcher] 解析设备信息失败: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Probes device indexes 0 to 15 through HVAPI_GetDeviceAddr. A failure at index 0 is
        /// tolerated and the loop moves on. A failure at any later index, or any exception, ends
        /// the probe. A success with an IP of zero is skipped.
        /// </summary>
        private void FallbackSearchByAddr()
        {
            try
            {
                for (uint i = 0; i < 16; i++)
                {
                    try
                    {
                        ulong serial = 0;
                        uint remoteIP = 0;
                        uint remoteMask = 0;
                        uint remoteGate = 0;
                        HRESULT res = HvDeviceSDK.HVAPI_GetDeviceAddr(i, ref serial, ref remoteIP, ref remoteMask, ref remoteGate);
                        if (res == HRESULT.S_OK && remoteIP != 0)
                        {
                            string ipStr = IpToStr(remoteIP);
                            var info = new XltDeviceInfo
                            {
                                IP = ipStr,
                                Port = 80, // 默认 HTTP 端口
                                Gate = remoteGate != 0 ? IpToStr(remoteGate) : "",
                                NetMask = remoteMask != 0 ? IpToStr(remoteMask) : "",
                                SN = "XLT-" + ipStr.Replace(".", "")
                            };
                            Devices.Add(info);
                            OnDeviceFound?.Invoke(info.ToJson());
                        }
                        else if (i > 0 && res != HRESULT.S_OK)
                        {
                            break;
                        }
                    }
                    catch { break; }
                }
            }
            catch (Exception ex)
            {
                OnError?.Invoke("备用搜索失败: " + ex.Message);
            }
        }

        /// <summary>
        /// Treats the most significant byte as the first octet. For example, 0xC0A80140 becomes
        /// 192.168.1.64.
        /// </summary>
        private string IpToStr(uint ip)
        {
            byte[] b = new byte[] {
                (byte)((ip >> 24) & 0xFF),
                (byte)((ip >> 16) & 0xFF),
                (byte)((ip >> 8) & 0xFF),
                (byte)(ip & 0xFF)
            };
            return $"{b[0]}.{b[1]}.{b[2]}.{b[3]}";
        }

        /// <summary>
        /// Clears the flag under the lock so that a new StartSearch is accepted. A task that is
        /// already running is not waited for.
        /// </summary>
        public void StopSearch()
        {
            lock (_lockObj) { _isSearching = false; }
        }

        /// <summary>
        /// Only calls StopSearch. The SDK itself is already released by CleanupSdk at the end of
        /// each search.
        /// </summary>
        public void Dispose()
        {
            StopSearch();
        }
    }

    /// <summary>
    /// Filled by whichever discovery method succeeded. Fields that method does not supply stay null
    /// or empty; only the structure-buffer path sets Name.
    /// </summary>
    public class XltDeviceInfo
    {
        public string SN { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string Name { get; set; }
        public string Gate { get; set; }
        public string NetMask { get; set; }
        public string MacAddress { get; set; }

        /// <summary>
        /// Values are inserted as they are, with no escaping. A null field prints as an empty
        /// string; for example, a missing Name gives "name":"".
        /// </summary>
        public string ToJson()
        {
            return "{\"sn\":\"" + SN + "\",\"ip\":\"" + IP + "\",\"port\":" + Port + ",\"name\":\"" + Name + "\",\"gateway\":\"" + Gate + "\",\"mask\":\"" + NetMask + "\",\"mac\":\"" + MacAddress + "\"}";
        }
    }
}
