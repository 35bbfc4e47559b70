/*
 * Adds display text to a vehicle registration: the card type name from DataService, plus car
 * colour and car type, each cast to its enum and described by EnumDescription. The card type name
 * is null when DataService finds no type for CardNo.
 */
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;

namespace CarParking.DAL.Model
{
    public class ParkSettingCardModel : ParkSettingCard
    {
        /// <summary>
        /// 车辆类型
        /// </summary>
        public string CardName { get { return DataService.GetCardTypeById(this.CardNo)?.CardName; } }

        /// <summary>
        /// 车辆颜色
        /// </summary>
        public string CarColorName { get { return EnumDescription.GetFieldText((CarColorEnum)this.CarColor); } }

        /// <summary>
        /// 车辆类型
        /// </summary>
        public string CarTypeName { get { return EnumDescription.GetFieldText((CarTypeEnum)this.CarType); } }

        /// <summary>
        /// 入场检查名称
        /// </summary>
        public string InCheckName { get { return ""; } }

        /// <summary>
        /// 计费规则名称
        /// </summary>
        public string FeeRuleIdName { get { return ""; } }

        /// <summary>
        /// 节假日计费规则名称
        /// </summary>
        public string FeeRuleHolidayIdName { get { return ""; } }
    }
}
