using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 优惠劵包仓储
    /// </summary>
    public class DiscountTicketRepository : BaseRepository<DiscountTicket>, IRepository<DiscountTicket>   
    {
    }
}
