/*
 * Adds display text to a payment order: enum descriptions for product type, pay status, pay type
 * and client type, a culture-formatted paid time, a localized payment channel, and profit-sharing
 * and invoice labels. Channel text is resolved in two steps: the stored PayName is first mapped to
 * a resource key, and LocalizationHelper is then asked for that key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.Comm.Extension;
using CarParking.DAL.Enums;

namespace CarParking.DAL.Model
{
    public class OrderModel : Order
    {
        /// <summary>
        /// Maps stored channel names, written in Chinese, in English or as resource keys, to
        /// resource keys. Lookups ignore case, so "cash" and "CASH" both resolve to XianJinZhiFu.
        /// Several aliases share one key, so different spellings show the same text.
        /// </summary>
        private static readonly Dictionary<string, string> PayNameMap = new(StringComparer.OrdinalIgnoreCase)
        {
            { "现金", "XianJin" },
            { "现金支付", "XianJinZhiFu" }, { "Cash", "XianJinZhiFu" }, { "Cash Payment", "XianJinZhiFu" }, { "XianJinZhiFu", "XianJinZhiFu" },
            { "储值卡", "ChuZhiKa" }, { "Store", "ChuZhiZhiFu" },
            { "支付宝", "ZhiFuBao" }, { "微信", "WeiXin" },
            { "POS", "POS" }, { "无感支付", "WuGanZhiFu" }, { "Auto", "WuGanZhiFu" }, { "Qrcode", "BeiSaoZhiFu" },
            { "InPark", "ChangNeiZhiFu" }, { "OnWay", "ChuKouZhiFu" },
        };

        /// <summary>
        /// 支付类型
        /// </summary>
        public string ProductTypeName { get { return EnumDescription.GetFieldText(this.ProductType); } }

        /// <summary>
        /// 支付状态
        /// </summary>
        public string PayStatusName { get { return EnumDescription.GetFieldText(this.PayStatus); } }

        /// <summary>
        /// 支付类型
        /// </summary>
        public string PayTypeName { get { return EnumDescription.GetFieldText(this.PayType); } }

        /// <summary>
        /// 支付时间
        /// </summary>
        public string PaidDateName { get { if (this.PaidDate == 0) return ""; var date = this.PaidDate.FromUnixTimeStamp(); if (date == DateExtensions.DefaultDate) return ""; return date.ToString("G", CultureInfo.CurrentCulture); } }

        /// <summary>
        /// 客户类型
        /// </summary>
        public string ClientTypeName { get { return EnumDescription.GetFieldText(this.ClientType); } }

        /// <summary>
        /// 支付渠道
        /// </summary>
        public string PayChannelName
        {
            get
            {
                if (PayName == null) return "";
                // A PayName missing from the map is used itself as the resource key.
                if (PayNameMap.TryGetValue(PayName, out string resourceKey))
                {
                    return LocalizationHelper.GetString(resourceKey);
                }

                return LocalizationHelper.GetString(PayName);
            }
        }

        /// <summary>
        /// 是否分账
        /// </summary>
        public string IsProfitSharingName
        {
            get
            {
                if (this.IsProfitSharing)
                    return LocalizationHelper.GetString("FenZhang");
                return LocalizationHelper.GetString("BuFen");
            }
        }

        /// <summary>
        /// 开票状态
        /// </summary>
        public string InvoiceName
        {
            get
            {
                // Only Invoice equal to 1 shows KaiPiao; 0 and every other value show BuKai.
                if (this.Invoice == 1)
                    return LocalizationHelper.GetString("KaiPiao");
                return LocalizationHelper.GetString("BuKai");
            }
        }
    }
}
