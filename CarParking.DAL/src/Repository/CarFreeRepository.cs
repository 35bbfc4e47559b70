using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 车辆免费放行仓储
    /// </summary>
    public class CarFreeRepository : BaseRepository<CarFree>, IRepository<CarFree>
    {
    }
}
