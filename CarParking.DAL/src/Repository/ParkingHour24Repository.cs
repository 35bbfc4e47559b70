using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 24小时统计仓储
    /// </summary>
    public class ParkingHour24Repository : BaseRepository<ParkingHour24>, IRepository<ParkingHour24>
    {
    }
}
