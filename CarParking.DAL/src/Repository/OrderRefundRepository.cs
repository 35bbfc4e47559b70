using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 创建订单退款仓储
    /// </summary>
    public class OrderRefundRepository : BaseRepository<OrderRefund>, IRepository<OrderRefund>
    {
    }
}
