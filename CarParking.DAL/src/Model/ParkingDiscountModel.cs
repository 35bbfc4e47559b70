/*
 * Adds display text to a parking discount. The update time is converted and formatted by
 * ToDateTimeSecondString with no zero check, and the discount type is cast to DiscountTypeEnum and
 * described by EnumDescription.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;

namespace CarParking.DAL.Model
{
    public class ParkingDiscountModel : ParkingDiscount
    {
        /// <summary>
        /// 更新时间
        /// </summary>
        public string UpdateDateName
        {
            get
            {
                return this.UpdateDate.FromUnixTimeStamp().ToDateTimeSecondString();
            }
        }

        /// <summary>
        /// 优惠类型
        /// </summary>
        public string DiscountTypeName { get { return EnumDescription.GetFieldText((DiscountTypeEnum)this.DiscountType); } }
    }
}
