/*
 * Stores ParkWayGroup rows using only what BaseRepository already provides.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
  public partial class ParkWayGroupRepository : BaseRepository<ParkWayGroup>, IRepository<ParkWayGroup>
  {
  }
}
