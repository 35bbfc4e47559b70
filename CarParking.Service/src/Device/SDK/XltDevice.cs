/*
 * Wraps a native camera SDK handle for a plate-recognition camera. It opens and closes the
 * connection, polls connection state, and sends barrier, capture, clock, overlay and LCD commands
 * that mostly return true only when the SDK answers S_OK. Recognition results arrive on an SDK
 * callback that filters them, splits a colour prefix off the plate text, decodes the append data
 * and copies every image into managed arrays before queueing a ResultData. A background thread
 * started by StartResult drains that queue, writes the plate image as BMP and the last snapshot as
 * JPG into per-day folders, and raises the result event with an HvResult. The _is_push_result flag
 * ties these together: StartResult sets it, StopResult and CloseDevice clear it, and the drain
 * loop runs only while it is set.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using CarParking.Comm;

namespace CarParking.Service.Device.SDK
{
    /// <summary>
    /// 新龙天停车场相机设备关键类
    /// </summary>
    public class HvDevice
    {
        /// <summary>
        /// Listener signature for finished results. Handlers run on the drain thread one at a time,
        /// so a slow handler delays every later result.
        /// </summary>
        public delegate void ResultInfoDelegate(HvResult result);
        public delegate void HVAPI_CALLBACK_SERIAL(IntPtr pUserData, int nChannel, byte[] bData, int uDataSize);
        /// <summary>
        /// Listener signature for the vehicle-presence status; it receives the raw status value on
        /// the thread the SDK uses for that callback.
        /// </summary>
        public delegate void CarRetentionDelegate(uint dwStatus);

        private string PicPath { get; set; } = "";
        /// <summary>
        /// Raised once per dequeued result, after its pictures have been written.
        /// </summary>
        public event ResultInfoDelegate? _push_result_deleagte;
        public event HVAPI_CALLBACK_SERIAL? _serial_receive;
        /// <summary>
        /// Raised from the status callback, which StartResult registers, so it can fire at any time
        /// after a start.
        /// </summary>
        public event CarRetentionDelegate? _push_car_retention_status_deleagte;
        /// <summary>
        /// True between a successful StartResult and the next StopResult or CloseDevice. It keeps
        /// StartResult from registering twice and is also the loop condition of the drain thread.
        /// </summary>
        private bool _is_push_result = false;
        /// <summary>
        /// Native handle from HVAPI_OpenEx. IntPtr.Zero means not open, and every command checks it
        /// before calling the SDK.
        /// </summary>
        public IntPtr _handle = IntPtr.Zero;
        private String _ip = String.Empty;

        /// <summary>
        /// The callback delegates are kept in fields because the SDK only receives raw pointers
        /// from Marshal.GetFunctionPointerForDelegate, which do not keep a delegate alive. Holding
        /// them here keeps them callable for the life of this object.
        /// </summary>
        private HVAPI_CALLBACK_RESULT _result;
        private HVAPI_CALLBACK_CAR_RETENTION_EVENT_STATUS _car_retention_status;

        /// <summary>
        /// Hand-off between the SDK callback thread, which enqueues, and the drain thread, which
        /// dequeues. The concurrent queue lets both sides run without a lock.
        /// </summary>
        private ConcurrentQueue<ResultData> _queue = new ConcurrentQueue<ResultData>();

        public string GetDeviceIP()
        {
            return this._ip;
        }
        public HvDevice()
        {
            // Bound once here so the same delegate instances are passed on every start.
            _result = CALLBACK_RESULT;
            _car_retention_status = CALLBACK_CAR_RETENTION_STATUS;
        }

        public bool OpenDevice(String ip, string picturePath)
        {
            // Rejects null, empty or non-IP text before any SDK call, leaving the previous handle
            // and address unchanged.
            if (ip == null || ip == String.Empty || !Util.IsIP(ip))
            {
                return false;
            }
            this.PicPath = picturePath;
            this._ip = ip;
            _handle = HvDeviceSDK.HVAPI_OpenEx(ip, null);
            // Success only means that a handle was returned. GetConnectStatus tells whether the
            // camera is actually reachable.
            return _handle != IntPtr.Zero;
        }
        public void CloseDevice()
        {
            if (_handle != IntPtr.Zero)
            {
                try
                {
                    // Receiving is stopped before the handle is closed. An exception here is only
                    // logged, so the close below still runs.
                    if (_is_push_result)
                    {
                        var stopHr = HvDeviceSDK.HVAPI_StopRecvResult(_handle);
                        Console.WriteLine($"[XLT] StopRecvResult ip={_ip} hr={(int)stopHr}");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[XLT] StopRecvResult exception ip={_ip}: {ex.Message}");
                }
                // The flag is cleared in both branches. This lets the drain thread exit, and it
                // stops a later StartResult on a reopened handle from being skipped as already
                // started.
                _is_push_result = false;
                var closeHr = HvDeviceSDK.HVAPI_CloseEx(_handle);
                Console.WriteLine($"[XLT] CloseEx ip={_ip} hr={(int)closeHr}");
                _handle = IntPtr.Zero;
            }
            else
            {
                _is_push_result = false;
            }
        }
        public bool GetConnectStatus()
        {
            if (this._handle == IntPtr.Zero)
                return false;

            // The states are compared as raw unsigned values exactly as the SDK returns them.
            const uint DEVICE_TYPE_NORMAL = 4294901763;
            const uint HV_DEVICE_UNCONNECTED = 4294902784;
            const uint HV_DEVICE_CONNECTTING = 4294902785;
            const uint HV_DEVICE_UNINTIALIZED = 4294902786;
            const uint HV_DEVICE_INITIALIZING = 4294902787;
            const uint HV_DEVICE_INITIALIZED = 4294902789;
            const uint HV_DEVICE_ERROR = 4294902790;

            // 新龙天状态常是短暂的“未初始化”过渡态，单次读到就判离线会误判，这里做短时重试。
            for (int i = 0; i < 10; i++)
            {
                uint status = HV_DEVICE_UNCONNECTED;
                HRESULT hr = HvDeviceSDK.HVAPI_GetConnStatusEx(this._handle, DEVICE_TYPE_NORMAL, out status);
                Console.WriteLine($"[XLT] GetConnStatusEx ip={_ip} handle={_handle} hr={(int)hr} state=0x{status:X8} retry={i}");

                if ((int)hr == (int)HRESULT.S_OK)
                {
                    if (status == HV_DEVICE_INITIALIZED || status == HV_DEVICE_INITIALIZING || status == HV_DEVICE_CONNECTTING)
                        return true;
                    if (status == HV_DEVICE_UNINTIALIZED || status == HV_DEVICE_ERROR)
                        return false;
                }

                Thread.Sleep(200);
            }

            return false;
        }
        public int GetLCDStatus()
        {
            var value = -1;
            if (this._handle == IntPtr.Zero)
                return value;
            // The SDK return code is ignored. The method therefore returns -1 both when there is
            // no handle and whenever the SDK leaves the value unwritten.
            HvDeviceSDK.HVAPI_GetLCDStatus(this._handle, ref value);
            return value;

        }
        public bool StartResult()
        {
            if (_handle == IntPtr.Zero)
            {
                Console.WriteLine($"[XLT] StartResult fail: handle=0 ip={_ip}");
                return false;
            }

            // A second call while already receiving returns true without registering again or
            // starting another drain thread.
            if (_is_push_result)
            {
                Console.WriteLine($"[XLT] StartResult already started ip={_ip} handle={_handle}");
                return true;
            }

            int HVAPI_CALLBACK_TYPE_CAR_RETENTION_EVENT_STATUS = unchecked((int)0xFFFF0036);

            // The presence callback is registered first. Its result is only logged, so result
            // reception is still attempted if this registration fails.
            HRESULT setCbHr = HvDeviceSDK.HVAPI_SetCallBackEx(
                this._handle,
                Marshal.GetFunctionPointerForDelegate(_car_retention_status),
                IntPtr.Zero,
                0,
                HVAPI_CALLBACK_TYPE_CAR_RETENTION_EVENT_STATUS,
                IntPtr.Zero);

            Console.WriteLine($"[XLT] SetCallBackEx ip={_ip} hr={(int)setCbHr}");

            HRESULT startHr = HRESULT.E_FAIL;

            // 设备连接刚恢复时会短暂 busy，给 SDK 几次重试窗口，避免永久卡在 _push_result=false。
            for (int i = 0; i < 8; i++)
            {
                startHr = HvDeviceSDK.HVAPI_StartRecvResult(
                    this._handle,
                    Marshal.GetFunctionPointerForDelegate(_result),
                    IntPtr.Zero,
                    0,
                    0,
                    0,
                    0,
                    4294903040u);

                Console.WriteLine($"[XLT] StartRecvResult ip={_ip} handle={_handle} StartRecvHr={(int)startHr} retry={i}");

                if ((int)startHr == (int)HRESULT.S_OK)
                {
                    _is_push_result = true;
                    Thread backgroundThread = new Thread(this.doWork_PushResult) { IsBackground = true };
                    backgroundThread.Start();
                    return true;
                }

                Thread.Sleep(300);
            }

            return false;
        }

        /// <summary>
        /// Consumer side of the queue. It runs on the background thread until the flag clears and
        /// turns each ResultData into an HvResult with saved picture paths. An item already
        /// dequeued is finished even if the flag clears in the meantime.
        /// </summary>
        private void doWork_PushResult()
        {
            while (_is_push_result)
            {
                ResultData? result = null;
                if (_queue.TryDequeue(out result))
                {
                    if (result != null)
                    {
                        HvResult hvResult = new HvResult();

                        String minImgPath = String.Empty;
                        String maxImgPath = String.Empty;
                        // 图片保存仍在本层完成（与 DLL 内原 SaveSmall/SaveBig 顺序一致之前的逻辑）
                        string dirPath = AppSetting.PicFullPath();
                        // Only the plate image and the last snapshot are written. The other five
                        // images copied in the callback are dropped along with the result.
                        if (result.pPlate != null && result.pPlate.dwDataLen > 0)
                        {
                            minImgPath = SaveSmallImage(dirPath, result.pPlate.pbData,
                                                result.pPlate.dwDataLen, result.pPlate.wWidth, result.pPlate.wHeight, result.pcPlateNo);
                        }
                        if (result.pLastSnapshot != null && result.pLastSnapshot.dwDataLen > 0)
                        {
                            // The big image is named with the time the ResultData was created in
                            // the callback. The small image uses the clock at save time, so the
                            // two file timestamps can differ.
                            maxImgPath = SaveBigImage(dirPath, result.pLastSnapshot.pbData,
                                                (int)result.pLastSnapshot.dwDataLen, result.pcPlateNo, false, result.time);
                        }

                        hvResult.CarID = result.dwCarID;
                        hvResult.IP = _ip;
                        hvResult.PlateNo = result.pcPlateNo;
                        hvResult.PlateNoColor = result.pcPlateNoColor;
                        // The append text still carries the NUL padding of the fixed decode
                        // buffer, which is trimmed here.
                        hvResult.AppendInfo = result.pcAppendInfo.TrimEnd('\0');
                        // This is the host time when the callback built the result, not the camera
                        // timestamp held in dw64TimeMS.
                        hvResult.Time = result.time;
                        hvResult.MinPicPath = minImgPath;
                        hvResult.MaxPicPath = maxImgPath;
                        // 推送结果到委托
                        if (_push_result_deleagte != null)
                        {
                            _push_result_deleagte(hvResult);
                        }
                        // Dispose only drops the image arrays, so listeners lose nothing: they
                        // already hold the saved paths.
                        result.Dispose();
                        result = null;
                        hvResult = null;

                        //垃圾回收
                        GC.Collect();
                    }
                }
                else
                {
                    // When the queue is empty the loop polls every 10 ms instead of blocking.
                    Thread.Sleep(10);
                }
            }
        }

        //停止获取过车记录
        public bool StopResult()
        {
            // The flag is cleared even when there is no handle, so the drain thread stops in every
            // case. The return value reports only the SDK stop call.
            _is_push_result = false;
            if (_handle == IntPtr.Zero)
                return false;
            if (HvDeviceSDK.HVAPI_StopRecvResult(_handle) == HRESULT.S_OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Producer side, called by the SDK with native image descriptors. Results whose flag or
        /// type differ from the expected values are logged and answered with a nonzero code. All
        /// others are copied into a ResultData and queued, and the callback answers 0. Everything
        /// listeners see happens later, on the drain thread.
        /// </summary>
        private int CALLBACK_RESULT(IntPtr pUserData,
                        UInt32 dwResultFlag,
                        UInt32 dwResultType,
                        UInt32 dwCarID,
                        string pcPlateNo,
                        string pcAppendInfo,
                        UInt64 dw64TimeMS,
                        CImageInfo pPlate,
                        CImageInfo pPlateBin,
                        CImageInfo pBestSnapshot,
                        CImageInfo pLastSnapshot,
                        CImageInfo pBeginCapture,
                        CImageInfo pBestCapture,
                        CImageInfo pLastCapture)
        {
            Console.WriteLine($"[XLT回调] 收到结果: Flag={dwResultFlag}, Type={dwResultType}, CarID={dwCarID}, PlateNo={pcPlateNo}");
            
            // 检查结果是否有效
            if (dwResultFlag != 4294903297u)
            {
                Console.WriteLine($"[XLT回调] 无效结果标志: {dwResultFlag}");
                return unchecked((int)0x80004005);
            }

            if (dwResultType != 4294902529u)
            {
                Console.WriteLine($"[XLT回调] 非实时结果类型: {dwResultType}");
                return unchecked((int)0x80004005);
            }

            DateTime current_time = DateTime.Now;
            ResultData result = new ResultData();
            result.dwResultFlag = dwResultFlag;
            result.dwResultType = dwResultType;
            result.dwCarID = dwCarID;
            result.dw64TimeMS = dw64TimeMS;
            
            // 解析车牌和颜色（模仿设备管理助手先导的逻辑）
            result.pcPlateNo = pcPlateNo;
            // The colour is read from the raw string before any prefix is stripped.
            result.pcPlateNoColor = ParsePlateColor(pcPlateNo);
            Console.WriteLine($"[XLT回调] 解析车牌: 原始={pcPlateNo}, 颜色={result.pcPlateNoColor}");
            
            // 如果有颜色信息，从车牌号中提取纯净的车牌号（去掉颜色前缀）
            if (!string.IsNullOrEmpty(result.pcPlateNoColor) && pcPlateNo.Length > 1)
            {
                // 检查是否是中文颜色
                if (result.pcPlateNoColor.Length == 1 && IsChineseColor(result.pcPlateNoColor))
                {
                    result.pcPlateNo = pcPlateNo.Substring(1);
                    Console.WriteLine($"[XLT回调] 中文颜色解析: 提取后车牌={result.pcPlateNo}");
                }
                else if (result.pcPlateNoColor.Length > 1 && IsEnglishColor(result.pcPlateNoColor))
                {
                    result.pcPlateNo = pcPlateNo.Substring(result.pcPlateNoColor.Length).TrimStart('-', '_', ' ');
                    Console.WriteLine($"[XLT回调] 英文颜色解析: 提取后车牌={result.pcPlateNo}");
                }
            }
            else if (string.IsNullOrEmpty(result.pcPlateNoColor))
            {
                // 无颜色信息：直接使用原字符串作为车牌号
                Console.WriteLine($"[XLT回调] 无颜色信息: 直接使用原字符串作为车牌号");
            }
            
            // The SDK writes the parsed text into a 10 KB buffer, and the whole buffer is decoded,
            // so the string keeps its trailing NULs. The first character is then dropped. Any
            // exception, including one from a null append text, leaves the append info empty.
            string pchXmlData = string.Empty;
            try
            {
                Int32 nBufLen = 1024 * 10;
                byte[] sXmlData = new byte[nBufLen];

                HvDeviceSDK.HVAPIUTILS_ParsePlateXmlStringEx(Encoding.GetEncoding("GB2312").GetBytes(pcAppendInfo), sXmlData, nBufLen);

                pchXmlData = Encoding.GetEncoding("GB2312").GetString(sXmlData);

                result.pcAppendInfo = pchXmlData.Substring(1, pchXmlData.Length - 1);

                sXmlData = null;
            }
            catch (System.Exception)
            {
                result.pcAppendInfo = String.Empty;
            }

            try
            {
                // All seven images are copied the same way. Only when the descriptor reports data
                // and a nonzero length are the native bytes copied into a new managed array, so
                // the queued result no longer points into native memory after the callback
                // returns. A failure leaves just that image null, and the other images still copy.
                if (pPlate.fHasData == 1 && pPlate.dwDataLen > 0)
                {
                    result.pPlate = new ResultImage();
                    result.pPlate.dw64TimeMS = pPlate.dw64TimeMS;
                    result.pPlate.dwDataLen = pPlate.dwDataLen;
                    result.pPlate.wHeight = pPlate.wHeight;
                    result.pPlate.wWidth = pPlate.wWidth;
                    result.pPlate.wImgType = pPlate.wImgType;

                    result.pPlate.pbData = new byte[pPlate.dwDataLen];
                    Marshal.Copy(pPlate.pbData, result.pPlate.pbData, 0, (int)pPlate.dwDataLen);
                }

            }
            catch (System.Exception)
            {
                result.pPlate = null;
            }

            try
            {
                if (pPlateBin.fHasData == 1 && pPlateBin.dwDataLen > 0)
                {
                    result.pPlateBin = new ResultImage();
                    result.pPlateBin.dw64TimeMS = pPlateBin.dw64TimeMS;
                    result.pPlateBin.dwDataLen = pPlateBin.dwDataLen;
                    result.pPlateBin.wHeight = pPlateBin.wHeight;
                    result.pPlateBin.wWidth = pPlateBin.wWidth;
                    result.pPlateBin.wImgType = pPlateBin.wImgType;

                    result.pPlateBin.pbData = new byte[pPlateBin.dwDataLen];
                    Marshal.Copy(pPlateBin.pbData, result.pPlateBin.pbData, 0, (int)pPlateBin.dwDataLen);
                }
            }
            catch (System.Exception)
            {
                result.pPlateBin = null;
            }

            try
            {
                if (pBestSnapshot.fHasData == 1 && pBestSnapshot.dwDataLen > 0)
                {
                    result.pBestSnapshot = new ResultImage();
                    result.pBestSnapshot.dw64TimeMS = pBestSnapshot.dw64TimeMS;
                    result.pBestSnapshot.dwDataLen = pBestSnapshot.dwDataLen;
                    result.pBestSnapshot.wHeight = pBestSnapshot.wHeight;
                    result.pBestSnapshot.wWidth = pBestSnapshot.wWidth;
                    result.pBestSnapshot.wImgType = pBestSnapshot.wImgType;

                    result.pBestSnapshot.pbData = new byte[pBestSnapshot.dwDataLen];
                    Marshal.Copy(pBestSnapshot.pbData, result.pBestSnapshot.pbData, 0, (int)pBestSnapshot.dwDataLen);
                }
            }
            catch (System.Exception)
            {
                result.pBestSnapshot = null;
            }

            try
            {
                if (pLastSnapshot.fHasData == 1 && pLastSnapshot.dwDataLen > 0)
                {
                    result.pLastSnapshot = new ResultImage();
                    result.pLastSnapshot.dw64TimeMS = pLastSnapshot.dw64TimeMS;
                    result.pLastSnapshot.dwDataLen = pLastSnapshot.dwDataLen;
                    result.pLastSnapshot.wHeight = pLastSnapshot.wHeight;
                    result.pLastSnapshot.wWidth = pLastSnapshot.wWidth;
                    result.pLastSnapshot.wImgType = pLastSnapshot.wImgType;

                    result.pLastSnapshot.pbData = new byte[pLastSnapshot.dwDataLen];
                    Marshal.Copy(pLastSnapshot.pbData, result.pLastSnapshot.pbData, 0, (int)pLastSnapshot.dwDataLen);
                }
            }
            catch (System.Exception)
            {
                result.pLastSnapshot = null;
            }

            try
            {
                if (pBeginCapture.fHasData == 1 && pBeginCapture.dwDataLen > 0)
                {
                    result.pBeginCapture = new ResultImage();
                    result.pBeginCapture.dw64TimeMS = pBeginCapture.dw64TimeMS;
                    result.pBeginCapture.dwDataLen = pBeginCapture.dwDataLen;
                    result.pBeginCapture.wHeight = pBeginCapture.wHeight;
                    result.pBeginCapture.wWidth = pBeginCapture.wWidth;
                    result.pBeginCapture.wImgType = pBeginCapture.wImgType;

                    result.pBeginCapture.pbData = new byte[pBeginCapture.dwDataLen];
                    Marshal.Copy(pBeginCapture.pbData, result.pBeginCapture.pbData, 0, (int)pBeginCapture.dwDataLen);
                }
            }
            catch (System.Exception)
            {
                result.pBeginCapture = null;
            }

            try
            {
                if (pBestCapture.fHasData == 1 && pBestCapture.dwDataLen > 0)
                {
                    result.pBestCapture = new ResultImage();
                    result.pBestCapture.dw64TimeMS = pBestCapture.dw64TimeMS;
                    result.pBestCapture.dwDataLen = pBestCapture.dwDataLen;
                    result.pBestCapture.wHeight = pBestCapture.wHeight;
                    result.pBestCapture.wWidth = pBestCapture.wWidth;
                    result.pBestCapture.wImgType = pBestCapture.wImgType;

                    result.pBestCapture.pbData = new byte[pBestCapture.dwDataLen];
                    Marshal.Copy(pBestCapture.pbData, result.pBestCapture.pbData, 0, (int)pBestCapture.dwDataLen);
                }
            }
            catch (System.Exception)
            {
                result.pBestCapture = null;
            }

            try
            {
                if (pLastCapture.fHasData == 1 && pLastCapture.dwDataLen > 0)
                {
                    result.pLastCapture = new ResultImage();
                    result.pLastCapture.dw64TimeMS = pLastCapture.dw64TimeMS;
                    result.pLastCapture.dwDataLen = pLastCapture.dwDataLen;
                    result.pLastCapture.wHeight = pLastCapture.wHeight;
                    result.pLastCapture.wWidth = pLastCapture.wWidth;
                    result.pLastCapture.wImgType = pLastCapture.wImgType;

                    result.pLastCapture.pbData = new byte[pLastCapture.dwDataLen];
                    Marshal.Copy(pLastCapture.pbData, result.pLastCapture.pbData, 0, (int)pLastCapture.dwDataLen);
                }
            }
            catch (System.Exception)
            {
                result.pLastCapture = null;
            }
            // The result is queued even when every image is missing. The drain thread then saves
            // nothing and reports empty picture paths.
            _queue.Enqueue(result);
            return 0;
        }
        private int CALLBACK_CAR_RETENTION_STATUS(IntPtr pUserData, UInt32 dwStatus)
        {
            // Forwards the raw status to the presence event on the SDK callback thread and always
            // answers 0.
            _push_car_retention_status_deleagte?.Invoke(dwStatus);
            return 0;
        }
        private void doWork_PushResult(string path)
        {
            while (_is_push_result)
            {
                ResultData? result = null;
                if (_queue.TryDequeue(out result))
                {
                    if (result != null)
                    {
                        HvResult hvResult = new HvResult();

                        String minImgPath = String.Empty;
                        String maxImgPath = String.Empty;
                        // 图片保存仍在本层完成（与 DLL 内原 SaveSmall/SaveBig 顺序一致之前的逻辑）
                        if (result.pPlate != null && result.pPlate.dwDataLen > 0)
                        {
                            minImgPath = SaveSmallImage(path, result.pPlate.pbData,
                                                result.pPlate.dwDataLen, result.pPlate.wWidth, result.pPlate.wHeight, result.pcPlateNo);
                        }
                        if (result.pLastSnapshot != null && result.pLastSnapshot.dwDataLen > 0)
                        {
                            maxImgPath = SaveBigImage(path, result.pLastSnapshot.pbData,
                                                (int)result.pLastSnapshot.dwDataLen, result.pcPlateNo, false, result.time);
                        }

                        hvResult.CarID = result.dwCarID;
                        hvResult.IP = _ip;
                        hvResult.PlateNo = result.pcPlateNo;
                        hvResult.PlateNoColor = result.pcPlateNoColor;
                        hvResult.AppendInfo = result.pcAppendInfo.TrimEnd('\0');
                        hvResult.Time = result.time;
                        hvResult.MinPicPath = minImgPath;
                        hvResult.MaxPicPath = maxImgPath;
                        // 推送结果到委托
                        if (_push_result_deleagte != null)
                        {
                            _push_result_deleagte(hvResult);
                        }
                        result.Dispose();
                        result = null;
                        hvResult = null;

                        //垃圾回收
                        GC.Collect();
                    }
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
        }

        public bool TriggerBarrierSignal()
        {
            if (_handle == IntPtr.Zero)
                return false;

            bool software_signal = false;

            // Returns true only when the SDK call reports S_OK. Any other code becomes false with
            // no detail.
            if (HvDeviceSDK.HVAPI_TriggerSignal(_handle, 0) == HRESULT.S_OK)
            {
                software_signal = true;
            }

            return software_signal;
        }
        //下完车后重置施放状态
        public bool TriggerDropSignal()
        {
            if (_handle == IntPtr.Zero)
                return false;
            bool software_signal = false;
            // Uses the same mapping as TriggerBarrierSignal: S_OK gives true, anything else gives
            // false.
            if (HvDeviceSDK.HVAPI_TriggerDropSignal(_handle) == HRESULT.S_OK)
            {
                software_signal = true;
            }

            return software_signal;
        }
        //软触发
        public bool SoftTriggerCapture()
        {
            if (_handle == IntPtr.Zero)
                return false;

            bool software_signal = false;

            // The return value only reports whether the SDK accepted the request.
            if (HvDeviceSDK.HVAPI_SoftTriggerCapture(_handle) == HRESULT.S_OK)
            {
                software_signal = true;
            }

            return software_signal;
        }
        /// <summary>
        /// 获取现场图片
        /// </summary>
        /// <param name="picPath">相对路径</param>
        /// <returns></returns>
        public string GetCaptureImage(String picPath)
        {
            string ret = String.Empty;
            if (_handle == IntPtr.Zero)
                return ret;

            // Allocates a 1 MiB buffer for one JPEG frame. The SDK reports the used length in
            // jpegLength, and only that many bytes are written. The empty plate makes SaveBigImage
            // name the file "unknown_" followed by the timestamp.
            int nJpgBufferSize = 1 * 1024 * 1024;
            byte[] byJpgBufferParam = new byte[nJpgBufferSize];
            int jpegLength = 0;
            UInt64 time64 = 0;
            int streamlen = 0;
            int frame_type = 0;
            if (HvDeviceSDK.HVAPI_GetCaptureImageEx(_handle, 0, byJpgBufferParam, nJpgBufferSize, ref jpegLength, ref time64, ref streamlen, ref frame_type) == HRESULT.S_OK)
            {
                ret = SaveBigImage(picPath, byJpgBufferParam, jpegLength, String.Empty, true, DateTime.Now);
            }
            byJpgBufferParam = null;
            return ret;
        }
        public bool SetTime()
        {
            if (_handle == IntPtr.Zero)
                return false;
            DateTime current_time = DateTime.Now;
            // Sends the host's local wall-clock time down to the millisecond, so the camera takes
            // on this machine's clock and time zone.
            if (HvDeviceSDK.HVAPI_SetTime(_handle, current_time.Year, current_time.Month, current_time.Day,
                        current_time.Hour, current_time.Minute, current_time.Second, current_time.Millisecond) == HRESULT.S_OK)
            {
                return true;
            }
            return false;
        }


        public bool SetOSD(string text)
        {
            if (_handle == IntPtr.Zero)
                return false;
            int CONST_OSD_LINE1 = 0; //OSD总是第一行
            bool CONST_OSD_SHOW_YES = true;

            if (HvDeviceSDK.HVAPI_SetOSDEnable(_handle, CONST_OSD_LINE1, CONST_OSD_SHOW_YES) == HRESULT.S_OK)
            {
                int x = 10;   //横坐标
                int y = 10;  //纵坐标
                if (HvDeviceSDK.HVAPI_SetOSDPos(_handle, CONST_OSD_LINE1, x, y) != HRESULT.S_OK)
                {
                    return false;
                }
                if (HvDeviceSDK.HVAPI_SetOSDText(_handle, CONST_OSD_LINE1, text) != HRESULT.S_OK)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
        public int GetLCDDormancy()
        {
            if (this._handle == IntPtr.Zero)
                return -1;
            int value = -1;
            // As with GetLCDStatus, the SDK code is ignored, and -1 means either no handle or no
            // value written.
            HvDeviceSDK.HVAPI_GetLCDDormancy(this._handle, ref value);
            return value;
        }
        public bool SetLCDDormancy(bool enable)
        {
            bool ret = false;
            if (this._handle == IntPtr.Zero)
                return ret;
            // true is sent as 1 and false as 0.
            return HvDeviceSDK.HVAPI_SetLCDDormancy(this._handle, enable ? 1 : 0) == HRESULT.S_OK;
        }
        public int GetLCDBrightness()
        {
            if (this._handle == IntPtr.Zero)
                return -1;
            int value = -1;
            HvDeviceSDK.HVAPI_GetLCDBrightness(this._handle, ref value);
            return value;
        }
        public bool SetLCDBrightness(int value)
        {
            bool ret = false;
            if (this._handle == IntPtr.Zero)
                return ret;
            // The value is passed through unchanged, with no range check here.
            return HvDeviceSDK.HVAPI_SetLCDBrightness(this._handle, value) == HRESULT.S_OK;
        }
        public bool ExecJsonCmd(byte[] send_buf, byte[] recv_buf, ref int recv_buf_len)
        {
            bool ret = false;
            if (this._handle == IntPtr.Zero)
                return ret;
            // Sends the whole of send_buf. recv_buf_len is passed by reference, so the SDK can
            // update it and the caller reads the reply length from it afterwards.
            return HvDeviceSDK.HVAPI_ExecJsonCmd(this._handle, send_buf, send_buf.Length, recv_buf, ref recv_buf_len) == HRESULT.S_OK;
        }
        /// <summary>
        /// 转换小图Bitmap
        /// </summary>
        /// <param name="SmallImageData"></param>
        /// <param name="SmallImageWidth"></param>
        /// <param name="SmallImageHeight"></param>
        /// <param name="imgData"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static bool SmallImageToBitmapEx(IntPtr SmallImageData, uint SmallImageWidth,
                                    uint SmallImageHeight, out byte[] imgData, ref int length)
        {
            // A null pointer or a zero size returns false, with a null array and length 0, before
            // any SDK call.
            if (SmallImageData == IntPtr.Zero || SmallImageWidth == 0 || SmallImageHeight == 0)
            {
                imgData = null;
                length = 0;
                return false;
            }

            // Gives each row 3 bytes per pixel plus 12 spare bytes, then adds 1024 bytes. For 100
            // × 20 that is 104 × 20 × 3 + 1024 = 7264 bytes.
            Int32 nBitmapBufferSize = ((int)SmallImageWidth + 4) * (int)SmallImageHeight * 3 + 1024;
            byte[] pbmpdata = new byte[nBitmapBufferSize];

            // The size is passed by reference. On success it holds the real bitmap length, and
            // exactly that many bytes are copied into a right-sized array.
            int ret = (int)HvDeviceSDK.HVAPIUTILS_SmallImageToBitmapEx(SmallImageData, (int)SmallImageWidth, (int)SmallImageHeight,
                                                        pbmpdata, ref nBitmapBufferSize);

            if (ret != (int)HRESULT.S_OK)
            {
                imgData = null;
                pbmpdata = null;
                length = 0;
                return false;
            }
            else
            {
                imgData = new byte[nBitmapBufferSize];
                Array.Copy(pbmpdata, imgData, nBitmapBufferSize);
                length = nBitmapBufferSize;
                pbmpdata = null;
                return true;
            }

        }
        /// <summary>
        /// 保存大图
        /// </summary>
        /// <param name="dirPath">相对路径</param>
        /// <param name="lpImageData"></param>
        /// <param name="cbImageDataSize"></param>
        /// <param name="PlateNO">查看</param>
        /// <param name="carpture_image"></param>
        /// <param name="current_time"></param>
        /// <returns></returns>
        public static string SaveBigImage(string dirPath, byte[] lpImageData, int cbImageDataSize, string PlateNO, bool carpture_image, DateTime current_time)
        {
            // Null data or a non-positive length returns an empty path without touching the disk.
            if (lpImageData == null || cbImageDataSize <= 0)
            {
                return string.Empty;
            }

            // 确保目录存在
            string _dirPath = string.Empty;
            // Creates the day folder under dirPath. If that fails, the empty path is returned, and
            // the error text in the out value is not used.
            if (!IsCreateDirectorySuccess(dirPath, current_time, out _dirPath))
            {
                return string.Empty;
            }

            // 按日期分目录，便于查看
            string datePath = Path.Combine(dirPath, current_time.ToString("yyyyMMdd"));
            if (!Directory.Exists(datePath))
            {
                Directory.CreateDirectory(datePath);
            }

            // 组织文件名
            string fileName = PlateNO != null && PlateNO != string.Empty
                                ? $"{SanitizeFileName(PlateNO)}_{current_time:yyyyMMddHHmmssfff}.jpg"
                                : $"unknown_{current_time:yyyyMMddHHmmssfff}.jpg";

            string filePath = Path.Combine(datePath, fileName);

            try
            {
                // FileMode.Create overwrites an existing file of the same name. Two saves for the
                // same plate in the same millisecond therefore keep only the last one.
                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        bw.Write(lpImageData, 0, cbImageDataSize);

                        // The returned value is not the disk path. It joins AppSetting.PicPath
                        // (without trailing slashes), the day folder and the file name with "/",
                        // so callers get a path under the configured picture root whatever dirPath
                        // was.
                        var ret =  $"{AppSetting.PicPath.TrimEnd('/', '\\')}/{current_time.ToString("yyyyMMdd")}/{fileName}";
                        return ret;
                    }
                }
            }
            catch (Exception)
            {
                // 忽略写文件异常并返回空路径
            }

            // Any write exception ends up here with an empty path.
            return string.Empty;
        }
        /// <summary>
        /// 保存小图
        /// </summary>
        /// <param name="dirPath">相对路径</param>
        /// <param name="lpImageData"></param>
        /// <param name="cbImageDataSize"></param>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="PlateNO"></param>
        /// <returns></returns>
        public static string SaveSmallImage(string dirPath, byte[] lpImageData, UInt32 cbImageDataSize, UInt32 Width, UInt32 Height, string PlateNO)
        {
            string picPath = String.Empty;
            // Because the size is unsigned, this check only catches 0.
            if (lpImageData == null || cbImageDataSize <= 0)
            {
                return picPath;
            }
            // 确保目录存在
            DateTime current_time = DateTime.Now;
            string _dirPath = string.Empty;
            if (!IsCreateDirectorySuccess(dirPath, current_time, out _dirPath))
            {
                return picPath;
            }

            // 按日期分目录
            string datePath = Path.Combine(dirPath, current_time.ToString("yyyyMMdd"));
            if (!Directory.Exists(datePath))
            {
                Directory.CreateDirectory(datePath);
            }

            // 文件名固定为时间戳_车牌 .bmp
            string plateNo = string.IsNullOrEmpty(PlateNO) ? "unknown" : SanitizeFileName(PlateNO);
            // The timestamp comes first, then the cleaned plate, with a .bmp extension. This is
            // the reverse of SaveBigImage's naming order.
            string bmpName = $"{current_time:yyyyMMddHHmmssfff}_{plateNo}.bmp";
            string filePath = Path.Combine(datePath, bmpName);

            // 保存小图（BMP）
            byte[]? bmpData = null;
            int bmpLength = 0;
            IntPtr smallImageDataPtr = IntPtr.Zero;

            try
            {
                // 将小图数据复制到非托管内存（固定地址，避免GC移动）
                smallImageDataPtr = Marshal.AllocHGlobal((int)cbImageDataSize);
                if (smallImageDataPtr != IntPtr.Zero)
                {
                    Marshal.Copy(lpImageData, 0, smallImageDataPtr, (int)cbImageDataSize);

                    // A failed conversion falls through to the empty path without writing a file.
                    if (SmallImageToBitmapEx(smallImageDataPtr, Width, Height, out bmpData, ref bmpLength))
                    {
                        using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                        {
                            using (BinaryWriter bw = new BinaryWriter(fs))
                            {
                                bw.Write(bmpData, 0, bmpLength);
                            }
                        }
                        // Built the same way as in SaveBigImage: the configured picture root, the
                        // day folder and the file name joined with "/".
                        var ret = $"{AppSetting.PicPath.TrimEnd('/', '\\')}/{current_time.ToString("yyyyMMdd")}/{bmpName}";
                        return ret;
                    }
                }
            }
            catch (Exception ex)
            {
                // 忽略写文件失败
            }
            finally
            {
                // 释放非托管内存
                if (smallImageDataPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(smallImageDataPtr);
                    smallImageDataPtr = IntPtr.Zero;
                }
                bmpData = null;
            }

            return picPath;
        }

        /// <summary>
        /// 清理文件名，替换非法字符
        /// </summary>
        private static string SanitizeFileName(string fileName)
        {
            // Null or empty input becomes "unknown", so a file name never begins with an empty
            // plate.
            if (string.IsNullOrEmpty(fileName))
                return "unknown";

            // 替换 Windows 文件名非法字符
            char[] invalidChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|', '\0' };
            string result = fileName;
            foreach (char c in invalidChars)
            {
                result = result.Replace(c, '_');
            }

            return result;
        }
        /// <summary>
        /// Ensures that Dir plus a yyyyMMdd folder exists. It returns true if the folder already
        /// existed or was created, and false with the exception message in msg otherwise.
        /// </summary>
        public static bool IsCreateDirectorySuccess(string Dir, DateTime current_time, out string msg)
        {
            bool ret = false;
            msg = string.Empty;
            var dirPath = Path.Combine(Dir, current_time.ToString("yyyyMMdd"));
            if (!Directory.Exists(dirPath))
            {
                try
                {
                    Directory.CreateDirectory(dirPath);
                    ret = true;
                }
                catch (Exception ex)
                {
                    ret = false;
                    msg = ex.Message;
                }
            }
            else
            {
                ret = true;
            }
            return ret;
        }
        public int Test485()
        {
            HvDeviceSDK.HVAPI_EnableFleeMode(_handle, true);
            HvDeviceSDK.HVAPI_EnableFleeMode(_handle, false);
            int ret = -1;
            HvDeviceSDK.HVAPI_GetIOCurrentValue(_handle, 0, ref ret);
            return 0;
        }

        /// <summary>
        /// 解析车牌颜色
        /// 先导格式示例: "白粤J3-K841" -> 颜色"白", 车牌"粤J3-K841"
        /// </summary>
        private string ParsePlateColor(string? plateNo)
        {
            // Returns the colour prefix of a plate string, or empty when there is none.
            // CALLBACK_RESULT uses the prefix's length and language to decide how much text to
            // strip.
            if (string.IsNullOrEmpty(plateNo))
                return string.Empty;

            // 检查是否包含"无车牌"文字
            if (plateNo.Contains("无车牌") || plateNo.Contains("无牌"))
            {
                return string.Empty;
            }

            // 检查第一个字符是否是颜色（1个字符）
            if (plateNo.Length >= 1)
            {
                string firstChar = plateNo.Substring(0, 1);
                if (IsChineseColor(firstChar) && !(firstChar == "黑" && plateNo.Length > 1 && char.IsAsciiLetter(plateNo[1])))
                {
                    return firstChar;
                }
            }

            // 检查英文颜色（前缀匹配）
            string[] englishColors = { "Blue", "Yellow", "White", "Black", "Green", "Red", "Orange", "Gray", "Grey", "Brown", "Pink", "Purple" };
            foreach (string color in englishColors)
            {
                if (plateNo.StartsWith(color, StringComparison.OrdinalIgnoreCase))
                {
                    return color;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// 判断是否是中文颜色
        /// </summary>
        private bool IsChineseColor(string color)
        {
            // Only an exact single-character match counts.
            string[] chineseColors = { "蓝", "黄", "白", "黑", "绿", "红", "橙", "灰", "棕", "粉", "紫" };
            return chineseColors.Contains(color);
        }

        /// <summary>
        /// 判断是否是英文颜色
        /// </summary>
        private bool IsEnglishColor(string color)
        {
            string[] englishColors = { "Blue", "Yellow", "White", "Black", "Green", "Red", "Orange", "Gray", "Grey", "Brown", "Pink", "Purple" };
            // Whole-string, case-insensitive match against the same names ParsePlateColor uses, so
            // any English colour it returns passes here.
            return englishColors.Any(c => c.Equals(color, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// 结果图像信息
    /// </summary>
    public class ResultImage : IDisposable
    {
        /// <summary>
        /// Managed copy of one native image descriptor. When set by the callback, pbData holds
        /// exactly dwDataLen bytes.
        /// </summary>
        public UInt32 wImgType;
        public UInt32 wWidth;
        public UInt32 wHeight;
        public byte[]? pbData;
        public UInt32 dwDataLen;
        public UInt64 dw64TimeMS;

        public ResultImage()
        {
            wImgType = 0;
            wWidth = 0;
            wHeight = 0;
            pbData = null;
            dwDataLen = 0;
            dw64TimeMS = 0;
        }

        /// <summary>
        /// Only drops the array reference; there is no native resource to release.
        /// </summary>
        public void Dispose()
        {
            if (this.pbData != null)
            {
                this.pbData = null;
            }
        }
    }
    /// <summary>
    /// 结果数据
    /// </summary>
    public class ResultData : IDisposable
    {
        /// <summary>
        /// Set to DateTime.Now when the callback creates the object. This is the time reported to
        /// listeners and used in big-image names.
        /// </summary>
        public DateTime time { get; set; }
        public UInt32 dwResultFlag { get; set; }
        public UInt32 dwResultType { get; set; }
        public UInt32 dwCarID { get; set; }
        public string pcPlateNo { get; set; }
        public string pcPlateNoColor { get; set; }  // 车牌颜色
        public string pcAppendInfo { get; set; }
        public UInt64 dw64TimeMS { get; set; }
        public ResultImage? pPlate { get; set; }
        public ResultImage? pPlateBin { get; set; }
        public ResultImage? pBestSnapshot { get; set; }
        public ResultImage? pLastSnapshot { get; set; }
        public ResultImage? pBeginCapture { get; set; }
        public ResultImage? pBestCapture { get; set; }
        public ResultImage? pLastCapture { get; set; }

        /// <summary>
        /// Every string starts empty and every image starts null, so a result with no decoded parts
        /// still reaches the drain thread with no null strings.
        /// </summary>
        public ResultData()
        {
            this.time = DateTime.Now;
            this.dwResultFlag = 0;
            this.dwResultType = 0;
            this.dwCarID = 0;
            this.pcPlateNo = String.Empty;
            this.pcPlateNoColor = String.Empty;
            this.pcAppendInfo = String.Empty;
            this.dw64TimeMS = 0;
            this.pPlate = null;
            this.pPlateBin = null;
            this.pBestSnapshot = null;
            this.pLastSnapshot = null;
            this.pBeginCapture = null;
            this.pBestCapture = null;
            this.pLastCapture = null;
        }
        /// <summary>
        /// Forwards to each non-null image, which leaves the arrays free for collection.
        /// </summary>
        public void Dispose()
        {
            if (pPlate != null)
            {
                pPlate.Dispose();
            }
            if (pPlateBin != null)
            {
                pPlateBin.Dispose();
            }
            if (pBestSnapshot != null)
            {
                pBestSnapshot.Dispose();
            }
            if (pLastSnapshot != null)
            {
                pLastSnapshot.Dispose();
            }
            if (pBeginCapture != null)
            {
                pBeginCapture.Dispose();
            }
            if (pBestCapture != null)
            {
                pBestCapture.Dispose();
            }
            if (pLastCapture != null)
            {
                pLastCapture.Dispose();
            }
        }
    }

    /// <summary>
    /// Result handed to the result event. MinPicPath and MaxPicPath are empty when the matching
    /// image was absent or failed to save.
    /// </summary>
    public class HvResult
    {
        public UInt32 CarID { get; set; }
        public String PlateNo { get; set; }
        public String PlateNoColor { get; set; }
        public String IP { get; set; }
        public String MaxPicPath { get; set; }
        public String MinPicPath { get; set; }
        public String AppendInfo { get; set; }
        public DateTime Time { get; set; }

        public HvResult()
        {

        }
    }
}
