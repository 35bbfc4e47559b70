/*
 * Wraps one HX (华夏) plate camera behind iCamera through HxSDK. Connection takes a reference on
 * the process-wide SDK through HxSdkLifecycle (which checks and loads hx/ice_ipcsdk and runs its
 * Init once), opens the camera and registers the plate callback; DisConnection closes it and
 * gives the reference back, so the SDK is shut down with the last camera. Plate results arrive on
 * an SDK thread in OnPlate, which saves the panorama under AppSetting.PicFullPath() and raises
 * onPlateReceive with PicturePath plus the same name. Display packets go out over the camera's
 * RS485 pass-through in SendLed, and barrier commands run under a lock shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using CarParking.Comm;
using CarParking.Comm.Logs;
using CarParking.DAL.Enums;
using CarParking.Service.Helper;

namespace CarParking.Service.Device.SDK
{
    public class HxCamera : iCamera
    {
        private readonly ILogServices _log = new LogServices();

        private string Ip;
        private int Port;

        /// <summary>
        /// True between a successful HxSdkLifecycle.AddRef in Connection and the Release in
        /// DisConnection, so each camera gives back exactly the one reference it took.
        /// </summary>
        private bool _sdkRef;

        /// <summary>
        /// Kept in a field so the delegate handed to native code is not collected while the camera
        /// is open.
        /// </summary>
        private HxSDK.ICE_IPCSDK_OnPlate _onPlate;

        /// <summary>
        /// Static, so barrier commands of all HX cameras run one at a time.
        /// </summary>
        private static readonly object objlock = new object();

        public IntPtr DeviceHandle { get; set; }
        public int PlayHandle { get; set; }
        public string PicturePath { get; set; }
        public iLed Led { get; set; }
        public string CameraKey { get; set; }
        public int WayId { get; set; }

        /// <summary>
        /// 询问 SDK 当前在线状态；未连接时为 false
        /// </summary>
        public bool IsConnection
        {
            get
            {
                if (DeviceHandle == IntPtr.Zero)
                    return false;
                return HxSDK.ICE_IPCSDK_GetStatus(DeviceHandle) == 1;
            }
        }

        public event PlateResultCBEventHander onPlateReceive;
        public event YaoKongEventHander onYaoKongReceive;
        public event SerialEventHander onSerialReceive;

        /// <summary>
        /// The SDK opens a camera by IP alone; port, user and password are kept only for the log.
        /// </summary>
        public HxCamera(string ip, int port, string user, string pass, LedTypeEnum ledType, int wayId, string picturePath)
        {
            Ip = ip;
            Port = port;
            PicturePath = picturePath;
            Led = DeviceFactory.GetLedCard(ledType);
            WayId = wayId;
        }

        public IntPtr Connection()
        {
            try
            {
                if (DeviceHandle != IntPtr.Zero)
                    DisConnection();

                // AddRef checks the hx folder, the companion DLLs and the bitness before loading;
                // a false result means the SDK is unusable here and LastFailure says why.
                if (!HxSdkLifecycle.AddRef("HxCamera " + Ip))
                {
                    _log.LogError(Ip + "华夏SDK不可用", HxSdkLifecycle.LastFailure ?? HxSdkLifecycle.DescribeAbsence());
                    return IntPtr.Zero;
                }
                _sdkRef = true;

                DeviceHandle = HxSDK.ICE_IPCSDK_OpenDevice(Ip);
                if (DeviceHandle == IntPtr.Zero)
                {
                    _log.LogError(Ip + "连接华夏相机失败", $"port={Port}");
                    ReleaseSdk();
                    return IntPtr.Zero;
                }

                _onPlate = new HxSDK.ICE_IPCSDK_OnPlate(OnPlate);
                HxSDK.ICE_IPCSDK_SetPlateCallback(DeviceHandle, _onPlate, IntPtr.Zero);
                return DeviceHandle;
            }
            catch (Exception ex)
            {
                _log.LogError(Ip + "连接华夏相机错误", ex);
                DeviceHandle = IntPtr.Zero;
                ReleaseSdk();
                return IntPtr.Zero;
            }
        }

        private void ReleaseSdk()
        {
            if (_sdkRef)
            {
                _sdkRef = false;
                HxSdkLifecycle.Release("HxCamera " + Ip);
            }
        }

        /// <summary>
        /// Reads a zero-terminated GB2312 string the SDK owns; IntPtr.Zero gives "".
        /// </summary>
        private static string ReadGb2312(IntPtr p)
        {
            if (p == IntPtr.Zero)
                return "";
            int len = 0;
            while (len < 256 && Marshal.ReadByte(p, len) != 0)
                len++;
            byte[] bytes = new byte[len];
            Marshal.Copy(p, bytes, 0, len);
            return Encoding.GetEncoding("GB2312").GetString(bytes);
        }

        /// <summary>
        /// 颜色文本转颜色值：蓝 1、黄 2、白 3、黑 4、绿 5，其它 0
        /// </summary>
        private static int GetPlateColorValue(string color)
        {
            if (string.IsNullOrEmpty(color)) return 0;
            if (color.Contains("蓝")) return 1;
            if (color.Contains("黄")) return 2;
            if (color.Contains("白")) return 3;
            if (color.Contains("黑")) return 4;
            if (color.Contains("绿")) return 5;
            return 0;
        }

        /// <summary>
        /// 车牌识别回调。Exceptions are logged and never reach the native caller.
        /// </summary>
        private void OnPlate(IntPtr pvParam, IntPtr pcIP, IntPtr pcNumber, IntPtr pcColor, IntPtr pcPicData, uint u32PicLen)
        {
            try
            {
                string plate = ReadGb2312(pcNumber).Trim();
                if (string.IsNullOrEmpty(plate) || CarParking.Comm.Helper.PlateNoHelper.IsNoPlate(plate))
                    plate = "无牌车";
                int color = GetPlateColorValue(ReadGb2312(pcColor));

                string picName = RecordHelper.GetImageName(WayId, ".jpg");
                if (pcPicData != IntPtr.Zero && u32PicLen > 0)
                {
                    byte[] data = new byte[u32PicLen];
                    Marshal.Copy(pcPicData, data, 0, (int)u32PicLen);
                    File.WriteAllBytes(AppSetting.PicFullPath() + picName, data);
                }
                string ip = pcIP == IntPtr.Zero ? "" : Marshal.PtrToStringAnsi(pcIP);
                onPlateReceive?.Invoke(string.IsNullOrWhiteSpace(ip) ? Ip : ip, plate, PicturePath + picName, color, 0, false, WayId);
            }
            catch (Exception ex)
            {
                _log.LogError("华夏相机识别错误", ex);
            }
        }

        public int StartPlay(IntPtr pictureBox)
        {
            try
            {
                if (DeviceHandle == IntPtr.Zero || pictureBox == IntPtr.Zero)
                    return -1;
                if (HxSDK.ICE_IPCSDK_StartStream(DeviceHandle, 1, pictureBox) != 1)
                    return -1;
                // The window handle doubles as the play handle, so success is never 0.
                PlayHandle = (int)pictureBox;
                if (PlayHandle == 0)
                    PlayHandle = 1;
                return PlayHandle;
            }
            catch (Exception ex)
            {
                _log.LogError("华夏相机播放视频错误", ex);
                return -1;
            }
        }

        public int StopPlay()
        {
            if (DeviceHandle != IntPtr.Zero && PlayHandle != 0)
                HxSDK.ICE_IPCSDK_StopStream(DeviceHandle);
            PlayHandle = 0;
            return 0;
        }

        /// <summary>
        /// True when the input reads 1; a failed read gives false.
        /// </summary>
        public bool GetIoStatus(int io)
        {
            uint state = 0;
            if (HxSDK.ICE_IPCSDK_GetIOState(DeviceHandle, (uint)io, ref state) != 1)
                return false;
            return state == 1;
        }

        /// <summary>
        /// 抓拍：图片存到 AppSetting.PicFullPath()，返回 PicturePath + 文件名；失败返回空串
        /// </summary>
        public string Snap()
        {
            try
            {
                byte[] buffer = new byte[2 * 1024 * 1024];
                uint len = 0;
                if (HxSDK.ICE_IPCSDK_Capture(DeviceHandle, buffer, (uint)buffer.Length, ref len) != 1 || len == 0 || len > buffer.Length)
                    return "";
                string picName = RecordHelper.GetImageName(WayId, ".jpg");
                using (var fs = new FileStream(AppSetting.PicFullPath() + picName, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(buffer, 0, (int)len);
                }
                return PicturePath + picName;
            }
            catch (Exception ex)
            {
                _log.LogError("华夏相机抓拍图像错误", ex);
            }
            return "";
        }

        /// <summary>
        /// 强制触发识别，结果经 OnPlate 回来；0 表示成功
        /// </summary>
        public int Trigger()
        {
            try
            {
                return HxSDK.ICE_IPCSDK_Trigger(DeviceHandle) == 1 ? 0 : -1;
            }
            catch (Exception ex)
            {
                _log.LogError("华夏相机手动触发错误", ex);
                return -1;
            }
        }

        /// <summary>
        /// 开关闸 (0-开闸 1-关闸)：0 表示成功，-1 设备拒绝，1 发生异常
        /// </summary>
        public int Io(int ioPort)
        {
            try
            {
                lock (objlock)
                {
                    string type = ioPort == 0 ? "开闸" : "关闸";
                    int ret = ioPort == 0 ? HxSDK.ICE_IPCSDK_OpenGate(DeviceHandle) : HxSDK.ICE_IPCSDK_CloseGate(DeviceHandle);
                    _log.LogInfo(type, ret == 1 ? "返回成功" : "返回失败");
                    return ret == 1 ? 0 : -1;
                }
            }
            catch (Exception ex)
            {
                _log.LogError("开关闸发生错误， ", ex.Message);
                return 1;
            }
        }

        public void Lock(bool isLock)
        {
        }

        public bool InitLed()
        {
            try
            {
                var array = Led.Init();
                return SendLed(array);
            }
            catch (Exception ex)
            {
                _log.LogError("推送主板信息错误", ex);
            }
            return false;
        }

        /// <summary>
        /// 逐包经 RS485 透传下发，每包之间间隔 100 ms；空列表返回 false
        /// </summary>
        public bool SendLed(List<LedData> array)
        {
            try
            {
                if (array == null || array.Count == 0)
                    return false;
                bool ok = true;
                int seq = 0;
                foreach (var item in array)
                {
                    seq++;
                    if (item == null || item.pos <= 0 || item.text == null)
                        continue;
                    _log.LogInfo($"[Hx][{Ip}][485] 下发#{seq}", $"{LedPacketLog.SummarizeCmd(item.text, item.pos)} HEX={LedPacketLog.ToHex(item.text, item.pos)}");
                    byte[] data = new byte[item.pos];
                    Buffer.BlockCopy(item.text, 0, data, 0, item.pos);
                    ok &= HxSDK.ICE_IPCSDK_TransSerialPort(DeviceHandle, data, (uint)data.Length) == 1;
                    System.Threading.Thread.Sleep(100);
                }
                return ok;
            }
            catch (Exception ex)
            {
                _log.LogError("[Hx][" + Ip + "][485] 推送主板信息错误", ex);
            }
            return false;
        }

        /// <summary>
        /// Stops video, closes the camera and gives back the SDK reference; a second call does
        /// nothing. Returns false only when an exception is thrown.
        /// </summary>
        public bool DisConnection()
        {
            bool flag = true;
            try
            {
                if (DeviceHandle != IntPtr.Zero)
                {
                    StopPlay();
                    HxSDK.ICE_IPCSDK_Close(DeviceHandle);
                    DeviceHandle = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                _log.LogError(Ip + "断开华夏相机错误", ex);
                flag = false;
            }
            finally
            {
                ReleaseSdk();
            }
            return flag;
        }
    }
}
