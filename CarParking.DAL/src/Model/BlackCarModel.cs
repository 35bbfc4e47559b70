/*
 * Extends BlackCar with read-only text for its Unix timestamps. Start and end times use the
 * current culture's general "G" format, which is short date plus long time. They return an empty
 * string when the stamp converts to DateExtensions.DefaultDate. The update time always goes
 * through Formatter.DateToString without that check.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace CarParking.DAL.Model
{
    public class BlackCarModel : BlackCar
    {
        public string StartTimeName
        {
            get
            {
                var time = StartTime.FromUnixTimeStamp();
                if (time == DateExtensions.DefaultDate) return "";
                return time.ToString("G", System.Globalization.CultureInfo.CurrentCulture);
            }
        }
        public string EndTimeName
        {
            get
            {
                var time = EndTime.FromUnixTimeStamp();
                if (time == DateExtensions.DefaultDate) return "";
                return time.ToString("G", System.Globalization.CultureInfo.CurrentCulture);
            }
        }
        public string UpdateDateName
        {
            get
            {

                return Formatter.DateToString(UpdateDate.FromUnixTimeStamp());
            }
        }
    }
}
