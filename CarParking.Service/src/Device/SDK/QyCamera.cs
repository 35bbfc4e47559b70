/*
 * Drives one camera through the handle-based QySDK calls. Connection adds and connects the camera
 * and keeps the handle in DeviceHandle, which every later SDK call passes and which -1 marks as
 * released. StartPlay starts video into a window handle and registers this object with
 * QyPlateRecieve. That class's single global callback routes recognition results back to
 * FGetImageCB2, which saves the panorama picture and raises onPlateReceive. Gate commands, IO
 * reads, snapshots and RS485 display packets all go through the same handle, and DisConnection
 * stops video, disconnects and deletes it.
 */
using CarParking.Comm;
using CarParking.Comm.Logs;
using CarParking.DAL.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using CarParking.Service.Helper;

namespace CarParking.Service.Device.SDK
{
    public class QyCamera : iCamera
    {
        #region 属性

        /// <summary>
        /// 连接设备句柄，小于0表示连接失败
        /// </summary>
        public nint DeviceHandle { get; set; }

        /// <summary>
        /// 视频播放句柄
        /// </summary>
        public int PlayHandle { get; set; }

        /// <summary>
        /// 图片文件路径
        /// </summary>
        public string PicturePath { get; set; }

        /// <summary>
        /// 控制板对象
        /// </summary>
        public iLed Led { get; set; }

        /// <summary>
        /// 摄像头唯一值
        /// </summary>
        public string CameraKey { get; set; }

        /// <summary>
        /// 通道Id
        /// </summary>
        public int WayId { get; set; }

        #endregion

        #region 成员变量
        /// <summary>
        /// Camera address, passed to the SDK when adding the camera, reported as the first argument
        /// of onPlateReceive and used as a prefix in RS485 logs.
        /// </summary>
        private string Ip;
        private ushort Port;
        private string User;
        private string Pass;
        private ILogServices _log = new CarParking.Comm.Logs.LogServices();
        #endregion

        #region 构造函数

