/*
 * Extends CarFree with display text for its time stamps. The from and end times use the current
 * culture's "G" general format and become empty text when they convert to
 * DateExtensions.DefaultDate. The update time is always passed to Formatter.DateToString.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Model
{
    public class CarFreeModel : CarFree
    {
        public string FromTimeName
        {
            get
            {

                var time = FromTime.FromUnixTimeStamp();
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
