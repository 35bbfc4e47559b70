/*
 * Holds device search filters by type and IP; both start null.
 */
namespace CarParking.DAL.Request
{
    public class SearchRequest:BaseRequest
    {
        public string? DeviceType { get; set; }=default!;
        
        public string? DeviceIp { get; set; }=default!;
    }
}
