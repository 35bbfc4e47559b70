/*
 * CarFree query fields. Its time bounds, FromTime and EndTime, are strings rather than the
 * DateTime pairs used elsewhere, and stay null unless set.
 */
namespace CarParking.DAL.Request
{
    public class CarFreeRequest : BaseRequest
    {
        public string CarNo { get; set; }
        public string EndTime { get; set; }
        public string Remark { get; set; }
        public string FromTime { get; set; }
        public int RecStatus { get; set; }
        public string UpdateDate { get; set; }
        public int UpdateUser { get; set; }
        public string UserAddr { get; set; }
        public string Username { get; set; }
        public string UserTel { get; set; }
        public int UserType { get; set; }
        public string WxOpenId { get; set; }
    }
}
