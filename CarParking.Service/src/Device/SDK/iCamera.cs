/*
 * The contract every lane camera wrapper fulfils (ZsCamera, ZsHwCamera, QyCamera, HkCamera,
 * XinLuTongCamera, HxCamera), and the event signatures its native callbacks are turned into.
 * Connection has to succeed before the other calls, since they all use the handle it stores.
 * IsConnection is read-only: most wrappers ask the device on every read rather than keep a flag.
 */
using System;
using System.Collections.Generic;

namespace CarParking.Service.Device.SDK
{
    /// <summary>
    /// 识别结果：相机 IP、车牌、图片路径、车牌颜色、车牌类型、是否 IO 触发、车道 Id
    /// </summary>
    public delegate void PlateResultCBEventHander(string ip, string carNo, string imagePath, int carNoColor, int carNoType, bool isIo, int wayId);

    /// <summary>
    /// 485 串口收到的文本（如付款码）
    /// </summary>
    public delegate void SerialEventHander(string data);

    /// <summary>
    /// 遥控器 / IO 触发，参数为相机 IP
    /// </summary>
    public delegate void YaoKongEventHander(string ip);

    public interface iCamera
    {
        /// <summary>
        /// 连接设备句柄，IntPtr.Zero 表示未连接
        /// </summary>
        IntPtr DeviceHandle { get; set; }

        /// <summary>
        /// 视频播放句柄；0 或 -1 表示未在播放
        /// </summary>
        int PlayHandle { get; set; }

        /// <summary>
        /// 图片文件路径
        /// </summary>
        string PicturePath { get; set; }

        /// <summary>
        /// 控制板对象；没有对应驱动的屏类型为 null
        /// </summary>
        iLed Led { get; set; }

        /// <summary>
        /// 摄像头唯一值
        /// </summary>
        string CameraKey { get; set; }

        /// <summary>
        /// 通道Id
        /// </summary>
        int WayId { get; set; }

        /// <summary>
        /// 当前是否在线
        /// </summary>
        bool IsConnection { get; }

        event PlateResultCBEventHander onPlateReceive;
        event YaoKongEventHander onYaoKongReceive;
        event SerialEventHander onSerialReceive;

        /// <summary>
        /// 连接设备，失败返回 IntPtr.Zero
        /// </summary>
        IntPtr Connection();

        /// <summary>
        /// 播放视频到窗口句柄，失败返回 0 或负数
        /// </summary>
        int StartPlay(IntPtr pictureBox);

        int StopPlay();

        bool GetIoStatus(int io);

        /// <summary>
        /// 抓拍，返回图片路径，失败为空串
        /// </summary>
        string Snap();

        /// <summary>
        /// 强制触发识别，0 表示成功
        /// </summary>
        int Trigger();

        /// <summary>
        /// 开关闸 (0-开闸 1-关闸)，0 表示成功
        /// </summary>
        int Io(int ioPort);

        void Lock(bool isLock);

        bool InitLed();

        bool SendLed(List<LedData> array);

        bool DisConnection();
    }
}
