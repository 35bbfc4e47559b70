/*
 * Drives one plate-recognition camera through the native SDK. Connection logs in, arms the alarm
 * channel so that plate results arrive in MsgCallback, and opens a serial pass-through channel
 * that SendLed later writes display text to. MsgCallback and Trigger both turn an SDK plate result
 * into a saved JPEG, a plate string and a colour code, then raise onPlateReceive. Io drives the
 * barrier through a remote-control command. The handles m_lUserID, m_lAlarmHandle and
 * nSerialHandle are shared state where -1 means closed, so Connection must succeed before the
 * other calls, and DisConnection releases them in reverse order of creation.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;

namespace CarParking.Service.Device.SDK;

public class HkCamera : iCamera
{
    private CarParking.Comm.Logs.ILogServices _log = new CarParking.Comm.Logs.LogServices();

    private string Ip;

    private ushort Port;

    private string User;

    private string Pass;

    /// <summary>
    /// Passed to NET_DVR_SetExceptionCallBack_V30 as the message argument; it stays IntPtr.Zero for
    /// the object's whole life.
    /// </summary>
    private IntPtr Exceptionptr = IntPtr.Zero;

    /// <summary>
    /// Static, so the lock in Io serialises barrier commands across every camera instance in the
    /// process, not just this one.
    /// </summary>
    private static object objlock = new object();

    /// <summary>
    /// Armed cameras by IP. The SDK keeps one message callback for the whole process, so
    /// MsgCallback hands each alarm to the camera whose IP sent it.
    /// </summary>
    private static readonly ConcurrentDictionary<string, HkCamera> ArmedCameras = new();

    /// <summary>
    /// The callback delegates are kept in fields because native code keeps calling them after
    /// registration; a delegate that only the native side references could be garbage-collected,
    /// and the next callback would then reach freed memory.
    /// </summary>
    private HkSDK.MSGCallBack m_falarmData;

    /// <summary>
    /// SDK alarm-channel handle, where -1 means not armed; AlarmHandle and DisConnection set it and
    /// reset it.
    /// </summary>
    public int m_lAlarmHandle = -1;

    /// <summary>
    /// Login session ID that every other SDK call here needs; -1 means logged out.
    /// </summary>
    public int m_lUserID = -1;

    /// <summary>
    /// Serial pass-through handle set by SerialChannel; SendLed refuses to send while it is -1.
    /// </summary>
    private int nSerialHandle = -1;

    private HkSDK.SERIALDATACALLBACKV40 _SERIALDATACALLBACK;

    private HkSDK.EXCEPYIONCALLBACK m_fExceptionCallBack;

    private CarParking.DAL.Enums.LedTypeEnum ledType = CarParking.DAL.Enums.LedTypeEnum.YB;

    private string ledIp = "";

    /// <summary>
    /// Handlers receive the device IP, plate text, picture path and colour code, then 0, false and
    /// WayId, in the order MsgCallback and Trigger pass them.
    /// </summary>
    public event PlateResultCBEventHander? onPlateReceive;

    public event YaoKongEventHander? onYaoKongReceive;

    public event SerialEventHander? onSerialReceive;

    public IntPtr DeviceHandle { get; set; }

    public int PlayHandle { get; set; }

    public string PicturePath { get; set; }

    public iLed Led { get; set; }

    public bool IsConnection { get; set; }

    public string CameraKey { get; set; }

    public int WayId { get; set; }

    public int ParkId { get; set; }



    public HkCamera(string ip, int port, string user, string pass, string picturePath, CarParking.DAL.Enums.LedTypeEnum led, string ledip, int wayId, int parkId)
    {
        Ip = ip;
        Port = (ushort)port;
        User = user;
        Pass = pass;
        PicturePath = picturePath;
        // The LED card object is chosen by type from the factory; InitLed later asks it for the
        // first display data.
        Led = DeviceFactory.GetLedCard(led);
        IsConnection = false;
        ledType = led;
        ledIp = ledip;
        ParkId = parkId;
        WayId = wayId;
        if (m_falarmData == null)
        {
            m_falarmData = MsgCallback;
        }

        if (m_fExceptionCallBack == null)
        {
            m_fExceptionCallBack = ConnectExceptionCallBack;
        }

        if (_SERIALDATACALLBACK == null)
        {
            _SERIALDATACALLBACK = SerialDataCallBack;
        }
        // SDK logging is pointed at this fixed folder on every construction, so all cameras share
        // one log location.
        HkSDK.NET_DVR_SetLogToFile(3, "C:\\SdkLog\\", true);
    }

    private void SerialDataCallBack(int lSerialHandle, int channel, string pSendBuf, uint dwInBufferSize, uint pUser)
    {
    }

    /// <summary>
    /// AlarmHandle registers this process-wide, so it runs on an SDK thread for alarms from any
    /// armed device, and passes an alarm from another armed camera on to that camera. Exceptions
    /// are caught and logged, because an exception thrown back into native code could end the
    /// process.
    /// </summary>
    public void MsgCallback(int lCommand, ref HkSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
    {
        try
        {
            string alarmIp = Encoding.Default.GetString(pAlarmer.sDeviceIP).Split('\0')[0];
            if (alarmIp != Ip && ArmedCameras.TryGetValue(alarmIp, out var camera))
            {
                camera.MsgCallback(lCommand, ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                return;
            }
            // Command 10240 is handled as a plate result, since its payload is marshalled as
            // NET_DVR_PLATE_RESULT.
            if (lCommand == 10240)
            {
                HkSDK.NET_DVR_PLATE_RESULT pPlateInfo = default(HkSDK.NET_DVR_PLATE_RESULT);
                pPlateInfo = (HkSDK.NET_DVR_PLATE_RESULT)Marshal.PtrToStructure(pAlarmInfo, typeof(HkSDK.NET_DVR_PLATE_RESULT));
                var picfileName = Helper.RecordHelper.GetImageName(WayId, ".jpg");
                string text = PicturePath + picfileName;
                byte[] array = new byte[pPlateInfo.dwPicLen];
                Marshal.Copy(pPlateInfo.pBuffer1, array, 0, array.Length);
                FileStream fileStream;
                // The picture is written under PicFullPath() plus PicturePath plus the generated
                // name, while subscribers receive text, which has no root prefix.
                fileStream = new FileStream(Comm.AppSetting.PicFullPath() + text, FileMode.Create, FileAccess.Write);
                BinaryWriter binaryWriter = new BinaryWriter(fileStream);
                binaryWriter.Write(array);
                binaryWriter.Close();
                fileStream.Close();
                array = null;
                // GB2312 comes from the code-pages encoding provider, which DeviceFactory
                // registered when the constructor asked it for the LED card.
                string text2 = Encoding.GetEncoding("GB2312").GetString(pPlateInfo.struPlateInfo.sLicense);
                // The fixed-size license array is padded with NUL, so everything from the first
                // NUL on is cut off.
                if (text2.IndexOf("\0") != -1)
                {
                    text2 = text2.Substring(0, text2.IndexOf("\0"));
                }

                //非官方要求这里将无车牌写成 无车牌  ，但是实测会报错，官方实际接收是“_无_”。
                if (text2 != "无车牌")
                {
                    // Every plate other than the no-plate marker loses its first character, so a
                    // 9-character string becomes 8 characters.
                    text2 = text2.Substring(1, text2.Length - 1);
                }
                else
                {
                    text2 = "_无_";
                }
                _log.LogInfo("车道：" + Ip, "接收到车牌" + text2);
                // Raw colours 0 to 3 become 1 to 4. A raw 4 becomes 5, and any raw value of 5 or
                // more is left as it is; the range check then turns all of these into 0, so only 1
                // to 4 get through.
                int num = Convert.ToInt32(pPlateInfo.struPlateInfo.byColor);
                switch (num)
                {
                    case 0:
                        num = 1;
                        break;
                    case 1:
                        num = 2;
                        break;
                    case 2:
                        num = 3;
                        break;
                    case 3:
                        num = 4;
                        break;
                    case 4:
                        num = 5;
                        break;
                }
                num = ((num >= 0 && num < 5) ? num : 0);
                // The alarmer's IP is decoded and cut at its first NUL. If it is blank the event
                // is not raised at all, although the picture has already been saved.
                string text3 = Encoding.Default.GetString(pAlarmer.sDeviceIP);
                if (!string.IsNullOrWhiteSpace(text3))
                {
                    if (text3.IndexOf("\0") != -1)
                    {
                        text3 = text3.Substring(0, text3.IndexOf("\0"));
                    }
                    onPlateReceive?.Invoke(text3, text2, text, num, 0, false, WayId);
                }
            }
            else
            {
                // Command 12385 has no payload read here; it only raises onYaoKongReceive with
                // this camera's configured IP.
                if (lCommand == 12385)
                {
                    onYaoKongReceive?.Invoke(Ip);
                }
            }
        }
        catch (Exception ex)
        {
            _log.LogInfo($"{Ip}接收海康消息错误", ex.Message);
        }
    }

    /// <summary>
    /// Only these four exception codes are logged; every other code is ignored.
    /// </summary>
    private void ConnectExceptionCallBack(uint dwType, int lUserID, int lHandle, IntPtr pUser)
    {
        switch (dwType)
        {
            case 32773u:
            case 32774u:
            case 32789u:
            case 32790u:
                _log.LogInfo($"HK用户ID：{lHandle}，IP:{Ip}", "设备离线消息，可能原因网络原因或者设备关机");
                break;
        }
    }

    /// <summary>
    /// Returns DeviceHandle, which holds the login ID after a successful login and 0 after any
    /// failure or exception.
    /// </summary>
    public IntPtr Connection()
    {
        try
        {
            // Any earlier session is logged out first, so calling Connection again acts as a
            // reconnect instead of opening a second login.
            if (m_lUserID != -1)
            {
                HkSDK.NET_DVR_Logout(m_lUserID);
                m_lUserID = -1;
            }
            DeviceHandle = (IntPtr)0;
            HkSDK.NET_DVR_USER_LOGIN_INFO pLoginInfo = default(HkSDK.NET_DVR_USER_LOGIN_INFO);
            // If IP, user or password is longer than these buffers, CopyTo throws
            // ArgumentException, and the catch logs it as a connection failure.
            pLoginInfo.sDeviceAddress = new byte[129];
            pLoginInfo.sUserName = new byte[64];
            pLoginInfo.sPassword = new byte[64];
            pLoginInfo.wPort = Port;
            pLoginInfo.bUseAsynLogin = false;
            Encoding.Default.GetBytes(Ip).CopyTo(pLoginInfo.sDeviceAddress, 0);
            Encoding.Default.GetBytes(User).CopyTo(pLoginInfo.sUserName, 0);
            Encoding.Default.GetBytes(Pass).CopyTo(pLoginInfo.sPassword, 0);
            HkSDK.NET_DVR_DEVICEINFO_V40 lpDeviceInfo = default(HkSDK.NET_DVR_DEVICEINFO_V40);
            m_lUserID = HkSDK.NET_DVR_Login_V40(ref pLoginInfo, ref lpDeviceInfo);
            if (m_lUserID < 0)
            {
                _log.LogInfo(string.Format("HK用户ID：{0}，登录失败, error code= {1}，IP={2}", m_lUserID, HkSDK.NET_DVR_GetLastError(), Ip), "登录失败");
            }
            else
            {
                _log.LogInfo(Ip, "登录设备成功");
                DeviceHandle = (IntPtr)m_lUserID;
                // IsConnection reflects only arming and callback registration; the result of
                // SerialChannel is not used here.
                IsConnection = AlarmHandle();
                SerialChannel();
            }
        }
        catch (Exception ex)
        {
            _log.LogInfo($"HK连接失败,ip:{Ip}", ex.Message);
        }
        return DeviceHandle;
    }

    /// <summary>
    /// Closes any earlier alarm channel, arms a new one, then registers the message and exception
    /// callbacks. If arming fails it also logs out and resets m_lUserID, so the whole login has to
    /// be redone.
    /// </summary>
    private bool AlarmHandle()
    {
        if (m_lAlarmHandle != -1)
        {
            HkSDK.NET_DVR_CloseAlarmChan_V30(m_lAlarmHandle);
            m_lAlarmHandle = -1;
        }
        HkSDK.NET_DVR_SETUPALARM_PARAM pSetupParam = default(HkSDK.NET_DVR_SETUPALARM_PARAM);
        pSetupParam.dwSize = (uint)Marshal.SizeOf(pSetupParam);
        pSetupParam.byAlarmInfoType = 0;
        pSetupParam.byLevel = 1;
        pSetupParam.byAlarmInfoType = 0;
        pSetupParam.byRetDevInfoVersion = 0;
        pSetupParam.byRetAlarmTypeV40 = 1;
        pSetupParam.byRetVQDAlarmType = 1;
        pSetupParam.byFaceAlarmDetection = 0;
        pSetupParam.bySupport = 0;
        pSetupParam.wTaskNo = 0;
        m_lAlarmHandle = HkSDK.NET_DVR_SetupAlarmChan_V41(m_lUserID, ref pSetupParam);
        if (m_lAlarmHandle < 0)
        {
            int errcode = (int)HkSDK.NET_DVR_GetLastError();
            _log.LogInfo($"HK用户ID:{m_lUserID},错误号:{HkSDK.NET_DVR_GetErrorMsg(ref errcode)},ip:{Ip}", "布防失败");
            HkSDK.NET_DVR_Logout(m_lUserID);
            m_lUserID = -1;
            return false;
        }
        else
        {
            ArmedCameras[Ip] = this;
            _log.LogInfo(Ip, "设备布防成功");
        }
        // A failed message-callback registration is only logged; the return value comes from the
        // exception-callback registration alone.
        if (!HkSDK.NET_DVR_SetDVRMessageCallBack_V30(m_falarmData, IntPtr.Zero))
        {
            int errcode = (int)HkSDK.NET_DVR_GetLastError();
            _log.LogInfo($"HK摄像头:{Ip}:{HkSDK.NET_DVR_GetErrorMsg(ref errcode)},Port:{Port}", "回调设置失败");
        }
        return HkSDK.NET_DVR_SetExceptionCallBack_V30(0u, Exceptionptr, m_fExceptionCallBack, IntPtr.Zero);
    }

    private bool SerialChannel()
    {
        HkSDK.SERIALSTART_V40 pStart = default(HkSDK.SERIALSTART_V40);
        pStart.dwSerialType = 2u;
        pStart.bySerialNum = 1;
        int num = Marshal.SizeOf(pStart);
        pStart.dwSize = (uint)num;
        // The start struct is marshalled into unmanaged memory because the SDK call takes it as a
        // pointer plus a size.
        IntPtr intPtr = Marshal.AllocCoTaskMem(num);
        Marshal.StructureToPtr(pStart, intPtr, fDeleteOld: true);
        // _SERIALDATACALLBACK receives incoming serial data, but its body is empty, so that data
        // is dropped.
        nSerialHandle = HkSDK.NET_DVR_SerialStart_V40(m_lUserID, intPtr, (uint)num, _SERIALDATACALLBACK, 0u);
        if (nSerialHandle < 0)
        {
            int errcode = (int)HkSDK.NET_DVR_GetLastError();
            _log.LogInfo($"{HkSDK.NET_DVR_GetErrorMsg(ref errcode)},IP:{Ip}", "HK串口透传启动失败");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Starts live view of channel 1 in the given window handle. PlayHandle is negative on failure,
    /// and Snap captures from the same handle.
    /// </summary>
    public int StartPlay(IntPtr pictureBox)
    {
        HkSDK.NET_DVR_PREVIEWINFO lpPreviewInfo = default(HkSDK.NET_DVR_PREVIEWINFO);
        lpPreviewInfo.hPlayWnd = pictureBox;
        lpPreviewInfo.lChannel = short.Parse("1");
        lpPreviewInfo.dwStreamType = 0u;
        lpPreviewInfo.dwLinkMode = 0u;
        lpPreviewInfo.bBlocked = true;
        lpPreviewInfo.dwDisplayBufNum = 1u;
        lpPreviewInfo.byProtoType = 0;
        lpPreviewInfo.byPreviewMode = 0;
        _log.LogInfo("开始调用预览", "IP：" + Ip + ",句柄：" + pictureBox.ToString());
        IntPtr userData = IntPtr.Zero;
        PlayHandle = HkSDK.NET_DVR_RealPlay_V40(m_lUserID, ref lpPreviewInfo, null, userData);
        if (PlayHandle < 0)
        {
            uint lastError = HkSDK.NET_DVR_GetLastError();
            _log.LogInfo("调用预览失败", "IP：" + Ip + ", error code= " + lastError.ToString() + ",句柄：" + pictureBox.ToString());
        }
        return PlayHandle;
    }

    /// <summary>
    /// Returns 0 only when a preview was running and stopped; otherwise returns -1 and leaves
    /// PlayHandle unchanged.
    /// </summary>
    public int StopPlay()
    {
        if (PlayHandle != -1 && HkSDK.NET_DVR_StopRealPlay(PlayHandle))
        {
            PlayHandle = -1;
            return 0;
        }
        return -1;
    }

    /// <summary>
    /// Each call opens 实时流数据.ps in the working directory with FileMode.Create, so the file only
    /// ever holds the latest buffer.
    /// </summary>
    public void PlayCallBack(int lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr pUser)
    {
        if (dwBufSize > 0)
        {
            byte[] array = new byte[dwBufSize];
            Marshal.Copy(pBuffer, array, 0, (int)dwBufSize);
            FileStream fileStream = new FileStream("实时流数据.ps", FileMode.Create);
            int count = (int)dwBufSize;
            fileStream.Write(array, 0, count);
            fileStream.Close();
        }
    }

    public bool GetIoStatus(int io)
    {
        return false;
    }

    /// <summary>
    /// Saves a frame from the live preview, so StartPlay must have succeeded first. Returns the
    /// path relative to the picture root, or an empty string on failure.
    /// </summary>
    public string Snap()
    {
        var picfileName = Helper.RecordHelper.GetImageName(WayId, ".jpg");
        var fileName = Comm.AppSetting.PicFullPath() + PicturePath + picfileName;
        if (HkSDK.NET_DVR_CapturePicture(PlayHandle, fileName))
        {
            return PicturePath + picfileName;
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// Requests an on-demand snapshot and reports it through onPlateReceive, just as an alarm
    /// would. Returns 0 when the snapshot call succeeds and -1 when it fails or throws; errors are
    /// logged.
    /// </summary>
    public int Trigger()
    {
        IntPtr snapBuffer = IntPtr.Zero;
        var result = -1;
        try
        {
            var picfileName = Helper.RecordHelper.GetImageName(WayId, ".jpg");
            var fileName = PicturePath + picfileName;
            HkSDK.NET_DVR_MANUALSNAP pSnapParam = default(HkSDK.NET_DVR_MANUALSNAP);
            HkSDK.NET_DVR_PLATE_RESULT pPlateInfo = default(HkSDK.NET_DVR_PLATE_RESULT);
            byte[] picData = new byte[2097152];
            // pBuffer1 gets a 2097152-byte (2 MB) unmanaged buffer for the SDK to write the
            // picture into.
            pPlateInfo.pBuffer1 = snapBuffer = Marshal.AllocHGlobal(2097152);
            if (HkSDK.NET_DVR_ManualSnap(m_lUserID, ref pSnapParam, ref pPlateInfo))
            {
                result = 0;
                uint picSize = pPlateInfo.dwPicLen;
                // With no picture data no file is written, but the event below still fires with
                // the generated path.
                if (pPlateInfo.dwPicLen > 0)
                {
                    byte[] array = new byte[picSize];
                    Marshal.Copy(pPlateInfo.pBuffer1, array, 0, array.Length);
                    FileStream fileStream = new FileStream(Comm.AppSetting.PicFullPath() + fileName, FileMode.Create, FileAccess.Write);
                    BinaryWriter binaryWriter = new BinaryWriter(fileStream);
                    binaryWriter.Write(array);
                    binaryWriter.Close();
                    fileStream.Close();
                    array = null;
                }

                string plateNumber = Encoding.GetEncoding("GB2312").GetString(pPlateInfo.struPlateInfo.sLicense);
                // Unlike the alarm path, every NUL is removed instead of cutting at the first one.
                if (plateNumber.Contains("\0"))
                {
                    plateNumber = plateNumber.Replace("\0", "");
                }

                //非官方要求这里将无车牌写成 无车牌  ，但是实测会报错，官方实际接收是“_无_”。
                plateNumber = (plateNumber == "无车牌") ? "_无_" : plateNumber.Substring(1, plateNumber.Length - 1);
                // Same colour mapping as MsgCallback: raw 0 to 3 give 1 to 4, and everything else
                // ends as 0.
                int iColor = Convert.ToInt32(pPlateInfo.struPlateInfo.byColor);
                switch (iColor)
                {
                    case 0: iColor = 1; break;
                    case 1: iColor = 2; break;
                    case 2: iColor = 3; break;
                    case 3: iColor = 4; break;
                    case 4: iColor = 5; break;
                }
                iColor = (iColor >= 0 && iColor < 5) ? iColor : 0;
                // Ip here is the configured address, not one read back from the device.
                onPlateReceive?.Invoke(Ip, plateNumber, fileName, iColor, 0, false, WayId);
            }
        }
        catch (Exception ex)
        {
            _log.LogError("海康相机抓拍图像错误", ex);
        }
        Marshal.FreeHGlobal(snapBuffer);
        return result;
    }

    /// <summary>
    /// ioPort 0 sends gate-control value 1, logged as opening; any other value sends 0, logged as
    /// closing. Returns 0 on success and -1 on failure or exception.
    /// </summary>
    public int Io(int ioPort)
    {
        try
        {
            lock (objlock)
            {
                HkSDK.NET_DVR_BARRIERGATE_CFG pBararrierGateCtrl = default(HkSDK.NET_DVR_BARRIERGATE_CFG);
                pBararrierGateCtrl.dwChannel = 1u;
                pBararrierGateCtrl.byLaneNo = 1;
                pBararrierGateCtrl.byBarrierGateCtrl = ((byte)((ioPort == 0) ? 1 : 0));
                pBararrierGateCtrl.byRes = new byte[14];
                int num = Marshal.SizeOf<HkSDK.NET_DVR_BARRIERGATE_CFG>(pBararrierGateCtrl);
                pBararrierGateCtrl.dwSize = (uint)num;
                // The gate struct is marshalled into unmanaged memory and passed, with its size,
                // to remote-control command 3128.
                IntPtr lpInBuffer = Marshal.AllocCoTaskMem(num);
                Marshal.StructureToPtr(pBararrierGateCtrl, lpInBuffer, fDeleteOld: true);
                if (HkSDK.NET_DVR_RemoteControl(m_lUserID, 3128, lpInBuffer, num))
                {
                    _log.LogInfo("系统", (ioPort == 0) ? "开闸返回成功" : "关闸返回成功");
                    return 0;
                }
                else
                {
                    _log.LogInfo("系统", (ioPort == 0) ? "开闸返回失败" : "关闸返回失败");
                }
            }
        }
        catch (Exception ex)
        {
            _log.LogError("海康开关闸发生错误， ", ex.Message);
        }
        return -1;
    }

    /// <summary>
    /// Gets the initial display data from the LED card object and sends it over the serial channel;
    /// any exception gives false.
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
    /// Returns false for a null or empty list or when there is no serial channel. Otherwise it
    /// sends each item's text on serial channel 1 with its pos value and waits 100 ms after each
    /// one, so 3 items block the caller for about 300 ms.
    /// </summary>
    public bool SendLed(List<LedData> array)
    {
        try
        {
            if (array is null || array.Count == 0)
            {
                return false;
            }
            if (nSerialHandle == -1)
            {
                _log.LogError(" 串口通道未建立成功", "不推送消息");
                return false;
            }
            uint PC = 1;
            foreach (LedData led in array)
            {
                HkSDK.NET_DVR_SerialSend(nSerialHandle, 1, led.text, (uint)led.pos);
                uint num = HkSDK.NET_DVR_GetLastError();
                Thread.Sleep(100);
            }
            return PC == 1u;
        }
        catch (Exception ex)
        {
            _log.LogError("推送主板信息错误", ex);
        }
        return false;
    }

    /// <summary>
    /// Releases in reverse order of Connection: serial channel, alarm channel, then login. Serial
    /// and alarm handles are reset only when closing succeeds, so a later call tries them again;
    /// the login ID is reset either way.
    /// </summary>
    public bool DisConnection()
    {
        bool isSuccess = true;
        try
        {
            if (nSerialHandle != -1)
            {
                if (!HkSDK.NET_DVR_SerialStop(nSerialHandle))
                {
                    _log.LogError("关闭串口失败", $"错误号:{HkSDK.NET_DVR_GetLastError()}, ip:{Ip}");
                }
                else
                {
                    nSerialHandle = -1;
                }
            }

            if (m_lAlarmHandle != -1)
            {
                if (!HkSDK.NET_DVR_CloseAlarmChan_V30(m_lAlarmHandle))
                {
                    _log.LogError("撤防失败", $"错误号:{HkSDK.NET_DVR_GetLastError()}, ip:{Ip}");
                }
                else
                {
                    m_lAlarmHandle = -1;
                    ArmedCameras.TryRemove(new KeyValuePair<string, HkCamera>(Ip, this));
                }
            }

            if (m_lUserID >= 0)
            {
                HkSDK.NET_DVR_Logout(m_lUserID);
            }
            m_lUserID = -1;
            IsConnection = false;
        }
        catch (Exception)
        {
            isSuccess = false;
        }
        return isSuccess;
    }


    public void Lock(bool isLock)
    {

    }
}
