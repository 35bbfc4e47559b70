/*
 * P/Invoke declarations of the HX (华夏) ICE IPC library, hx/ice_ipcsdk, which HxSdkLifecycle
 * finds, mirrors and preloads: the global Init/Fini and raw device search it calls, and the
 * per-camera functions HxCamera calls (open, plate callback, trigger, gate, RS485, capture, video,
 * IO, close). The library is a Win64 DLL from the vendor's package and is not in this repository;
 * HxSdkLifecycle reports its absence before anything here is called.
 */
using System;
using System.Runtime.InteropServices;

namespace CarParking.Service.Device.SDK
{
    public static class HxSDK
    {
        public const string DllName = HxSdkLifecycle.DllImportRelative;

        /// <summary>
        /// 识别结果回调：用户参数、相机 IP、车牌（GB2312，0 结尾）、车牌颜色（GB2312 文本）、全景图与长度
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ICE_IPCSDK_OnPlate(IntPtr pvParam, IntPtr pcIP, IntPtr pcNumber, IntPtr pcColor, IntPtr pcPicData, uint u32PicLen);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ICE_IPCSDK_Init();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ICE_IPCSDK_Fini();

        /// <summary>
        /// 搜索局域网设备，结果以 ANSI 文本写入 pcDevInfo（调用方清零并保证足够长）
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ICE_IPCSDK_SearchDevPtr(IntPtr pcDevInfo);

        /// <summary>
        /// 连接相机，返回句柄，IntPtr.Zero 表示失败
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern IntPtr ICE_IPCSDK_OpenDevice(string pcIP);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ICE_IPCSDK_Close(IntPtr hSDK);

        /// <summary>
        /// 在线状态，1 表示在线
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ICE_IPCSDK_GetStatus(IntPtr hSDK);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ICE_IPCSDK_SetPlateCallback(IntPtr hSDK, ICE_IPCSDK_OnPlate pfOnPlate, IntPtr pvParam);

        /// <summary>
        /// 以下函数返回 1 表示成功
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ICE_IPCSDK_Trigger(IntPtr hSDK);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ICE_IPCSDK_OpenGate(IntPtr hSDK);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ICE_IPCSDK_CloseGate(IntPtr hSDK);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ICE_IPCSDK_TransSerialPort(IntPtr hSDK, byte[] pcData, uint u32Len);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ICE_IPCSDK_Capture(IntPtr hSDK, byte[] pcPicData, uint u32PicSize, ref uint pu32PicLen);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ICE_IPCSDK_StartStream(IntPtr hSDK, int u8MainStream, IntPtr hWnd);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ICE_IPCSDK_StopStream(IntPtr hSDK);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ICE_IPCSDK_GetIOState(IntPtr hSDK, uint u32Index, ref uint pu32State);
    }
}
