using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 车辆转换仓储
    /// </summary>
    public class CarConvertRepository : BaseRepository<CarConvert>, IRepository<CarConvert>
    {
    }
}
