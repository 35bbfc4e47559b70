/*
 * ParkingDiscount filter; StartDate and EndDate have no initializers, so both default to
 * DateTime.MinValue.
 */
namespace CarParking.DAL.Request
{
    public class ParkingDiscountRequest : BaseRequest
    {
        public string CarNo { get; set; } = "";
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
