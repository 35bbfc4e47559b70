using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 剩余车位数LED屏幕仓储
    /// </summary>
    public class ParkRemainLedRepository : BaseRepository<ParkRemainLed>, IRepository<ParkRemainLed>
    {
    }
}
