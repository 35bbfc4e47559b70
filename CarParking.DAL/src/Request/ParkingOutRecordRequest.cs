/*
 * Holds the filter values for looking up vehicle exit records, extending BaseRequest. It has
 * separate In and Out variants for operator, lane, car type, color and time. Numbers start at 0
 * and text starts at null.
 */
using System;
using System.Linq.Expressions;

namespace CarParking.DAL.Request
{
    public class ParkingOutRecordRequest:BaseRequest
    {
        public Decimal AmountMoney { get; set; }= 0;
        public Int32 CarTypeId { get; set; }= 0;
        public String? CarNo { get; set; }= default!;
        public Int32 ChargeType { get; set; }= 0;
        public Decimal DiscountMoney { get; set; }= 0;
        public Int32 InCarColor { get; set; }= 0;
        public Int32 InCarType { get; set; }= 0;
        public Int32 InCpChanged { get; set; }= 0;
        public Int32 InOperatorId { get; set; }= 0;
        public String? InRemark { get; set; } = default!;
        /// <summary>
        /// InTime and OutTime are plain strings; the typed date ranges further down are separate
        /// properties.
        /// </summary>
        public String? InTime { get; set; } = default!;
        public Int32 InType { get; set; }= 0;
        public Int32 InWayId { get; set; }= 0;
        public Int32 OpenType { get; set; }= 0;
        public String? OrderId { get; set; }= default!;
        public Int32 OutCarColor { get; set; }= 0;
        public Int32 OutCarType { get; set; }= 0;
        public Int32 OutCpChanged { get; set; }= 0;
        public String? OutImg { get; set; }= default!;
        public Int32 OutOperatorId { get; set; }= 0;
        public String? OutTime { get; set; } = default!;
        public Int32 OutType { get; set; }= 0;
        public Int32 OutWayId { get; set; }= 0;
        public Decimal PaidMoney { get; set; }= 0;
        public String? PlateId { get; set; }= default!;
        public Int32 RecStatus { get; set; }= 0;
        public String? Remark { get; set; }= default!;
        public String? UpdateDate { get; set; }= default!;
        public Int32 UpdateUser { get; set; }= 0;
        /// <summary>
        /// There are two independent ranges, InStartTime/InEndTime and StartTime/EndTime. Each
        /// defaults from DateTime.MinValue to DateTime.MaxValue, so neither narrows anything until
        /// a caller sets it.
        /// </summary>
        public DateTime InStartTime { get; set; } = DateTime.MinValue;
        public DateTime InEndTime { get; set; } = DateTime.MaxValue;
        public DateTime StartTime { get; set; } = DateTime.MinValue;
        public DateTime EndTime { get; set; } = DateTime.MaxValue;
    }

}
