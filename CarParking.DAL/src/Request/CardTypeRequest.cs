/*
 * Field set for card type queries and edits. Integer fields default to 0 and strings to null, so
 * zero and null double as unset.
 */
using CarParking.DAL.Enums;

namespace CarParking.DAL.Request
{
    public class CardTypeRequest : BaseRequest
    {
        public decimal Amount { get; set; }
        public string CardName { get; set; }
        /// <summary>
        /// Left unset, this holds the CardTypeEnum member whose value is zero.
        /// </summary>
        public CardTypeEnum CardType { get; set; }
        public int CarSpace { get; set; }
        public string EndDate { get; set; }
        public int ExpireCard { get; set; }
        public int FeeRuleId { get; set; }
        public int FeeRuleHolidayId { get; set; }
        public int InCheck { get; set; }
        public string MonthToTempDiscount { get; set; }
        public int RecStatus { get; set; }
        public string Remark { get; set; }
        public string StartDate { get; set; }
        public int TotalCar { get; set; }
        public string UpdateDate { get; set; }
        public int UpdateUser { get; set; }
    }
}
