using CarParking.DAL.Entity;

namespace CarParking.DAL.Model
{
    /// <summary>
    /// 角色
    /// </summary>
    public class RoleModel : Role
    {
    }
}
