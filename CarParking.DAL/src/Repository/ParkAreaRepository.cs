using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 停车场区域仓储
    /// </summary>
    public class ParkAreaRepository : BaseRepository<ParkArea>, IRepository<ParkArea>
    {
    }
}
