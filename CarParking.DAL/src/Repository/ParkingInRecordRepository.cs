using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 入场记录仓储
    /// </summary>
    public class ParkingInRecordRepository : BaseRepository<ParkingInRecord>, IRepository<ParkingInRecord>
    {
    }
}
