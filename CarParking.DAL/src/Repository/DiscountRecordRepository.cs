using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 优惠记录表仓储
    /// </summary>
    public class DiscountRecordRepository : BaseRepository<DiscountRecord>, IRepository<DiscountRecord>
    {
    }
}
