/*
 * Parking areas are listed, searched by name, sorted, paged, exported and changed here through
 * ParkAreaRepository, with entities mapped to ParkAreaModel by the shared AutoMapper instance.
 * LoadEntities() with no filter hands back a List<ParkArea>, so GetAll and GetById load every area
 * and then sort or search that list in memory. Writes stage on the repository and then commit its
 * unit of work. Failures are logged with the class name, method name and input and turned into a
 * fallback: null from Add, false from Update and Delete, and -1 from DeleteRange. Where no other
 * order is asked for, areas come back in ascending AreaName order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CarParking.DAL.Model;
using CarParking.DAL.Entity;
using CarParking.DAL.Base;
using CarParking.Comm.Logs;
using AutoMapper;
using CarParking.Comm.Helper;
using CarParking.DAL.Repository;
using CarParking.DAL;
using CarParking.DAL.Request;

namespace CarParking.Service.Manager
{
    /// <summary>
    /// 停车区表业务逻辑
    /// </summary>
    public class ParkAreaManager
    {
        /// <summary>
        /// 操作仓储层的对象
        /// </summary>
        private ParkAreaRepository modelRepository = new ParkAreaRepository();

        /// <summary>
        /// AutoMap实体转换对象
        /// </summary>
        private IMapper _mapper = AutoMap.Mapper;

        /// <summary>
        /// 日志接口
        /// </summary>
        private ILogServices _log = new LogServices();
        /// <summary>
        /// 类名
        /// </summary>
        private string _className = "ParkAreaManager";

        /// <summary>
        /// 获取所有停车区表数据
        /// </summary>
        /// <returns></returns>
        public List<ParkAreaModel> GetAll()
        {
            // Ascending by AreaName, so the list reads alphabetically.
            var list = modelRepository.LoadEntities().OrderBy(o => o.AreaName);
            return _mapper.Map<List<ParkAreaModel>>(list);
        }
        /// <summary>
        /// Mapping only, with no data access.
        /// </summary>
        public ParkAreaModel ToModel(ParkArea entity)
        {
            return _mapper.Map<ParkAreaModel>(entity);
        }

        /// <summary>
        /// Returns null when no area has this Id.
        /// </summary>
        public ParkArea GetById(int id)
        {
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }
        /// <summary>
        /// Entities are returned unmapped and in the repository's order, unlike GetAll, which maps
        /// and sorts them.
        /// </summary>
        public List<ParkArea> GetAllData()
        {
            return modelRepository.LoadEntities();
        }

        /// <summary>
        /// 分页获取停车区表数据
        /// </summary>
        /// <returns></returns>
        public PagedResult<ParkAreaModel> GetAllPaged(ParkAreaRequest request)
        {
            var pager = new PagedResult<ParkAreaModel>();
            try
            {
                // Starts from an always-true predicate, so with no AreaName every area matches. A
                // fragment such as "North" keeps every area whose name contains it.
                var where = PredicateBuilder.True<ParkArea>();

                //按区域名称查询
                if (!string.IsNullOrEmpty(request.AreaName))
                {
                    where = where.And(p => p.AreaName.Contains(request.AreaName));
                }

                List<ParkArea> list;
                // Export skips paging and sorting and reports the full row count as the total.
                if (request.IsExport)
                {
                    list = modelRepository.LoadEntities(where).ToList();
                    return new PagedResult<ParkAreaModel>(_mapper.Map<List<ParkAreaModel>>(list), list.Count);
                }
                else
                {
                    //按排序名称排序
                    System.Linq.Expressions.Expression<Func<ParkArea, object>> orderbyfunc = null;
                    // Only AreaName and TotalCars can be sorted on. Any other or null SortName
                    // falls back to AreaName order.
                    switch (request.SortName)
                    {
                        case "AreaName":
                            orderbyfunc = u => u.AreaName;
                            break;
                        case "TotalCars":
                            orderbyfunc = u => u.TotalCars;
                            break;
                        default:
                            orderbyfunc = u => u.AreaName;
                            break;
                    }

                    int recordCount = 0;

                    // The final argument receives the negation of IsDesc. recordCount, filled by
                    // the repository, becomes the total of the returned page.
                    var data = modelRepository.LoadEntities(request.Page, request.PageSize, out recordCount, where, orderbyfunc, !request.IsDesc);
                    return new PagedResult<ParkAreaModel>(_mapper.Map<List<ParkAreaModel>>(data), recordCount);
                }

            }
            catch (Exception ex)
            {
                // After logging, control falls through to return the empty PagedResult built at
                // the start.
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            return pager;
        }


        /// <summary>
        /// 添加停车区表数据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkArea Add(ParkArea entity)
        {
            var newObj = new ParkArea();

            try
            {
                newObj = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // Failure here yields null, even when the repository's Add succeeded and only
                // Commit failed, so callers must check the result before using it.
                newObj = null;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }
            return newObj;
        }


        /// <summary>
        /// 更新停车区表数据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(ParkArea entity)
        {
            var success = true;

            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // Set when Update or Commit throws.
                success = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }
            return success;
        }


        /// <summary>
        /// 删除停车区表数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Delete(int id)
        {
            var success = true;
            try
            {
                // An exception from DeleteById or Commit makes the method return false.
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                success = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Delete", id);
            }
            return success;

        }

        /// <summary>
        /// 批量删除停车区表数据
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<int> DeleteRange(List<int> ids)
        {
            int count = 0;
            try
            {
                count = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // -1 marks a failure in the delete or the commit; 0 is an ordinary result.
                count = -1;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "DeleteRange", ids);
            }
            return count;
        }


    }
}
