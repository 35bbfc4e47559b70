/*
 * Extends Discount with values for listing and choosing discounts: how many remain to send and
 * whether it can be issued now. It also gives readable text for the amount range, daily time
 * window, value, validity and dates. Time-dependent properties read DateTime.Now when called, and
 * dates are Unix stamps turned into text by Formatter.DateToString.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using System;
using System.Text;

namespace CarParking.DAL.Model
{
    public class DiscountModel : Discount
    {
        public int RemainNum
        {
            get
            {
                // Not clamped: TotalNum 10 with SendNum 3 gives 7, and a SendNum above TotalNum
                // gives a negative number.
                return this.TotalNum - this.SendNum;
            }
        }
        public string SendNumName
        {
            get
            {
                // Shows sent over total, for example 3/10.
                return this.SendNum.ToString() + "/" + this.TotalNum.ToString();
            }
        }
        public bool IsEnable
        {
            get
            {
                // All four must hold: start strictly before now, end strictly after now, at least
                // one left to send, and RecordStatus Normal.
                return this.StartDate.FromUnixTimeStamp() < DateTime.Now && this.EndDate.FromUnixTimeStamp() > DateTime.Now && this.SendNum < this.TotalNum && this.RecordStatus == RecordStatusEnum.Normal;
            }
        }
        /// <summary>
        /// 使用金额范围
        /// </summary>
        public string UseMoneyName
        {
            get
            {
                string val = "";
                // Both bounds at 0 means no limit and shows BuXianJinE. Otherwise both are printed
                // with two decimals even if only one is 0, so 0 and 20 give 0.00 ~ 20.00.
                if (MinMoney == 0 && MaxMoney == 0) val = LocalizationHelper.GetString("BuXianJinE");
                else val = MinMoney.ToString("0.00") + " ~ " + MaxMoney.ToString("0.00");
                return val;
            }
        }
        /// <summary>
        /// 使用时间范围
        /// </summary>
        public string UseTimeName
        {
            get
            {
                string val = "";
                // Only string.Empty counts as unset; a missing start becomes 00:00:00 and a
                // missing end 23:59:59. With both set, seconds are appended, so 08:00 and 18:00
                // give 08:00:00 ~ 18:00:59. Equal non-empty values match no branch and return an
                // empty string.
                if (UseTimeStart == string.Empty && UseTimeEnd == string.Empty)
                    val = "00:00:00 ~ 23:59:59";
                else if (UseTimeStart == string.Empty && UseTimeEnd != string.Empty)
                    val = "00:00:00 ~ " + UseTimeEnd + ":59";
                else if (UseTimeStart != string.Empty && UseTimeEnd == string.Empty)
                    val = UseTimeStart + " ~ 23:59:59";
                else if (UseTimeEnd != string.Empty && UseTimeStart != string.Empty && UseTimeStart != UseTimeEnd)
                    val = UseTimeStart + ":00 ~ " + UseTimeEnd + ":59";
                return val;
            }
        }
        /// <summary>
        /// 优惠描述
        /// </summary>
        public string DiscountDesc
        {
            get
            {
                // The enum's zero value means a money amount, so 5 gives 5.00 plus the currency
                // text. Date shows a whole number with the XiaoShi key, and any other type shows
                // QuanMian.
                if (DiscountType == default(DiscountTypeEnum))
                    return DiscountVal.ToString("0.00") + CurrencyHelper.GetCurrencyDisplay();
                else if (DiscountType == DiscountTypeEnum.Date)
                    return DiscountVal.ToString("N0") + LocalizationHelper.GetString("XiaoShi");
                return LocalizationHelper.GetString("QuanMian");
            }
        }
        /// <summary>
        /// 有效天数
        /// </summary>
        public string ValidDaysName
        {
            get
            {
                return LocalizationHelper.GetString("PaiFaHou") + ValidDays.ToString() + LocalizationHelper.GetString("TianNeiYouXiao");
            }
        }
        /// <summary>
        /// 优惠类型
        /// </summary>
        public string DiscountTypeName
        {
            get
            {
                return EnumDescription.GetFieldText(DiscountType);
            }
        }
        /// <summary>
        /// 有效类型
        /// </summary>
        public string ValidTypeName
        {
            get
            {
                return EnumDescription.GetFieldText(ValidType);
            }
        }
        /// <summary>
        /// 状态
        /// </summary>
        public string StatusName
        {
            get
            {
                // Looks only at EndDate against the current Unix stamp. A discount that has not
                // started yet, or is used up, still shows ShengXiaoZhong, and an end equal to now
                // also counts as in effect.
                if (EndDate >= DateExtensions.ToUnixTimeStamp(DateTime.Now))
                {
                    return LocalizationHelper.GetString("ShengXiaoZhong");
                }
                return LocalizationHelper.GetString("YiGuoQi");
            }
        }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string StartDateName
        {
            get
            {
                return Formatter.DateToString(StartDate.FromUnixTimeStamp());
            }
        }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndDateName
        {
            get
            {
                return Formatter.DateToString(EndDate.FromUnixTimeStamp());
            }
        }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateDateName
        {
            get
            {
                return Formatter.DateToString(CreateDate.FromUnixTimeStamp());
            }
        }
        /// <summary>
        /// 有效期
        /// </summary>
        public string ValidStartName
        {
            get
            {
                // Joins the two formatted dates with a bare hyphen.
                return StartDateName + "-" + EndDateName;
            }
        }
    }
}
