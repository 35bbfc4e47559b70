/*
 * Reads and writes fee rule time sections through one repository, turning entities into view
 * models with AutoMapper. Reads return entities or models directly. GetAllPaged builds a filter
 * from the request, then either returns every match for export or a sorted page with the total
 * count. Each write calls the repository and then commits its unit of work, so a write counts as
 * done only after the commit. Failures are logged with the class and method name and turned into a
 * failure value of null, false, -1 or zero.
 */
using System.Linq.Expressions;
using AutoMapper;
using CarParking.DAL;
using CarParking.DAL.Base;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.DAL.Request;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;

namespace CarParking.Service.Manager
{
    public class FeeRuleSectionManager
    {
        #region 声明
        /// <summary>
        /// Each manager instance builds its own repository and log service, so writes commit
        /// through this instance's own unit of work.
        /// </summary>
        private FeeRuleSectionRepository modelRepository = new FeeRuleSectionRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        /// <summary>
        /// Stored as the class label on every error log entry, next to the method name and the
        /// input that failed.
        /// </summary>
        private string _className = "FeeRuleSectionManager";
        #endregion

        /// <summary>
        /// 获取所有
        /// </summary>
        public List<FeeRuleSectionModel> GetAll()
        {
            // Loads every section without a filter or paging, then maps the whole list to models.
            var entities = modelRepository.LoadEntities();
            return _mapper.Map<List<FeeRuleSectionModel>>(entities);
        }

        /// <summary>
        /// 根据实体类型变量获取实体模型
        /// </summary>
        public FeeRuleSectionModel ToModel(FeeRuleSection entity)
        {
            return _mapper.Map<FeeRuleSectionModel>(entity);
        }

        /// <summary>
        /// 根据ID获取单个实体
        /// </summary>
        public FeeRuleSection GetById(int id)
        {
            // Returns null when no section has this id.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// 获取费率规则对应的时段
        /// </summary>
        public List<FeeRuleSection> GetByRuleId(int ruleId)
        {
            // Returns an empty list, not null, when the rule has no sections.
            return modelRepository.LoadEntities().Where(item => item.FeeRuleId == ruleId).ToList();
        }

        /// <summary>
        /// 分页获取所有
        /// </summary>
        public PagedResult<FeeRuleSectionModel> GetAllPaged(FeeRuleSectionRequest request)
        {
            // Stays empty and is returned only when an exception is caught below.
            var pageResult = new PagedResult<FeeRuleSectionModel>();
            try
            {
                // Starts from PredicateBuilder.True, and each search field that is set adds one
                // more And condition.
                var where = PredicateBuilder.True<FeeRuleSection>();
                //搜索
                if (request.FeeRuleId != -1)
                {
                    where = where.And(p => p.FeeRuleId == request.FeeRuleId);
                }
                // A value of -1 means any way, so that field adds no condition.
                if (request.InWay != -1)
                {
                    where = where.And(p => p.InWay == request.InWay);
                }
                if (request.OutWay != -1)
                {
                    where = where.And(p => p.OutWay == request.OutWay);
                }
                // A null or empty name adds no condition; otherwise it matches sections whose name
                // contains the text.
                if (!string.IsNullOrEmpty(request.SectionName))
                {
                    where = where.And(p => p.SectionName.Contains(request.SectionName));
                }
                //导出
                if (request.IsExport)
                {
                    // Export ignores Page, PageSize and the sort fields and loads every matching
                    // row.
                    var fList = modelRepository.LoadEntities(where).ToList();
                    var fModelList = _mapper.Map<List<FeeRuleSectionModel>>(fList);
                    // The total is just the size of the export list. For example, 37 matches give
                    // a count of 37.
                    return new PagedResult<FeeRuleSectionModel>(fModelList, fList.Count);
                }
                //排序
                Expression<Func<FeeRuleSection, object>> columnSelector = null;
                // Sort names ending in Name sort by the raw field, not by a display text. A null
                // or unknown SortName falls to the default and sorts by SectionName.
                switch (request.SortName)
                {
                    case "SectionName":
                        columnSelector = u => u.SectionName;
                        break;
                    case "ParkingTime":
                        columnSelector = u => u.ParkingTime;
                        break;
                    case "InWayName":
                        columnSelector = u => u.InWay;
                        break;
                    case "OutWayName":
                        columnSelector = u => u.OutWay;
                        break;
                    case "ParkingFeeRuleName":
                        columnSelector = u => u.ParkingFeeRule;
                        break;
                    case "OvertimeTypeName":
                        columnSelector = u => u.OvertimeType;
                        break;
                    case "OvertimeFeeRuleName":
                        columnSelector = u => u.OvertimeFeeRule;
                        break;
                    case "FeeRuleFlagName":
                        columnSelector = u => u.FeeRuleFlag;
                        break;
                    default:
                        columnSelector = u => u.SectionName;
                        break;
                }
                var count = 0;
                // The descending flag is passed negated, so IsDesc true passes false. Count comes
                // back through the out parameter as the total of matching rows, not the size of
                // the page.
                var entities = modelRepository.LoadEntities(request.Page, request.PageSize, out count, where, columnSelector, !request.IsDesc);
                return new PagedResult<FeeRuleSectionModel>(_mapper.Map<List<FeeRuleSectionModel>>(entities), count);
            }
            catch (Exception ex)
            {
                /*报错*/
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            return pageResult;
        }

        /// <summary>
        /// 增加
        /// </summary>
        public FeeRuleSection Add(FeeRuleSection entity)
        {
            // This placeholder is always replaced: by the added entity on success, or by null on
            // failure.
            FeeRuleSection result = new FeeRuleSection();
            try
            {
                result = modelRepository.Add(entity);
                // If Commit throws after Add succeeded, the method still returns null.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = null;
                /*报错*/
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }
            return result;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public bool Update(FeeRuleSection entity)
        {
            // Starts as true and turns false only when Update or Commit throws.
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                /*报错*/
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }
            return result;
        }

        /// <summary>
        /// 删除
        /// </summary>
        public bool Delete(int id)
        {
            bool result = true;
            try
            {
                // Any exception from deleting or committing, for example a missing id if the
                // repository throws, gives false.
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                /*报错*/
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Delete", id);
            }
            return result;
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        public async Task<int> DeleteRange(List<int> ids)
        {
            int result = 0;
            try
            {
                // Returns the repository's own count. The value -1 marks a failure and cannot be
                // mistaken for zero rows.
                result = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = -1;
                /*报错*/
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "DeleteRange", ids);
            }
            return result;
        }

        /// <summary>
        /// 批量添加
        /// </summary>
        public int AddMultiple(List<FeeRuleSection> entities)
        {
            int count = 0;
            try
            {
                var list = modelRepository.Add(entities).ToList();
                // Count is set only after Commit succeeds, so a failed commit returns zero even
                // though rows were added to the repository.
                modelRepository.UnitOfWork.Commit();
                count = list.Count;
            }
            catch (Exception ex)
            {
                /*报错*/
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "AddMultiple", entities);
            }
            // Zero means either an empty input list or a failure; the caller cannot tell which.
            return count;
        }
    }
}
