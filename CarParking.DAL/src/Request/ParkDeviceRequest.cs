/*
 * ParkDevice filter by two serial-number strings, both null unless set.
 */
namespace CarParking.DAL.Request
{
    public class ParkDeviceRequest : BaseRequest
    {
        public string CardCameraSn { get; set; }
        public string CardSn { get; set; }
    }
}
