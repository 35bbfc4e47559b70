using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 异常入场出场仓储
    /// </summary>
    public class ParkingAbnormalRepository : BaseRepository<ParkingAbnormal>, IRepository<ParkingAbnormal>
    {
    }
}
