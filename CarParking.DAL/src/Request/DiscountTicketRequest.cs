/*
 * DiscountTicket filter; IsUsed starts at -1, unlike the 0 default of the other integers.
 */
namespace CarParking.DAL.Request
{
    public class DiscountTicketRequest : BaseRequest
    {
        public int DiscountId { get; set; }
        public int IsUsed { get; set; } = -1;
        public string CarNo { get; set; } = "";
    }
}
