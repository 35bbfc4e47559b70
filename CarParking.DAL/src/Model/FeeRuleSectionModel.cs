/*
 * Extends a fee-rule section record with display text for its entry and exit gates, its period and
 * overtime fee rules, its overtime mode and its rule flag. Gate and rule names come from
 * DataService lookups by id, and fixed labels come from LocalizationHelper resource keys. Nothing
 * is cached here, so every read of a property performs a fresh lookup.
 */
using AutoMapper;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using System.Text;

namespace CarParking.DAL.Model
{
    public class FeeRuleSectionModel : FeeRuleSection
    {
        /// <summary>
        /// 进口
        /// </summary>
        public string InWayName { get { return DataService.GetWayNameById(this.InWay); } }

        /// <summary>
        /// 出口
        /// </summary>
        public string OutWayName { get { return DataService.GetWayNameById(this.OutWay); } }
        /// <summary>
        /// 时段计费规则名称
        /// </summary>
        public string ParkingFeeRuleName
        {
            get
            {
                // Only a positive id refers to a fee rule. Zero or a negative id skips the lookup
                // and shows the MianFei resource text.
                if (this.ParkingFeeRule > 0)
                {
                    return DataService.GetFeeRuleNameById(this.ParkingFeeRule);
                }
                return LocalizationHelper.GetString("MianFei");
            }
        }
        /// <summary>
        /// 超时计费规则名称
        /// </summary>
        public string OvertimeFeeRuleName
        {
            get
            {
                // The overtime rule follows the same rule as the period fee: a non-positive
                // OvertimeFeeRule shows the MianFei text without a lookup.
                if (this.OvertimeFeeRule > 0)
                {
                    return DataService.GetFeeRuleNameById(this.OvertimeFeeRule);
                }
                return LocalizationHelper.GetString("MianFei");
            }
        }
        /// <summary>
        /// 超时方式
        /// </summary>
        public string OvertimeTypeName
        {
            get
            {
                // Only 0 selects the ACSFZGJSF text. Every other value, not just 1, falls through
                // to JinZhiJinRuJieShuCheDao.
                if (this.OvertimeType == 0)
                {
                    return LocalizationHelper.GetString("ACSFZGJSF");
                }
                return LocalizationHelper.GetString("JinZhiJinRuJieShuCheDao");
            }
        }

        /// <summary>
        /// 计费规则标识名称
        /// </summary>
        public string FeeRuleFlagName { get { return EnumDescription.GetFieldText((FeeRuleFlagEnum)this.FeeRuleFlag); } }
    }
}
