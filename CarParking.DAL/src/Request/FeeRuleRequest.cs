/*
 * FeeRule query and edit fields; IsSection defaults to true and every string to empty.
 */
namespace CarParking.DAL.Request
{
    public class FeeRuleRequest : BaseRequest
    {
        public bool IsSection { get; set; } = true;
        public string FeeRuleData { get; set; } = "";
        public string FeeRuleName { get; set; } = "";
        public int FeeRuleType { get; set; }
        public int RecStatus { get; set; }
        public string UpdateDate { get; set; } = "";
        public string UpdateUser { get; set; } = "";
    }
}
