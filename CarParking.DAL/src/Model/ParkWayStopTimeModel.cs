/*
 * Adds read-only display text to a lane block-time record: the lane name and card type name come
 * from DataService lookups, the stored weekday list becomes localized names, and the start and end
 * hours and minutes become an HH:mm span. The weekday names come from a static table built once
 * from the WeeksEnum descriptions and shared by all instances. Nothing is cached per instance, so
 * every read runs the lookup or formatting again.
 */
using CarParking.Comm.Helper;
using CarParking.DAL.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Model
{
    /// <summary>
	/// 通道禁止通行时间
	/// </summary>
	public class ParkWayStopTimeModel : ParkWayStopTime
    {
        /// <summary>
        /// 通道名称
        /// </summary>
        public string WayName { get { return DataService.GetWayNameById(this.WayId); } }

        /// <summary>
        /// Gives null, not an empty string, when DataService finds no card type for CardId, because
        /// of the ?. before CardName.
        /// </summary>
        public string CardIdName
        {
            get
            {
                return DataService.GetCardTypeById(this.CardId)?.CardName;
            }
        }

        /// <summary>
        /// 星期 名称
        /// </summary>
        public string WeeksName
        {
            get
            {
                // Null, empty or whitespace-only Weeks gives an empty string, so the split below
                // never sees null.
                if (string.IsNullOrWhiteSpace(this.Weeks)) return string.Empty;
                string content = string.Empty;
                string[] weeks = this.Weeks.Split(',');
                foreach (var i in weeks)
                {
                    // Entries are trimmed so " 3" and "3" match the same table key, and empty
                    // pieces from ",," are skipped.
                    var item = i?.Trim();
                    if (!string.IsNullOrEmpty(item))
                    {
                        // 7 and 0 both give the text of WeeksEnum value 0, so "1,7" and "1,0"
                        // display the same.
                        if (item == "7") item = "0";
                        // Numbers not in the table, such as "8" or "x", are dropped without error.
                        if (_numberToWeekName.TryGetValue(item, out var weekName))
                        {
                            if (!string.IsNullOrEmpty(weekName))
                            {
                                content += weekName + ",";
                            }
                        }
                    }
                }

                // Removes the trailing comma left by the loop, so "1,2" gives "name1,name2" and
                // not "name1,name2,".
                if (content.Length > 0)
                    content = content.Remove(content.Length - 1);

                return content;
            }
        }

        /// <summary>
        /// Each entry scans the WeeksEnum descriptions for its value. A value with no description
        /// stores null, which the IsNullOrEmpty check in the loop then skips.
        /// </summary>
        private static Dictionary<string, string> _numberToWeekName = new Dictionary<string, string>
        {
           {"0", EnumDescription.GetFieldTexts(typeof(WeeksEnum)).ToList().FirstOrDefault(i=>i.EnumValue==0)?.EnumDisplayText},
            {"1", EnumDescription.GetFieldTexts(typeof(WeeksEnum)).ToList().FirstOrDefault(i=>i.EnumValue==1)?.EnumDisplayText},
            {"2", EnumDescription.GetFieldTexts(typeof(WeeksEnum)).ToList().FirstOrDefault(i=>i.EnumValue==2)?.EnumDisplayText},
            {"3",EnumDescription.GetFieldTexts(typeof(WeeksEnum)).ToList().FirstOrDefault(i=>i.EnumValue==3)?.EnumDisplayText},
            {"4", EnumDescription.GetFieldTexts(typeof(WeeksEnum)).ToList().FirstOrDefault(i=>i.EnumValue==4)?.EnumDisplayText},
            {"5",EnumDescription.GetFieldTexts(typeof(WeeksEnum)).ToList().FirstOrDefault(i=>i.EnumValue==5)?.EnumDisplayText},
            {"6", EnumDescription.GetFieldTexts(typeof(WeeksEnum)).ToList().FirstOrDefault(i=>i.EnumValue==6)?.EnumDisplayText},
        };

        public string StopTime
        {
            get
            {
                try
                {
                    // Hour 8, minute 5, end hour 18, end minute 30 gives "08:05~18:30".
                    return DateTime.Parse(this.StopStartHour.ToString() + ":" + this.StopStartMinute.ToString()).ToString("HH:mm") + "~" + DateTime.Parse(this.StopEndHour.ToString() + ":" + this.StopEndMinute.ToString()).ToString("HH:mm");
                }
                catch
                {
                    // Used when DateTime.Parse rejects a value such as hour 25. Each number is
                    // padded to two digits with no range check, so 25 and 0 show as "25:00".
                    return $"{this.StopStartHour:D2}:{this.StopStartMinute:D2}~{this.StopEndHour:D2}:{this.StopEndMinute:D2}";
                }
            }
        }
    }
}
