/*
 * Adds display text to a fee payment: the update and fee times in the current culture's "G"
 * pattern, the pay type description, and a localized payment channel. Channel text is found by
 * mapping PayName to a resource key and then localizing that key.
 */
using AutoMapper;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CarParking.DAL.Model
{
    public class ParkingFeesModel : ParkingFees
    {
        /// <summary>
        /// Case-insensitive map from stored channel names to resource keys. Besides the cash,
        /// wallet and automatic aliases, it folds the stored-value spellings Store, Card,
        /// Stored-Value Payment and their Chinese form into ChuZhiZhiFu.
        /// </summary>
        private static readonly Dictionary<string, string> PayNameMap = new(StringComparer.OrdinalIgnoreCase)
        {
            { "现金支付", "XianJinZhiFu" }, { "储值支付", "ChuZhiZhiFu" },
            { "Cash", "XianJinZhiFu" }, { "Cash Payment", "XianJinZhiFu" }, { "XianJinZhiFu", "XianJinZhiFu" },
            { "Store", "ChuZhiZhiFu" }, { "Card", "ChuZhiZhiFu" }, { "Stored-Value Payment", "ChuZhiZhiFu" }, { "ChuZhiZhiFu", "ChuZhiZhiFu" },
            { "支付宝", "ZhiFuBao" }, { "微信", "WeiXin" }, { "POS", "POS" }, { "无感支付", "WuGanZhiFu" }, { "Auto", "WuGanZhiFu" }, { "Qrcode", "BeiSaoZhiFu" },
        };

        public string UpdateDateName { get { var value = UpdateDate.FromUnixTimeStamp(); if (value == DateExtensions.DefaultDate) return ""; return value.ToString("G", CultureInfo.CurrentCulture); } }
        /// <summary>
        /// 缴费时间
        /// </summary>
        public string FeeTimeName { get { var value = this.FeeTime.FromUnixTimeStamp(); if (value == DateExtensions.DefaultDate) return ""; return value.ToString("G", CultureInfo.CurrentCulture); } }

        /// <summary>
        /// 支付类型
        /// </summary>
        public string PayTypeName { get { return EnumDescription.GetFieldText(this.PayType); } }

        /// <summary>
        /// 支付渠道
        /// </summary>
        public string PayChannelName
        {
            get
            {
                if (PayName == null) return "";
                // A PayName absent from the map is used itself as the resource key.
                if (PayNameMap.TryGetValue(PayName, out string resourceKey))
                {
                    return LocalizationHelper.GetString(resourceKey);
                }

                return LocalizationHelper.GetString(PayName);
            }
        }
    }
}
