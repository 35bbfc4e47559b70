/*
 * Manages the list of reasons for opening the barrier manually through OpenGateReasonRepository:
 * lookups, a filtered list that is returned as one sorted page or exported whole, and single or
 * batch writes that each commit the unit of work at once. Paged and exported results are always
 * limited to the single OpenGateType given in the request, while GetAll returns every type ordered
 * by Reason. Write failures are logged and reported through the return value rather than thrown.
 */
using AutoMapper;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.DAL.Request;
using CarParking.Comm.Logs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace CarParking.Service.Manager
{
    /// <summary>
    /// 开闸原因管理类
    /// </summary>
    public class OpenGateReasonManager
    {
        /// <summary>
        /// 开闸原因操作类
        /// </summary>
        private OpenGateReasonRepository modelRepository = new OpenGateReasonRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        string _className = "OpenGateReasonManager";

        public List<OpenGateReasonModel> GetAll()
        {
            // Orders by Reason text, so the full list across all gate types comes back in a stable
            // order.
            var list = modelRepository.LoadEntities().OrderBy(o => o.Reason);
            return _mapper.Map<List<OpenGateReasonModel>>(list);
        }

        /// <summary>
        /// 将实体转换成模型
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public OpenGateReasonModel ToModel(OpenGateReason entity)
        {
            return _mapper.Map<OpenGateReasonModel>(entity);
        }

        /// <summary>
        /// 根据开闸原因编号获取开闸原因记录
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public OpenGateReason GetById(int id)
        {
            // Returns null when no reason has this id.
            return modelRepository.LoadEntities().Where(item => item.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// Filters by partial Reason text and exact OpenGateType, then returns either all matches
        /// for export or one sorted page. On any exception it logs the error and returns an empty
        /// result.
        /// </summary>
        public PagedResult<OpenGateReasonModel> GetAllPaged(OpenGateReasonRequest request)
        {
            PagedResult<OpenGateReasonModel> pageResult = new PagedResult<OpenGateReasonModel>();
            try
            {
                var predicate_where = PredicateBuilder.True<OpenGateReason>();
                //开闸原因筛选
                if (!string.IsNullOrEmpty(request.Reason))
                {
                    predicate_where = predicate_where.And(p => p.Reason.Contains(request.Reason));
                }

                // This filter is always applied, so no request lists every type at once: an
                // OpenGateType of 0 returns only reasons whose type casts to 0.
                predicate_where = predicate_where.And(p => (int)p.OpenGateType == request.OpenGateType);

                //导出全部数据
                if (request.IsExport)
                {
                    // Export skips paging and sorting; the count is simply the list length.
                    var qryHandOvers = modelRepository.LoadEntities(predicate_where).ToList();
                    return new PagedResult<OpenGateReasonModel>(_mapper.Map<List<OpenGateReasonModel>>(qryHandOvers), qryHandOvers.Count);
                }

                //查询数据
                Expression<Func<OpenGateReason, Object>> predicate_order;
                // IsOutName is the grid's display column and sorts on the IsOut field; any unknown
                // name sorts by Reason, the same as the explicit case.
                switch (request.SortName)
                {
                    case "IsOutName":
                        predicate_order = u => u.IsOut;
                        break;
                    case "Reason":
                        predicate_order = u => u.Reason;
                        break;
                    default:
                        predicate_order = u => u.Reason;
                        break;
                }
                int count = 0;
                // Sorts ascending when IsDesc is false; count receives the total number of matches
                // across all pages.
                var qryInfos = modelRepository.LoadEntities(request.Page, request.PageSize, out count, predicate_where, predicate_order, !request.IsDesc);

                return new PagedResult<OpenGateReasonModel>(_mapper.Map<List<OpenGateReasonModel>>(qryInfos), count);
            }
            catch (Exception ex)
            {
                _log.LogError(Comm.Helper.Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            return pageResult;
        }

        /// <summary>
        /// 增加开闸原因记录
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public OpenGateReason Add(OpenGateReason entity)
        {
            OpenGateReason result = new OpenGateReason();
            try
            {
                result = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // A failed insert or commit returns null, so callers must check for null before
                // using the result.
                result = null;
                _log.LogError(Comm.Helper.Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }
            return result;
        }

        /// <summary>
        /// 更新开闸原因记录
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(OpenGateReason entity)
        {
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {

                // Failure is reported only as false; the exception is logged, not rethrown.
                result = false;
                _log.LogError(Comm.Helper.Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }
            return result;
        }

        /// <summary>
        /// 删除开闸原因记录
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Delete(int id)
        {
            bool result = true;
            try
            {
                // Deletes by id and commits in one step; any exception from either call gives
                // false.
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(Comm.Helper.Functions.GetExceptionMessage(ex), _className, "Delete", id);
            }
            return result;
        }

        /// <summary>
        /// 批量删除开闸原因记录
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            var result = 0;
            try
            {
                result = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // -1 marks failure, distinct from a successful run that removed 0 rows.
                result = -1;
                _log.LogError(Comm.Helper.Functions.GetExceptionMessage(ex), _className, "DeleteRange", ids);
            }
            return result;
        }
    }
}
