/*
 * Stores SystemLog rows using only the inherited BaseRepository operations.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
  public class SystemLogRepository : BaseRepository<SystemLog>, IRepository<SystemLog>
  {
  }
}
