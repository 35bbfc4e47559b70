/*
 * Holds filter values pairing a lane with a card id; WayName starts empty and Remark starts null.
 */
namespace CarParking.DAL.Request
{
    public class ParkWayStopTimeRequest:BaseRequest
    {
        public Int32 WayId { get; set; }= 0;
        public String WayName { get; set; }= string.Empty;
        public Int32 CardId { get; set; }= 0;
        public String? Remark { get; set; }= default!;


    }

}
