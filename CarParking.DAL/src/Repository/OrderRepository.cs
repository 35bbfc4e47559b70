using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 订单仓储
    /// </summary>
    public class OrderRepository : BaseRepository<Order>, IRepository<Order>
    {
    }
}
