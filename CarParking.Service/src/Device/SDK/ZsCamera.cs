/*
 * Wraps the native plate-recognition SDK for one lane camera. Connection opens the device, starts
 * two serial channels that share one receive callback, and registers the plate callback. Every
 * other call uses the DeviceHandle it stores, so Connection must run first. Plate results arrive
 * on SDK callbacks through OnPlateResult, which saves the full image, cleans the plate text and
 * raises either the remote-control event or the plate event. Payment codes arrive through
 * OnserialRECV; display packets leave on channel 0 through SendLed. Barrier pulses go through Io
 * under a lock shared by every instance, and DisConnection releases the channels, live view and
 * device in that order.
 */
using CarParking.Comm;
using AutoMapper;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL.Repository;
using CarParking.Service;
using CarParking.Service.Device;
using CarParking.Service.Device.SDK;
using CarParking.Service.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace CarParking.Service.Device.SDK
{
    public class ZsCamera : iCamera
    {
        #region
        private ILogServices _log = new LogServices();
        public nint DeviceHandle { get; set; }
        public int PlayHandle { get; set; }
        public string CameraKey { get; set; }
        public string PicturePath { get; set; }
        public iLed Led { get; set; }
        public int WayId { get; set; }

        /// <summary>
        /// Asks the SDK on every read rather than caching a flag, so the answer reflects the device
        /// at that moment; only an out value of 1 counts as connected.
        /// </summary>
        public bool IsConnection
        {
            get
            {
                byte result = 0;
                ZsSDK.VzLPRClient_IsConnected((int)this.DeviceHandle, ref result);
                return result == 1;

            }
        }

        /// <summary>
        /// Connection details kept from the constructor; Connection uses them to open the device,
        /// and Ip also tags every log line and is passed as the first argument of each raised
        /// event.
        /// </summary>
        string Ip;
        ushort Port;
        string User;
        string Pass;

        /// <summary>
        /// The callback delegates are kept in fields so the garbage collector cannot reclaim them
        /// while native code still holds the function pointers handed over in Connection.
        /// </summary>
        ZsSDK.VZLPRC_PLATE_INFO_CALLBACK m_PlateResultCB;
        ZsSDK.VZDEV_SERIAL_RECV_DATA_CALLBACK serial_recv_;
        /// <summary>
        /// Static, so one lock serializes barrier commands across all camera instances, not just
        /// this one.
        /// </summary>
        private static object objlock = new object();
        #endregion

        #region

        /// <summary>
        /// 识别结果的事件
        /// </summary>
        public event PlateResultCBEventHander onPlateReceive;

        /// <summary>
        /// 臻识遥控器接收
        /// </summary>
        public event YaoKongEventHander onYaoKongReceive;

        /// <summary>
        /// 485接收
        /// </summary>
        public event SerialEventHander onSerialReceive;
        #endregion
        public ZsCamera(string ip, int port, string user, string pass, CarParking.DAL.Enums.LedTypeEnum ledType, int wayId, string picturePath)
        {
            this.Ip = ip;
            // The cast keeps only the low 16 bits, so a port of 70000 would become 4464.
            this.Port = (ushort)port;
            this.User = user;
            this.Pass = pass;
            this.PicturePath = picturePath;
            this.Led = DeviceFactory.GetLedCard(ledType);
            this.WayId = wayId;
        }
        /// <summary>
        /// Serial handles stay 0 until a channel starts; DisConnection treats 0 as "not open" and
        /// skips stopping it.
        /// </summary>
        private int serial_handle_ = 0;
        private int serial_parkinglot_ = 0;
        private int serial_payCode_ = 0;

        public nint Connection()
        {
            try
            {
                // A zero handle means the open failed; the method then returns before any channel
                // or callback is set up.
                this.DeviceHandle = ZsSDK.VzLPRClient_Open(Ip, Port, User, Pass);
                if (this.DeviceHandle == IntPtr.Zero)
                {
                    _log.LogError(Ip + "连接相机失败：VzLPRClient_Open 返回 0", "");
                    return IntPtr.Zero;
                }

                // One delegate serves both serial channels; OnserialRECV tells them apart by
                // comparing the incoming handle with serial_payCode_.
                serial_recv_ = new ZsSDK.VZDEV_SERIAL_RECV_DATA_CALLBACK(this.OnserialRECV);
                // Channel 0 carries outgoing display packets sent by SendLed, and channel 1
                // carries scanned payment codes.
                serial_handle_ = ZsSDK.VzLPRClient_SerialStart((int)this.DeviceHandle, 0, serial_recv_, IntPtr.Zero);
                serial_payCode_ = ZsSDK.VzLPRClient_SerialStart((int)this.DeviceHandle, 1, serial_recv_, IntPtr.Zero);

                // A failed channel start is only logged; the connection still counts as
                // successful, and the handle stays 0.
                if (serial_handle_ == 0)
                    _log.LogError(Ip + "打开透传485数据通道错误，结果为：", serial_handle_.ToString());

                if (serial_payCode_ == 0)
                    _log.LogError(Ip + "打开付款码通道错误，结果为：", serial_payCode_.ToString());

                // The plate callback is registered last, after both channels exist, so any result
                // it delivers can already reach the display channel.
                m_PlateResultCB = new ZsSDK.VZLPRC_PLATE_INFO_CALLBACK(this.OnPlateResult);
                ZsSDK.VzLPRClient_SetPlateInfoCallBack((int)this.DeviceHandle, m_PlateResultCB, IntPtr.Zero, 1);
                return this.DeviceHandle;
            }
            catch (AccessViolationException avx)
            {
                _log.LogError(Ip + "连接相机发生内存访问违规（AccessViolationException）", avx.Message);
                return IntPtr.Zero;
            }
        }

        public int StartPlay(IntPtr pictureBox)
        {
            // The returned play handle is kept so StopPlay and DisConnection can stop this live
            // view later.
            this.PlayHandle = ZsSDK.VzLPRClient_StartRealPlay((int)this.DeviceHandle, pictureBox);
            return this.PlayHandle;
        }

        /// <summary>
        /// Returns true when the GPIO input reads 0 and false for any other value, including when
        /// the SDK call leaves the zero-initialized buffer untouched.
        /// </summary>
        public bool GetIoStatus(int io)
        {
            var pValue = new int[1];
            // The one-element array is pinned so the SDK can write into it through a raw pointer;
            // the finally block unpins it even if the call throws.
            var pv_gch = System.Runtime.InteropServices.GCHandle.Alloc(pValue, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pv_ptr = pv_gch.AddrOfPinnedObject();
            try
            {
                ZsSDK.VzLPRClient_GetGPIOValue((int)this.DeviceHandle, io, pv_ptr);
            }
            finally
            {
                pv_gch.Free();
            }
            if (pValue[0] == 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 强制抓拍
        /// </summary>
        public string Snap()
        {
            var path = "";
            try
            {
                // Returns only the image name, not a full path, and only when the SDK reports 0;
                // any other result or an exception leaves the empty string.
                var imageName = RecordHelper.GetImageName(WayId, ".jpg");
                var fileName = PicturePath + imageName;
                var rev = ZsSDK.VzLPRClient_SaveSnapImageToJpeg((int)this.DeviceHandle, AppSetting.PicFullPath() + imageName);
                if (rev == 0)
                {
                    path = imageName;
                }


            }
            catch (Exception ex)
            {
                _log.LogError("臻识相机抓拍图像错误", ex);
            }
            return path;

        }
        /// <summary>
        /// 车牌识别返回结果
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="pUserData"></param>
        /// <param name="pResult"></param>
        /// <param name="uNumPlates"></param>
        /// <param name="eResultType"></param>
        /// <param name="pImgFull"></param>
        /// <param name="pImgPlateClip"></param>
        /// <returns></returns>
        private int OnPlateResult(int handle, nint pUserData, nint pResult,
          uint uNumPlates, ZsSDK.VZ_LPRC_RESULT_TYPE eResultType, nint pImgFull,
          nint pImgPlateClip)
        {
            // Realtime results are ignored; only the other result types, such as completed
            // recognitions and IO triggers, are processed and reported.
            if (eResultType != ZsSDK.VZ_LPRC_RESULT_TYPE.VZ_LPRC_RESULT_REALTIME)
            {

                try
                {
                    ZsSDK.VZ_LPR_MSG_PLATE_INFO plateinfo = new ZsSDK.VZ_LPR_MSG_PLATE_INFO();

                    // Copies the native result into a managed struct, so the fields read below do
                    // not depend on the native buffer staying valid.
                    ZsSDK.TH_PlateResult result = (ZsSDK.TH_PlateResult)Marshal.PtrToStructure(pResult, typeof(ZsSDK.TH_PlateResult));
                    string plateRecognition = "";
                    // The plate text is decoded only when CameraKey is empty; otherwise
                    // plateRecognition stays the empty string.
                    if (string.IsNullOrWhiteSpace(this.CameraKey))
                    {
                        Console.WriteLine(BitConverter.ToString(result.license));
                        plateRecognition = System.Text.Encoding.UTF8.GetString(result.license);

                        // If UTF-8 decoding produced a replacement character, the bytes are
                        // decoded again as GB2312.
                        if (plateRecognition.Contains("�"))
                        {
                            plateRecognition = System.Text.Encoding.GetEncoding("GB2312").GetString(result.license);
                        }
                    }
                    plateinfo.plate = plateRecognition;

                    var imageName = RecordHelper.GetImageName(WayId, ".jpg");
                    var fileName = PicturePath + imageName;
                    // The full image is written at quality 100 under AppSetting.PicFullPath(), but
                    // the path reported to listeners is PicturePath joined with the same name.
                    var rev = ZsSDK.VzLPRClient_ImageSaveToJpeg(pImgFull, Path.Combine(AppSetting.PicFullPath(), imageName), 100);

                    plateinfo.img_path = fileName;

                    var PlateNo = plateinfo.plate;
                    // The license field is a fixed-size byte buffer, so the decoded text carries
                    // trailing null characters that are removed here before any plate check.
                    if (PlateNo.IndexOf("\0") != -1)
                        PlateNo = PlateNo.Replace("\0", "");

                    PlateNo = PlateNo.Replace("\0?", "");

                    // Type code 20, or text that PlateNoHelper.IsNoPlate flags, replaces the plate
                    // with the fixed no-plate label; only other plates go through Normalize.
                    if (result.nType == 20 || PlateNoHelper.IsNoPlate(PlateNo))
                    {
                        PlateNo = "无牌车";
                    }
                    else
                    {
                        PlateNo = PlateNoHelper.Normalize(PlateNo);
                    }
                    // An IO-trigger result raises only the remote-control event when it has a
                    // subscriber; without one it falls through to the plate event with the trigger
                    // flag set to true.
                    if (eResultType == ZsSDK.VZ_LPRC_RESULT_TYPE.VZ_LPRC_RESULT_IO_TRIGGER && onYaoKongReceive != null)
                    {
                        onYaoKongReceive(Ip);
                    }
                    else
                    {
                        onPlateReceive?.Invoke(Ip, PlateNo, plateinfo.img_path, result.nColor, result.nType, eResultType == ZsSDK.VZ_LPRC_RESULT_TYPE.VZ_LPRC_RESULT_IO_TRIGGER, WayId);
                    }
                }
                catch (Exception ex)
                {
                    _log.LogError("臻识相机识别错误", ex);
                }
            }
            // Returns 0 whether or not the result was handled; exceptions are logged rather than
            // allowed to escape into the native caller.
            return 0;
        }

        /// <summary>
        /// 停止播放
        /// </summary>
        /// <returns></returns>
        public int StopPlay()
        {
            // Uses the handle stored by StartPlay; it is 0 if StartPlay was never called.
            return ZsSDK.VzLPRClient_StopRealPlay(this.PlayHandle);
        }

        /// <summary>
        /// 强制触发车牌识别
        /// </summary>
        /// <returns></returns>
        public int Trigger()
        {
            // Asks the camera to run a recognition now; the outcome arrives later through
            // OnPlateResult, not through this return value.
            return ZsSDK.VzLPRClient_ForceTrigger((int)this.DeviceHandle);
        }

        /// <summary>
        /// 开关闸 (0-开闸 1-关闸)
        /// </summary>
        /// <param name="ioPort"></param>
        /// <returns></returns>
        public int Io(int ioPort)
        {
            try
            {
                lock (objlock)
                {
                    var type = ioPort == 0 ? "开闸" : "关闸";
                    // Sends one pulse on the given output; a nonzero result gets exactly one retry
                    // before the outcome is logged.
                    var flag = ZsSDK.VzLPRClient_SetIOOutputAuto((int)this.DeviceHandle, ioPort, 1000);
                    if (flag != 0)
                    {
                        flag = ZsSDK.VzLPRClient_SetIOOutputAuto((int)this.DeviceHandle, ioPort, 1000);
                    }
                    if (flag == 0)
                    {
                        _log.LogInfo(type, "返回成功");
                    }
                    else
                    {
                        _log.LogInfo(type, "返回失败");
                    }

                    // 0 means success; any other value is the SDK failure code from the retry.
                    return flag;
                }
            }
            catch (Exception ex)
            {
                _log.LogError("开关闸发生错误， ", ex.Message);
                // An exception is reported as 1, so callers see it as a failure just like a
                // nonzero SDK code.
                return 1;
            }
        }


        /// <summary>
        /// 上锁
        /// </summary>
        /// <param name="isLock"></param>
        public void Lock(bool isLock)
        {

        }

        /// <summary>
        /// 485接收
        /// </summary>
        /// <param name="nSerialHandle"></param>
        /// <param name="pRecvData"></param>
        /// <param name="uRecvSize"></param>
        /// <param name="pUserData"></param>
        /// <returns></returns>
        private int OnserialRECV(int nSerialHandle, IntPtr pRecvData, int uRecvSize, IntPtr pUserData)
        {
            try
            {
                //付款码端口读取
                byte[] act_pay = new byte[10240];
                int pay_len = 0;


                // Data arriving on channel 0 is ignored; only the payment-code channel is decoded.
                if (nSerialHandle == this.serial_payCode_)
                {
                    if (pRecvData != IntPtr.Zero && uRecvSize > 0)
                    {
                        byte[] recvData = new byte[uRecvSize];
                        Marshal.Copy(pRecvData, recvData, 0, uRecvSize);

                        // The staging buffer holds 10240 bytes, so a larger payload throws here
                        // and the catch block logs it.
                        Buffer.BlockCopy(recvData, 0, act_pay, pay_len, uRecvSize);

                        pay_len += uRecvSize;

                        if (pay_len > 0)
                        {
                            byte[] Data = new byte[pay_len];
                            Buffer.BlockCopy(act_pay, 0, Data, 0, pay_len);
                            // Each callback is treated as one complete code: bytes for "1234\r"
                            // yield "1234" after the carriage return is removed below, and
                            // whitespace-only payloads are dropped.
                            var payCode = System.Text.Encoding.GetEncoding("UTF-8").GetString(Data);
                            if (!string.IsNullOrWhiteSpace(payCode))
                            {
                                _log.LogInfo(this.Ip + "接收到付款码：", payCode);
                                payCode = payCode.Replace("\r", "");
                                if (this.onSerialReceive != null) { this.onSerialReceive(payCode); }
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
        /// 初始化主控板
        /// </summary>
        public bool InitLed()
        {
            try
            {
                // Led.Init builds the initial display packets, which are then sent through channel
                // 0 by SendLed.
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
        /// 发送报文到 485；逐包发送并打日志，每包之间短暂间隔（串口稳定性）。
        /// </summary>
        public bool SendLed(List<LedData> array)
        {
            try
            {
                // An empty or null list returns false without touching the serial channel.
                if (array == null || array.Count == 0)
                {
                    this._log.LogInfo("[Zs][" + this.Ip + "][485]", "SendLed 跳过：报文列表为空");
                    return false;
                }

                int seq = 0;
                foreach (var item in array)
                {
                    seq++;
                    // Invalid packets are skipped with a log entry; the method still returns true
                    // even if every packet was skipped.
                    if (item == null || item.pos <= 0 || item.text == null)
                    {
                        this._log.LogInfo("[Zs][" + this.Ip + "][485]", $"第{seq}包无效，跳过");
                        continue;
                    }

                    // The log shows only the first pos bytes, the same length that is sent.
                    this._log.LogInfo($"[Zs][{this.Ip}][485] 下发#{seq}", $"{LedPacketLog.SummarizeCmd(item.text, item.pos)} HEX={LedPacketLog.ToHex(item.text, item.pos)}");

                    // The packet bytes are pinned so the SDK reads them from a fixed address; only
                    // item.pos bytes of item.text are sent.
                    var gch = System.Runtime.InteropServices.GCHandle.Alloc(item.text, System.Runtime.InteropServices.GCHandleType.Pinned);
                    IntPtr buffer = gch.AddrOfPinnedObject();
                    ZsSDK.VzLPRClient_SerialSend(this.serial_handle_, buffer, (int)item.pos);
                    // Each packet is followed by a 100 ms pause, so a list of five valid packets
                    // takes at least half a second to send.
                    System.Threading.Thread.Sleep(100);
                    if (gch.IsAllocated)
                        gch.Free();
                }

                return true;
            }
            catch (Exception ex)
            {
                this._log.LogError("[Zs][" + this.Ip + "][485] 推送主板信息错误", ex);
            }
            return false;
        }




        public bool DisConnection()
        {
            bool flag = true;
            try
            {
                int num = 0;
                // Each channel handle is reset to 0 after stopping, so a second call skips these
                // stops.
                if (this.serial_handle_ != 0)
                {
                    int num2 = ZsSDK.VzLPRClient_SerialStop(this.serial_handle_);
                    if (num2 != 0)
                    {
                        this._log.LogError("关闭透传485数据通道错误，结果为：", num2.ToString());
                    }
                    this.serial_handle_ = 0;
                }
                if (this.serial_payCode_ != 0)
                {
                    num = ZsSDK.VzLPRClient_SerialStop(this.serial_payCode_);
                    if (num != 0)
                    {
                        this._log.LogError("关闭付款码通道错误，结果为：", num.ToString());
                    }
                    this.serial_payCode_ = 0;
                }
                // The live view is stopped before the device is closed, because it uses the same
                // device connection.
                if (this.PlayHandle > 0)
                {
                    ZsSDK.VzLPRClient_StopRealPlay(this.PlayHandle);
                    this.PlayHandle = 0;
                }
                ZsSDK.VzLPRClient_Close((int)this.DeviceHandle);
            }
            catch (Exception)
            {
                // Any exception during teardown makes the method return false; steps after the
                // failing one are not run.
                flag = false;
            }
            return flag;
        }
    }
}
