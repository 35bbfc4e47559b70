/*
 * Reply for a gate command: whether the gate opened, plus a result string, default empty.
 */
namespace CarParking.Service
{ 
    public class ParseModel :BaseResponse
    {
        /// <summary>
        /// 闸机是否开启 true开启,false未开启
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// 解析结果：success 成功 fail 失败
        /// </summary>
        public string ProcessResult { get; set; } = "";
    }
}
