using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 车辆类型仓储
    /// </summary>
    public class CarTypeParaRepository : BaseRepository<CarTypePara>, IRepository<CarTypePara>
    {
    }
}
