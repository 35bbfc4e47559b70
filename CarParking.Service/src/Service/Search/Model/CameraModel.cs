/*
 * Carries the settings of one camera or device found by a search: address, port, gateway, mask,
 * serial and MAC, two unsigned software-version words and a display setting, with an Id assigned
 * at construction.
 */
namespace CarParking.Service.Service.Search.Model
{


    /// <summary>
    /// 添加摄像机信息
    /// </summary>
    public class CameraModel
    {
        /// <summary>
        /// 应用ID
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// IP地址
        /// </summary>
        public string Ip { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// 网关
        /// </summary>
        public string Gate { get; set; }
        /// <summary>
        /// 掩码
        /// </summary>
        public string NetMask { get; set; }
        /// <summary>
        /// 序列号
        /// </summary>
        public string SerialNo { get; set; }
        /// <summary>
        /// Mac地址
        /// </summary>
        public string MacAddress { get; set; }
        /// <summary>
        /// 软件版本
        /// </summary>
        public uint ZsSnL { get; set; }
        /// <summary>
        /// 软件版本
        /// </summary>
        public uint ZsSnH { get; set; }
        /// <summary>
        /// 序列号
        /// </summary>
        public string SetDisplay { get; set; }
        #region 构造函数

    


        /// <summary>
        /// 摄像机信息
        /// </summary>
        public CameraModel()
        {
            // The Id is taken from a counter seeded with the current clock ticks and raised by one
            // for every model, so each model built in this process gets its own Id.
            Id = System.Threading.Interlocked.Increment(ref _lastId);
        }

        private static long _lastId = DateTime.Now.Ticks;
        #endregion

    }


}
