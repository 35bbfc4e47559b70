/*
 * Calendar query fields; all dates are strings with no defaults, so they are null until set.
 */
namespace CarParking.DAL.Request
{
    public class CalendarRequest : BaseRequest
    {
        public string CalendarName { get; set; }
        public string EndDate { get; set; }
        public int IsHoliday { get; set; }
        public string ParkingDate { get; set; }
        public string StartDate { get; set; }
    }
}
