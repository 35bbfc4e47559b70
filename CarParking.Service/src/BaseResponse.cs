/*
 * Holds the result of handling a lane event. BaseResponse carries a status flag, an untyped
 * payload and a message. DeviceResponse adds the status code, the card type and the amounts that
 * ParseService reads to choose and fill the display and voice text.
 */
using CarParking.DAL.Enums;

namespace CarParking.Service
{
    public class BaseResponse
    {
        /// <summary>
        /// 状态
        /// </summary>
        public bool Status { get; set; }
        public object? Data { get; set; }


        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; } = "";
        
       
    }
    public class DeviceResponse : BaseResponse
    {
        /// <summary>
        /// A response whose code is never set keeps None, which Parse maps to the errorcarno
        /// template.
        /// </summary>
        public WayCarStatus Code { get; set; } = WayCarStatus.None;
        public string CarNo { get; set; } = "";
        public string OrderId { get; set; } = "";
        public CardTypeEnum CardType { get; set; }
        /// <summary>
        /// 显示屏文字
        /// </summary>
        public string Display { get; set; } = "";
        /// <summary>
        /// 语音
        /// </summary>
        public string Voice { get; set; } = "";
        /// <summary>
        /// 是否开闸
        /// </summary>
        public bool IsOpen { get; set; }
        /// <summary>
        /// ParseDisplay reads RemainAmount, RemainDays and NeedPayMoney to fill the balance,
        /// days-left and fee placeholders.
        /// </summary>
        public decimal RemainAmount { get; set; }
        public int RemainDays { get; set; }
        public decimal NeedPayMoney { get; set; }
        public string Remark { get; set; } = "";
    }
}
