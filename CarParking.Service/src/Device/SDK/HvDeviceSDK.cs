/*
 * P/Invoke declarations of the XLT (信路通) HvDevice library (xlt/HvDevice.dll on Windows,
 * xlt/HvDevice.so elsewhere) for HvDevice, XinLuTongCamera and XltDeviceSearcher: exactly the
 * HVAPI_ functions they call, the HRESULT codes they compare with, the image descriptor and device
 * record they read, and the two callbacks they register. The library is not in this repository;
 * where it is absent the first call throws DllNotFoundException, which the callers catch.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CarParking.Service.Device.SDK
{
    /// <summary>
    /// HVAPI 返回码
    /// </summary>
    public enum HRESULT : int
    {
        /// <summary>
        /// S_OK and S_FALSE are both non-negative, so comparing only against S_OK treats S_FALSE as
        /// a failure. The enum can also hold codes not named here.
        /// </summary>
        S_OK = 0,
        S_FALSE = 1,
        /// <summary>
        /// unchecked is required because 0x80004005 exceeds int.MaxValue; as an int it is negative.
        /// </summary>
        E_FAIL = unchecked((int)0x80004005),
    }

    /// <summary>
    /// 结果图片描述：类型、宽、高、数据指针、数据长度、时间戳、是否有数据（fHasData 为 1 时有效）
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CImageInfo
    {
        /// <summary>
        /// The pointer member makes this layout differ between 32-bit and 64-bit processes.
        /// </summary>
        public uint wImgType;
        public uint wWidth;
        public uint wHeight;
        public IntPtr pbData;
        public uint dwDataLen;
        public ulong dw64TimeMS;
        public int fHasData;
    }

    /// <summary>
    /// 局域网搜索到的一台设备
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct CDevBasicInfo
    {
        /// <summary>
        /// ByValTStr counts the terminating zero in SizeConst, so szIP holds at most 15 characters,
        /// enough for a dotted IPv4 address.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string szIP;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szSN;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szDevType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string szGateway;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string szMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string szMac;
    }

    /// <summary>
    /// 识别结果回调：结果标志、类型、车辆 Id、车牌、附加信息（XML）、时间戳与 7 张图片
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate int HVAPI_CALLBACK_RESULT(IntPtr pUserData, uint dwResultFlag, uint dwResultType, uint dwCarID,
        string pcPlateNo, string pcAppendInfo, ulong dw64TimeMS,
        CImageInfo pPlate, CImageInfo pPlateBin, CImageInfo pBestSnapshot, CImageInfo pLastSnapshot,
        CImageInfo pBeginCapture, CImageInfo pBestCapture, CImageInfo pLastCapture);

    /// <summary>
    /// 车辆滞留状态回调
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int HVAPI_CALLBACK_CAR_RETENTION_EVENT_STATUS(IntPtr pUserData, uint dwStatus);

    /// <summary>
    /// Holds only P/Invoke declarations; every device call takes the handle returned by
    /// HVAPI_OpenEx until HVAPI_CloseEx.
    /// </summary>
    public static class HvDeviceSDK
    {
        /// <summary>
        /// Loaded from the xlt folder beside the program.
        /// </summary>
        public const string DllName = "xlt/HvDevice";

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern IntPtr HVAPI_OpenEx(string szIp, string szApiVer);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_CloseEx(IntPtr hHandle);

        /// <summary>
        /// The connection status is written into pdwConnStatus.
        /// </summary>
        [DllImport(DllName)]
        public static extern HRESULT HVAPI_GetConnStatusEx(IntPtr hHandle, uint nStreamType, out uint pdwConnStatus);

        /// <summary>
        /// pFunc is a raw function pointer. A delegate converted to it, such as
        /// HVAPI_CALLBACK_RESULT, must stay referenced while the callback is registered.
        /// </summary>
        [DllImport(DllName)]
        public static extern HRESULT HVAPI_SetCallBackEx(IntPtr hHandle, IntPtr pFunc, IntPtr pUserData, int iVideoID, int iCallBackType, IntPtr szConnCmd);

        /// <summary>
        /// Takes a raw function pointer like HVAPI_SetCallBackEx, with the same rule about keeping
        /// its delegate alive.
        /// </summary>
        [DllImport(DllName)]
        public static extern HRESULT HVAPI_StartRecvResult(IntPtr hHandle, IntPtr pFunc, IntPtr pUserData, int iVideoID, int iStartIndex, int iEndIndex, int iFlag, uint dwRecvFlag);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_StopRecvResult(IntPtr hHandle);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_TriggerSignal(IntPtr hHandle, int nSignal);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_TriggerDropSignal(IntPtr hHandle);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_SoftTriggerCapture(IntPtr hHandle);

        /// <summary>
        /// The caller owns pJpegBuffer and gives its capacity in nBufferSize; the length, timestamp
        /// and frame details come back through the ref parameters.
        /// </summary>
        [DllImport(DllName)]
        public static extern HRESULT HVAPI_GetCaptureImageEx(IntPtr hHandle, int nChannel, byte[] pJpegBuffer, int nBufferSize,
            ref int pJpegLength, ref ulong pTimeMs, ref int pStreamLength, ref int pFrameType);

        /// <summary>
        /// Date and time are passed as separate calendar fields, down to milliseconds.
        /// </summary>
        [DllImport(DllName)]
        public static extern HRESULT HVAPI_SetTime(IntPtr hHandle, int nYear, int nMonth, int nDay, int nHour, int nMinute, int nSecond, int nMilliSecond);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_SetOSDEnable(IntPtr hHandle, int nLine, bool fEnable);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_SetOSDPos(IntPtr hHandle, int nLine, int nX, int nY);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern HRESULT HVAPI_SetOSDText(IntPtr hHandle, int nLine, string szText);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_GetLCDStatus(IntPtr hHandle, ref int pnStatus);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_GetLCDDormancy(IntPtr hHandle, ref int pnValue);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_SetLCDDormancy(IntPtr hHandle, int nValue);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_GetLCDBrightness(IntPtr hHandle, ref int pnValue);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_SetLCDBrightness(IntPtr hHandle, int nValue);

        /// <summary>
        /// The request goes as bytes of nSendLen. The reply is written into pRecvBuf, with
        /// pnRecvLen passed by ref.
        /// </summary>
        [DllImport(DllName)]
        public static extern HRESULT HVAPI_ExecJsonCmd(IntPtr hHandle, byte[] pSendBuf, int nSendLen, byte[] pRecvBuf, ref int pnRecvLen);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_EnableFleeMode(IntPtr hHandle, bool fEnable);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_GetIOCurrentValue(IntPtr hHandle, int nIndex, ref int pnValue);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_ConfigSerial(IntPtr hHandle, int nChannel, int nBaudRate, int nParity, int nStopBits, int nDataBits);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_OpenSerial(IntPtr hHandle, int nChannel);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_CloseSerial(IntPtr hHandle, int nChannel);

        /// <summary>
        /// Sends the first nLength bytes of pData on the given serial channel.
        /// </summary>
        [DllImport(DllName)]
        public static extern HRESULT HVAPI_SendSerialData(IntPtr hHandle, int nChannel, byte[] pData, int nLength);

        /// <summary>
        /// The XML and the output both travel as byte buffers; iPlateInfoBufLen is the output
        /// buffer's capacity.
        /// </summary>
        [DllImport(DllName)]
        public static extern HRESULT HVAPIUTILS_ParsePlateXmlStringEx(byte[] pszXmlPlateInfo, byte[] pszPlateInfoBuf, int iPlateInfoBufLen);

        /// <summary>
        /// The image source is a raw pointer, such as pbData of a CImageInfo, with its width and
        /// height. The result is written into pbBitmapData, with pnBitmapDataLen passed by ref.
        /// </summary>
        [DllImport(DllName)]
        public static extern HRESULT HVAPIUTILS_SmallImageToBitmapEx(IntPtr pbSmallImageData, int nSmallImageWidth, int nSmallImageHeight,
            byte[] pbBitmapData, ref int pnBitmapDataLen);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern HRESULT HVAPI_LoadMonitor(int nType, string szParam);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_UnLoadMonitor();

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern HRESULT HVAPI_OpenServer(int nPort, int nType, string szParam);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_CloseServer(int nType);

        /// <summary>
        /// The size obtained here is meant as nBufLen for HVAPI_GetDeviceList. The StringBuilder
        /// passed there must have at least that capacity, because the marshaller exposes only its
        /// capacity as the buffer.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern HRESULT HVAPI_GetDeviceListSize(ref int pnLen, string szParam);

        /// <summary>
        /// 设备列表文本写入 szDevList（每行 "IP,Port,SN,Gate,NetMask,MacAddress"），返回设备数
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern int HVAPI_GetDeviceList(StringBuilder szDevList, int nBufLen, string szParam);

        [DllImport(DllName)]
        public static extern HRESULT HVAPI_SearchDeviceCount(ref uint pdwCount);

        /// <summary>
        /// Each CDevBasicInfo takes 196 bytes: 16+64+64+16+16+20 ANSI characters. That is the
        /// stride for stepping through the records at pDevInfos.
        /// </summary>
        [DllImport(DllName)]
        public static extern HRESULT HVAPI_SearchDeviceEx(IntPtr pDevInfos, ref int pnCount);

        /// <summary>
        /// The MAC, IP, mask and gateway come back as raw integers through the ref parameters.
        /// </summary>
        [DllImport(DllName)]
        public static extern HRESULT HVAPI_GetDeviceAddr(uint dwIndex, ref ulong dw64MacAddr, ref uint dwIP, ref uint dwMask, ref uint dwGateway);
    }
}
