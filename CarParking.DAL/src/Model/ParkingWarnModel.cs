/*
 * Adds display text to a parking warning: the gate name from DataService by WayId, and the entry
 * and creation times in the current culture's "G" pattern. Each time is blank when its stamp is 0
 * or converts to DateExtensions.DefaultDate, and the zero check runs before the conversion.
 */
using AutoMapper;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using System.Globalization;

namespace CarParking.DAL.Model
{
    public class ParkingWarnModel : ParkingWarn
    {
        /// <summary>
        /// 进口
        /// </summary>
        public string WayIdName
        {
            get
            {
                return DataService.GetWayNameById(this.WayId);
            }
        }
        /// <summary>
        /// 入场时间
        /// </summary>
        public string InTimeName
        {
            get { if (this.InTime == 0) return ""; var value = this.InTime.FromUnixTimeStamp(); if (value == DateExtensions.DefaultDate) return ""; return value.ToString("G", CultureInfo.CurrentCulture); }
        }

        public string CreateDateName
        {
            get { if (CreateDate == 0) return ""; var value = this.CreateDate.FromUnixTimeStamp(); if (value == DateExtensions.DefaultDate) return ""; return value.ToString("G", CultureInfo.CurrentCulture); }
        }
    }
}
