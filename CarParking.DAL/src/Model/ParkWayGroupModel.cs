/*
 * Adds the names of a gate group's previous and next gates, each looked up through DataService by
 * its id.
 */
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;

namespace CarParking.DAL.Model
{
    public class ParkWayGroupModel : ParkWayGroup
    {
        public string PreWayName { get { return DataService.GetWayNameById(PreWayId); } }
        public string NextWayName { get { return DataService.GetWayNameById(NextWayId); } }
    }
}
