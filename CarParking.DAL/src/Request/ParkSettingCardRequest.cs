/*
 * Holds filter values for per-card park settings. UpdateUser is a string here, and CardName starts
 * at null.
 */
namespace CarParking.DAL.Request
{
    public class ParkSettingCardRequest:BaseRequest
    {
        public string? CardName { get; set; }
        public int CarColor { get; set; } = 0;
        public Int32 CardNo { get; set; } = 0;
        public int CarType { get; set; } = 0;
        public string? UpdateDate { get; set; }=default!;
        public string? UpdateUser { get; set; }=default!;

    }

    
}
