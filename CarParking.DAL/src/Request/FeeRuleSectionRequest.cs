/*
 * FeeRuleSection fields; every integer defaults to 0 and SectionName to null.
 */
namespace CarParking.DAL.Request
{
    public class FeeRuleSectionRequest : BaseRequest
    {
        public int FeeRuleFlag { get; set; }
        public int FeeRuleId { get; set; }
        public int InWay { get; set; }
        public int OutWay { get; set; }
        public int OvertimeFeeRule { get; set; }
        public int OvertimeType { get; set; }
        public int ParkingFeeRule { get; set; }
        public int ParkingTime { get; set; }
        public string SectionName { get; set; }
    }
}
