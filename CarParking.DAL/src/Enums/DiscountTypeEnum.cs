/*
 * Money is 0, Date 1 and AllFree 3, with no member at 2, plus ALL at 99. The type has no
 * EnumDescription.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    public enum DiscountTypeEnum 
    {
        [EnumDescription("JinE")]
        Money = 0,  //金额

        [EnumDescription("ShiChang")]
        Date = 1,

        [EnumDescription("QuanMian")]
        AllFree=3,

        [EnumDescription("SuoYou")]
        ALL = 99
    }
}
