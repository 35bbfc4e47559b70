/*
 * Car query and edit fields: owner, balance, space, status and validity. ValidFrom and ValidEnd
 * are strings, and CarTypeId and CarTypeType are separate integers.
 */
namespace CarParking.DAL.Request
{
    public class CarRequest : BaseRequest
    {
        public decimal Balance { get; set; }
        public string CarCode { get; set; }
        public int CarTypeType { get; set; }
        public string CarNo { get; set; }
        public decimal Deposit { get; set; }
        public string ParkSpace { get; set; }
        public int CarTypeId { get; set; }
        public int Status { get; set; }
        public string Remark { get; set; }
        public string SpaceName { get; set; }
        public string UpdateDate { get; set; }
        public int UpdateUser { get; set; }
        public string Username { get; set; }
        public string UserAddr { get; set; }
        public string UserTel { get; set; }
        public string CurrentStateName { get; set; }
        public string ValidEnd { get; set; }
        public string ValidFrom { get; set; }
        /// <summary>
        /// Start and End default to the full DateTime range, so an unset window covers every date.
        /// </summary>
        public DateTime Start { get; set; } = DateTime.MinValue;
        public DateTime End { get; set; } = DateTime.MaxValue;
    }
}
