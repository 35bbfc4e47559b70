/*
 * Stores and reads ParkWayStopTime rows through the inherited BaseRepository operations.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    public partial class ParkWayStopTimeRepository:BaseRepository<ParkWayStopTime>,IRepository<ParkWayStopTime>
    {
    }
}
