/*
 * Extends CardAction with display strings for its validity window, update time and operation kind.
 * Validity stamps that convert to DateExtensions.DefaultDate become empty text. The update time is
 * always formatted through Formatter.DateToString.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using System.Text;

namespace CarParking.DAL.Model
{
    public class CardActionModel : CardAction
    {
        public string ValidFromName
        {
            get
            {
                var time = ValidFrom.FromUnixTimeStamp();
                if (time == DateExtensions.DefaultDate) return "";
                return Formatter.DateToString(time);
            }
        }
        public string ValidEndName
        {
            get
            {
                var time = ValidEnd.FromUnixTimeStamp();
                if (time == DateExtensions.DefaultDate) return "";
                return Formatter.DateToString(time);
            }
        }
        public string UpdateDateName
        {
            get
            {

                return Formatter.DateToString(UpdateDate.FromUnixTimeStamp());
            }
        }
        public string OpKindName
        {
            get
            {
                // OpKind 0 maps to the YanQi key; every other value, including negatives, maps to
                // ChongZhi.
                if (OpKind == 0) return LocalizationHelper.GetString("YanQi");
                else return LocalizationHelper.GetString("ChongZhi");
            }
        }
    }
}
