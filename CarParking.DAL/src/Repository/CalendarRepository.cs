using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 节假日仓储
    /// </summary>
    public class CalendarRepository : BaseRepository<Calendar>, IRepository<Calendar>
    {
    }
}
