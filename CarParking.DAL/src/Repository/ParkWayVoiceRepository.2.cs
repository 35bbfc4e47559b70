/*
 * Stores ParkWayVoice rows, relying entirely on the inherited BaseRepository operations.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
  public partial class ParkWayVoiceRepository : BaseRepository<ParkWayVoice>, IRepository<ParkWayVoice>
  {
  }
}
