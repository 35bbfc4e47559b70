namespace CarParking.Service.Service.Search.Model
{
    /// <summary>
    /// 设备调试配置Model
    /// </summary>
    public class DeviceDebugConfig
    {
        /// <summary>
        /// 闸门类型
        /// </summary>
        public string GateType { get; set; } = "card";

        /// <summary>
        /// 亮度
        /// </summary>
        public int Brightness { get; set; } = 50;

        /// <summary>
        /// 音频类型
        /// </summary>
        public string AudioType { get; set; } = "speaker";

        /// <summary>
        /// 开机时间
        /// </summary>
        public string PowerOnTime { get; set; } = "";

        /// <summary>
        /// 关机时间
        /// </summary>
        public string PowerOffTime { get; set; } = "";

        /// <summary>
        /// 定时开关机启用状态
        /// </summary>
        public bool ScheduleEnabled { get; set; }
    }
}
