/*
 * Keeps the list of vehicles that may leave for free, reading and writing entries through a single
 * repository and mapping entities to CarFreeModel with AutoMapper for list results. Every write
 * method calls the repository and then commits through its UnitOfWork. On an exception the write
 * methods log it and return a sentinel (null, false or -1) instead of throwing. GetAllPaged
 * likewise returns an empty result on failure. Import chains GetByCarNo, DeleteRange and Add for
 * each incoming entry, and each of those calls commits on its own.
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

namespace CarParking.Service.Manager
{
    /// <summary>
    /// 免费放行
    /// </summary>
    public class CarFreeManager
    {
        /// <summary>
        /// Created per manager instance and shared by every method, so Commit in any method saves
        /// whatever this repository currently tracks.
        /// </summary>
        private CarFreeRepository modelRepository = new CarFreeRepository();

        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();

        /// <summary>
        /// Passed to every LogError call as the source class name.
        /// </summary>
        private string _className = "CarFreeManager";

        /// <summary>
        /// 获取全部免费放行列表信息
        /// </summary>
        public List<CarFreeModel> GetAll()
        {
            // Ordered by plate before mapping, so the returned list is sorted by CarNo.
            var entities = modelRepository.LoadEntities().OrderBy(o => o.CarNo);
            var model = _mapper.Map<List<CarFreeModel>>(entities);
            return model;
        }

        /// <summary>
        /// Entity转ModelView
        /// </summary>
        public CarFreeModel ToModel(CarFree entity)
        {
            CarFreeModel model = _mapper.Map<CarFreeModel>(entity);
            return model;
        }

        /// <summary>
        /// 通过Id查询免费放行
        /// </summary>
        public CarFree GetById(int id)
        {
            // Returns null when no entry has this Id.
            return modelRepository.LoadEntities().Where(item => item.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// 根据条件获取分页免费放行列表
        /// </summary>
        public PagedResult<CarFreeModel> GetAllPaged(CarFreeRequest request)
        {
            // Returned only when an exception is caught, so callers get an empty result rather
            // than an error.
            var result = new PagedResult<CarFreeModel>();

            try
            {
                // Starts from an always-true predicate, and each non-empty filter ANDs a substring
                // match onto it. With Username "Li" and CarNo "A1", only entries whose Username
                // contains "Li" and whose CarNo contains "A1" match. UserTel filters UserPhone and
                // Remark filters FreeDesc.
                var condition = PredicateBuilder.True<CarFree>();
                if (!string.IsNullOrEmpty(request.Username))
                {
                    condition = condition.And((p) => p.Username.Contains(request.Username));
                }
                if (!string.IsNullOrEmpty(request.UserTel))
                {
                    condition = condition.And((p) => p.UserPhone.Contains(request.UserTel));
                }
                if (!string.IsNullOrEmpty(request.UserAddr))
                {
                    condition = condition.And((p) => p.UserAddr.Contains(request.UserAddr));
                }
                if (!string.IsNullOrEmpty(request.CarNo))
                {
                    condition = condition.And((p) => p.CarNo.Contains(request.CarNo));
                }
                if (!string.IsNullOrEmpty(request.Remark))
                {
                    condition = condition.And((p) => p.FreeDesc.Contains(request.Remark));
                }

                // Export ignores sorting and paging: it returns every matching entry, with the
                // total equal to the list length.
                if (request.IsExport)
                {
                    var ents = modelRepository.LoadEntities(condition).ToList();
                    return new PagedResult<CarFreeModel>(_mapper.Map<List<CarFreeModel>>(ents), ents.Count);
                }

                // The "...Name" sort keys fall onto the same timestamp columns as their plain
                // forms, and a null or unknown SortName falls back to CarNo.
                System.Linq.Expressions.Expression<Func<CarFree, object>> sortFunc = null;
                switch (request.SortName)
                {
                    case "CarNo":
                       sortFunc = u => u.CarNo;
                       break;
                    case "FromTime":
                    case "FromTimeName":
                        sortFunc = u => u.FromTime;
                        break;
                    case "EndTime":
                    case "EndTimeName":
                        sortFunc = u => u.EndTime;
                        break;
                    case "Username":
                       sortFunc = u => u.Username;
                       break;
                    case "UserPhone":
                       sortFunc = u => u.UserPhone;
                       break;
                    case "UserAddr":
                       sortFunc = u => u.UserAddr;
                       break;
                    case "FreeDesc":
                       sortFunc = u => u.FreeDesc;
                       break;
                    case "UpdateUser":
                       sortFunc = u => u.UpdateUser;
                       break;
                    case "UpdateDate":
                    case "UpdateDateName":
                        sortFunc = u => u.UpdateDate;
                        break;
                    default:
                        sortFunc = u => u.CarNo;
                        break;
                }

                var totalCount = 0;
                // totalCount is filled through out by the repository, and the last argument
                // receives the negation of request.IsDesc.
                var models = modelRepository.LoadEntities<object>(request.Page, request.PageSize, out totalCount, condition, sortFunc, !request.IsDesc);
                return new PagedResult<CarFreeModel>(_mapper.Map<List<CarFreeModel>>(models), totalCount);
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            return result;
        }

        /// <summary>
        /// 新增免费放行
        /// </summary>
        public CarFree Add(CarFree entity)
        {
            // Replaced by the repository's returned entity on success, or by null on failure.
            var result = new CarFree();
            try
            {
                // Nothing is saved until Commit runs; if either step throws, the caller receives
                // null.
                result = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = null;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }
            return result;
        }

        /// <summary>
        /// 更新免费放行
        /// </summary>
        public bool Update(CarFree entity)
        {
            // Stays true unless Update or Commit throws.
            var result = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }
            return result;
        }

        /// <summary>
        /// 按照Id删除
        /// </summary>
        public bool Delete(int id)
        {
            var result = true;
            try
            {
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Delete", id);
            }
            return result;
        }

        /// <summary>
        /// 按照Id批量删除
        /// </summary>
        public async Task<int> DeleteRange(List<int> ids)
        {
            // -1 marks a failure, so it can be told apart from the value DeleteRangeByIds returns
            // on success.
            var result = 0;
            try
            {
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

        /// <summary>
        /// 根据车牌查询免费放行信息
        /// </summary>
        public List<CarFree> GetByCarNo(string carNo)
        {
            // Exact plate match regardless of RecStatus or validity period, so expired and
            // inactive entries are included.
            return modelRepository.LoadEntities().Where(e => e.CarNo == carNo).ToList();
        }

        /// <summary>
        /// 根据车牌查询当前有效的免费放行信息
        /// </summary>
        public CarFree GetByCarNoOne(string carNo)
        {
            // An entry qualifies only when RecStatus is 0 and now lies between FromTime and
            // EndTime, both bounds inclusive. For example, with FromTime 100, EndTime 200 and now
            // 200, the entry matches. If several qualify, FirstOrDefault picks one with no
            // ordering applied.
            long dateNow = DateTime.Now.ToUnixTimeStamp();

            return modelRepository.LoadEntities()
                    .Where(e => e.CarNo == carNo && e.RecStatus == 0 && e.FromTime <= dateNow && e.EndTime >= dateNow)
                    .FirstOrDefault();
        }

        /// <summary>
        /// 同名车牌覆盖导入
        /// </summary>
        public async Task<bool> Import(List<CarFree> entities, bool IsRepeat)
        {
            var result = true;
            try
            {
                // 取出车牌
                foreach (var item in entities)
                {
                    // 取该车牌查询
                    var ents = GetByCarNo(item.CarNo);
                    // With IsRepeat, every stored entry for the plate is deleted and then the item
                    // is added; without it, plates already stored are skipped. Because each Add
                    // commits before the next lookup, a plate listed twice in the import is also
                    // handled this way. With IsRepeat the second copy replaces the first; without
                    // it, the second copy is skipped.
                    if (ents.Count > 0 & IsRepeat)
                    {
                        // 根据该车牌批量删除
                        if (await DeleteRange(ents.Select(o => o.Id).ToList()) < 0)
                        {
                            result = false;
                            continue;
                        }
                    }
                    else if (ents.Count > 0 && !IsRepeat)
                    {
                        // Add swallows its own failures and returns null, so a failed insert does
                        // not stop the loop.
                        continue;
                    }
                    // 再插入
                    if (Add(item) == null)
                    {
                        result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop partway through, but the deletions and additions
                // already committed for earlier entries remain.
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Import", entities);
            }
            return result;
        }
    }
}
