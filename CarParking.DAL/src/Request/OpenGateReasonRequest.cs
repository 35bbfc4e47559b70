/*
 * OpenGateReason fields: direction flag, reason text and gate-open type.
 */
namespace CarParking.DAL.Request
{
    public class OpenGateReasonRequest : BaseRequest
    {
        public int IsOut { get; set; }
        public string Reason { get; set; }
        public int OpenGateType { get; set; }
    }
}
