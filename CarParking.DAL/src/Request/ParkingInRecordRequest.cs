/*
 * Holds the filter values a caller fills in to look up vehicle entry records, on top of what
 * BaseRequest contributes. Amounts and flags start at 0 and text fields at null, so an untouched
 * instance carries no values of its own.
 */
using System;

namespace CarParking.DAL.Request
{
    public class ParkingInRecordRequest:BaseRequest
    {
        public Decimal AmountMoney { get; set; }= 0;
        public Int32 AutoPay { get; set; }= 0;
        public String? AutoPayId { get; set; }= default!;
        public String? CalculateOutTime { get; set; }= default!;
        public Int32 CarColor { get; set; }= 0;
        public String? CardChangeTime { get; set; }= default!;
        public Int32 CarTypeId { get; set; }= 0;
        public String? CarNo { get; set; }= default!;
        public Int32 CarStatus { get; set; }= 0; public Int32 CarType { get; set; }= 0;
        public Decimal DiscountMoney { get; set; }= 0;
        public Int32 IncpChanged { get; set; }= 0;
        public String? InImg { get; set; }= default!;
        public Int32 InOperatorId { get; set; }= 0;
        public String? InTime { get; set; } = default!;
        public Int32 InType { get; set; }= 0;
        /// <summary>
        /// Although written as default!, this is an int, so it starts at 0 like the other numeric
        /// fields.
        /// </summary>
        public Int32 InWayId { get; set; }= default!;
        public Int32 MonthToTempNumber { get; set; }= 0;
        public Int32 OpenType { get; set; }= 0;
        public String? OrderId { get; set; }= default!;
        public Int32 OriginCardNo { get; set; }= 0;
        public Decimal PaidMoney { get; set; }= 0;
        public String? PlateId { get; set; }= default!;
        public Int32 RecStatus { get; set; }= 0;
        public String? Remark { get; set; }= default!;
        public String? UpdateDate { get; set; }= default!;
        public Int32 UpdateUser { get; set; }= 0;
        public Int32 Days { get; set; }= 0;
        /// <summary>
        /// With StartTime at DateTime.MinValue and EndTime at DateTime.MaxValue, an unset pair
        /// spans every moment a DateTime can hold.
        /// </summary>
        public DateTime StartTime { get; set; } = DateTime.MinValue;
        public DateTime EndTime { get; set; } = DateTime.MaxValue;
        public String? UserRemark { get; set; }= default!;


    }

}
