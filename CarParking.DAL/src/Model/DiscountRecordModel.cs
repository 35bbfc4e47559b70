/*
 * Extends DiscountRecord with the display rules used for discounts. These cover the money range,
 * daily time window, value description and validity days. It also gives enum names for type,
 * validity and record status, an in-effect label and formatted dates. The in-effect label is
 * recomputed from DateTime.Now on each read.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using System;
using System.Text;

namespace CarParking.DAL.Model
{
    public class DiscountRecordModel : DiscountRecord
    {
        /// <summary>
        /// 使用金额范围
        /// </summary>
        public string UseMoneyName
        {
            get
            {
                string val = "";
                // Both bounds at 0 shows BuXianJinE; otherwise both bounds print with two
                // decimals, so 5 and 20 give 5.00 ~ 20.00.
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
                // Only string.Empty counts as unset: a missing start becomes 00:00:00 and a
                // missing end 23:59:59. Both set as 08:00 and 18:00 give 08:00:00 ~ 18:00:59, and
                // equal non-empty values return an empty string.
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
                // The enum's zero value shows the amount with two decimals and the currency text.
                // Date shows a whole number with XiaoShi, and other types show QuanMian.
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
        /// 记录状态
        /// </summary>
        public string RecordStatusName
        {
            get
            {
                // RecordStatus is shown by its enum text and is independent of StatusName, which
                // looks only at EndDate.
                return EnumDescription.GetFieldText(RecordStatus);
            }
        }
        /// <summary>
        /// 状态
        /// </summary>
        public string StatusName
        {
            get
            {
                // An EndDate equal to or after the current Unix stamp gives ShengXiaoZhong; an
                // earlier one gives YiGuoQi. Start date and record status play no part.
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
                // Joins the formatted start and end dates with a bare hyphen.
                return StartDateName + "-" + EndDateName;
            }
        }
    }
}
