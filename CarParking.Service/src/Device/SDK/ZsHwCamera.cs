/*
 * Wraps one plate-recognition camera through native VzLPRClient calls imported from ZsHwSDK.
 * Connection opens the device, starts serial channel 0 (lane display) and channel 1 (payment
 * codes), and registers the plate callback. Connection must succeed first, because StartPlay,
 * Snap, Io, SendLed and DisConnection all use the handles it stores. Native callbacks arrive in
 * OnPlateResult and OnserialRECV, which turn them into the onPlateReceive, onYaoKongReceive and
 * onSerialReceive events. DisConnection stops both channels and the live view before closing the
 * device.
 */
using CarParking.Comm;
using CarParking.Comm.Logs;
using CarParking.DAL.Enums;
using CarParking.Service.Helper;
using Serilog.Core;
using System.Runtime.InteropServices;
using System.Text;
using static CarParking.Service.Device.SDK.ZsHwSDK;

namespace CarParking.Service.Device.SDK;

public class ZsHwCamera : iCamera
{
    private string Ip;
    private UInt16 Port;
    private string User;
    private string Pass;
    public nint DeviceHandle { get; set; }
    public int PlayHandle { get; set; }
    public string CameraKey { get; set; }
    public string PicturePath { get; set; }
    public iLed Led { get; set; }
    public int WayId { get; set; }
    /// <summary>
    /// Held in a field so the delegate passed to native code stays reachable. If the garbage
    /// collector collected it while the camera still called it, the callback would crash.
    /// </summary>
    private VZLPRC_PLATE_INFO_CALLBACK m_PlateResultCB;
    /// <summary>
    /// One delegate serves both serial channels, and OnserialRECV tells them apart by handle.
    /// </summary>
    private VZDEV_SERIAL_RECV_DATA_CALLBACK serial_recv_;
    /// <summary>
    /// Handle of serial channel 0, which SendLed writes display frames to. A value of 0 means the
    /// channel is not open.
    /// </summary>
    private int serial_handle_;
    private int serial_parkinglot_;
    /// <summary>
    /// Static, so the lock in Io is shared by every ZsHwCamera instance and barrier commands for
    /// all lanes run one at a time.
    /// </summary>
    private static object objlock = new object();
    /// <summary>
    /// Handle of serial channel 1. Data arriving on this handle is treated as a payment code.
    /// </summary>
    private int serial_payCode_;

    private ILogServices _log = new LogServices();
    /// <summary>
    /// Queries the camera on every read and is true only when the native call sets the flag to 1.
    /// </summary>
    public bool IsConnection
    {
        get
        {
            byte isOpen = 0;
            VzLPRClient_IsConnected((int)DeviceHandle, ref isOpen);
            return isOpen == 1 ? true : false;
        }
    }
    /// <summary>
    /// The port is cast to UInt16, so 65536 becomes 0. The display card is chosen from ledType, and
    /// nothing is contacted until Connection is called.
    /// </summary>
    public ZsHwCamera(string ip, int port, string user, string pass, LedTypeEnum ledType, int wayId, string picturePath)
    {
        this.Ip = ip;
        this.Port = (UInt16)port;
        this.User = user;
        this.Pass = pass;
        this.PicturePath = picturePath;
        Led = DeviceFactory.GetLedCard(ledType);
        this.WayId = wayId;
    }

    public nint Connection()
    {
        try
        {
            // A zero handle means the open failed. In that case no channels or callback are set
            // up.
            DeviceHandle = VzLPRClient_Open(this.Ip, this.Port, this.User, this.Pass);
            if (DeviceHandle == IntPtr.Zero)
            {
                _log.LogError(Ip + "连接相机失败：VzLPRClient_Open 返回 0", "");
                return IntPtr.Zero;
            }
            serial_recv_ = new VZDEV_SERIAL_RECV_DATA_CALLBACK(OnserialRECV);
            // A failure to start either channel is only logged, and Connection still returns the
            // device handle.
            serial_handle_ = VzLPRClient_SerialStart((int)DeviceHandle, 0, serial_recv_, (IntPtr)0);

            serial_payCode_ = VzLPRClient_SerialStart((int)DeviceHandle, 1, serial_recv_, (IntPtr)0);
            if (serial_handle_ == 0)
            {
                _log.LogError(Ip + "打开透传485数据通道错误，结果为：", serial_handle_.ToString());
            }

            if (serial_payCode_ == 0)
            {
                _log.LogError(Ip + "打开付款码通道错误，结果为：", serial_payCode_.ToString());
            }

            m_PlateResultCB = new VZLPRC_PLATE_INFO_CALLBACK(OnPlateResult);
            VzLPRClient_SetPlateInfoCallBack((int)DeviceHandle, m_PlateResultCB, (IntPtr)0, 1);
            return DeviceHandle;
        }
        catch (AccessViolationException ex)
        {
            _log.LogError(Ip + "连接相机发生内存访问违规（AccessViolationException）", ex.Message);
            return IntPtr.Zero;
        }
    }

