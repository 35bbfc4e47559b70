/*
 * Filter for BlackCar queries by plate, reason and time window; the Min/Max defaults leave the
 * window spanning every date.
 */
namespace CarParking.DAL.Request
{
    public class BlackCarRequest : BaseRequest
    {
        public string CarNo { get; set; } = "";
        public DateTime StartTime { get; set; } = DateTime.MinValue;
        public DateTime EndTime { get; set; } = DateTime.MaxValue;
        public string Reason { get; set; } = "";
    }
}
