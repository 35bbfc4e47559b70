/*
 * Adds display text to an entry record for a vehicle still inside: entry gate, vehicle category,
 * the owner's remark, entry time and type, car type, and the time parked so far. Elapsed values
 * are taken against DateTime.Now at each read, and the category and the remark each query
 * DataService.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using System;
using System.Linq;
using System.Text;

namespace CarParking.DAL.Model
{
    public class ParkingInRecordModel : ParkingInRecord
    {
        /// <summary>
        /// 入口
        /// </summary>
        public string InWayIdName { get { return DataService.GetWayNameById(this.InWayId); } }

        /// <summary>
        /// 车辆类型名称
        /// </summary>
        public string CardName
        {
            get
            {
                // CardNo 0 is a free vehicle and gets the MianFeiCheLiang text. An unknown card
                // type id gives null.
                if (CardNo == 0)
                {
                    return LocalizationHelper.GetStringWithDefault("MianFeiCheLiang");
                }
                return DataService.GetCardTypeById(CardNo)?.CardName;
            }
        }

        /// <summary>
        /// 用户备注
        /// </summary>
        public string UserRemark
        {
            get
            {
                // A null from DataService becomes an empty string, so the remark is never null.
                return DataService.GetCarUserAddr(this.CardNo, this.CarNo) ?? "";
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
                // Zero days, hours and minutes are skipped, but seconds are added whenever they
                // are not negative. A 45-second stay therefore gives 45 followed by the Miao text.
                if (this.InTime.FromUnixTimeStamp() != DateTime.MinValue)
                {
                    TimeSpan ts = DateTime.Now - this.InTime.FromUnixTimeStamp();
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
                if (this.InTime.FromUnixTimeStamp() != DateTime.MinValue.Date)
                {
                    // Counts whole days only, so 2 days and 23 hours in the park gives 2.
                    day = (DateTime.Now - this.InTime.FromUnixTimeStamp()).Days;
                }
                return day;
            }
        }

        public string InTimeName { get { return this.InTime.FromUnixTimeStamp().ToDateTimeSecondString(); } }

        public string InTypeName { get { return EnumDescription.GetFieldText(this.InType); } }

        public string CarNoTypeName
        {
            get
            {
                // Scans every CarTypeEnum entry for one whose value equals CarType. No match gives
                // null, and CarType 0 or below gives an empty string.
                if (this.CarType > 0)
                {
                    return EnumDescription.GetFieldTexts(typeof(CarTypeEnum)).Where(o => o.EnumValue == this.CarType).FirstOrDefault()?.EnumDisplayText;
                }
                return string.Empty;
            }
        }
    }
}
