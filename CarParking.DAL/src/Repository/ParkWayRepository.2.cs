/*
 * Stores ParkWay rows using BaseRepository behavior alone, adding nothing else.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
  public partial class ParkWayRepository : BaseRepository<ParkWay>, IRepository<ParkWay>
  {
  }
}
