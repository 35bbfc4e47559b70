/*
 * ParkingFees filter by plate and a time window that defaults to every date.
 */
namespace CarParking.DAL.Request
{
    public class ParkingFeesRequest : BaseRequest
    {
        public string CarNo { get; set; }
        public DateTime StartTime { get; set; } = DateTime.MinValue;

        public DateTime EndTime { get; set; } = DateTime.MaxValue;
    }
}
