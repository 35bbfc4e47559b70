/*
 * Exchanges UTF-8 text with Android devices on the local network over UDP using two sockets: one
 * bound to LocalPort that only receives, and an unbound one that sends broadcasts (to
 * BroadcastAddress, by default 255.255.255.255 plus each interface's directed broadcast) and
 * unicasts. StartBroadcast and StartListening each start one background thread guarded by a
 * volatile flag. The matching Stop method clears that flag, and the thread clears it again when it
 * ends. The broadcast thread, SendOnce and SendUnicast all send through _txLock, which serializes
 * them on the shared send socket. Stopping reception closes the bound socket to break a blocking
 * Receive and then binds a new one on the same port; Dispose closes both sockets without
 * rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CarParking.Service.Service.Udp
{
    /// <summary>
    /// 上行 UDP 服务：同时监听本机端口接收安卓设备回包，并向 255.255.255.255 广播端口发送指令。
    /// </summary>
    /// <remarks>
    /// 设计要点：
    /// 1. 监听 socket（<see cref="LocalPort"/>）和发送 socket（广播到 <see cref="BroadcastPort"/>）分离；
    /// 2. 同时向 255.255.255.255:port 与已知子网的定向广播地址都发送，提高路由命中率；
    /// 3. 监听 socket 始终开启广播参数；
    /// 4. 广播线程与接收线程均支持通过 IsXxxActive 安全停止，并记录异常信息供上层诊断。
    /// </remarks>
    public class UdpService : IDisposable
    {
        private UdpClient _rxClient;        // 监听 LocalPort（接收设备回包）
        private UdpClient _txClient;        // 出口 socket（广播/单播/回包）
        private Thread _broadcastThread;
        private Thread _receiveThread;

        /// <summary>
        /// Volatile, so a flag cleared by Stop or Dispose is seen by the running loop without a
        /// lock.
        /// </summary>
        private volatile bool _isBroadcastActive;
        private volatile bool _isReceiveActive;

        public int LocalPort { get; }
        public int BroadcastPort { get; }

        /// <summary>
        /// 广播目标地址。默认 255.255.255.255，此时同时发往各网卡子网的定向广播；
        /// 设为其它地址（如指定设备或 127.0.0.1）时只发往该地址。
        /// </summary>
        public IPAddress BroadcastAddress { get; set; } = IPAddress.Broadcast;
        public bool IsBroadcastActive => _isBroadcastActive;
        public bool IsReceiveActive => _isReceiveActive;

        public Action<string, string> LogInfo { get; set; }
        public Action<string, string> LogError { get; set; }

        /// <summary>
        /// _lock serializes the start methods and the rebuild of _rxClient; _txLock guards every
        /// use of _txClient, including its disposal.
        /// </summary>
        private readonly object _lock = new object();
        private readonly object _txLock = new object();

        /// <summary>
        /// Both sockets are created here, so a LocalPort that another socket already holds makes
        /// the constructor throw SocketException.
        /// </summary>
        public UdpService(int localPort, int broadcastPort = 54532)
        {
            LocalPort = localPort;
            BroadcastPort = broadcastPort;
            _rxClient = CreateBoundClient(localPort);
            _txClient = CreateTxClient();
        }

        private static UdpClient CreateBoundClient(int port)
        {
            var c = new UdpClient(port);
            c.EnableBroadcast = true;
            // 开启端口复用
            c.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
            return c;
        }

        private static UdpClient CreateTxClient()
        {
            var c = new UdpClient();
            c.EnableBroadcast = true;
            c.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
            return c;
        }

        /// <summary>
        /// Both log helpers go through the optional delegates with the same category; when a
        /// delegate is unset, its messages are dropped.
        /// </summary>
        private void Info(string msg) => LogInfo?.Invoke("UDP安卓广播", msg);
        private void Error(string msg) => LogError?.Invoke("UDP安卓广播", msg);

        /// <summary>
        /// 收集可用于广播的端点列表：255.255.255.255 + 各网卡子网的定向广播地址。
        /// </summary>
        private List<IPEndPoint> GetBroadcastEndpoints()
        {
            // The configured address is always first, so the list is never empty, even when
            // interface enumeration fails. Only the global broadcast address brings the
            // interfaces' directed broadcasts with it.
            var list = new List<IPEndPoint>
            {
                new IPEndPoint(BroadcastAddress ?? IPAddress.Broadcast, BroadcastPort)
            };
            if (BroadcastAddress != null && !BroadcastAddress.Equals(IPAddress.Broadcast))
                return list;

            try
            {
                foreach (var ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Interfaces that are down or loopback are skipped, as are non-IPv4 addresses
                    // and addresses without a mask.
                    if (ni.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up) continue;
                    if (ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback) continue;

                    foreach (var uni in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (uni.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                        if (uni.IPv4Mask == null) continue;

                        var ipBytes = uni.Address.GetAddressBytes();
                        var maskBytes = uni.IPv4Mask.GetAddressBytes();
                        var directed = new byte[4];
                        for (var i = 0; i < 4; i++) directed[i] = (byte)(ipBytes[i] | ~maskBytes[i]);

                        var directedEp = new IPEndPoint(new IPAddress(directed), BroadcastPort);
                        // Two addresses on the same subnet produce one entry. The list is rebuilt
                        // on every send, so interfaces that come up or go down are picked up on
                        // the next round.
                        if (!list.Any(e => e.Address.Equals(directedEp.Address))) list.Add(directedEp);
                    }
                }
            }
            catch (Exception ex)
            {
                Error($"枚举广播端点失败: {ex.Message}");
            }

            return list;
        }

        /// <summary>
        /// 同一时刻把一份报文同时投递到全局广播与所有子网定向广播。
        /// 返回成功数，out 返回失败数。
        /// </summary>
        private int SendToAllEndpoints(byte[] data, out int failCount)
        {
            var success = 0;
            failCount = 0;
            // Endpoints are gathered before _txLock is taken, so interface enumeration does not
            // hold up other senders.
            var endpoints = GetBroadcastEndpoints();

            lock (_txLock)
            {
                // Once Dispose has nulled the send socket, every endpoint counts as failed and
                // nothing is sent.
                if (_txClient == null) { failCount = endpoints.Count; return 0; }
                foreach (var ep in endpoints)
                {
                    try
                    {
                        _txClient.Send(data, data.Length, ep);
                        success++;
                    }
                    catch (Exception ex)
                    {
                        failCount++;
                        Error($"发送失败 -> {ep}: {ex.Message}");
                    }
                }
            }

            return success;
        }

        /// <summary>启动定时广播线程（可重复调用，已运行则忽略）。</summary>
        public void StartBroadcast(string message, int intervalMs = 1000)
        {
            lock (_lock)
            {
                if (_isBroadcastActive)
                {
                    Info("广播线程已在运行，跳过重复启动");
                    return;
                }

                // The flag is set inside _lock before the thread starts, so a second call that
                // arrives meanwhile sees it and returns.
                _isBroadcastActive = true;
                _broadcastThread = new Thread(() =>
                {
                    try
                    {
                        var data = Encoding.UTF8.GetBytes(message ?? "");
                        Info($"广播线程已启动: msg={message}, interval={intervalMs}ms, port={BroadcastPort}");

                        var round = 0;
                        while (_isBroadcastActive && _broadcastThread == Thread.CurrentThread)
                        {
                            round++;
                            var success = SendToAllEndpoints(data, out var fail);
                            // Logs the first round and every sixth round after it, so with the
                            // default 1000 ms interval a summary appears about every six seconds.
                            if (round == 1 || round % 6 == 0)
                            {
                                Info($"广播第{round}轮: 成功{success}/失败{fail}");
                            }
                            if (success == 0 && fail > 0)
                            {
                                Error($"广播第{round}轮全部失败，请检查网卡/权限");
                            }
                            // Intervals below 200 ms are raised to 200, so intervalMs 50 still
                            // sleeps 200 ms. A cleared flag is noticed only after this sleep ends.
                            Thread.Sleep(Math.Max(200, intervalMs));
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        Info("广播线程因 ObjectDisposed 退出");
                    }
                    catch (ThreadAbortException)
                    {
                        Thread.ResetAbort();
                    }
                    catch (Exception ex)
                    {
                        Error($"广播线程异常退出: {ex.Message}");
                    }
                    finally
                    {
                        // Clearing the flag on every exit path lets StartBroadcast start a fresh
                        // thread after an error; a thread already replaced leaves it alone.
                        lock (_lock)
                        {
                            if (_broadcastThread == null || _broadcastThread == Thread.CurrentThread) _isBroadcastActive = false;
                        }
                        Info("广播线程已结束");
                    }
                })
                {
                    IsBackground = true,
                    Name = "UdpBroadcastThread"
                };
                _broadcastThread.Start();
            }
        }

        /// <summary>启动定向监听（可重复调用，已运行则忽略）。</summary>
        public void StartListening(Action<string> callback)
        {
            lock (_lock)
            {
                if (_isReceiveActive)
                {
                    Info("接收线程已在运行，跳过重复启动");
                    return;
                }

                _isReceiveActive = true;
                _receiveThread = new Thread(() =>
                {
                    try
                    {
                        Info($"接收线程已启动: listen={LocalPort}");

                        while (_isReceiveActive)
                        {
                            try
                            {
                                IPEndPoint remote = null;          // UdpClient.Receive 会自动赋值
                                // Blocks until a datagram arrives. The callback receives the
                                // sender and the text as "[ip:port]: text" and runs on this
                                // thread, so a slow callback delays the next receive.
                                var data = _rxClient.Receive(ref remote);
                                var text = Encoding.UTF8.GetString(data);
                                callback?.Invoke($"[{remote}]: {text}");
                            }
                            catch (SocketException) when (_isReceiveActive)
                            {
                                // While the service is active, a SocketException is treated as
                                // transient: the thread waits 50 ms and receives again. Once the
                                // flag is cleared the filter no longer matches, and the exception
                                // ends the thread through the general handler below.
                                Thread.Sleep(50);
                            }
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        // socket 已 Dispose，正常退出
                    }
                    catch (ThreadAbortException)
                    {
                        Thread.ResetAbort();
                    }
                    catch (Exception ex)
                    {
                        Error($"接收线程异常退出: {ex.Message}");
                    }
                    finally
                    {
                        _isReceiveActive = false;
                        Info("接收线程已结束");
                    }
                })
                {
                    IsBackground = true,
                    Name = "UdpReceiveThread"
                };
                _receiveThread.Start();
            }
        }

        /// <summary>
        /// 一次性广播发送（同时投递到全局广播与所有子网定向广播）。
        /// 用于"开闸提示/心跳触发"这类无需常驻循环的场景。返回投递成功的端点数。
        /// </summary>
        public int SendOnce(string message)
        {
            try
            {
                var data = Encoding.UTF8.GetBytes(message ?? "");
                var success = SendToAllEndpoints(data, out var fail);
                Info($"SendOnce: 成功{success}/失败{fail}, msg={message}");
                return success;
            }
            catch (Exception ex)
            {
                Error($"SendOnce 异常: {ex.Message}");
                return 0;
            }
        }

        /// <summary>
        /// 单播发送（定点打到一台到位灯箱），可选重复发送提升抗丢包能力。返回发送次数。
        /// </summary>
        public int SendUnicast(string message, string deviceIp, int devicePort, int repeat = 1, int intervalMs = 300)
        {
            var sent = 0;
            try
            {
                var data = Encoding.UTF8.GetBytes(message ?? "");
                // A malformed deviceIp makes IPAddress.Parse throw; the outer handler logs it and
                // 0 is returned with nothing sent.
                var ep = new IPEndPoint(IPAddress.Parse(deviceIp), devicePort);
                lock (_txLock)
                {
                    // _txLock is held for all repeats, pauses included, so repeat 3 with 300 ms
                    // keeps broadcasts waiting about 600 ms. A repeat of 0 or less sends nothing.
                    for (var i = 0; i < repeat; i++)
                    {
                        try
                        {
                            _txClient.Send(data, data.Length, ep);
                            sent++;
                        }
                        catch (SocketException ex)
                        {
                            // Only socket errors are treated as one failed attempt with the loop
                            // going on. Any other exception leaves the loop through the outer
                            // handler, and the number sent so far is returned.
                            Error($"单播失败 {deviceIp}:{devicePort}: {ex.Message}");
                        }

                        if (i < repeat - 1 && intervalMs > 0) Thread.Sleep(intervalMs);
                    }
                }
            }
            catch (Exception ex)
            {
                Error($"SendUnicast 异常: {ex.Message}");
            }
            return sent;
        }

        /// <summary>停止广播循环（保留发送 socket 以便后续重新启动）。</summary>
        public void StopBroadcast()
        {
            // The loop exits after its current sleep; Join waits at most 800 ms. The send socket
            // stays open for a later StartBroadcast.
            _isBroadcastActive = false;
            try { _broadcastThread?.Join(800); } catch { /* ignored */ }
            _broadcastThread = null;
        }

        /// <summary>停止接收循环。</summary>
        public void StopReceive()
        {
            _isReceiveActive = false;

            // 1) 先关闭 socket，强制 Receive 抛 SocketException/ObjectDisposedException，
            //    让 catch (SocketException) when (_isReceiveActive) 检查到 _isReceiveActive=false 后退出循环
            try { _rxClient?.Close(); } catch { /* ignored */ }
            // 2) 再等接收线程退出（线程感知到 socket 被关闭/状态被置 false 就会自行结束）
            try { _receiveThread?.Join(800); } catch { /* ignored */ }
            _receiveThread = null;

            // 3) 关停后重建一个全新的监听 socket（原对象已 Close，不可重复使用）
            lock (_lock)
            {
                try { _rxClient?.Dispose(); } catch { /* ignored */ }
                // The rebuild runs under _lock so it cannot overlap a StartListening call.
                try { _rxClient = CreateBoundClient(LocalPort); }
                catch (Exception ex)
                {
                    // 绑定失败（如端口被独占），记录错误并置空
                    Error("重建接收 socket 失败: " + ex.Message);
                    // With _rxClient null, the thread of a later StartListening fails on its first
                    // Receive and logs the error as it exits.
                    _rxClient = null;
                }
            }
        }

        /// <summary>
        /// Stops broadcasting first, then receiving, and leaves a freshly bound receive socket in
        /// place.
        /// </summary>
        public void StopAll()
        {
            StopBroadcast();
            StopReceive();
        }

        public void Dispose()
        {
            StopBroadcast();
            // 直接停接收但不重建，并等待线程退出
            _isReceiveActive = false;
            try { _rxClient?.Close(); } catch { /* ignored */ }
            try { _receiveThread?.Join(500); } catch { /* ignored */ }
            try { _rxClient?.Dispose(); } catch { /* ignored */ }
            // Nulling _txClient under _txLock means SendToAllEndpoints afterwards reports every
            // endpoint as failed instead of using a closed socket.
            lock (_txLock)
            {
                try { _txClient?.Close(); } catch { /* ignored */ }
                try { _txClient?.Dispose(); } catch { /* ignored */ }
                _txClient = null;
            }
            _rxClient = null;
        }
    }
}
