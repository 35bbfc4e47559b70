/*
 * Adds display text to an arrears record: entry and exit gate names, entry and exit types, entry,
 * exit and payment times, the vehicle category, and the stay between entry and exit. The payment
 * time comes from ResolvePaidTimeStamp, which prefers the record's own PaidTime and otherwise asks
 * DataService for the latest fee of the same order. PaidTimeName and RecoveryTime both use it and
 * give the same text. Because the fallback is a DataService call, each read of either property may
 * query again.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using System;
using System.Globalization;
using System.Text;

namespace CarParking.DAL.Model
{
    public class ParkingArrearsModel : ParkingArrears
    {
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
        /// 入场时间
        /// </summary>
        public string InTimeName { get { if (this.InTime == 0) return ""; var value = this.InTime.FromUnixTimeStamp(); if (value == DateExtensions.DefaultDate) return ""; return value.ToString("G", CultureInfo.CurrentCulture); } }
        /// <summary>
        /// 出场时间
        /// </summary>
        public string OutTimeName { get { if (this.OutTime == 0) return ""; var value = this.OutTime.FromUnixTimeStamp(); if (value == DateExtensions.DefaultDate) return ""; return value.ToString("G", CultureInfo.CurrentCulture); } }

        /// <summary>
        /// 支付时间
        /// </summary>
        public string PaidTimeName
        {
            get
            {
                // A stamp of 0 means neither the record nor a fee had a valid payment time, so the
                // cell stays empty.
                long stamp = ResolvePaidTimeStamp();
                if (stamp <= 0)
                {
                    return "";
                }

                var value = stamp.FromUnixTimeStamp();
                // Repeats the year floor of IsValidPaidStamp and adds a check against DefaultDate
                // before formatting with the current culture's "G" pattern.
                if (value == DateExtensions.DefaultDate || value.Year < 2000)
                {
                    return "";
                }

                return value.ToString("G", CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// 支付时间无效时回退到该订单最近一次缴费的时间。
        /// </summary>
        public long ResolvePaidTimeStamp()
        {
            // The record's own PaidTime wins when it is valid. Only when it is not is the order's
            // latest fee fetched.
            if (IsValidPaidStamp(this.PaidTime))
            {
                return this.PaidTime;
            }

            var fee = DataService.GetLatestParkingFeesByOrderId(this.OrderId);
            // If no fee is found, the value is 0, which fails the validity check, so the method
            // returns 0.
            long fallback = fee?.FeeTime ?? 0;
            if (IsValidPaidStamp(fallback))
            {
                return fallback;
            }

            return 0;
        }

        /// <summary>
        /// 合法性：时间戳须落在 2000 年至 2099 年之间。
        /// </summary>
        public static bool IsValidPaidStamp(long stamp)
        {
            // Zero and negative stamps are rejected before any conversion.
            if (stamp <= 0)
            {
                return false;
            }

            try
            {
                var value = stamp.FromUnixTimeStamp();
                // Accepts converted years 2000 through 2099, so 1999 and 2100 are both rejected.
                // Any exception thrown by the conversion also gives false.
                return value.Year >= 2000 && value.Year < 2100;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 车辆类型名称
        /// </summary>
        public string CardName
        {
            get
            {
                // CardNo is looked up as given, including 0, and an unknown id gives null.
                return DataService.GetCardTypeById(this.CardNo)?.CardName;
            }
        }

        /// <summary>
        /// 恢复时间
        /// </summary>
        public string RecoveryTime
        {
            get
            {
                long stamp = ResolvePaidTimeStamp();
                if (stamp <= 0)
                {
                    return "";
                }

                var value = stamp.FromUnixTimeStamp();
                if (value == DateExtensions.DefaultDate || value.Year < 2000)
                {
                    return "";
                }

                return value.ToString("G", CultureInfo.CurrentCulture);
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
                // Both times must convert to something other than DateTime.MinValue, and the raw
                // OutTime must not be earlier than InTime; otherwise the result is empty. Seconds
                // are added whenever they are not negative, so an exact 2-hour stay gives 2, the
                // XiaoShi text, 0 and the Miao text.
                if (this.InTime.FromUnixTimeStamp() != DateTime.MinValue && this.OutTime.FromUnixTimeStamp() != DateTime.MinValue && this.OutTime >= this.InTime)
                {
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
