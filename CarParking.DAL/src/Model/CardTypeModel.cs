/*
 * Extends CardType with text for operator screens, resolving related ids through DataService on
 * every read. It covers fee rule names, linked card type names and the car count for this card. It
 * also shows the color and plate type limits from the park setting card that shares this Id.
 * Nothing is cached, so each property read is a new lookup.
 */
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using System.Linq;
using System.Text;

namespace CarParking.DAL.Model
{
    public class CardTypeModel : CardType
    {
        public string FeeRuleIdName
        {
            get
            {
                // Any id above zero is looked up by name; zero or below means no rule and shows
                // the MianFei key.
                if(FeeRuleId > 0) return DataService.GetFeeRuleNameById(FeeRuleId);
                return LocalizationHelper.GetString("MianFei");
            }
        }
        public string FeeRuleHolidayIdName
        {
            get
            {
                if (FeeRuleHolidayId > 0) return DataService.GetFeeRuleNameById(FeeRuleHolidayId);
                return LocalizationHelper.GetString("MianFei");
            }
        }
        public string ExpireCardName
        {
            get
            {
                // When no card type matches ExpireCard the result is null rather than empty text;
                // OverCarName behaves the same for OverCard.
                var model = DataService.GetCardTypeById(ExpireCard);
                return model?.CardName;
            }
        }
        public string OverCarName
        {
            get
            {
                var model = DataService.GetCardTypeById(OverCard); return model?.CardName;
            }
        }
        public string InCheckName
        {
            get
            {
                return EnumDescription.GetFieldText((InCheckEnum)InCheck);
            }
        }
        public int CarNum
        {
            get
            {
                return DataService.GetCarNumByCard(Id);
            }
        }
        public string ColorName
        {
            get
            {
                // A CarColor of 0 or a missing setting card means no color limit and shows the
                // SuoYouYanSe key; otherwise the matching CarColorEnum entry's display text is
                // used.
                var card = DataService.GetParkSettingCardById(Id);
                if (card != null && card.CarColor > 0)
                    return EnumDescription.GetFieldTexts(typeof(CarColorEnum)).Where(o => o.EnumValue == card.CarColor).FirstOrDefault().EnumDisplayText;
                return LocalizationHelper.GetString("SuoYouYanSe");
            }
        }
        public string CarNoTypeName
        {
            get
            {
                var card = DataService.GetParkSettingCardById(Id);
                // Same rule as ColorName, matched against CarTypeEnum, with SuoYouLeiXing as the
                // no-limit text.
                if (card != null && card.CarType > 0)
                    return EnumDescription.GetFieldTexts(typeof(CarTypeEnum)).Where(o => o.EnumValue == card.CarType).FirstOrDefault().EnumDisplayText;
                return LocalizationHelper.GetString("SuoYouLeiXing");
            }
        }
        public string OccupyCarName
        {
            get
            {
                // Only an OccupySpace of false gives the BuZhanYong key; any other value gives
                // ZhanYong.
                if (OccupySpace == false) return LocalizationHelper.GetString("BuZhanYong");
                return LocalizationHelper.GetString("ZhanYong");
            }
        }
    }
}
