using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 停车收费仓储
    /// </summary>
    public class ParkingFeesRepository : BaseRepository<ParkingFees>, IRepository<ParkingFees>
    {
    }
}
