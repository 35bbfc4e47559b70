using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 欠费补费仓储
    /// </summary>
    public class ParkingArrearsRepository : BaseRepository<ParkingArrears>, IRepository<ParkingArrears>
    {
    }
}
