/*
 * CarVisitor query fields. The string dates stay null unless set, while StartTime and EndTime form
 * a DateTime window.
 */
namespace CarParking.DAL.Request
{
    public class CarVisitorRequest : BaseRequest
    {
        public string CardNo { get; set; }
        public string CarNo { get; set; }
        public int Client { get; set; }
        public string ClientId { get; set; }
        public string CreateDate { get; set; }
        public string EndDate { get; set; }
        public string OrderId { get; set; }
        public string Phone { get; set; }
        public string Remark { get; set; }
        public string StartDate { get; set; }
        public string TrueName { get; set; }
        public string VisitorHouse { get; set; }
        /// <summary>
        /// The Min/Max defaults make the unset window span every date.
        /// </summary>
        public DateTime StartTime { get; set; } = DateTime.MinValue;
        public DateTime EndTime { get; set; } = DateTime.MaxValue;
    }
}
