using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 菜单仓储
    /// </summary>
    public class PageRepository : BaseRepository<Page>, IRepository<Page>
    {
    }
}
