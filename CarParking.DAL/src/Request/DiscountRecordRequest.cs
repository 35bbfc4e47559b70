/*
 * Filter for DiscountRecord queries by name, type, send type, plate and time window; the strings
 * default to empty.
 */
using CarParking.DAL.Enums;

namespace CarParking.DAL.Request
{
    public class DiscountRecordRequest : BaseRequest
    {
        public string DiscountName { get; set; } = "";
        /// <summary>
        /// Defaults to the ALL member rather than whichever member is zero.
        /// </summary>
        public DiscountTypeEnum DiscountType { get; set; } = DiscountTypeEnum.ALL;
        public DateTime StartTime { get; set; } = DateTime.MinValue;
        public DateTime EndTime { get; set; } = DateTime.MaxValue;
        /// <summary>
        /// Defaults to the Unkown member rather than whichever member is zero.
        /// </summary>
        public SendTypeEnum SendType { get; set; } = SendTypeEnum.Unkown;
        public string CarNo { get; set; } = "";
    }
}
