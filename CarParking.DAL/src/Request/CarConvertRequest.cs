/*
 * Filter with two nullable plate strings; either may be left null.
 */
namespace CarParking.DAL.Request
{
    public class CarConvertRequest : BaseRequest
    {
        public string? CarNo { get; set; }
        public string? ConvertCarNo { get; set; }
    }
}
