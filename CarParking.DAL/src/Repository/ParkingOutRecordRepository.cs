using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 出场记录仓储
    /// </summary>
    public class ParkingOutRecordRepository : BaseRepository<ParkingOutRecord>, IRepository<ParkingOutRecord>
    {
    }
}
