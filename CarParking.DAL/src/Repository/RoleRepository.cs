/*
 * Stores Role rows; the class adds no members beyond BaseRepository.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
  public class RoleRepository : BaseRepository<Role>, IRepository<Role>
  {
  }
}
