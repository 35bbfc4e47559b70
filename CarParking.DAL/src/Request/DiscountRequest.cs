/*
 * Discount query fields; DiscountType defaults to ALL and the strings to empty.
 */
using CarParking.DAL.Enums;

namespace CarParking.DAL.Request
{
    public class DiscountRequest : BaseRequest
    {
        public int Status { get; set; }
        public string DiscountName { get; set; } = "";
        public DiscountTypeEnum DiscountType { get; set; } = DiscountTypeEnum.ALL;
        public string UserName { get; set; } = "";
    }
}
