using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 车道组与车道仓储
    /// </summary>
    public partial class ParkWayGroupRepository:BaseRepository<ParkWayGroup >,IRepository<ParkWayGroup>
    {
    }
}
