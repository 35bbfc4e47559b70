/*
 * Stores User rows; all data access is inherited from BaseRepository.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
  public class UserRepository : BaseRepository<User>, IRepository<User>
  {
  }
}
