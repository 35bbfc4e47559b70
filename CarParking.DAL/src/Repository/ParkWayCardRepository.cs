/*
 * Stores and reads ParkWayCard rows through the inherited BaseRepository operations.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    public partial class ParkWayCardRepository:BaseRepository<ParkWayCard>,IRepository<ParkWayCard>
    {
    }
}
