/*
 * Holds filter values for a PreWay and NextWay lane pair plus BlankingTime. Both name fields start
 * as empty strings rather than null.
 */
namespace CarParking.DAL.Request
{
    public class ParkWayGroupRequest:BaseRequest
    {
        public Int32 BlankingTime { get; set; }= 0;
        public Int32 NextWayId { get; set; }= 0;
        public String NextWayName { get; set; }= string.Empty;
        public Int32 PreWayId { get; set; }= 0;
        public String PreWayName { get; set; }= string.Empty;


    }

}
