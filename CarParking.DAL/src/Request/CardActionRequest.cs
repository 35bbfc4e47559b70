/*
 * Filter for CardAction records by plate, operation kind, money and status. The date fields are
 * strings and stay null unless set.
 */
namespace CarParking.DAL.Request
{
    public class CardActionRequest : BaseRequest
    {
        public string CarNo { get; set; }
        public int CarId { get; set; }
        public string OpDate { get; set; }
        public int OpKind { get; set; }
        public decimal OpMoney { get; set; }
        public string OpNo { get; set; }
        public int RecStatus { get; set; }
        public string Remark { get; set; }
        public string UpdateDate { get; set; }
        public int UpdateUser { get; set; }
        public string ValidEnd { get; set; }
        public string ValidFrom { get; set; }
        /// <summary>
        /// These default to DateTime.MinValue and MaxValue, so an unset window spans every
        /// representable date.
        /// </summary>
        public DateTime StartTime { get; set; } = DateTime.MinValue;
        public DateTime EndTime { get; set; } = DateTime.MaxValue;
    }
}
