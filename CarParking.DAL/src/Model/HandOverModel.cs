/*
 * Adds shift start and end times as text, converting each stored timestamp with FromUnixTimeStamp
 * and passing it to Formatter.DateToString with no check for zero.
 */
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.Comm.Extension;

namespace CarParking.DAL.Model
{
    public class HandOverModel : HandOver
    {
        public string StartDateName
        {
            get
            {
                return Formatter.DateToString(this.StartDate.FromUnixTimeStamp());
            }
        }
        public string EndDateName
        {
            get
            {
                return Formatter.DateToString(this.EndDate.FromUnixTimeStamp());
            }
        }
    }
}
