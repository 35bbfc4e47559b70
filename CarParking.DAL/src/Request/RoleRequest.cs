/*
 * Holds role filter values; RoleId starts at 0, and the name and remark start null.
 */
namespace CarParking.DAL.Request
{
    public class RoleRequest:BaseRequest
    {
        public Int32 RoleId { get; set; }=0;
        public string? RoleName { get; set; }
        public string? RoleRemark { get; set; }

    }
}
