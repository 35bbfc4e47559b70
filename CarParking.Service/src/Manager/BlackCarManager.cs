/*
 * Reads and writes blacklisted plates through BlackCarRepository and converts entities to
 * BlackCarModel with AutoMapper. Read methods let exceptions propagate, except GetAllPaged, which
 * logs and returns an empty page. Write methods commit the repository unit of work after each
 * change and report failure through null, false or -1 after logging. Each instance creates its own
 * repository and logger.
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
using System.Linq.Expressions;

namespace CarParking.Service.Manager
{
    public class BlackCarManager
    {
        private BlackCarRepository modelRepository = new BlackCarRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        private string _className = "BlackCarManager";

        /// <summary>
        /// 通过车牌号查询数据
        /// </summary>
        /// <returns></returns>
        public List<BlackCarModel> GetByCarNo(string carNo)
        {

            // Matches the plate exactly and ignores RecStatus, unlike GetbyCarNoOne; the query
            // runs when AutoMapper enumerates it.
            var results = from e in modelRepository.LoadEntities()
                          where e.CarNo == carNo                          
                          select e;
            return _mapper.Map<List<BlackCarModel>>(results);

        }
        public BlackCar GetbyCarNoOne(string carNo)
        {
             // Only rows with RecStatus 0 count; the method returns the first match, or null when
             // there is none.
             return modelRepository.LoadEntities().Where(e => e.CarNo == carNo && e.RecStatus==0).FirstOrDefault();
        }
        /// <summary>
        /// Entity 转 Model
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public BlackCarModel ToModel(BlackCar entity)
        {
            return _mapper.Map<BlackCarModel>(entity);
        }

        /// <summary>
        /// 获取所有数据
        /// </summary>
        /// <returns></returns>
        public List<BlackCarModel> GetAll()
        {
            // Loads every row sorted by plate, with no status filter.
            var results = from o in modelRepository.LoadEntities()
                          orderby o.CarNo 
                          select o;
            return _mapper.Map<List<BlackCarModel>>(results);
        }

        /// <summary>
        /// 获取指定用户信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public BlackCar GetById(Int32 id)
        {
            // Returns null when no row has this id.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// 分页查询数据列表
        /// </summary>
        /// <returns></returns>
        public PagedResult<BlackCarModel> GetAllPaged(BlackCarRequest request)
        {
            var result = new PagedResult<BlackCarModel>();
            // Building the filter, running the export and the paged query all sit inside the try,
            // so any failure is logged with the request object and yields an empty page.
            try
            {
                #region 构建查询条件
                // Starting from an always-true predicate means an empty CarNo applies no filter. A
                // filled CarNo matches any plate containing it, so AB matches both AB123 and XAB9.
                Expression<Func<BlackCar, bool>> where = PredicateBuilder.True<BlackCar>();

                if (!string.IsNullOrEmpty(request.CarNo))
                {
                    where = where.And(p => p.CarNo.Contains(request.CarNo));
                }

                // 如果是导出，直接加载所有数据
                if (request.IsExport)
                {
                    // Export ignores paging and sort order and returns every match, with the total
                    // equal to the number of rows loaded.
                    var exportEntities = modelRepository.LoadEntities(where).ToList();
                    var exportModels = _mapper.Map<List<BlackCarModel>>(exportEntities);
                    return new PagedResult<BlackCarModel>(exportModels, exportEntities.Count);
                }
                #endregion

                #region 构建排序条件
                Expression<Func<BlackCar, dynamic>>? order = null;

                // Unknown, empty or null sort names fall back to CarNo, and the Name variants map
                // to their underlying date columns.
                switch (request.SortName)
                {
                    case "CarNo":
                        order = u => u.CarNo;
                        break;
                    case "StartTime":
                        order = u => u.StartTime;
                        break;
                    case "EndTime":
                    case "EndTimeName":
                        order = u => u.EndTime;
                        break;
                    case "Reason":
                        order = u => u.Reason;
                        break;
                    case "UpdateUser":
                        order = u => u.UpdateUser;
                        break;
                    case "UpdateDate":
                    case "UpdateDateName":
                        order = u => u.UpdateDate;
                        break;
                    default:
                        order = u => u.CarNo;
                        break;
                }
                #endregion

                #region 查询数据
                int totalCount = 0;
                // The sort flag passed is the inverse of IsDesc, and totalCount comes back through
                // the out parameter for the page metadata.
                var entities = modelRepository.LoadEntities(
                    request.Page,
                    request.PageSize,
                    out totalCount,
                    where,
                    order,
                    !request.IsDesc
                );
                #endregion

                #region 转换为Model并返回
                var models = _mapper.Map<List<BlackCarModel>>(entities);
                return new PagedResult<BlackCarModel>(models, totalCount);
                #endregion

            }
            catch (Exception ex)
            {
                // On failure the caller receives the PagedResult created at the start, never null.
                _log.LogError(
                    Functions.GetExceptionMessage(ex),
                    _className,
                    "GetAllPaged",
                    request
                );
            }
            return result;
        }


        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public BlackCar? Add(BlackCar entity)
        {
            // This initial empty entity is always replaced, either by the repository result or by
            // null.
            var result = new BlackCar();
            try
            {
                // The returned entity comes from the repository before commit; if Commit throws,
                // null is returned instead.
                result = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = null;
                _log.LogError(
                    Functions.GetExceptionMessage(ex),
                    _className,
                    "Add",
                    entity
                );
            }
            return result;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(BlackCar entity)
        {
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                // Commit follows the update so the change is saved before true is returned; a
                // failure in either step yields false.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(
                    Functions.GetExceptionMessage(ex),
                    _className,
                    "Update",
                    entity
                );
            }
            return result;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Delete(Int32 id)
        {
            var result = true;
            try
            {
                // Any exception from the delete or the commit yields false after logging.
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(
                     Functions.GetExceptionMessage(ex),
                    _className,
                    "Delete",
                    id
                );
            }
            return result;
        }

       
        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            // Zero is returned when the repository reports no rows removed, and -1 marks a
            // failure.
            var result = 0;
            try
            {
                // The count comes from the repository call. Commit then runs synchronously, and
                // any failure replaces the count with -1.
                result = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = -1;
                _log.LogError(
                    Functions.GetExceptionMessage(ex),
                    _className,
                    "DeleteRange",
                    ids
                );
            }
            return result;
        }
    }
}
