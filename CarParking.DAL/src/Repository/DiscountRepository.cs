using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 折扣仓储
    /// </summary>
    public class DiscountRepository : BaseRepository<Discount>, IRepository<Discount>
    {
    }
}
