/*
 * Stores ParkWayStopTime rows; every operation comes from BaseRepository unchanged.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
  public partial class ParkWayStopTimeRepository : BaseRepository<ParkWayStopTime>, IRepository<ParkWayStopTime>
  {
  }
}
