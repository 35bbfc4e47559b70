/*
 * Holds lane filter values, extending BaseRequest, together with vehicle details at the lane such
 * as CarInId, CarNo, Amount and Discount.
 */
namespace CarParking.DAL.Request
{
    public class ParkWayRequest:BaseRequest
    {
        public Int32 AreaId { get; set; }=0;
        public Int32 WayCarType { get; set; }=0;
        public Int32 WayType { get; set; }=0;
        public Int32 IsPaid { get; set; }=0;
        /// <summary>
        /// The text fields here use plain default, which leaves them null; numeric fields start at
        /// 0.
        /// </summary>
        public string? WayNo { get; set; }=default;
        public string? WayName { get; set; }=default;
        public decimal Amount { get; set; }=0;
        public Int32 CarInId { get; set; }=0;
        public string? CarNo { get; set; }=default;
        public Int32 CarNoColor { get; set; }=0;
        public Int32 CarNoType { get; set; }=0;
        public Int32 CarStatus { get; set; }=0;
        public Int32 CarTypeId { get; set; }=0;
        public Int32 ChangedCarNo { get; set; }=0;
        public decimal Discount { get; set; }=0;
        public string? UpdateDate { get; set; }=default;
        public string? UpdateUser { get; set; }=default;
    }
}
