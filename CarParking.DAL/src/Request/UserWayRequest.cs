/*
 * Holds a user-to-lane link with a sort order; each field's display name comes from its
 * DisplayName attribute.
 */
using System.ComponentModel;

namespace CarParking.DAL.Request
{
    public class UserWayRequest:BaseRequest
    {
        [DisplayName("用户Id")]
        public int UserId { get; set; }

        [DisplayName("车道Id")]
        public int WayId{get;set;}  

        [DisplayName("排序")]
        public int OrderNo { get; set; }
    }

}
