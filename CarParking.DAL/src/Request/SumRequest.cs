/*
 * Holds totals and a date range for income summaries, extending BaseRequest. The money fields are
 * Decimal and start at 0.
 */
using System;

namespace CarParking.DAL.Request
{
    public class SumRequest:BaseRequest
    {
        public Int32 CarOutCount { get; set; }= 0;
        public Decimal Cash { get; set; }= 0;
        public Decimal Chuzhi { get; set; }= 0;
        public Decimal Chuzhika { get; set; }= 0;
        public Decimal Discount { get; set; }= 0;
        public String? Dt { get; set; }= default!;
        public Decimal NeedPay { get; set; }= 0;
        public Decimal Paid { get; set; }= 0;
        public Decimal Pp { get; set; }= 0;
        public Decimal Yueka { get; set; }= 0;
        /// <summary>
        /// The default range runs from DateTime.MinValue to DateTime.MaxValue, covering every
        /// representable date.
        /// </summary>
        public DateTime StartDateTime { get; set; } = DateTime.MinValue;
        public DateTime EndDateTime { get; set; } = DateTime.MaxValue;
    }

}
