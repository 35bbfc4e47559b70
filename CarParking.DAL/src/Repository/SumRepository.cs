/*
 * Stores Sum rows through the inherited BaseRepository operations alone.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
  public class SumRepository : BaseRepository<Sum>, IRepository<Sum>
  {
  }
}
