/*
 * Adds display text to an area pass record: gate name, pass time, vehicle category, pass type, and
 * how long the vehicle has been parked since the pass. Durations are measured against DateTime.Now
 * at each read, so the same record shows a growing value on every refresh.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using System;
using System.Globalization;
using System.Text;

namespace CarParking.DAL.Model
{
    public class ParkingAreaRecordModel : ParkingAreaRecord
    {
        public string WayIdName { get { return DataService.GetWayNameById(this.WayId); } }
        /// <summary>
        /// A pass time that converts to DateExtensions.DefaultDate is shown as an empty string. Any
        /// other value uses the current culture's "G" pattern.
        /// </summary>
        public string TranTimeName { get { var value = this.TranTime.FromUnixTimeStamp(); if (value == DateExtensions.DefaultDate) return ""; return value.ToString("G", CultureInfo.CurrentCulture); } }
        /// <summary>
        /// 车辆类型
        /// </summary>
        public string CardNoName
        {
            get
            {
                // CardNo 0 stands for a free vehicle and is labelled without a lookup. For other
                // ids, a missing card type gives null.
                if (CardNo == 0)
                {
                    return LocalizationHelper.GetStringWithDefault("MianFeiCheLiang");
                }
                return DataService.GetCardTypeById(CardNo)?.CardName;
            }
        }

        /// <summary>
        /// 停车时长(格式 天+小时)
        /// </summary>
        public string ParkingTime
        {
            get
            {
                string rtn = string.Empty;
                // DateTime.MinValue.Date equals DateTime.MinValue, so this check skips only a
                // stamp that converts to the minimum date. Zero days, hours and minutes are left
                // out, but seconds are added whenever they are not negative, including 0. For
                // example, 1 day, 0 hours, 3 minutes and 0 seconds gives 1, the Tian text, 3, the
                // Fen text, 0 and the Miao text, joined without spaces.
                if (this.TranTime.FromUnixTimeStamp() != DateTime.MinValue.Date)
                {
                    TimeSpan ts = DateTime.Now - this.TranTime.FromUnixTimeStamp();
                    if (ts.Days > 0)
                    {
                        rtn += ts.Days + LocalizationHelper.GetString("Tian");
                    }
                    if (ts.Hours > 0)
                    {
                        rtn += ts.Hours + LocalizationHelper.GetString("XiaoShi");
                    }
                    if (ts.Minutes > 0)
                    {
                        rtn += ts.Minutes + LocalizationHelper.GetString("Fen");
                    }
                    if (ts.Seconds >= 0)
                    {
                        rtn += ts.Seconds + LocalizationHelper.GetString("Miao");
                    }
                }
                return rtn;
            }
        }

        /// <summary>
        /// 停车时长(天数)
        /// </summary>
        public int ParkingTimeDay
        {
            get
            {
                int day = 0;
                if (this.TranTime.FromUnixTimeStamp() != DateTime.MinValue.Date)
                {
                    // TimeSpan.Days counts whole days and drops the remainder, so 47 hours parked
                    // gives 1.
                    day = (DateTime.Now - this.TranTime.FromUnixTimeStamp()).Days;
                }
                return day;
            }
        }

        public string TranTypeName { get { return EnumDescription.GetFieldText(this.TranType); } }

    }
}
