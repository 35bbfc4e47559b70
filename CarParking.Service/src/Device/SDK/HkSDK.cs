/*
 * P/Invoke declarations of the Hikvision (海康) network SDK for HkCamera and HKCameraHelper:
 * exactly the NET_DVR_ functions they call, and the structures and callbacks those calls pass,
 * with the fields the two classes read or set. The library comes with the vendor's Windows
 * package, not with this repository; where it is absent the first call throws
 * DllNotFoundException. User, alarm, serial and play handles are ints, -1 meaning none.
 */
using System;
using System.Runtime.InteropServices;

namespace CarParking.Service.Device.SDK
{
    /// <summary>
    /// Holds only P/Invoke declarations plus one string-returning wrapper around the SDK's error
    /// text.
    /// </summary>
    public static class HkSDK
    {
        /// <summary>
        /// Loaded from the hk folder beside the program.
        /// </summary>
        public const string DllName = "hk/HCNetSDK";

        /// <summary>
        /// 报警来源设备：sDeviceIP 为补 0 的 IP 文本
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_ALARMER
        {
            /// <summary>
            /// The field is a fixed 128-byte buffer. The text fills it from the start with zero
            /// bytes after it, so a reader cuts at the first zero.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] sDeviceIP;
        }

        /// <summary>
        /// 车牌信息：车牌（GB2312，补 0）与颜色
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PLATE_INFO
        {
            /// <summary>
            /// Converting these bytes to text needs the GB2312 code page, which DeviceFactory's
            /// static constructor registers.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] sLicense;
            /// <summary>
            /// The colour is kept as the SDK's raw byte code.
            /// </summary>
            public byte byColor;
        }

        /// <summary>
        /// 识别结果：图片长度、图片缓冲区、车牌信息
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PLATE_RESULT
        {
            /// <summary>
            /// Only the first dwPicLen bytes at pBuffer1 belong to the picture.
            /// </summary>
            public uint dwPicLen;
            public IntPtr pBuffer1;
            public NET_DVR_PLATE_INFO struPlateInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_USER_LOGIN_INFO
        {
            /// <summary>
            /// A ByValArray field must be exactly SizeConst bytes long when marshalled; a shorter
            /// or longer array makes the call throw. So this array must be 129 bytes, and the user
            /// name and password arrays below must be 64 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 129)]
            public byte[] sDeviceAddress;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] sUserName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] sPassword;
            public ushort wPort;
            /// <summary>
            /// A bool field marshals by default as a 4-byte Win32 BOOL, not as one byte.
            /// </summary>
            public bool bUseAsynLogin;
        }

