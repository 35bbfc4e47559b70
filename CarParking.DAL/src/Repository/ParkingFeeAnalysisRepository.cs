using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 收入分析仓储
    /// </summary>
    public class ParkingFeeAnalysisRepository : BaseRepository<ParkingFeeAnalysis>, IRepository<ParkingFeeAnalysis>
    {
    }
}
