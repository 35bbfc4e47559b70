/*
 * Holds only a nullable plate and does not inherit BaseRequest, so it has no paging or sorting.
 */
namespace CarParking.DAL.Request
{
    public class ParkingFeeAnalysisRequest
    {
        public string? CarNo { get; set; }
    }
}
