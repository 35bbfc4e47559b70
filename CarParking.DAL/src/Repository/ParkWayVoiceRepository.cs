/*
 * Stores and reads ParkWayVoice rows through the inherited BaseRepository operations.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    public partial class ParkWayVoiceRepository:BaseRepository<ParkWayVoice>,IRepository<ParkWayVoice>
    {
    }
}
