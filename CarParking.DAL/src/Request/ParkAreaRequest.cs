/*
 * ParkArea fields for capacity limits and usage counts.
 */
namespace CarParking.DAL.Request
{
    public class ParkAreaRequest : BaseRequest
    {
        /// <summary>
        /// null! only silences the nullable warning; the value stays null until assigned.
        /// </summary>
        public string AreaName { get; set; } = null!;
        public int TotalCars { get; set; }
        public int TempCarFullCanIn { get; set; }
        public int ShowAreaLot { get; set; }
        public int LotUpperLimit { get; set; }

        public string UpateUser { get; set; } = null!;
        public string UpdateDate { get; set; } = null!;
        public int UsedCars { get; set; }
    }
}
