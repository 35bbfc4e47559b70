/*
 * Extends Calendar with display text. IsHoliday is shown by its DateTypeEnum text, and both date
 * stamps are converted from Unix time and formatted through Formatter.DateToString with no
 * DefaultDate check.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;

namespace CarParking.DAL.Model
{
    public class CalendarModel : Calendar
    {
        public string IsHolidayName
        {
            get
            {
                // IsHoliday is stored as a number and cast to DateTypeEnum here without any range
                // check.
                return EnumDescription.GetFieldText((DateTypeEnum)this.IsHoliday);
            }
        }
        public string StartDateName
        {
            get
            {
                var time = StartDate.FromUnixTimeStamp();

                return Formatter.DateToString(time);
            }
        }
        public string EndDateName
        {
            get
            {
                var time = EndDate.FromUnixTimeStamp();

                return Formatter.DateToString(time);
            }
        }
    }
}
