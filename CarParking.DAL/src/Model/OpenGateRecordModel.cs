/*
 * Adds display text to a gate-opening record. The area name and the gate name both come from
 * DataService lookups on the same WayId, and the creation time goes through Formatter.DateToString
 * without a zero check.
 */
using AutoMapper;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.Comm.Extension;

namespace CarParking.DAL.Model
{
    public class OpenGateRecordModel : OpenGateRecord
    {
        public string AreaName { get { return DataService.GetAreaNameByWayId(this.WayId); } }
        public string WayName { get { return DataService.GetWayNameById(this.WayId); } }
        public string CreateDateName
        {
            get
            {
                return Formatter.DateToString(this.CreateDate.FromUnixTimeStamp());
            }
        }

    }
}
