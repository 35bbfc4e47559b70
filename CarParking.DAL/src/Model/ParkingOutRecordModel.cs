/*
 * Adds display text to an exit record: vehicle category, entry and exit times, both gate names,
 * both pass types, and the stay length. Times are blank when zero or when they convert to
 * DefaultDate. The stay is measured between the two stored times rather than against the clock.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using System;
using System.Globalization;

namespace CarParking.DAL.Model
{
    public class ParkingOutRecordModel : ParkingOutRecord
    {
        /// <summary>
        /// 车辆类型名称
        /// </summary>
        public string CardName { get { if (CardNo != 0) return DataService.GetCardTypeById(CardNo)?.CardName; return LocalizationHelper.GetStringWithDefault("MianFeiChe"); } }
        /// <summary>
        /// 入场时间
        /// </summary>
        public string InTimeName { get { if (this.InTime == 0) return ""; var value = this.InTime.FromUnixTimeStamp(); if (value == DateExtensions.DefaultDate) return ""; return value.ToString("G", CultureInfo.CurrentCulture); } }
        /// <summary>
        /// 出场时间
        /// </summary>
        public string OutTimeName { get { if (this.OutTime == 0) return ""; var value = this.OutTime.FromUnixTimeStamp(); if (value == DateExtensions.DefaultDate) return ""; return value.ToString("G", CultureInfo.CurrentCulture); } }

        /// <summary>
        /// 入口
        /// </summary>
        public string InWayIdName { get { return DataService.GetWayNameById(this.InWayId); } }
        /// <summary>
        /// 出口
        /// </summary>
        public string OutWayIdName { get { return DataService.GetWayNameById(this.OutWayId); } }

        /// <summary>
        /// 入场类型
        /// </summary>
        public string InTypeName { get { return EnumDescription.GetFieldText(this.InType); } }
        /// <summary>
        /// 出场类型
        /// </summary>
        public string OutTypeName { get { return EnumDescription.GetFieldText(this.OutType); } }

        /// <summary>
        /// 停车时长(格式 天+小时)
        /// </summary>
        public string ParkingTime
        {
            get
            {
                string rtn = string.Empty;
                // An entry time of 0 is checked before anything else and gives the WeiZhi text
                // rather than an empty string.
                if (this.InTime == 0)
                {
                    return LocalizationHelper.GetString("WeiZhi");
                }
                // Both times must convert to something other than the minimum date, and the raw
                // OutTime must not be earlier than InTime. A record with a positive InTime whose
                // OutTime is still 0 fails this check and gives an empty string.
                if (this.InTime.FromUnixTimeStamp() != DateTime.MinValue.Date && this.OutTime.FromUnixTimeStamp() != DateTime.MinValue.Date && this.OutTime >= this.InTime)
                {
                    // For example, entry and exit 3 hours, 20 minutes and 10 seconds apart give 3,
                    // the XiaoShi text, 20, the Fen text, 10 and the Miao text. The zero day count
                    // is omitted.
                    TimeSpan ts = this.OutTime.FromUnixTimeStamp() - this.InTime.FromUnixTimeStamp();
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

    }
}
