/*
 * Extends DiscountTicket with text taken from its parent discount, looked up by DiscountId, plus
 * the ticket's own used and expiry times and used flag. GetDiscount calls
 * DataService.GetDiscountById on every read, so one DiscountDescName read calls the lookup up to
 * three times. The discount-based properties use the result directly, so they need the lookup to
 * find a discount.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using System.Text;

namespace CarParking.DAL.Model
{
    public class DiscountTicketModel : DiscountTicket
    {
        public Discount GetDiscount
        {
            get
            {
                return DataService.GetDiscountById(this.DiscountId);
            }
        }
        public string DiscountDescName
        {
            get
            {
                // The zero enum value shows the amount with currency, Date shows a whole number
                // with XiaoShi, and other types show QuanMian.
                if (GetDiscount.DiscountType == default(DiscountTypeEnum))
                    return GetDiscount.DiscountVal.ToString("0.00") + CurrencyHelper.GetCurrencyDisplay();
                else if (GetDiscount.DiscountType == DiscountTypeEnum.Date)
                    return GetDiscount.DiscountVal.ToString("N0") + LocalizationHelper.GetString("XiaoShi");
                return LocalizationHelper.GetString("QuanMian");
            }
        }
        /// <summary>
        /// 优惠类型
        /// </summary>
        public string DiscountTypeName
        {
            get
            {
                return EnumDescription.GetFieldText(GetDiscount.DiscountType);
            }
        }
        public string StartDateName
        {
            get
            {
                // Dates here use ToDateTimeSecondString rather than Formatter.DateToString.
                return GetDiscount.StartDate.FromUnixTimeStamp().ToDateTimeSecondString();
            }
        }
        public string EndDateName
        {
            get
            {
                return GetDiscount.EndDate.FromUnixTimeStamp().ToDateTimeSecondString();
            }
        }
        public string UsedDateName
        {
            get
            {
                return UsedDate.FromUnixTimeStamp().ToDateTimeSecondString();
            }
        }
        public string ExpireDateName
        {
            get
            {
                return ExpireDate.FromUnixTimeStamp().ToDateTimeSecondString();
            }
        }
        public string DiscountName
        {
            get
            {
                return GetDiscount.DiscountName;
            }
        }
        public string IsUsedName
        {
            get
            {
                // Only an IsUsed of 1 counts as used; 0 or any other value shows WeiShiYong.
                if (IsUsed == 1) return LocalizationHelper.GetString("YiShiYong");
                return LocalizationHelper.GetString("WeiShiYong");

            }
        }

    }
}
