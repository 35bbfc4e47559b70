using CarParking.DAL.Entity;

namespace CarParking.DAL.Model
{
    /// <summary>
    /// 角色权限
    /// </summary>
    public class RolePageModel : RolePage
    {
    }
}
