/*
 * Extends Car with display text for the vehicle's card, validity, parking allocation, expiry state
 * and property fee period. Card names and car counts come from DataService on every read. Stored
 * Unix stamps are converted with FromUnixTimeStamp before being formatted through
 * Formatter.DateToString. The state label compares the validity end with the current clock, so it
 * can change between two reads of the same row.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using System;
using System.Text;

namespace CarParking.DAL.Model
{
    public class CarModel : Car
    {
        public string CardName
        {
            get
            {
                var cardType = DataService.GetCardTypeById(this.CardId);
                return cardType?.CardName;
            }
        }
        public string CardtypeName
        {
            get
            {
                return EnumDescription.GetFieldText(this.Cardtype);
            }
        }
        public string ValidFromName
        {
            get
            {
                var time = ValidFrom.FromUnixTimeStamp();
                if (time == DateExtensions.DefaultDate) return "";
                return Formatter.DateToString(time);
            }
        }
        public string ValidEndName
        {
            get
            {
                var time = ValidEnd.FromUnixTimeStamp();
                if (time == DateExtensions.DefaultDate) return "";
                return Formatter.DateToString(time);
            }
        }

        public string UpdateDateName
        {
            get
            {

                return Formatter.DateToString(UpdateDate.FromUnixTimeStamp());
            }
        }
        public string ParkSpaceTypeName
        {
            get
            {
                // Default text: the digit 1, the Wei text, the digit 1 and the Che text. It is
                // kept when ParkSpaceType is 1 but ParkSpace is blank or whitespace.
                string result = $"1{LocalizationHelper.GetString("Wei")}1{LocalizationHelper.GetString("Che")}";
                // Type 1 counts the cars sharing the ParkSpace value. Every other type counts cars
                // by UserTel and puts SpaceNum first. Example: SpaceNum 2 and 3 cars for the phone
                // give 2, the Wei text, 3, then the Che text.
                if (ParkSpaceType == 1)
                {
                    if (!string.IsNullOrWhiteSpace(ParkSpace))
                    {
                        int num = DataService.GetCarNumByParkSpace(ParkSpace);
                        result = $"1{LocalizationHelper.GetString("Wei")}{num}{LocalizationHelper.GetString("Che")}";
                    }
                }
                else
                {
                    int num = DataService.GetCarNumByTel(UserTel);
                    result = $"{SpaceNum}{LocalizationHelper.GetString("Wei")}{num}{LocalizationHelper.GetString("Che")}";
                }
                return result;
            }
        }
        public string CurrentStateName
        {
            get
            {
                string val = string.Empty;
                DateTime currentTime = DateTime.Now;

                // Checks run from the latest boundary down. An end at least 7 days ahead gives
                // ZhengChang, and an end after now but inside those 7 days gives JiJiangGuoQi.
                // Anything else gives YiJingGuoQi. Example: an end 3 days away lands in the second
                // branch.
                if (ValidEnd.FromUnixTimeStamp() >= currentTime.AddDays(7))
                {
                    val = LocalizationHelper.GetString("ZhengChang");
                }
                else if (ValidEnd.FromUnixTimeStamp() > currentTime)
                {
                    val = LocalizationHelper.GetString("JiJiangGuoQi");
                }
                else if (ValidEnd.FromUnixTimeStamp() <= currentTime)
                {
                    val = LocalizationHelper.GetString("YiJingGuoQi");
                }
                return val;
            }
        }
        public string PropertyFeeStartName
        {
            get
            {
                // Only a negative stamp is treated as unset and returns empty text; 0 is still
                // converted and formatted.
                if (PropertyFeeStart < 0)
                    return string.Empty;
                else return Formatter.DateToString(this.PropertyFeeStart.FromUnixTimeStamp());
            }
        }
        public string PropertyFeeEndName
        {
            get
            {
                if (PropertyFeeEnd < 0)
                    return string.Empty;
                else
                    return Formatter.DateToString(this.PropertyFeeEnd.FromUnixTimeStamp());
            }
        }
    }
}
