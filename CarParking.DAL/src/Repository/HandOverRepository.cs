using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 交接班仓储
    /// </summary>
    public class HandOverRepository : BaseRepository<HandOver>, IRepository<HandOver>
    {
    }
}
