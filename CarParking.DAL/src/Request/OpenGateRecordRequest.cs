/*
 * OpenGateRecord query fields with a StartTime/EndTime window.
 */
namespace CarParking.DAL.Request
{
    public class OpenGateRecordRequest : BaseRequest
    {
        /// <summary>
        /// Has no initializer, so it holds default(DateTime), which equals DateTime.MinValue.
        /// </summary>
        public DateTime CreateDate { get; set; }
        public string ImageUrl { get; set; }
        public string Reason { get; set; }
        public string Username { get; set; }
        public int WayId { get; set; }
        public DateTime StartTime { get; set; } = DateTime.MinValue;
        public DateTime EndTime { get; set; } = DateTime.MaxValue;
    }
}