        public QyCamera(string ip, int port, string user, string pass, LedTypeEnum ledType, int wayId, string picturePath)
        {
            Ip = ip;
            Port = (ushort)port;
            User = user;
            Pass = pass;
            PicturePath = picturePath;
            // Led is built from ledType and supplies the packets that InitLed sends through
            // SendLed.
            Led = DeviceFactory.GetLedCard(ledType);
            WayId = wayId;
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 连接设备
        /// </summary>
        public IntPtr Connection()
        {
            try
            {
                // Net_AddCamera returns -1 when the camera cannot be added.
                var hand = QySDK.Net_AddCamera(Ip);
                if (hand == -1)
                {
                    return IntPtr.Zero;
                }

                // Any non-zero result means the connection failed, and the added camera is deleted
                // again.
                var conn = QySDK.Net_ConnCamera(hand, Port, 10);
                if (conn != 0)
                {
                    IsConnection = false;
                    QySDK.Net_DelCamera(hand);
                    return IntPtr.Zero;
                }

                // The handle is stored only after a successful connect.
                DeviceHandle = hand;
            }
            catch (Exception)
            {
                DeviceHandle = -1;
            }
            if (DeviceHandle == -1)
            {
                return IntPtr.Zero;
            }
            else
            {
                // Returns 1 as a success flag, not the handle; SDK calls use DeviceHandle.
                return new IntPtr(1);
            }
        }

        /// <summary>
        /// 播放视频
        /// </summary>
        /// <param name="pictureBox"></param>
        /// <returns></returns>
        public int StartPlay(IntPtr pictureBox)
        {
            var start = QySDK.Net_StartVideo((int)DeviceHandle, 0, pictureBox);
            if (start == 0)
            {
                // Offline handling and image routing are registered only after video starts;
                // QyPlateRecieve.Init registers the SDK callback once, and Add ignores a handle
                // that is already present.
                QySDK.Net_RegOffLineClient((int)DeviceHandle);
                QyPlateRecieve.Init();
                QyPlateRecieve.Add((int)DeviceHandle, this);
                // PlayHandle holds the window handle cast to int, which is also the success
                // return.
                PlayHandle = (int)pictureBox;
                return PlayHandle;
            }
            else
            {
                //播放失败 关闭资源
                QySDK.Net_DisConnCamera((int)DeviceHandle);
                QySDK.Net_DelCamera((int)DeviceHandle);
                return -1;
            }
        }

        /// <summary>
        /// 获取Io状态
        /// </summary>
        /// <param name="io"></param>
        /// <returns></returns>
        public bool GetIoStatus(int io)
        {
            byte ucQueryVal = 0;
            var state = QySDK.Net_ReadGPIOState((int)DeviceHandle, (byte)io, ref ucQueryVal);
            if (state == 0)
            {
                // True only when the read succeeds and the pin reads 1; a failed read also gives
                // false.
                return ucQueryVal == 1;
            }

            return false;
        }
        /// <summary>
        /// 抓拍抓拍图像
        /// </summary>
        /// <returns></returns>
        public string Snap()
        {
            var picPath = "";
            try
            {
                string picName = RecordHelper.GetImageName(WayId, ".jpg");
                // The picture is saved under AppSetting.PicFullPath(), but the returned path joins
                // PicturePath with the same name.
                string picLastPath = AppSetting.PicFullPath() + picName;
                var state = QySDK.Net_SaveJpgFile((int)DeviceHandle, picLastPath);
                // An empty string is returned when the SDK call fails, the file did not appear or
                // anything throws.
                if (state == 0 && File.Exists(picLastPath))
                {
                    picPath = PicturePath + picName;
                }
            }
            catch (Exception ex)
            {
                this._log.LogError("臻识相机抓拍图像错误", ex);
            }

            return picPath;
        }

        /// <summary>
        /// 抓拍回调
        /// </summary>
        /// <param name="tHandle"></param>
        /// <param name="uiImageId"></param>
        /// <param name="tImageInfo"></param>
        /// <param name="tPicInfo"></param>
        /// <returns></returns>
        public int FGetImageCB2(int tHandle, uint uiImageId, ref QySDK.T_ImageUserInfo2 tImageInfo, ref QySDK.T_PicInfo tPicInfo)
        {
            // Results for any other handle are ignored.
            if (tHandle == (int)DeviceHandle)
            {
                // Plate text arrives as GB2312 bytes, and the NUL padding is removed.
                string strPlate = Encoding.GetEncoding("GB2312").GetString(tImageInfo.szLprResult).Replace("\0", "");
                // Colour codes of 6 or more become 0; for example 7 gives 0, while 3 stays 3.
                int plateColor = tImageInfo.ucPlateColor >= 6 ? 0 : tImageInfo.ucPlateColor;

                string picName = RecordHelper.GetImageName(WayId, ".jpg");
                string picLastPath = PicturePath + picName;
                // The panorama is written only when the SDK supplied a buffer and a non-zero
                // length, but the same path is reported through onPlateReceive either way.
                if (tPicInfo.ptPanoramaPicBuff != IntPtr.Zero && tPicInfo.uiPanoramaPicLen != 0)
                {
                    byte[] binaryData = new byte[tPicInfo.uiPanoramaPicLen];
                    Marshal.Copy(tPicInfo.ptPanoramaPicBuff, binaryData, 0, (int)tPicInfo.uiPanoramaPicLen);
                    FileStream saveFileStream = new FileStream(AppSetting.PicFullPath() + picName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                    saveFileStream.Write(binaryData, 0, (int)tPicInfo.uiPanoramaPicLen);
                    saveFileStream.Close();
                    saveFileStream.Dispose();
                }
                onPlateReceive?.Invoke(Ip, strPlate, picLastPath, plateColor, 0, false, WayId);
            }
            return 0;
        }

        /// <summary>
        /// 停止播放
        /// </summary>
        /// <returns></returns>
        public int StopPlay()
        {
            return QySDK.Net_StopVideo((int)DeviceHandle);
        }

        /// <summary>
        /// 触发抓拍
        /// </summary>
        public int Trigger()
        {
            // The frame info is passed zeroed, and the SDK status code is returned.
            QySDK.T_FrameInfo ptFrameInfo = default(QySDK.T_FrameInfo);
            return QySDK.Net_ImageSnap((int)DeviceHandle, ref ptFrameInfo);
        }

        /// <summary>
        /// Static, so gate commands from all cameras are serialized, not just those of one
        /// instance.
        /// </summary>
        private static object objlock = new object();
        public int Io(int ioPort)
        {
            try
            {
                lock (objlock)
                {
                    var optName = ioPort == 0 ? "开闸" : "关闸";

                    var tState = default(QySDK.T_ControlGate);
                    // ucState is ioPort plus one: 0 becomes 1 and is logged as opening, and 1
                    // becomes 2 and is logged as closing.
                    tState.ucState = (byte)(ioPort + 1);
                    tState.ucReserved = new byte[3];
                    var state = QySDK.Net_GateSetup((int)DeviceHandle, ref tState);
                    if (state == 0)
                    {
                        _log.LogInfo(optName, "返回成功");
                    }
                    else
                    {
                        _log.LogInfo(optName, "返回失败");
                    }
                    return state;
                }
            }
            catch (Exception ex)
            {
                _log.LogError("开关闸发生错误， ", ex.Message);
                // An exception returns 1, so callers see a non-zero failure code as they would
                // from the SDK.
                return 1;
            }
        }

        public void Lock(bool isLock)
        {
        }

        private int OnserialRECV(int nSerialHandle, nint pRecvData, int uRecvSize, nint pUserData)
        {
            return 0;
        }
        public bool SendLed(List<LedData> array)
        {
            try
            {
                if (array == null || array.Count == 0)
                {
                    _log.LogInfo("[Qy][" + Ip + "][485]", "SendLed 跳过：报文列表为空");
                    return false;
                }

                int state = 0;
                int packetIndex = 0;
                foreach (LedData item in array)
                {
                    packetIndex++;
                    // A packet needs a positive pos and non-null text; pos is the number of bytes
                    // to send.
                    if (item == null || item.pos <= 0 || item.text == null)
                    {
                        _log.LogInfo("[Qy][" + Ip + "][485]", $"第{packetIndex}包无效，跳过");
                        continue;
                    }

                    _log.LogInfo($"[Qy][{Ip}][485] 下发#{packetIndex}", LedPacketLog.SummarizeCmd(item.text, item.pos) + " HEX=" + LedPacketLog.ToHex(item.text, item.pos));

                    QySDK.T_RS485Data res = default(QySDK.T_RS485Data);
                    res.rs485Id = 0;
                    res.dataLen = 0;
                    // Each packet gets a fresh 1024-byte buffer; the first pos bytes of text are
                    // copied, and dataLen ends equal to pos.
                    res.data = new byte[1024];
                    for (int i = 0; i < item.pos; i++)
                    {
                        res.data[res.dataLen++] = item.text[i];
                    }

                    state = QySDK.Net_SendRS485Data((int)DeviceHandle, ref res);
                    _log.LogInfo($"[Qy][{Ip}][485] 回执#{packetIndex}", $"Net_SendRS485Data={(state == 0 ? "成功" : "失败")} ret={state}");
                    // A 100 ms pause follows every sent packet, including the last.
                    System.Threading.Thread.Sleep(100);
                }

                // The result is the status of the last packet actually sent, since skipped packets
                // leave it unchanged, so an all-invalid list returns true. Example: a failed first
                // packet followed by a successful second returns true.
                return state == 0;
            }
            catch (Exception ex)
            {
                _log.LogError("[Qy][" + Ip + "][485] 推送主板信息错误", ex);
            }
            return false;
        }

        public bool DisConnection()
        {
            bool b = true;
            try
            {
                // Once the handle is released, all SDK calls are skipped; setting -1 makes a
                // second call do nothing.
                if (DeviceHandle != -1)
                {
                    QySDK.Net_StopVideo((int)DeviceHandle);
                    QySDK.Net_DisConnCamera((int)DeviceHandle);
                    QySDK.Net_DelCamera((int)DeviceHandle);
                    DeviceHandle = -1;
                }
            }
            catch (Exception)
            {
                // Only an exception returns false, and the handle is then left as it was.
                b = false;

            }

            return b;
        }

        public bool InitLed()
        {
            try
            {
                // Led.Init produces the start-up packets, which go out through SendLed.
                var array = Led.Init();
                return SendLed(array);
            }
            catch (Exception ex)
            {
                _log.LogError("芊熠推送主板信息错误", ex);
            }
            return false;

        }

        /// <summary>
        /// Starts true; in this class only a failed connect sets it to false.
        /// </summary>
        public bool IsConnection { get; set; } = true;

        public event PlateResultCBEventHander onPlateReceive;

        public event YaoKongEventHander onYaoKongReceive;

        public event SerialEventHander onSerialReceive;

        #endregion
    }
}
