/*
 * P/Invoke declarations of the QY (芊熠) camera network library: exactly the functions QyCamera,
 * QyPlateRecieve, DeviceService, SearchService and the FeeClient's NativeSdkBootstrap call, with
 * the structures and callbacks those calls pass. The library is Windows-only and comes with the
 * vendor's package, not with this repository; where it is absent the first call throws
 * DllNotFoundException. Camera handles are ints, -1 meaning failure.
 */
using System;
using System.Runtime.InteropServices;

namespace CarParking.Service.Device.SDK
{
    public static class QySDK
    {
        /// <summary>
        /// Loaded from the qy folder beside the program.
        /// </summary>
        public const string DllName = "qy/QySDK";

        /// <summary>
        /// 识别结果附带信息：车牌（GB2312，补 0）与车牌颜色
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct T_ImageUserInfo2
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] szLprResult;
            public byte ucPlateColor;
        }

        /// <summary>
        /// 识别结果图片：全景图缓冲区与长度
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct T_PicInfo
        {
            public IntPtr ptPanoramaPicBuff;
            public uint uiPanoramaPicLen;
        }

        /// <summary>
        /// 抓拍帧信息，由 SDK 填写，调用方只传入清零的结构
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 256)]
        public struct T_FrameInfo
        {
        }

        /// <summary>
        /// 道闸控制：ucState 1 开闸，2 关闸
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct T_ControlGate
        {
            public byte ucState;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] ucReserved;
        }

        /// <summary>
        /// RS485 透传：通道、数据长度、数据
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct T_RS485Data
        {
            public byte rs485Id;
            public ushort dataLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] data;
        }

        /// <summary>
        /// 局域网搜索到的一台设备；IP、掩码、网关为网络字节序
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct T_DeviceSearchInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] szSerialNo;
            public uint uiIp;
            public uint uiNetmask;
            public uint uiGateway;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] ucMac;
            public ushort usPort;
        }

        public delegate int FGetImageCB2(int tHandle, uint uiImageId, ref T_ImageUserInfo2 tImageInfo, ref T_PicInfo tPicInfo);

        /// <summary>
        /// 搜索回调：每找到一台设备回调一次，ptDeviceInfo 指向 iInfoLen 字节的 T_DeviceSearchInfo
        /// </summary>
        public delegate void FSearchDeviceCB(IntPtr ptDeviceInfo, int iInfoLen, IntPtr pUser);

        [DllImport(DllName)]
        public static extern int Net_Init();

        [DllImport(DllName)]
        public static extern void Net_UNinit();

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern int Net_AddCamera(string ptIp);

        [DllImport(DllName)]
        public static extern int Net_ConnCamera(int tHandle, ushort usPort, int iTimeout);

        [DllImport(DllName)]
        public static extern int Net_DelCamera(int tHandle);

        [DllImport(DllName)]
        public static extern int Net_DisConnCamera(int tHandle);

        [DllImport(DllName)]
        public static extern int Net_StartVideo(int tHandle, int iStreamType, IntPtr hWnd);

        [DllImport(DllName)]
        public static extern int Net_StopVideo(int tHandle);

        [DllImport(DllName)]
        public static extern int Net_RegOffLineClient(int tHandle);

        [DllImport(DllName)]
        public static extern int Net_RegImageRecv2(FGetImageCB2 fCallback);

        [DllImport(DllName)]
        public static extern int Net_ReadGPIOState(int tHandle, byte ucIndex, ref byte ucValue);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern int Net_SaveJpgFile(int tHandle, string strJpgFile);

        [DllImport(DllName)]
        public static extern int Net_ImageSnap(int tHandle, ref T_FrameInfo ptFrameInfo);

        [DllImport(DllName)]
        public static extern int Net_GateSetup(int tHandle, ref T_ControlGate ptControlGate);

        [DllImport(DllName)]
        public static extern int Net_SendRS485Data(int tHandle, ref T_RS485Data ptData);

        /// <summary>
        /// 广播搜索局域网设备，阻塞 uiWaitMs 毫秒，期间逐台回调
        /// </summary>
        [DllImport(DllName)]
        public static extern int Net_SearchAllCameras(uint uiWaitMs, FSearchDeviceCB fCallback, IntPtr pUser);
    }
}
