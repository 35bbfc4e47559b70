using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 开闸事由仓储
    /// </summary>
    public class OpenGateReasonRepository : BaseRepository<OpenGateReason>, IRepository<OpenGateReason>
    {
    }
}
