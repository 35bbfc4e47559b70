using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 车道仓储
    /// </summary>
    public partial class ParkWayRepository:BaseRepository<ParkWay>,IRepository<ParkWay>
    {
    }
}
