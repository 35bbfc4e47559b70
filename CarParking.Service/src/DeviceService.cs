/*
 * Starts and stops the native device SDKs through one static pair of calls. InitSDK sets up ZsSDK,
 * then starts QySDK and takes an HxSdkLifecycle reference; a DllNotFoundException from either of
 * the last two is ignored. Any other exception makes InitSDK return false. CloseSDK cleans up
 * ZsSDK and QySDK in the same order.
 */
using CarParking.Service.Device.SDK;
using System;
using System.Net.Sockets;

namespace CarParking.Service
{
    /// <summary>
    /// 设备通讯层
    /// </summary>
    public class DeviceService
    {
        public static bool InitSDK()
        {
            try
            {
                // This call has no inner guard, so its failure reaches the outer catch and InitSDK
                // returns false.
                ZsSDK.VzLPRClient_Setup();
                // Initialize QySDK (no-op when kernel missing)
                try { QySDK.Net_Init(); } catch (DllNotFoundException) { }
                // Acquire HXSDK reference (no-op when native missing)
                try { Device.SDK.HxSdkLifecycle.AddRef("DeviceService.InitSDK"); } catch (DllNotFoundException) { }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        public static bool CloseSDK()
        {
            try
            {
                ZsSDK.VzLPRClient_Cleanup();
                // The bare catch swallows any QySDK shutdown error, so only the ZsSDK cleanup
                // decides whether CloseSDK returns true.
                try { QySDK.Net_UNinit(); } catch { }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
