/*
 * Manages per-lane voice announcement settings, following the same pattern as the other managers.
 * Single lookups return entities straight from the repository, and list and page calls map them to
 * view models. Writes go through one repository created with the manager and are committed on its
 * unit of work. Every write catches its own exceptions, logs the method and input, and signals
 * failure through its return value. Paging either exports all matches or sorts and pages them in
 * the repository, returning a page and a total.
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
    public class ParkWayVoiceManager
    {
        /// <summary>
        /// Owned per manager instance; each write is followed by Commit on this repository's
        /// UnitOfWork, so the two must use the same object.
        /// </summary>
        private ParkWayVoiceRepository modelRepository = new ParkWayVoiceRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        /// <summary>
        /// Source label sent with every error logged by this class.
        /// </summary>
        private string _className = "ParkWayVoiceManager";

        public List<ParkWayVoiceModel> GetAll()
        {
            // Reads every voice setting as a List and maps it in one call; exceptions propagate to
            // the caller.
            List<ParkWayVoice> entities = modelRepository.LoadEntities();
            return _mapper.Map<List<ParkWayVoiceModel>>(entities); // 使用 AutoMapper 映射
        }
        /// <summary>
        /// 转换成VIEW Model
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkWayVoiceModel ToModel(ParkWayVoice entity)
        {
            return _mapper.Map<ParkWayVoiceModel>(entity);
        }

        public ParkWayVoice GetById(int id)
        {
            // Searches the full table in memory and returns null when the id is absent.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }
        public List<ParkWayVoice> GetByWayId(int wayId)
        {
            // Returns an empty list for a lane with no settings, never null.
            return modelRepository.LoadEntities().Where(e => e.WayId == wayId).ToList();
        }

        /// <summary>
        /// 分页加载
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PagedResult<ParkWayVoiceModel> GetAllPaged(ParkWayVoiceRequest request)
        {
            PagedResult<ParkWayVoiceModel> result = new PagedResult<ParkWayVoiceModel>();
            try
            {
                // Filters are added one by one onto the base predicate; with no WayId the base
                // predicate is used alone.
                System.Linq.Expressions.Expression<Func<ParkWayVoice, bool>> predicate = PredicateBuilder.True<ParkWayVoice>();

                if (request.WayId > 0)
                {
                    // Only a positive WayId filters, so a WayId of 0 lists every lane.
                    predicate = predicate.And(p => p.WayId == request.WayId);
                }

                // Export skips sorting and paging, and the count equals the number of rows
                // returned, for example 12 rows and a count of 12.
                if (request.IsExport)
                {
                    var lista = modelRepository.LoadEntities(predicate).ToList();
                    return new PagedResult<ParkWayVoiceModel>(_mapper.Map<List<ParkWayVoiceModel>>(lista), lista.Count);
                }

                // WayName sorts by WayId, Time sorts by StartHour alone, Volume sorts by Volume,
                // and any other or null SortName falls back to WayId.
                System.Linq.Expressions.Expression<Func<ParkWayVoice, object>> orderBy = null;
                switch (request.SortName)
                {
                    case "WayName":
                        orderBy = u => u.WayId;
                        break;
                    case "Time":
                        orderBy = u => u.StartHour;
                        break;
                    case "Volume":
                        orderBy = u => u.Volume;
                        break;
                    default:
                        orderBy = u => u.WayId;
                        break;
                }

                int total = 0;
                // The key expression is boxed to object so int and other column types share one
                // parameter; the sort flag is the inverse of IsDesc.
                var list = modelRepository.LoadEntities<object>(request.Page, request.PageSize, out total, predicate, orderBy, !request.IsDesc);
                return new PagedResult<ParkWayVoiceModel>(_mapper.Map<List<ParkWayVoiceModel>>(list), total);

            }
            catch (Exception ex)
            {
                // Errors are logged with the whole request, and the caller receives the empty
                // default result.
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            return result;
        }
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkWayVoice Add(ParkWayVoice entity)
        {
            // Always replaced, either by what the repository returns or by null when something
            // throws.
            ParkWayVoice parkway = new ParkWayVoice();
            try
            {
                parkway = modelRepository.Add(entity);
                // Commit follows Add; an exception from either call yields null.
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
        /// 更新
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(ParkWayVoice entity)
        {
            bool boo = true;
            try
            {
                // False means Update or Commit threw and the entity was logged.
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
                // Commit only runs after DeleteById returns; any exception turns the result into
                // false.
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
                // The awaited count comes back unless Commit or the delete throws, in which case
                // -1 is returned.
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
