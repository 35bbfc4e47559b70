/*
 * Runs the process-wide setup and teardown of the ZsSDK and QySDK native libraries exactly once,
 * guarded by a lock and a state of 0 (not started), 1 (initialised) or 2 (shut down). On systems
 * other than Windows both native calls are skipped, but the state still advances. A missing or
 * wrong-architecture library is tolerated so the rest of startup continues. Shutdown acts only
 * from state 1, and Initialize does nothing once the state is 2, so initialisation and teardown
 * each happen at most once per process.
 */
using System.Threading;
using CarParking.Service.Device.SDK;

namespace CarParking.FeeClient.Device;

/// <summary>
/// 应用级 SDK 初始化。
/// </summary>
public static class NativeSdkBootstrap
{
    private static int _state;
    private static readonly object Gate = new();

    public static void Initialize()
    {
        // A lock-free check covers the common case; the state is checked again under the lock.
        if (Volatile.Read(ref _state) != 0) return;
        lock (Gate)
        {
            if (_state != 0) return;
            try
            {
                if (!OperatingSystem.IsWindows())
                {
                    _state = 1;
                    return;
                }
                try { ZsSDK.VzLPRClient_Setup(); }
                catch (DllNotFoundException) { }
                catch (BadImageFormatException) { }
                try { QySDK.Net_Init(); }
                catch (DllNotFoundException) { }
                catch (BadImageFormatException) { }
                _state = 1;
            }
            catch
            {
                _state = 0; // 允许下次重试
                throw;
            }
        }
    }

    public static void Shutdown()
    {
        lock (Gate)
        {
            if (_state != 1) return;
            _state = 2;  // 放在清理前面避免重入
            try
            {
                if (!OperatingSystem.IsWindows()) return;
                try { ZsSDK.VzLPRClient_Cleanup(); }
                catch { }
                try { QySDK.Net_UNinit(); }
                catch { }
            }
            catch { }
        }
    }
}
