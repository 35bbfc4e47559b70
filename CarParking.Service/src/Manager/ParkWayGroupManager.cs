/*
 * Reads and writes ParkWayGroup records through one ParkWayGroupRepository per manager instance,
 * and maps them to ParkWayGroupModel with the shared AutoMapper instance. GetAllPaged ANDs
 * together optional filters, then returns either every match for export or one sorted page. Each
 * write is followed at once by the repository's UnitOfWork.Commit, so every Add, Update, Delete or
 * DeleteRange is saved on its own. Failures are caught and logged with the class name, method name
 * and input, and reach the caller as null, false, -1 or an empty page rather than as exceptions.
 */
using AutoMapper;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.DAL.Request;
using System.Linq.Expressions;

namespace CarParking.Service.Manager
{
    public class ParkWayGroupManager
    {
        /// <summary>
        /// Every read and commit in this class goes through this one repository instance, and each
        /// manager instance creates its own.
        /// </summary>
        ParkWayGroupRepository modelRepository = new ParkWayGroupRepository();
        IMapper _mapper = AutoMap.Mapper;

        ILogServices _log = new LogServices();
        /// <summary>
        /// Passed to every LogError call together with the method name and the failing input, so a
        /// logged error shows where it came from.
        /// </summary>
        string _className = "ParkWayGroupManager";

        /// <summary>
        /// 获取全部车道组
        /// </summary>
        /// <returns></returns>
        public List<ParkWayGroupModel> GetAll()
        {
            var cacheList = modelRepository.LoadEntities();
            return _mapper.Map<List<ParkWayGroupModel>>(cacheList);
        }

        /// <summary>
        /// 实体转模型
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkWayGroupModel ToModel(ParkWayGroup entity)
        {
            return _mapper.Map<ParkWayGroupModel>(entity);
        }

        /// <summary>
        /// 通过id获取
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ParkWayGroup GetById(int id)
        {
            // Returns null when no group has that id; unlike GetAll, the entity is returned
            // unmapped.
            return modelRepository.LoadEntities().Where(item => item.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// 分页获取
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PagedResult<ParkWayGroupModel> GetAllPaged(ParkWayGroupRequest request)
        {
            PagedResult<ParkWayGroupModel> result = new PagedResult<ParkWayGroupModel>();
            try
            {
                // Starts from an always-true expression so each optional filter below can be ANDed
                // onto it; with no filters set, every group matches.
                Expression<Func<ParkWayGroup, bool>> predicate = PredicateBuilder.True<ParkWayGroup>();

                // Ids of zero or less leave a filter off, e.g. PreWayId 0 with NextWayId 7 matches
                // only the groups whose NextWayId is 7.
                if (request.PreWayId > 0)
                {
                    predicate = predicate.And(p => p.PreWayId == request.PreWayId);
                }

                if (request.NextWayId > 0)
                {
                    predicate = predicate.And(p => p.NextWayId == request.NextWayId);
                }
                // Export skips sorting and paging: every match is returned, and the total is
                // simply the list's length.
                if (request.IsExport)
                {
                    var list = modelRepository.LoadEntities(predicate).ToList();
                    return new PagedResult<ParkWayGroupModel>(_mapper.Map<List<ParkWayGroupModel>>(list), list.Count);
                }

                Expression<Func<ParkWayGroup, object>> orderByExp = null;

                // An unknown or empty sort name falls back to PreWayId, so every page has an
                // ordering.
                switch (request.SortName)
                {
                    case "PreWayId":
                        orderByExp = u => u.PreWayId;
                        break;
                    case "NextWayId":
                        orderByExp = u => u.NextWayId;
                        break;
                    case "BlankingTime":
                        orderByExp = u => u.BlankingTime;
                        break;
                    default:
                        orderByExp = u => u.PreWayId;
                        break;
                }

                var totalCount = 0;
                // The last argument is the inverse of IsDesc; totalCount comes back through the
                // out parameter and is returned together with the mapped page.
                var resultList = modelRepository.LoadEntities<object>(request.Page, request.PageSize, out totalCount, predicate, orderByExp, !request.IsDesc);
                return new PagedResult<ParkWayGroupModel>(_mapper.Map<List<ParkWayGroupModel>>(resultList), totalCount);
            }
            catch (Exception ex)
            {
                // Any failure is logged, and the empty PagedResult created at the top is returned
                // instead of rethrowing.
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(GetAllPaged), (object)request);
            }
            return result;
        }
        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkWayGroup Add(ParkWayGroup entity)
        {
            ParkWayGroup result = new ParkWayGroup();
            try
            {
                result = modelRepository.Add(entity);
                // If Commit throws after Add succeeded, null is still returned, so null means the
                // save did not complete.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = null;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(Add), (object)entity);
            }
            return result;
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="entity"></param>
        public bool Update(ParkWayGroup entity)
        {
            // Stays true unless Update or Commit throws; it does not show whether any row actually
            // changed.
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(Update), (object)entity);
            }
            return result;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        public bool Delete(int id)
        {
            bool result = true;
            try
            {
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(Delete), (object)id);
            }
            return result;
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="ids">需要删除的数据ID</param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            int result = 0;
            try
            {
                // Returns the count from DeleteRangeByIds, or -1 on failure, so zero deletions can
                // be told apart from an error; Commit runs only after the awaited delete has
                // finished.
                result = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = -1;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(DeleteRange), (object)ids);
            }
            return result;
        }
    }
}
