/*
 * Stores RolePage rows with the BaseRepository operations and nothing added.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
  public class RolePageRepository : BaseRepository<RolePage>, IRepository<RolePage>
  {
  }
}
