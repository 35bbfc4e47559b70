/*
 * Extends CarVisitor with display text for its creation, start and end stamps. Each stamp is
 * converted from Unix time and blanked when it equals DateExtensions.DefaultDate. Otherwise it is
 * printed with the "G" format of the current culture, so the text follows the thread's culture
 * settings.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;

namespace CarParking.DAL.Model
{
    public class CarVisitorModel : CarVisitor
    {
        public string CreateDateName
        {
            get
            {
                var time = CreateDate.FromUnixTimeStamp();
                if (time == DateExtensions.DefaultDate) return "";
                return time.ToString("G", System.Globalization.CultureInfo.CurrentCulture);
            }
        }
        public string StartDateName
        {
            get
            {
                var time = StartDate.FromUnixTimeStamp();
                if (time == DateExtensions.DefaultDate) return "";
                return time.ToString("G", System.Globalization.CultureInfo.CurrentCulture);
            }
        }
        public string EndDateName
        {
            get
            {
                var time = EndDate.FromUnixTimeStamp();
                if (time == DateExtensions.DefaultDate) return "";
                return time.ToString("G", System.Globalization.CultureInfo.CurrentCulture);
            }
        }
    }
}
