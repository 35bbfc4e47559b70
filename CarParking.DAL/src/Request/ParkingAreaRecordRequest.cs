/*
 * ParkingAreaRecord query fields for the car, direction, transfer and status, with time filters.
 */
namespace CarParking.DAL.Request
{
    public class ParkingAreaRecordRequest : BaseRequest
    {
        public int CarColor { get; set; }
        public int CarTypeId { get; set; }
        public string CarNo { get; set; }
        public int CarType { get; set; }
        public int CpChanged { get; set; }
        public int IsIn { get; set; }
        public string OrderId { get; set; }
        public int RecStatus { get; set; }
        public string Remark { get; set; }
        public int TranType { get; set; }
        /// <summary>
        /// TranTime defaults to MinValue, the same as an uninitialized DateTime.
        /// </summary>
        public DateTime TranTime { get; set; } = DateTime.MinValue;
        public int InWayId { get; set; }
        public string UpdateDate { get; set; }
        public string UpdateUser { get; set; }
        /// <summary>
        /// Nullable, so an unset Days is null rather than 0.
        /// </summary>
        public int? Days { get; set; }
        public DateTime StartTime { get; set; } = DateTime.MinValue;
        public DateTime EndTime { get; set; } = DateTime.MaxValue;
    }
}
