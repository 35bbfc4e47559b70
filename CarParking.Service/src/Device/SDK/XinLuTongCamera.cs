/*
 * Wraps one licence-plate camera behind the iCamera interface, working through HvDevice, HvPlayer
 * and HvDeviceSDK calls on the device handle. Connection must run first. It opens the device,
 * starts result delivery, subscribes CameraResult so readings become onPlateReceive events, and
 * opens serial channel 0 for the LED card. Video, snapshots, soft triggers, barrier control and
 * LED text all use the device or player created there. DisConnection takes them down in the
 * reverse order: video first, then the serial channels, then the device.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Threading;
using CarParking.Comm.Logs;
using CarParking.DAL.Enums;
using CarParking.Service.Helper;
using CarParking.Comm;
using System.IO;

namespace CarParking.Service.Device.SDK
{
    /// <summary>
    /// Each instance serves one lane. WayId goes out with every plate event and is used to name
    /// snapshot files.
    /// </summary>
    public class XinLuTongCamera : iCamera
    {
        private string Ip;
        private ushort Port;
        private string User;
        private string Pass;

        private int serial_handle_;
        private int serial_parkinglot_;
        private int serial_payCode_;

        // SDK 封装对象
        private HvDevice _device;
        private HvPlayer _play;

        public event PlateResultCBEventHander onPlateReceive;
        public event YaoKongEventHander onYaoKongReceive;
        public event SerialEventHander onSerialReceive;

        public IntPtr DeviceHandle { get; set; }
        public int PlayHandle { get; set; }
        public string CameraKey { get; set; }
        public string PicturePath { get; set; }
        public iLed Led { get; set; }
        public int WayId { get; set; }
        public int ParkId { get; set; }

        // 连通状态：设备句柄有效且 SDK GetConnectStatus 为 true
        public bool IsConnection
        {
            get
            {
                if (_device == null || _device._handle == IntPtr.Zero)
                    return false;
                return _device.GetConnectStatus();
            }
        }

        /// <summary>
        /// Static, so barrier commands are serialised across every camera instance in the process,
        /// not just per device.
        /// </summary>
        private static object objlock = new object();

        private ILogServices _log = new LogServices();

        /// <summary>
        /// The LED object is chosen by DeviceFactory from the led type. It supplies the rows that
        /// InitLed sends.
        /// </summary>
        public XinLuTongCamera(string ip, int port, string user, string pass, string picturePath, LedTypeEnum led, int wayId, int parkId)
        {
            Ip = ip;
            Port = (ushort)port;
            User = user;
            Pass = pass;
            PicturePath = picturePath;

            Led = DeviceFactory.GetLedCard(led);

            ParkId = parkId;
            WayId = wayId;
        }

        /// <summary>
        /// Always clears _play and PlayHandle, even if Stop throws, so StartPlay can create a new
        /// player afterwards.
        /// </summary>
        private void CloseVideo()
        {
            try
            {
                _play?.Stop();
            }
            catch (Exception ex)
            {
                _log.LogError("停止视频错误", ex);
            }
            _play = null;
            PlayHandle = 0;
        }

        /// <summary>
        /// Any earlier player is closed first, so at most one stream runs per camera. Returns -1 on
        /// every failure path, otherwise the player handle cut to an int.
        /// </summary>
        public int StartPlay(IntPtr pictureBox)
        {
            try
            {
                CloseVideo();
                if (pictureBox == IntPtr.Zero)
                    return -1;

                // The player is created from the camera IP alone. A zero handle means creation
                // failed, so there is nothing to stop.
                _play = new HvPlayer(pictureBox, Ip);
                if (_play._handle == IntPtr.Zero)
                {
                    _log.LogError(Ip, "信路通视频播放器创建失败（检查 xlt/HvDeviceVideo.dll 与相机 RTSP 554）");
                    _play = null;
                    PlayHandle = 0;
                    return -1;
                }

                if (!_play.Play())
                {
                    _log.LogError(Ip, "信路通 play_player 失败");
                    CloseVideo();
                    return -1;
                }

                // Handle values of both 0 and -1 count as invalid.
                long hv = _play._handle.ToInt64();
                if (hv == 0 || hv == -1)
                {
                    CloseVideo();
                    return -1;
                }
                // The cast keeps only the low 32 bits of the handle. If those are zero, 1 is
                // returned instead, so success never returns 0.
                PlayHandle = (int)hv;
                if (PlayHandle == 0)
                    PlayHandle = 1;
                return PlayHandle;
            }
            catch (Exception ex)
            {
                _log.LogError("播放视频错误", ex);
                CloseVideo();
            }
            return -1;
        }

        /// <summary>
        /// Always returns 0, whether or not a player was running.
        /// </summary>
        public int StopPlay()
        {
            CloseVideo();
            return 0;
        }

        /// <summary>
        /// Any earlier device is closed and its handlers are removed first, so handlers never pile
        /// up across reconnects. Returns IntPtr.Zero when opening fails or result delivery cannot
        /// start. Failures while setting up the serial port are only logged and do not change the
        /// returned handle.
        /// </summary>
        public IntPtr Connection()
        {
            try
            {
                CloseCamera();
                DeviceHandle = IntPtr.Zero;

                _device = new HvDevice();
                if (!_device.OpenDevice(Ip, PicturePath))
                {
                    Console.WriteLine("[XLT] OpenDevice fail ip=" + Ip);
                    return IntPtr.Zero;
                }
                Console.WriteLine("[XLT] OpenDevice ok ip=" + Ip + " handle=" + _device._handle);

                bool startRes = _device.StartResult();
                Console.WriteLine("[XLT] Connection StartResult=" + startRes + " handle=" + _device._handle);
                // If result delivery cannot start, the device just opened is closed again, so a
                // half-started device is never kept.
                if (!startRes)
                {
                    CloseCamera();
                    DeviceHandle = IntPtr.Zero;
                    return IntPtr.Zero;
                }

                // Handlers are attached only after StartResult succeeds, and before DeviceHandle
                // is published to callers.
                _device._push_result_deleagte += new HvDevice.ResultInfoDelegate(CameraResult);
                _device._push_car_retention_status_deleagte += new HvDevice.CarRetentionDelegate(CarRetentionStaus);
                DeviceHandle = _device._handle;

                // 配置LED串口
                HRESULT cfgResult = HvDeviceSDK.HVAPI_ConfigSerial(_device._handle, 0, 9600, 0, 0, 8);
                if (cfgResult == HRESULT.S_OK)
                {
                    _log.LogInfo(Ip, "配置LED串口(通道0)波特率9600成功");
                }
                else
                {
                    _log.LogError(Ip, "配置LED串口(通道0)波特率9600失败，错误码：" + ((int)cfgResult).ToString());
                }

                // Opening is attempted even if configuration failed. Both results are only logged.
                HRESULT outResult = HvDeviceSDK.HVAPI_OpenSerial(_device._handle, 0);
                if (outResult != HRESULT.S_OK)
                {
                    _log.LogError(Ip, "打开LED控制卡串口(通道0)错误，结果为：" + outResult.ToString());
                }
                else
                {
                    _log.LogInfo(Ip, "打开LED控制卡串口(通道0)成功");
                }

            }
            catch (Exception ex)
            {
                _log.LogError("打开相机错误", ex);
            }
            return DeviceHandle;
        }

        /// <summary>
        /// Closes the device first, then detaches both handlers. Removing a newly built delegate
        /// works because delegate equality compares the target and the method.
        /// </summary>
        private void CloseCamera()
        {
            if (_device != null)
            {
                _device.CloseDevice();
                _device._push_result_deleagte -= new HvDevice.ResultInfoDelegate(CameraResult);
                _device._push_car_retention_status_deleagte -= new HvDevice.CarRetentionDelegate(CarRetentionStaus);
            }
            _device = null;
        }


        private void SerialReceive(IntPtr pUserData, int nChannel, byte[] bData, int uDataSize)
        {
            Console.WriteLine("接收串口数据");
        }
        /// <summary>
        /// Runs for every reading the device pushes. Readings with no plate text or no picture path
        /// are dropped. "无车牌" is reported as "无牌车", the large picture is preferred over the small
        /// one, and the reading's own IP is used when present, otherwise the configured one.
        /// </summary>
        private void CameraResult(HvResult result)
        {
            try
            {
                // 确保车牌图片目录存在
                if (!Directory.Exists(PicturePath))
                {
                    Directory.CreateDirectory(PicturePath);
                }

                _log.LogInfo(Ip, $"收到识别结果: PlateNo={result.PlateNo}, Color={result.PlateNoColor}, IP={result.IP}");

                if (string.IsNullOrEmpty(result.PlateNo))
                {
                    _log.LogInfo(Ip, "车牌号为空，跳过处理");
                    return;
                }
                var license = result.PlateNo == "无车牌" ? "无牌车" : result.PlateNo;
                var filePath = string.IsNullOrEmpty(result.MaxPicPath) ? result.MinPicPath : result.MaxPicPath;
                
                if (string.IsNullOrEmpty(filePath))
                {
                    _log.LogInfo(Ip, "图片路径为空，跳过处理");
                    return;
                }

                // 解析颜色
                int plateColor = GetPlateColorValue(result.PlateNoColor);
                string deviceIp = string.IsNullOrEmpty(result.IP) ? Ip : result.IP;
                
                _log.LogInfo(Ip, $"处理识别结果: License={license}, ColorValue={plateColor}, PicPath={filePath}");

                // Speed and the blacklist flag are always sent as 0 and false. The event carries
                // this camera's WayId.
                onPlateReceive?.Invoke(
                    deviceIp,
                    license,
                    filePath,
                    plateColor,
                    0, // Speed
                    false, // IsBlack
                    WayId
                );
            }
            catch (Exception ex)
            {
                _log.LogError("信路通相机识别错误", ex);
            }
        }

        /// <summary>
        /// Maps English names, in lower or capitalised form, and single Chinese characters to codes
        /// 1 to 11. Empty or unknown text, including other casings such as "BLUE", gives 0.
        /// </summary>
        private int GetPlateColorValue(string plateColor)
        {
            if (string.IsNullOrEmpty(plateColor)) return 0;
            switch (plateColor)
            {
                case "Blue":
                case "blue":
                case "蓝": return 1;
                case "Yellow":
                case "yellow":
                case "黄": return 2;
                case "White":
                case "white":
                case "白": return 3;
                case "Black":
                case "black":
                case "黑": return 4;
                case "Green":
                case "green":
                case "绿": return 5;
                case "Red":
                case "red":
                case "红": return 6;
                case "Orange":
                case "orange":
                case "橙": return 7;
                case "Gray":
                case "Grey":
                case "grey":
                case "gray":
                case "灰": return 8;
                case "Brown":
                case "brown":
                case "棕": return 9;
                case "Pink":
                case "pink":
                case "粉": return 10;
                case "Purple":
                case "purple":
                case "紫": return 11;
                default: return 0;
            }
        }

        private void CarRetentionStaus(uint dwStatus)
        {
            Console.WriteLine("接收车牌数据口数据", dwStatus);
        }

        public bool GetIoStatus(int io)
        {
            try
            {
                int status = -1;
                HRESULT result = HvDeviceSDK.HVAPI_GetIOCurrentValue(_device._handle, io, ref status);
                return result == HRESULT.S_OK && status > 0;
            }
            catch (Exception ex)
            {
                this._log.LogError("获取Io状态错误", ex);
            }
            return false;
        }

        /// <summary>
        /// The file name comes from WayId and is placed under AppSetting.PicFullPath. Returns the
        /// path the device reports, or an empty string if it reports none or anything throws.
        /// </summary>
        public string Snap()
        {
            string str = string.Empty;
            try
            {
                string name = RecordHelper.GetImageName(WayId, ".jpg");
                string saveName = AppSetting.PicFullPath() + name;

                string snapPath = _device.GetCaptureImage(saveName);
                if (!string.IsNullOrEmpty(snapPath))
                    str = snapPath;
            }
            catch (Exception ex)
            {
                this._log.LogError("信路通相机抓拍图像错误", ex);
            }
            return str;
        }

        /// <summary>
        /// Returns 0 when the soft trigger succeeds and -1 when the device reports failure or the
        /// call throws.
        /// </summary>
        public int Trigger()
        {
            try
            {
                // 软件触发相机识别
                return _device.SoftTriggerCapture() ? 0 : -1;
            }
            catch (Exception ex)
            {
                this._log.LogError("手动触发错误", ex);
            }
            return -1;
        }

        /// <summary>
        /// An ioPort of 0 opens the barrier and any other value closes it. Returns 0 when the
        /// device accepts the command, -1 when it rejects it, and 1 when an exception is thrown.
        /// </summary>
        public int Io(int ioPort)
        {
            try
            {
                lock (objlock)
                {
                    string msg = (ioPort == 0) ? "开闸" : "关闸";
                    bool res = false;
                    if (ioPort == 0)
                    {
                        res = _device.TriggerBarrierSignal();
                    }
                    else
                    {
                        res = _device.TriggerDropSignal();
                    }

                    if (res)
                        _log.LogInfo(msg, "返回成功");
                    else
                        _log.LogInfo(msg, "返回失败");

                    return res ? 0 : -1;
                }
            }
            catch (Exception ex)
            {
                this._log.LogError("开关闸发生错误， ", ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// true sends the same barrier signal as Io(0) and false the same drop signal as Io(1). It
        /// does so without the shared lock and reports no result.
        /// </summary>
        public void Lock(bool isLock)
        {
            try
            {
                if (isLock)
                {
                    _device.TriggerBarrierSignal();
                }
                else
                {
                    _device.TriggerDropSignal();
                }
            }
            catch (Exception ex)
            {
                _log.LogError("开关闸错误", ex);
            }
        }

        /// <summary>
        /// Handles data only from the serial_payCode_ handle; data from other handles is ignored.
        /// Copies uRecvSize bytes from the native buffer, decodes them as GB2312, removes carriage
        /// returns, and raises onSerialReceive when the text is not blank. Always returns 0,
        /// including after an exception.
        /// </summary>
        private int OnserialRECV(int nSerialHandle, IntPtr pRecvData, int uRecvSize, IntPtr pUserData)
        {
            try
            {
                byte[] sData = new byte[10240];
                int length = 0;
                if (nSerialHandle == serial_payCode_)
                {
                    if (pRecvData != IntPtr.Zero && uRecvSize > 0)
                    {
                        byte[] tempData = new byte[uRecvSize];
                        Marshal.Copy(pRecvData, tempData, 0, uRecvSize);
                        Buffer.BlockCopy(tempData, 0, sData, length, uRecvSize);
                        length += uRecvSize;
                        if (length > 0)
                        {
                            byte[] validData = new byte[length];
                            Buffer.BlockCopy(sData, 0, validData, 0, length);

                            var code = System.Text.Encoding.GetEncoding("GB2312").GetString(validData);
                            if (!string.IsNullOrWhiteSpace(code))
                            {
                                _log.LogInfo(Ip + "接收到付款码：", code);
                                code = code.Replace("\r", "");

                                onSerialReceive?.Invoke(code);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError("付款码处理失败", ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Sends whatever rows the LED object's Init returns. Returns false if there are no rows or
        /// if sending throws.
        /// </summary>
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
        /// Rows that are null, or whose pos is 0 or less, are skipped. Each row that is sent is
        /// followed by a 100 ms pause, so five rows take about half a second. Rows go to channel 0
        /// through DeviceHandle, the handle that Connection published.
        /// </summary>
        public bool SendLed(System.Collections.Generic.List<LedData> array)
        {
            try
            {
                if (array == null || array.Count == 0) return false;

                foreach (var row in array)
                {
                    if (row != null && row.pos > 0)
                    {
                        GCHandle handle = GCHandle.Alloc(row.text, GCHandleType.Pinned);
                        
                        // 使用通道 0 发送 LED 数据
                        HvDeviceSDK.HVAPI_SendSerialData(DeviceHandle, 0, row.text, row.pos);
                        System.Threading.Thread.Sleep(100);

                        if (handle.IsAllocated)
                            handle.Free();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogError("推送主板信息错误", ex);
            }
            return false;
        }

        /// <summary>
        /// The order matters. Video stops first, serial channels 0 and 1 are closed while the
        /// device handle is still valid, and only then is the device closed. Errors while closing
        /// the serial channels are logged and ignored. Returns false only if an exception escapes
        /// those inner steps.
        /// </summary>
        public bool DisConnection()
        {
            bool res = true;
            try
            {
                // 1. 先停止视频播放
                CloseVideo();

                // 2. 释放设备资源
                if (_device != null)
                {
                    try
                    {
                        if (_device._handle != IntPtr.Zero)
                        {
                            HvDeviceSDK.HVAPI_CloseSerial(_device._handle, 0);
                            HvDeviceSDK.HVAPI_CloseSerial(_device._handle, 1);
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.LogError(Ip, "关闭串口异常: " + ex.Message);
                    }

                    CloseCamera();
                }

                // Cleared so that later SendLed calls no longer pass the handle of the closed
                // device.
                DeviceHandle = IntPtr.Zero;
            }
            catch (Exception ex)
            {
                _log.LogError(Ip, "DisConnection异常: " + ex.Message);
                res = false;
            }
            return res;
        }
    }
}
