/*
 * Holds filter values for parking warning records, extending BaseRequest. CreateDate and InTime
 * default to DateTime.MinValue, while StartTime and EndTime default to the full range from
 * MinValue to MaxValue.
 */
using System;

namespace CarParking.DAL.Request
{
    public class ParkingWarnRequest:BaseRequest
    {
        public String? CarImage { get; set; } = default!;
        public String? CarNo { get; set; }= default!;
        public String? InImage { get; set; }= default!;
        public String? OrderId { get; set; }= default!;
        public String? Remark { get; set; }= default!;
        public Decimal WaitPay { get; set; }= 0;
        public Int32 WayId { get; set; }= 0;
        public DateTime CreateDate { get; set; } = DateTime.MinValue;
        public DateTime InTime { get; set; } = DateTime.MinValue;
        public DateTime StartTime { get; set; } = DateTime.MinValue;
        public DateTime EndTime { get; set; } = DateTime.MaxValue;
    }

}
