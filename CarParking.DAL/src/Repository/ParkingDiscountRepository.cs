using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 停车优惠信息表仓储
    /// </summary>
    public class ParkingDiscountRepository : BaseRepository<ParkingDiscount>, IRepository<ParkingDiscount>
    {
    }
}
