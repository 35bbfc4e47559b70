/*
 * Manages fee rules using the same pattern of a repository, AutoMapper and logging, where write
 * methods commit after each change. The paged listing always splits rules into section rules and
 * all other types by FeeRuleType. Deleting several rules first removes, through a second
 * repository, the section rows attached to each rule. GetMoneyCompareDayMost reads a rule's JSON
 * settings according to its type and caps a computed fee at the limit stored in those settings.
 */
using CarParking.Comm;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.DAL.Base;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.DAL.Request;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;

namespace CarParking.Service.Manager
{
    public class FeeRuleManager
    {
        /// <summary>
        /// Used only by DeleteRange, to remove the section rows that belong to a rule.
        /// </summary>
        FeeRuleSectionRepository sectionRepository = new FeeRuleSectionRepository();
        FeeRuleRepository modelRepository = new FeeRuleRepository();
        private AutoMapper.IMapper _mapper = AutoMap.Mapper;
        ILogServices _log = new LogServices();
        string _className = "FeeRuleManager";

        public List<FeeRuleModel> GetAll()
        {
            var entity = modelRepository.LoadEntities().OrderBy(o => o.FeeRuleName);
            return _mapper.Map<List<FeeRuleModel>>(entity);
        }

        public FeeRule GetById(int id)
        {
            var item = modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
            // Never returns null: a missing id yields a default-constructed FeeRule.
            return item ?? new FeeRule();
        }

        public FeeRuleModel ToMode(FeeRule entity)
        {
            return this._mapper.Map<FeeRuleModel>(entity);
        }

        public PagedResult<FeeRuleModel> GetAllPaged(FeeRuleRequest request)
        {
            var data = new PagedResult<FeeRuleModel>();
            try
            {
                var whereExpr = PredicateBuilder.True<FeeRule>();

                if (!string.IsNullOrEmpty(request.FeeRuleName))
                {
                    whereExpr = whereExpr.And(p => p.FeeRuleName.Contains(request.FeeRuleName));
                }
                // IsSection is a bool, so exactly one of the two type filters is always added; a
                // single request never lists section rules and other rules together.
                if (request.IsSection)
                {
                    whereExpr = whereExpr.And(p => p.FeeRuleType == FeeRuleTypeEnum.Section);
                }
                else
                {
                    whereExpr = whereExpr.And(p => p.FeeRuleType != FeeRuleTypeEnum.Section);
                }
                // Export skips paging and sorting and counts the loaded list.
                if (request.IsExport)
                {
                    var exportEntities = modelRepository.LoadEntities(whereExpr).ToList();
                    return new PagedResult<FeeRuleModel>(_mapper.Map<List<FeeRuleModel>>(exportEntities), exportEntities.Count);
                }

                Expression<Func<FeeRule, object>>? sortFun = null;
                switch (request.SortName)
                {
                    case "FeeRuleName":
                        sortFun = u => u.FeeRuleName;
                        break;
                    case "FeeRuleTypeName":
                        // Sorts by the enum value itself, not by any display text, even though the
                        // column is named FeeRuleTypeName.
                        sortFun = u => u.FeeRuleType;
                        break;
                    default:
                        sortFun = u => u.FeeRuleName;
                        break;
                }

                var total = 0;
                // The ascending flag passed to the repository is the negation of IsDesc; the total
                // comes back through the out parameter.
                var entities = modelRepository.LoadEntities(request.Page, request.PageSize, out total, whereExpr, sortFun, !request.IsDesc);

                return new PagedResult<FeeRuleModel>(_mapper.Map<List<FeeRuleModel>>(entities), total);
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }

            return data;
        }

        public FeeRule? Add(FeeRule entity)
        {
            // Set to null in the catch, so callers of this Add test for null to detect failure.
            FeeRule? entityReturns = new FeeRule();
            try
            {
                entityReturns = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                entityReturns = null;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }

            return entityReturns;
        }

        public bool Update(FeeRule entity)
        {
            bool isSuccess = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                isSuccess = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }

            return isSuccess;
        }

        public bool Delete(int id)
        {
            bool isSuccess = true;
            try
            {
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                isSuccess = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Delete", id);
            }

            return isSuccess;
        }

