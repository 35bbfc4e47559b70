/*
 * P/Invoke declarations of the ZS (臻识) VzLPRClient library: exactly the functions ZsCamera,
 * DeviceService, SearchService and the FeeClient's NativeSdkBootstrap call, with the types those
 * calls pass. The library ships with the camera vendor's Windows package and is not part of this
 * repository; where it is absent the first call throws DllNotFoundException, which every caller
 * catches or reports. Handles are plain ints, 0 meaning failure for Open and SerialStart.
 */
using System;
using System.Runtime.InteropServices;

namespace CarParking.Service.Device.SDK
{
    /// <summary>
    /// Every extern here is bound to DllName with the StdCall convention. Judging by their
    /// parameter names, the calls use three kinds of int handle: the handle from VzLPRClient_Open,
    /// the play handle that StopRealPlay takes, and the serial handle that SerialSend and
    /// SerialStop take.
    /// </summary>
    public static class ZsSDK
    {
        /// <summary>
        /// Loaded from the zs folder beside the program.
        /// </summary>
        public const string DllName = "zs/VzLPRSDK";

        /// <summary>
        /// 识别结果类型（只列出调用方区分的两种：实时结果、IO 触发结果）
        /// </summary>
        public enum VZ_LPRC_RESULT_TYPE
        {
            /// <summary>
            /// These values must match the native enum's numbering. A result type the library sends
            /// that is not listed here still arrives as a plain undefined enum value, not as an
            /// error.
            /// </summary>
            VZ_LPRC_RESULT_REALTIME = 0,
            VZ_LPRC_RESULT_IO_TRIGGER = 3,
        }

        /// <summary>
        /// 车牌识别结果（相机回调的 pResult 指向此结构）
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TH_PlateResult
        {
            /// <summary>
            /// With sequential layout the plate bytes sit inline and take exactly 16 bytes. So
            /// nColor starts at byte offset 16 and nType at offset 20, and this field order must
            /// match the native structure.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] license;
            public int nColor;
            public int nType;
        }

        /// <summary>
        /// 车牌与图片路径（托管侧组装，不经过 SDK）
        /// </summary>
        public struct VZ_LPR_MSG_PLATE_INFO
        {
            /// <summary>
            /// This struct carries no layout attribute and is never marshaled, so its strings stay
            /// ordinary managed references.
            /// </summary>
            public string plate;
            public string img_path;
        }

        /// <summary>
        /// A delegate handed to native code as a function pointer must stay referenced by managed
        /// code for as long as the library may call it. Otherwise the garbage collector can reclaim
        /// it, and a later callback lands on freed memory.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int VZLPRC_PLATE_INFO_CALLBACK(int handle, IntPtr pUserData, IntPtr pResult, uint uNumPlates,
            VZ_LPRC_RESULT_TYPE eResultType, IntPtr pImgFull, IntPtr pImgPlateClip);

        /// <summary>
        /// The same lifetime rule applies. A handler of this type stays referenced from SerialStart
        /// until SerialStop.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int VZDEV_SERIAL_RECV_DATA_CALLBACK(int nSerialHandle, IntPtr pRecvData, int uRecvSize, IntPtr pUserData);

        /// <summary>
        /// 局域网搜索回调：设备名、IP、端口、序列号高低位、掩码、网关
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void VZLPRC_FIND_DEVICE_CALLBACK(string pStrDevName, string pStrIPAddr, ushort usPort1, ushort usPort2,
            uint SL, uint SH, string netmask, string gateway, IntPtr pUserData);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_Setup();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern void VzLPRClient_Cleanup();

        /// <summary>
        /// With CharSet.Ansi the IP address, user name and password are marshaled as
        /// null-terminated strings in the system code page. The port is an ushort, so it ranges
        /// from 0 to 65535.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int VzLPRClient_Open(string pStrIP, ushort wPort, string pStrUserName, string pStrPassword);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_Close(int handle);

        /// <summary>
        /// The status is a single byte passed by reference, so the caller must declare a byte
        /// variable, not an int or a bool.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_IsConnected(int handle, ref byte pStatus);

        /// <summary>
        /// bEnableImage is an int used as a flag. The callback passed here is subject to the same
        /// keep-alive rule as its delegate type.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_SetPlateInfoCallBack(int handle, VZLPRC_PLATE_INFO_CALLBACK func, IntPtr pUserData, int bEnableImage);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_StartRealPlay(int handle, IntPtr hWnd);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_StopRealPlay(int hRealHandle);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_ForceTrigger(int handle);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_SetIOOutputAuto(int handle, int uChnId, int nDuration);

        /// <summary>
        /// value is a raw pointer rather than a ref int, so the caller allocates the memory it
        /// points at and reads it back after the call.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_GetGPIOValue(int handle, int gpioIn, IntPtr value);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int VzLPRClient_SaveSnapImageToJpeg(int handle, string pFullPathName);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int VzLPRClient_ImageSaveToJpeg(IntPtr pImgInfo, string pFullPathName, int nQuality);

        /// <summary>
        /// The callback passed here must stay referenced until VzLPRClient_SerialStop is called
        /// with the handle this returns.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_SerialStart(int handle, int nSerialPort, VZDEV_SERIAL_RECV_DATA_CALLBACK func, IntPtr pUserData);

        /// <summary>
        /// pData is a raw pointer and uSizeData is its byte count, so the caller copies the managed
        /// bytes into unmanaged memory before calling.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_SerialSend(int nSerialHandle, IntPtr pData, int uSizeData);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_SerialStop(int nSerialHandle);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_StartFindDevice(VZLPRC_FIND_DEVICE_CALLBACK func, IntPtr pUserData);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern void VzLPRClient_StopFindDevice();
    }
}
