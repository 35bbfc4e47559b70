using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 开闸记录仓储
    /// </summary>
    public class OpenGateRecordRepository : BaseRepository<OpenGateRecord>, IRepository<OpenGateRecord>
    {
    }
}
