using CarParking.DAL.Entity;

namespace CarParking.DAL.Model
{
    /// <summary>
    /// 用户通道权限
    /// </summary>
    public class UserWayModel : UserWay
    {
    }
}
