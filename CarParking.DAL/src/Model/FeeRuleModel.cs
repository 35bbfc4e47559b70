/*
 * Extends FeeRule with a readable summary of its fee settings and the name of its rule type.
 * FeeRuleType selects the fee class that the JSON in FeeRuleData is deserialized into, and that
 * object's ToText supplies the summary. The JSON is parsed afresh on each read of FeeRuleDataStr.
 * System.Text.Json default options apply, so property names must match case-sensitively.
 */
using AutoMapper.Configuration.Conventions;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using System.Text.Json;

namespace CarParking.DAL.Model
{
    public class FeeRuleModel : FeeRule
    {
        public string FeeRuleDataStr
        {
            get
            {
                // Stays empty when FeeRuleType matches none of the cases below.
                string result = string.Empty;
                try
                {
                    var model = FeeRuleType;
                    // Each case pairs one enum value with its class, such as Num with FeeByNum and
                    // Hour with FeeByHour. A new rule type needs its own case here, or its summary
                    // stays blank.
                    switch (model)
                    {
                        case FeeRuleTypeEnum.Num:
                            FeeByNum fee1 = JsonSerializer.Deserialize<FeeByNum>(FeeRuleData);
                            // JSON text null deserializes to a null object, which gives an empty
                            // summary rather than an error.
                            result = fee1 == null ? "" : fee1.ToText;
                            break;
                        case FeeRuleTypeEnum.Hour:
                            FeeByHour fee2 = JsonSerializer.Deserialize<FeeByHour>(FeeRuleData);
                            result = fee2 == null ? "" : fee2.ToText;
                            break;
                        case FeeRuleTypeEnum.Minute:
                            FeeByMinute fee3 = JsonSerializer.Deserialize<FeeByMinute>(FeeRuleData);
                            result = fee3 == null ? "" : fee3.ToText;
                            break;
                        case FeeRuleTypeEnum.Time:
                            FeeByTime fee4 = JsonSerializer.Deserialize<FeeByTime>(FeeRuleData);
                            result = fee4 == null ? "" : fee4.ToText;
                            break;
                        case FeeRuleTypeEnum.Defined:
                            FeeByDefined fee5 = JsonSerializer.Deserialize<FeeByDefined>(FeeRuleData);
                            result = fee5 == null ? "" : fee5.ToText;
                            break;
                        case FeeRuleTypeEnum.Day:
                            FeeByDay fee6 = JsonSerializer.Deserialize<FeeByDay>(FeeRuleData);
                            result = fee6 == null ? "" : fee6.ToText;
                            break;
                        case FeeRuleTypeEnum.TimeTrans:
                            FeeByTimeTrans fee7 = JsonSerializer.Deserialize<FeeByTimeTrans>(FeeRuleData);
                            result = fee7 == null ? "" : fee7.ToText;
                            break;
                        // Days maps to FeeByDayPaid and DaysAddition to FeeByDayAddition, so class
                        // names do not follow the enum names one to one.
                        case FeeRuleTypeEnum.Days:
                            FeeByDayPaid fee8 = JsonSerializer.Deserialize<FeeByDayPaid>(FeeRuleData);
                            result = fee8 == null ? "" : fee8.ToText;
                            break;
                        case FeeRuleTypeEnum.NumTime:
                            FeeByNumTime fee9 = JsonSerializer.Deserialize<FeeByNumTime>(FeeRuleData);
                            result = fee9 == null ? "" : fee9.ToText;
                            break;
                        case FeeRuleTypeEnum.DaysAddition:
                            FeeByDayAddition fee10 = JsonSerializer.Deserialize<FeeByDayAddition>(FeeRuleData);
                            result = fee10 == null ? "" : fee10.ToText;
                            break;
                        case FeeRuleTypeEnum.TimeAdvance:
                            FeeByTimeAdvance fee11 = JsonSerializer.Deserialize<FeeByTimeAdvance>(FeeRuleData);
                            result = fee11 == null ? "" : fee11.ToText;
                            break;
                        case FeeRuleTypeEnum.TimeActual:
                            FeeByTimeActual fee12 = JsonSerializer.Deserialize<FeeByTimeActual>(FeeRuleData);
                            result = fee12 == null ? "" : fee12.ToText;
                            break;
                        case FeeRuleTypeEnum.Hour24NotIncludedFree:
                            FeeByHour24NotIncludedFree fee14 = JsonSerializer.Deserialize<FeeByHour24NotIncludedFree>(FeeRuleData);
                            result = fee14 == null ? "" : fee14.ToText;
                            break;

                    }
                }
                catch
                {
                    // Any exception from deserializing or from ToText, such as malformed JSON or a
                    // null FeeRuleData, replaces the summary with the fixed text Not Base64String.
                    // The exception itself is dropped.
                    result = "Not Base64String";
                }
                return result;
            }
        }
        /// <summary>
        /// 类型名称
        /// </summary>
        public string FeeRuleTypeName
        {
            get
            {
                // Shows the enum text for FeeRuleType through EnumDescription.
                return EnumDescription.GetFieldText(FeeRuleType);
            }
        }

    }
}
