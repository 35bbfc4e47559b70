/*
 * Holds filter values linking a card id and a lane id, extending BaseRequest. Numeric fields start
 * at 0 and UpdateDate at null.
 */
namespace CarParking.DAL.Request
{
    public class ParkWayCardRequest:BaseRequest
    {
        public Int32 CardId { get; set; }= 0;
        public Int32 IsConfirm { get; set; }= 0;
        public Int32 RecStatus { get; set; }= 0;
        public String? UpdateDate { get; set; } = default!;
        public Int32 UpdateUser { get; set; }= 0;
        public Int32 WayId { get; set; }= 0;


    }

}
