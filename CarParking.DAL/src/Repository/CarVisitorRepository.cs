using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 访客用户仓储
    /// </summary>
    public class CarVisitorRepository : BaseRepository<CarVisitor>, IRepository<CarVisitor>
    {
    }
}