    public int StartPlay(nint pictureBox)
    {
        // Draws into the given native control handle. PlayHandle is kept for StopPlay and
        // DisConnection.
        PlayHandle = VzLPRClient_StartRealPlay((int)DeviceHandle, pictureBox);
        return PlayHandle;
    }

    public bool GetIoStatus(int io)
    {
        int[] ioInfo = new int[1];
        // Pinned so native code can write the input value straight into the array. It is freed
        // right after the call.
        GCHandle gch = GCHandle.Alloc(ioInfo, GCHandleType.Pinned);
        IntPtr pitio = gch.AddrOfPinnedObject();
        VzLPRClient_GetGPIOValue((int)DeviceHandle, io, pitio);
        gch.Free();
        // An input that reads 0 is reported as true, and any other value as false.
        if (ioInfo[0] == 0)
            return true;
        else
            return false;
    }
    /// <summary>
    /// Saves the file under AppSetting.PicFullPath() and returns only the generated name, and only
    /// when the native save returns 0. A failure or exception yields an empty string.
    /// </summary>
    public string Snap()
    {
        string fileName = "";
        try
        {
            var name = RecordHelper.GetImageName(WayId, ".jpg");

            if (VzLPRClient_SaveSnapImageToJpeg((int)DeviceHandle, AppSetting.PicFullPath() + name) == 0)
            {
                fileName = name;
            }
        }
        catch (Exception ex)
        {
            _log.LogError("臻识相机抓拍图像错误", ex);
        }
        return fileName;
    }
    private int OnPlateResult(int handle, IntPtr pUserData, IntPtr pResult, uint uNumPlates, VZ_LPRC_RESULT_TYPE eResultType, IntPtr pImgFull, IntPtr pImgPlateClip)
    {
        // Timeout results are ignored. Every other result saves the full image and raises one
        // event.
        if (eResultType == VZ_LPRC_RESULT_TYPE.VZ_LPRC_RESULT_TIME_OUT)
        {
            return 0;
        }
        else
        {
            try
            {
                //车牌识别结果类型
                VZ_LPR_MSG_PLATE_INFO Lpr_Msg_Plate_Info = new VZ_LPR_MSG_PLATE_INFO();

                TH_PlateResult result = (TH_PlateResult)Marshal.PtrToStructure(pResult, typeof(TH_PlateResult));
                string gb2312 = "";


                // The plate is decoded from the GB2312 license bytes only when CameraKey is blank.
                // Otherwise it stays an empty string.
                if (string.IsNullOrWhiteSpace(CameraKey))
                {
                    Console.WriteLine(BitConverter.ToString(result.license));
                    gb2312 = Encoding.GetEncoding("GB2312").GetString(result.license);
                }
                Lpr_Msg_Plate_Info.plate = gb2312;//车牌号 
                var fileName = RecordHelper.GetImageName(WayId, ".jpg");
                // Callers get PicturePath plus the name, while the file itself is written under
                // PicFullPath.
                var path = $"{PicturePath}{fileName}";

                VzLPRClient_ImageSaveToJpeg(pImgFull, Path.Combine(AppSetting.PicFullPath(), fileName), 100);
                Lpr_Msg_Plate_Info.img_path = path;

                string plate = Lpr_Msg_Plate_Info.plate;
                // Strips every NUL character, so zero bytes left in the license array do not end
                // up in the plate text.
                if (plate.IndexOf("\0") != -1)
                {
                    plate = plate.Replace("\0", "");
                }
                plate = plate.Replace("\0?", "");

                // An IO-triggered result goes to onYaoKongReceive when that event has a
                // subscriber. With no subscriber, it falls through to onPlateReceive with the
                // trigger flag set to true.
                if (eResultType == VZ_LPRC_RESULT_TYPE.VZ_LPRC_RESULT_IO_TRIGGER && onYaoKongReceive != null)
                {
                    onYaoKongReceive(this.Ip);
                }
                else
                {
                    if (onPlateReceive != null)
                    {
                        onPlateReceive(this.Ip, plate, Lpr_Msg_Plate_Info.img_path, result.nColor, result.nType, (eResultType == VZ_LPRC_RESULT_TYPE.VZ_LPRC_RESULT_IO_TRIGGER), this.WayId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the callback still returns 0, so no exception reaches
                // native code.
                _log.LogError("臻识相机识别错误", ex);

            }
        }
        return 0;
    }

    public int StopPlay()
    {
        return VzLPRClient_StopRealPlay(PlayHandle);
    }

    /// <summary>
    /// Only requests a recognition. The result arrives later through OnPlateResult.
    /// </summary>
    public int Trigger()
    {
        return VzLPRClient_ForceTrigger((int)DeviceHandle);
    }

    /// <summary>
    /// Pulses output ioPort with duration 1000 and retries once if the first call returns a nonzero
    /// code. Returns 0 on success, the second native code on failure, or 1 on an exception. Port 0
    /// is logged as opening the barrier and any other port as closing it.
    /// </summary>
    public int Io(int ioPort)
    {
        try
        {

            lock (objlock)
            {
                string io = ioPort == 0 ? "开闸" : "关闸";

                int t = VzLPRClient_SetIOOutputAuto((int)DeviceHandle, ioPort, 1000);//1是从相机接线关闸
                if (t != 0)
                {
                    t = VzLPRClient_SetIOOutputAuto((int)DeviceHandle, ioPort, 1000);//1是从相机接线关闸
                }
                if (t == 0)
                {
                    _log.LogInfo(io, "返回成功");
                }
                else
                {
                    _log.LogInfo(io, "返回失败");

                }
                return t;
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

    /// <summary>
    /// Only data on the payment-code handle is handled, and channel 0 input is ignored. Each
    /// callback is decoded as UTF-8 on its own. A chunk larger than 10240 bytes makes BlockCopy
    /// throw, which is caught and logged.
    /// </summary>
    private int OnserialRECV(int nSerialHandle, IntPtr pRecvData, int uRecvSize, IntPtr pUserData)
    {
        try
        {
            Byte[] serialData = new Byte[10240];
            int dataLength = 0;
            if (nSerialHandle == serial_payCode_)
            {
                if (pRecvData != IntPtr.Zero && uRecvSize > 0)
                {
                    byte[] data = new byte[uRecvSize];
                    Marshal.Copy(pRecvData, data, 0, uRecvSize);
                    Buffer.BlockCopy(data, 0, serialData, dataLength, uRecvSize);
                    dataLength += uRecvSize;
                    if (dataLength > 0)
                    {

                        byte[] realData = new byte[dataLength];
                        Buffer.BlockCopy(serialData, 0, realData, 0, dataLength);
                        var dkm = Encoding.GetEncoding("UTF-8").GetString(realData);

                        if (!string.IsNullOrWhiteSpace(dkm))
                        {
                            _log.LogInfo(Ip + "接收到付款码：", dkm);
                            // Carriage returns are removed only after logging, and line feeds are
                            // kept.
                            dkm = dkm.Replace("\r", "");
                            onSerialReceive?.Invoke(dkm);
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
    /// Sends the frames built by Led.Init to the display. Returns false if either step throws.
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
    /// For each item, pins its text and writes its first pos bytes to channel 0. Null items and
    /// items with pos ≤ 0 are skipped, and a 100 ms pause follows each write. Returns true once the
    /// loop finishes, without checking native send results.
    /// </summary>
    public bool SendLed(List<LedData> array)
    {
        try
        {
            if (array == null || array.Count == 0)
                return false;
            foreach (var sendit in array)
            {
                if (sendit != null)
                {
                    if (sendit.pos > 0)
                    {
                        GCHandle gch = GCHandle.Alloc(sendit.text, GCHandleType.Pinned);
                        IntPtr serial_data_pointer = gch.AddrOfPinnedObject();
                        VzLPRClient_SerialSend(serial_handle_, serial_data_pointer, sendit.pos);
                        Thread.Sleep(100);
                        if (gch.IsAllocated)
                        {
                            gch.Free();
                        }

                    }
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
    /// Each serial handle is stopped only when nonzero and is then reset to 0, so a second call
    /// skips it. Stop errors are only logged. The device is closed in every case, and the method
    /// returns false only when an exception is thrown.
    /// </summary>
    public bool DisConnection()
    {
        bool result = true;
        try
        {
            var t = 0;
            if (serial_handle_ != 0)
            {
                t = VzLPRClient_SerialStop(serial_handle_);
                if (t != 0)
                {
                    _log.LogError("关闭透传485数据通道错误，结果为：", t.ToString());
                }
                serial_handle_ = 0;
            }
            if (serial_payCode_ != 0)
            {
                t = VzLPRClient_SerialStop(serial_payCode_);
                if (t != 0)
                {
                    _log.LogError("关闭付款码通道错误，结果为：", t.ToString());
                }
                serial_payCode_ = 0;
            }
            if (PlayHandle > 0)
            {
                t = VzLPRClient_StopRealPlay(PlayHandle);
                PlayHandle = 0;
            }
            VzLPRClient_Close((int)DeviceHandle);

        }
        catch (Exception ex)
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Raised from the native callbacks. When an event has no subscribers, its data is dropped.
    /// </summary>
    public event PlateResultCBEventHander onPlateReceive;
    public event YaoKongEventHander onYaoKongReceive;
    public event SerialEventHander onSerialReceive;
}