        public async Task<int> DeleteRange(List<int> ids)
        {
            var reg = 0;
            try
            {
                // Each rule's section rows are deleted before the rules themselves; all of these
                // changes are committed once, after the loop.
                foreach (var item in ids)
                {
                    //小区域
                    var sectionIds = sectionRepository.GetByRuleId(item).Select(o => o.Id).ToList();
                    await sectionRepository.DeleteRange(sectionIds);
                }

                // The returned count covers only FeeRule rows; deleted section rows are not
                // included, and any exception turns the result into -1.
                reg = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                reg = -1;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "DeleteRange", ids);
            }
            return reg;
        }

        public List<FeeRuleModel> GetAllSection()
        {
            // Same type split as GetAllPaged with IsSection true, without paging or sorting.
            return _mapper.Map<List<FeeRuleModel>>(modelRepository.LoadEntities().Where(p => p.FeeRuleType == FeeRuleTypeEnum.Section));
        }

        public List<FeeRuleModel> GetAllSimple()
        {
            // Complement of GetAllSection: every rule whose type is not Section.
            return _mapper.Map<List<FeeRuleModel>>(modelRepository.LoadEntities().Where(p => p.FeeRuleType != FeeRuleTypeEnum.Section));
        }

        /// <summary>
        /// 获取停车场当日达到最高费用计算方式 
        /// </summary>
        /// <param name="ruleType"></param>
        /// <param name="ruleData"></param>
        /// <param name="parkingFee"></param>
        /// <returns></returns>
        public decimal GetMoneyCompareDayMost(FeeRuleTypeEnum ruleType, string ruleData, decimal parkingFee)
        {
            // Deserialises ruleData into the settings class that matches ruleType, then lowers
            // parkingFee to that class's cap only when the fee exceeds it. For example, an Hour
            // rule with dayMoney 30 turns a fee of 45 into 30 and leaves a fee of 20 unchanged.
            // A cap of 0 means no cap, as in each rule's own calculation.
            // Unlisted types fall to default and return the fee as given.
            switch (ruleType)
            {
                case FeeRuleTypeEnum.Num:
                    var feeByNum = JsonSerializer.Deserialize<FeeByNum>(ruleData);
                    // Num caps at payMoney and applies no cap when the JSON deserialises to
                    // null.
                    if (feeByNum != null && feeByNum.payMoney > 0 && parkingFee > feeByNum.payMoney) parkingFee = feeByNum.payMoney;
                    break;
                case FeeRuleTypeEnum.Hour:
                    var feeByHour = JsonSerializer.Deserialize<FeeByHour>(ruleData);
                    if (feeByHour.dayMoney > 0 && parkingFee > feeByHour.dayMoney) parkingFee = feeByHour.dayMoney;
                    break;
                case FeeRuleTypeEnum.Minute:
                    var feeByMinute = JsonSerializer.Deserialize<FeeByMinute>(ruleData);
                    if (feeByMinute.mostMoney > 0 && parkingFee > feeByMinute.mostMoney) parkingFee = feeByMinute.mostMoney;
                    break;
                case FeeRuleTypeEnum.Time:
                    var feeByTime = JsonSerializer.Deserialize<FeeByTime>(ruleData);
                    if (feeByTime.dayMoney > 0 && parkingFee > feeByTime.dayMoney) parkingFee = feeByTime.dayMoney;
                    break;
                case FeeRuleTypeEnum.Defined:
                    var feeByDefined = JsonSerializer.Deserialize<FeeByDefined>(ruleData);
                    if (feeByDefined.dayMoney > 0 && parkingFee > feeByDefined.dayMoney) parkingFee = feeByDefined.dayMoney;
                    break;
                case FeeRuleTypeEnum.Hour24NotIncludedFree:
                    var feeByHour24NotIncludedFree = JsonSerializer.Deserialize<FeeByHour24NotIncludedFree>(ruleData);
                    if (feeByHour24NotIncludedFree.dayMoney > 0 && parkingFee > feeByHour24NotIncludedFree.dayMoney) parkingFee = feeByHour24NotIncludedFree.dayMoney;
                    break;
                case FeeRuleTypeEnum.NumTime:
                    var feeByNumTime = JsonSerializer.Deserialize<FeeByNumTime>(ruleData);
                    // NumTime uses FirstMoney as its cap.
                    if (feeByNumTime.FirstMoney > 0 && parkingFee > feeByNumTime.FirstMoney) parkingFee = feeByNumTime.FirstMoney;
                    break;
                case FeeRuleTypeEnum.TimeActual:
                    var feeByTimeActual = JsonSerializer.Deserialize<FeeByTimeActual>(ruleData);
                    // TimeActual caps at OneDayMoney.
                    if (feeByTimeActual.OneDayMoney > 0 && parkingFee > feeByTimeActual.OneDayMoney) parkingFee = feeByTimeActual.OneDayMoney;
                    break;
                case FeeRuleTypeEnum.FeeByTimeInKindergarten:
                    // This type reuses the FeeByDefined settings shape, so its cap is that class's
                    // dayMoney.
                    var feeByDefinedInKindergarten = JsonSerializer.Deserialize<FeeByDefined>(ruleData);
                    if (feeByDefinedInKindergarten.dayMoney > 0 && parkingFee > feeByDefinedInKindergarten.dayMoney) parkingFee = feeByDefinedInKindergarten.dayMoney;
                    break;
                case FeeRuleTypeEnum.TimeTrans:
                    var feeByTimeTrans = JsonSerializer.Deserialize<FeeByTimeTrans>(ruleData);
                    if (feeByTimeTrans.dayMoney > 0 && parkingFee > feeByTimeTrans.dayMoney) parkingFee = feeByTimeTrans.dayMoney;
                    break;
                case FeeRuleTypeEnum.Days:
                    var feeByDayPaid = JsonSerializer.Deserialize<FeeByDayPaid>(ruleData);
                    // Days caps at dayPaid.
                    if (feeByDayPaid.dayPaid > 0 && parkingFee > feeByDayPaid.dayPaid) parkingFee = feeByDayPaid.dayPaid;
                    break;
                case FeeRuleTypeEnum.DaysAddition:
                    var feeByDayAddition = JsonSerializer.Deserialize<FeeByDayAddition>(ruleData);
                    if (feeByDayAddition.dayMoney > 0 && parkingFee > feeByDayAddition.dayMoney) parkingFee = feeByDayAddition.dayMoney;
                    break;
                default:
                    break;
            }

            // There is no try block here, so a JsonException raised by malformed ruleData reaches
            // the caller.
            return parkingFee;
        }
    }
}
