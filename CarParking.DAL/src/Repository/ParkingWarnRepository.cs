using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 停车预警仓储
    /// </summary>
    public class ParkingWarnRepository : BaseRepository<ParkingWarn>, IRepository<ParkingWarn>
    {
    }
}
