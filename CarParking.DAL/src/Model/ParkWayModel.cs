/*
 * Adds display text to a gate's live state: its area, the category of the vehicle at the gate,
 * gate and vehicle types, the entry time as a time of day only, and whether the gate charges.
 * AreaId 0 is treated as outside any area and shows the WaiChang text. The vehicle category
 * follows a fixed order of checks.
 */
using AutoMapper;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using System.Text;

namespace CarParking.DAL.Model
{
    public class ParkWayModel : ParkWay
    {
        public string AreaName { get { if (AreaId != 0) return DataService.GetAreaNameById(AreaId); return LocalizationHelper.GetString("WaiChang"); } }
        /// <summary>
        /// 车辆类型
        /// </summary>
        public string CardName
        {
            get
            {
                // No plate at the gate means no category, so the label is blank before any other
                // check.
                if (string.IsNullOrEmpty(CarNo))
                {
                    return "";
                }
                // Blacklist takes priority over everything else: CarTypeId -2 or a NoThrough_Black
                // status gives the blacklist text even when SpecialCar is 1.
                if (this.CarTypeId == -2 || this.CarStatus == WayCarStatus.NoThrough_Black) //黑名单
                {
                    return LocalizationHelper.GetStringWithDefault("HeiMingDanCheLiang");
                }
                else if (this.SpecialCar == 1)
                {
                    return LocalizationHelper.GetStringWithDefault("BaiMingDanCheLiang");
                }
                else
                {
                    // The WeiZhi text is the default. It stays for negative ids other than -2 and
                    // for positive ids with no card type found; an id of 0 is a free vehicle.
                    string ret = LocalizationHelper.GetStringWithDefault("WeiZhi");
                    if (this.CarTypeId == 0)
                    {
                        ret = LocalizationHelper.GetStringWithDefault("MianFeiCheLiang");
                    }
                    else if (this.CarTypeId > 0)
                    {
                        CardType card = DataService.GetCardTypeById(this.CarTypeId);
                        if (card != null)
                        {
                            ret = card.CardName;
                        }
                    }
                    return ret;
                }

            }
        }

        /// <summary>
        /// 车辆类型
        /// </summary>
        public string WayCarTypeName
        {
            get { return EnumDescription.GetFieldText((WayCarTypeEnum)this.WayCarType); }
        }

        /// <summary>
        /// 入场时间
        /// </summary>
        public string InTimeName { get { return this.InTime.FromUnixTimeStamp().ToLongTimeString(); } }
        /// <summary>
        /// 入口类型
        /// </summary>
        public string WayTypeName
        {
            get { return EnumDescription.GetFieldText((WayTypeEnum)this.WayType); }
        }
        /// <summary>
        /// 下位是否收费
        /// </summary>
        public string IsPaidName { get { if (this.IsPaid == 1) return LocalizationHelper.GetString("ShouFei"); return LocalizationHelper.GetString("BuShouFei"); } }
    }
}