        /// <summary>
        /// 登录返回的设备信息，由 SDK 填写，调用方不读取
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 512)]
        public struct NET_DVR_DEVICEINFO_V40
        {
        }

        /// <summary>
        /// Sequential layout gives a 16-byte struct: 4 bytes for dwSize, 7 single bytes at offsets
        /// 4 to 10, then wTaskNo aligned to offset 12, rounded up to 4-byte alignment.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_SETUPALARM_PARAM
        {
            public uint dwSize;
            public byte byLevel;
            public byte byAlarmInfoType;
            public byte byRetAlarmTypeV40;
            public byte byRetDevInfoVersion;
            public byte byRetVQDAlarmType;
            public byte byFaceAlarmDetection;
            public byte bySupport;
            public ushort wTaskNo;
        }

        /// <summary>
        /// The size is 12 bytes: two uints plus one byte, padded to 4-byte alignment.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SERIALSTART_V40
        {
            public uint dwSize;
            public uint dwSerialType;
            public byte bySerialNum;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PREVIEWINFO
        {
            /// <summary>
            /// hPlayWnd is pointer-sized, so this layout differs between 32-bit and 64-bit
            /// processes.
            /// </summary>
            public int lChannel;
            public uint dwStreamType;
            public uint dwLinkMode;
            public IntPtr hPlayWnd;
            public bool bBlocked;
            public uint dwDisplayBufNum;
            public byte byProtoType;
            public byte byPreviewMode;
        }

        /// <summary>
        /// 手动抓拍参数，调用方只传入清零的结构
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        public struct NET_DVR_MANUALSNAP
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_BARRIERGATE_CFG
        {
            /// <summary>
            /// byRes must be a 14-byte array, making the struct 24 bytes in all.
            /// </summary>
            public uint dwSize;
            public uint dwChannel;
            public byte byLaneNo;
            public byte byBarrierGateCtrl;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
            public byte[] byRes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_XML_CONFIG_INPUT
        {
            /// <summary>
            /// The pointers refer to unmanaged buffers whose byte lengths go in the matching size
            /// fields. The memory must stay valid for the whole call.
            /// </summary>
            public uint dwSize;
            public IntPtr lpRequestUrl;
            public uint dwRequestUrlLen;
            public IntPtr lpInBuffer;
            public uint dwInBufferSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_XML_CONFIG_OUTPUT
        {
            public uint dwSize;
            public IntPtr lpOutBuffer;
            public uint dwOutBufferSize;
            public uint dwReturnedXMLSize;
            public IntPtr lpStatusBuffer;
            public uint dwStatusSize;
        }

        /// <summary>
        /// A delegate handed to the SDK must stay referenced from managed code for as long as the
        /// SDK may call it. Otherwise the garbage collector can free it and the next callback
        /// crashes.
        /// </summary>
        public delegate void MSGCallBack(int lCommand, ref NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser);

        public delegate void EXCEPYIONCALLBACK(uint dwType, int lUserID, int lHandle, IntPtr pUser);

        /// <summary>
        /// The marshaller builds pRecvDataBuffer as a string that ends at the first zero byte, so
        /// it can be shorter than dwBufSize.
        /// </summary>
        public delegate void SERIALDATACALLBACKV40(int lSerialHandle, int lChannel, string pRecvDataBuffer, uint dwBufSize, uint dwUser);

        public delegate void REALDATACALLBACK(int lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr pUser);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern bool NET_DVR_SetLogToFile(int nLogLevel, string strLogDir, bool bAutoDel);

        /// <summary>
        /// After a failed login, NET_DVR_GetLastError and NET_DVR_GetErrorMsg give the reason.
        /// </summary>
        [DllImport(DllName)]
        public static extern int NET_DVR_Login_V40(ref NET_DVR_USER_LOGIN_INFO pLoginInfo, ref NET_DVR_DEVICEINFO_V40 lpDeviceInfo);

        [DllImport(DllName)]
        public static extern bool NET_DVR_Logout(int lUserID);

        [DllImport(DllName)]
        public static extern uint NET_DVR_GetLastError();

        [DllImport(DllName, EntryPoint = "NET_DVR_GetErrorMsg")]
        private static extern IntPtr NET_DVR_GetErrorMsgPtr(ref int pErrorNo);

        /// <summary>
        /// 错误码的文字说明；文本由 SDK 持有，这里只复制不释放
        /// </summary>
        public static string NET_DVR_GetErrorMsg(ref int pErrorNo)
        {
            // A zero pointer from the SDK yields an empty string instead of null.
            return Marshal.PtrToStringAnsi(NET_DVR_GetErrorMsgPtr(ref pErrorNo)) ?? "";
        }

        /// <summary>
        /// The returned alarm handle is what NET_DVR_CloseAlarmChan_V30 takes.
        /// </summary>
        [DllImport(DllName)]
        public static extern int NET_DVR_SetupAlarmChan_V41(int lUserID, ref NET_DVR_SETUPALARM_PARAM lpSetupParam);

        [DllImport(DllName)]
        public static extern bool NET_DVR_CloseAlarmChan_V30(int lAlarmHandle);

        /// <summary>
        /// The registration takes no user id, so one callback serves every logged-in device;
        /// pAlarmer tells them apart.
        /// </summary>
        [DllImport(DllName)]
        public static extern bool NET_DVR_SetDVRMessageCallBack_V30(MSGCallBack fMessageCallBack, IntPtr pUser);

        [DllImport(DllName)]
        public static extern bool NET_DVR_SetExceptionCallBack_V30(uint nMessage, IntPtr hWnd, EXCEPYIONCALLBACK fExceptionCallBack, IntPtr pUser);

        /// <summary>
        /// The pUser value given here comes back as dwUser in each serial callback.
        /// </summary>
        [DllImport(DllName)]
        public static extern int NET_DVR_SerialStart_V40(int lUserID, IntPtr lpInBuffer, uint dwInBufferSize, SERIALDATACALLBACKV40 fSerialDataCallBack_V40, uint pUser);

        [DllImport(DllName)]
        public static extern bool NET_DVR_SerialSend(int lSerialHandle, int lChannel, byte[] pSendBuf, uint dwBufSize);

        [DllImport(DllName)]
        public static extern bool NET_DVR_SerialStop(int lSerialHandle);

        /// <summary>
        /// The returned play handle is what NET_DVR_StopRealPlay and NET_DVR_CapturePicture take.
        /// </summary>
        [DllImport(DllName)]
        public static extern int NET_DVR_RealPlay_V40(int lUserID, ref NET_DVR_PREVIEWINFO lpPreviewInfo, REALDATACALLBACK fRealDataCallBack, IntPtr pUser);

        [DllImport(DllName)]
        public static extern bool NET_DVR_StopRealPlay(int lRealHandle);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern bool NET_DVR_CapturePicture(int lRealHandle, string sPicFileName);

        /// <summary>
        /// The SDK writes the plate and picture into lpOuter.
        /// </summary>
        [DllImport(DllName)]
        public static extern bool NET_DVR_ManualSnap(int lUserID, ref NET_DVR_MANUALSNAP lpInter, ref NET_DVR_PLATE_RESULT lpOuter);

        /// <summary>
        /// The input buffer is a raw pointer whose byte length the caller passes in dwInBufferSize.
        /// </summary>
        [DllImport(DllName)]
        public static extern bool NET_DVR_RemoteControl(int lUserID, uint dwCommand, IntPtr lpInBuffer, int dwInBufferSize);

        [DllImport(DllName)]
        public static extern bool NET_DVR_STDXMLConfig(int lUserID, ref NET_DVR_XML_CONFIG_INPUT lpInputParam, ref NET_DVR_XML_CONFIG_OUTPUT lpOutputParam);
    }
}
