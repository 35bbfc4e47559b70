/*
 * Holds a lane's volume setting as a filter, extending BaseRequest.
 */
namespace CarParking.DAL.Request
{
    public class ParkWayVoiceRequest:BaseRequest
    {
        public Int32 Volume { get; set; }= 0;
        public Int32 WayId { get; set; }= 0;
        public String WayName { get; set; }= string.Empty;


    }

}
