/*
 * Stores UserWay rows with BaseRepository operations and no extra members.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
  public class UserWayRepository : BaseRepository<UserWay>, IRepository<UserWay>
  {
  }
}
