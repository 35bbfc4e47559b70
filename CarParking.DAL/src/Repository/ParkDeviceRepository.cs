using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 停车场设备仓储
    /// </summary>
    public class ParkDeviceRepository : BaseRepository<ParkDevice>,IRepository<ParkDevice> 
    {
    }
}
