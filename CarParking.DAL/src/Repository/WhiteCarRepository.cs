/*
 * Stores WhiteCar rows, inheriting every operation from BaseRepository unchanged.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
  public class WhiteCarRepository : BaseRepository<WhiteCar>, IRepository<WhiteCar>
  {
  }
}
