/*
 * P/Invoke declarations of the overseas build of the ZS (臻识) VzLPRClient library, for ZsHwCamera,
 * which imports them with "using static". They repeat the ZsSDK camera functions, since a static
 * import only sees members declared in this class. The overseas library is a separate file of
 * the vendor's package and is not in this repository; where it is absent the first call throws
 * DllNotFoundException.
 */
using System;
using System.Runtime.InteropServices;

namespace CarParking.Service.Device.SDK
{
    /// <summary>
    /// Every import below names the same DllName and the StdCall convention, so moving or renaming
    /// the overseas library means changing only that one constant.
    /// </summary>
    public static class ZsHwSDK
    {
        /// <summary>
        /// Loaded from the zs_hw folder beside the program.
        /// </summary>
        public const string DllName = "zs_hw/VzLPRSDK";

        /// <summary>
        /// 识别结果类型（只列出调用方区分的几种）
        /// </summary>
        public enum VZ_LPRC_RESULT_TYPE
        {
            /// <summary>
            /// These numbers have to match the values the native library passes as eResultType; a
            /// value not listed here still arrives, just without a name.
            /// </summary>
            VZ_LPRC_RESULT_REALTIME = 0,
            VZ_LPRC_RESULT_IO_TRIGGER = 3,
            VZ_LPRC_RESULT_TIME_OUT = 6,
        }

        /// <summary>
        /// The field order and the 16-byte license array fix the marshalled layout, so reordering
        /// or resizing them changes how native memory is read into this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TH_PlateResult
        {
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
            public string plate;
            public string img_path;
        }

        /// <summary>
        /// The native side keeps only a function pointer, so the delegate instance given to
        /// SetPlateInfoCallBack must stay referenced for as long as it is registered, or it can be
        /// collected.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int VZLPRC_PLATE_INFO_CALLBACK(int handle, IntPtr pUserData, IntPtr pResult, uint uNumPlates,
            VZ_LPRC_RESULT_TYPE eResultType, IntPtr pImgFull, IntPtr pImgPlateClip);

        /// <summary>
        /// The received bytes arrive as a raw pointer plus an int count; turning them into text is
        /// left to the handler.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int VZDEV_SERIAL_RECV_DATA_CALLBACK(int nSerialHandle, IntPtr pRecvData, int uRecvSize, IntPtr pUserData);

        /// <summary>
        /// CharSet.Ansi marshals IP, user name and password as ANSI strings; the returned int is
        /// the handle the other calls take.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int VzLPRClient_Open(string pStrIP, ushort wPort, string pStrUserName, string pStrPassword);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_Close(int handle);

        /// <summary>
        /// pStatus is passed by ref, so the library writes the connection state into the caller's
        /// byte, separate from the int result code.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_IsConnected(int handle, ref byte pStatus);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_SetPlateInfoCallBack(int handle, VZLPRC_PLATE_INFO_CALLBACK func, IntPtr pUserData, int bEnableImage);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_StartRealPlay(int handle, IntPtr hWnd);

        /// <summary>
        /// This takes hRealHandle, a different parameter from the connection handle the other calls
        /// take.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_StopRealPlay(int hRealHandle);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_ForceTrigger(int handle);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_SetIOOutputAuto(int handle, int uChnId, int nDuration);

        /// <summary>
        /// value is a raw pointer rather than a ref, so the caller supplies the memory the GPIO
        /// reading is written to.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_GetGPIOValue(int handle, int gpioIn, IntPtr value);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int VzLPRClient_SaveSnapImageToJpeg(int handle, string pFullPathName);

        /// <summary>
        /// Unlike SaveSnapImageToJpeg, which works from a connection handle, this saves from an
        /// image pointer.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int VzLPRClient_ImageSaveToJpeg(IntPtr pImgInfo, string pFullPathName, int nQuality);

        /// <summary>
        /// The returned int is the serial handle that SerialSend and SerialStop take, and the
        /// callback delegate must stay referenced until SerialStop.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_SerialStart(int handle, int nSerialPort, VZDEV_SERIAL_RECV_DATA_CALLBACK func, IntPtr pUserData);

        /// <summary>
        /// pData is a raw pointer, so the caller must hold the bytes in unmanaged or pinned memory
        /// for the duration of the call.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_SerialSend(int nSerialHandle, IntPtr pData, int uSizeData);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int VzLPRClient_SerialStop(int nSerialHandle);
    }
}
