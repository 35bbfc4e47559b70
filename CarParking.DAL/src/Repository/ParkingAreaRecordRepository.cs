using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 区域出入记录仓储
    /// </summary>
    public class ParkingAreaRecordRepository : BaseRepository<ParkingAreaRecord>, IRepository<ParkingAreaRecord>   
    {
    }
}
