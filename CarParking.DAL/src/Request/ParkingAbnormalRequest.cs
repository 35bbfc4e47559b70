/*
 * ParkingAbnormal query fields for the entry details, order ID and status.
 */
namespace CarParking.DAL.Request
{
    public class ParkingAbnormalRequest : BaseRequest
    {
        public int CarColor { get; set; }
        public int CardNo { get; set; }
        public string CarNo { get; set; }
        public int CarType { get; set; }
        public int InCpChanged { get; set; }
        public string InTime { get; set; }
        public int InType { get; set; }
        public int InWayId { get; set; }
        public string OrderId { get; set; }
        public int RecStatus { get; set; }
        public string Remark { get; set; }
        public string UpdateDate { get; set; }
        public int UpdateUser { get; set; }
        /// <summary>
        /// The window defaults span every date; InTime is a separate string field.
        /// </summary>
        public DateTime StartDateTime { get; set; } = DateTime.MinValue;
        public DateTime EndDateTime { get; set; } = DateTime.MaxValue;

    }
}
