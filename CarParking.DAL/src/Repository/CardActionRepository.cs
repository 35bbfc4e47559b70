using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 卡片增修仓储
    /// </summary>
    public class CardActionRepository : BaseRepository<CardAction>, IRepository<CardAction>
    {
    }
}
