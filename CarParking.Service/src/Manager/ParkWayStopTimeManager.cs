/*
 * Manages lane stopping-time rules through one repository that the manager creates itself. Lookups
 * by id or lane return raw entities, while listing and paging map entities to view models with
 * AutoMapper. Each write calls the repository and then commits its unit of work inside a try
 * block. A failure is logged with the method name and its input, and the caller gets null, false
 * or -1 instead of an exception. Paged reads build a filter first, then either return every match
 * for export or choose a sort column and ask the repository for one page and a total.
 */
using AutoMapper;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.DAL.Base;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.DAL.Request;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CarParking.Service.Manager
{
    public class ParkWayStopTimeManager
    {
        /// <summary>
        /// Each manager instance owns one repository, and every method reads and commits through
        /// it, so a write and the Commit after it act on the same UnitOfWork.
        /// </summary>
        private ParkWayStopTimeRepository modelRepository = new ParkWayStopTimeRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        /// <summary>
        /// Passed as the source label to every LogError call in this class.
        /// </summary>
        private string _className = "ParkWayManager";

        public List<ParkWayStopTimeModel> GetAll()
        {
            // LoadEntities with no arguments yields a List of every row, so the whole table is
            // read before mapping.
            List<ParkWayStopTime> entities = modelRepository.LoadEntities();
            return _mapper.Map<List<ParkWayStopTimeModel>>(entities); // 使用 AutoMapper 映射
        }
        /// <summary>
        /// 转换成VIEW Model
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkWayStopTimeModel ToModel(ParkWayStopTime entity)
        {
            return _mapper.Map<ParkWayStopTimeModel>(entity);
        }

        public ParkWayStopTime GetById(int id)
        {
            // Every row is loaded and searched in memory. Returns null when no row has this id,
            // and exceptions are not caught here.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }
        public List<ParkWayStopTime> GetByWayId(int id)
        {
            // Returns the lane's rules as entities, or an empty list when the lane has none; the
            // filter runs in memory over the full table.
            return modelRepository.LoadEntities().Where(item => item.WayId == id).ToList();
        }

        /// <summary>
        /// 分页加载
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PagedResult<ParkWayStopTimeModel> GetAllPaged(ParkWayStopTimeRequest request)
        {
            PagedResult<ParkWayStopTimeModel> result = new PagedResult<ParkWayStopTimeModel>();
            try
            {
                // Begin with the builder's base predicate and narrow it with And only for filters
                // the request sets.
                System.Linq.Expressions.Expression<Func<ParkWayStopTime, bool>> predicate = PredicateBuilder.True<ParkWayStopTime>();

                // A WayId of 0 or less adds no lane filter, so rules for every lane match.
                if (request.WayId > 0)
                {
                    predicate = predicate.And(p => p.WayId == request.WayId);
                }

                // Export ignores Page, PageSize and SortName and returns every match; 37 matching
                // rows give 37 items and a count of 37.
                if (request.IsExport)
                {
                    var lista = modelRepository.LoadEntities(predicate).ToList();
                    return new PagedResult<ParkWayStopTimeModel>(_mapper.Map<List<ParkWayStopTimeModel>>(lista), lista.Count);
                }

                // WayName sorts by WayId, StopTime sorts by StopStartHour only, and any other or
                // null SortName falls back to WayId.
                System.Linq.Expressions.Expression<Func<ParkWayStopTime, object>> orderBy = null;
                switch (request.SortName)
                {
                    case "WayName":
                        orderBy = u => u.WayId;
                        break;
                    case "CardIdName":
                        orderBy = u => u.CardId;
                        break;
                    case "StopTime":
                        orderBy = u => u.StopStartHour;
                        break;
                    case "Remark":
                        orderBy = u => u.Remark;
                        break;
                    case "Weeks":
                        orderBy = u => u.Weeks;
                        break;
                    default:
                        orderBy = u => u.WayId;
                        break;
                }

                int total = 0;
                // The key is typed as object so one variable can hold both int and string columns.
                // IsDesc is passed negated, and total comes back through the out parameter to go
                // with the page.
                var list = modelRepository.LoadEntities<object>(request.Page, request.PageSize, out total, predicate, orderBy, !request.IsDesc);
                return new PagedResult<ParkWayStopTimeModel>(_mapper.Map<List<ParkWayStopTimeModel>>(list), total);

            }
            catch (Exception ex)
            {
                // A failure anywhere, mapping included, is logged with the request and falls
                // through to the default-constructed result.
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            return result;
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkWayStopTime Add(ParkWayStopTime entity)
        {
            // This instance is never returned: the repository's result or null always replaces it.
            ParkWayStopTime parkway = new ParkWayStopTime();
            try
            {
                parkway = modelRepository.Add(entity);
                // Commit runs only if Add did not throw; if either call throws, the caller gets
                // null.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                parkway = null;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }
            return parkway;
        }


        /// <summary>
        /// The whole list is added and committed once, so one false covers the entire batch.
        /// </summary>
        public bool BatchAdd(List<ParkWayStopTime> entities)
        {
            bool boo = true;
            try
            {
                modelRepository.Add(entities);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                boo = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entities);
            }
            return boo;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(ParkWayStopTime entity)
        {
            bool boo = true;
            try
            {
                // Returns true only when both Update and Commit complete without throwing.
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                boo = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }
            return boo;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Delete(int id)
        {
            bool boo = true;
            try
            {
                // If DeleteById or Commit throws, the id is logged and false is returned.
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                boo = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Delete", id);
            }
            return boo;
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            int result = 0;
            try
            {
                // The repository's count is awaited before Commit. On failure the method returns
                // -1, which callers can tell apart from a count of 0.
                result = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = -1;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "DeleteRange", ids);
            }
            return result;
        }
    }
}
