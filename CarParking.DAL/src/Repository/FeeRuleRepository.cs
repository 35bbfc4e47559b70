using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 收费规则仓储
    /// </summary>
    public class FeeRuleRepository : BaseRepository<FeeRule>, IRepository<FeeRule>
    {
    }
}
