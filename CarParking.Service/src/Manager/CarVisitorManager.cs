/*
 * Runs the visitor-vehicle register. It reads CarVisitor rows through its own CarVisitorRepository
 * and filters them by a plate substring and a creation-date range. It then sorts and pages them
 * and maps them to CarVisitorModel with the shared AutoMapper instance. Writes call the repository
 * first and then commit its UnitOfWork, so a change is saved only after Commit runs. Exceptions
 * are logged with the class name, the method name and the input, and are reported through the
 * return value rather than rethrown.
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
    public class CarVisitorManager
    {
        //获取所有
        public List<CarVisitorModel> GetAll()
        {
            // Newest visits first, ordered by CreateDate descending.
            var list = modelRepository.LoadEntities().OrderByDescending(o => o.CreateDate);
            return _mapper.Map<List<CarVisitorModel>>(list);
        }

        /// <summary>
        /// Entity对象根据映射转为Model对象
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public CarVisitorModel ToModel(CarParking.DAL.Entity.CarVisitor entity)
        {
            return _mapper.Map<CarParking.DAL.Model.CarVisitorModel>(entity);
        }
        //根据Id获取数据
        public CarParking.DAL.Entity.CarVisitor GetById(int id)
        {
            // Returns null when no row has the given Id.
            return modelRepository.LoadEntities().Where(item => item.Id == id).FirstOrDefault();
        }
        //根据查询条件获取分页数据
        public PagedResult<CarVisitorModel> GetAllPaged(CarVisitorRequest request)
        {
            PagedResult<CarVisitorModel> result = new PagedResult<CarVisitorModel>();
            try
            {
                // Starts from an always-true predicate so each optional filter can be ANDed onto
                // it; with no filters set, every row matches.
                Expression<Func<CarParking.DAL.Entity.CarVisitor, bool>> wherelambda = PredicateBuilder.True<CarParking.DAL.Entity.CarVisitor>();
                //设置查询条件
                //查询条件--车牌号
                if (!string.IsNullOrEmpty(request.CarNo))
                {
                    // The plate filter is a substring match, so "AB" also matches "XAB12".
                    // GetByCarNo, by contrast, requires an exact match.
                    wherelambda = wherelambda.And(p => p.CarNo.Contains(request.CarNo));
                }

                // A default StartTime (DateTime.MinValue) fails this test, so an unset start date
                // adds no lower bound.
                if (request.StartTime.Date > DateTime.MinValue.Date)
                {
                    // CreateDate is compared with the value of StartTime.ToUnixTimeStamp(), not
                    // with a DateTime, so the bound is in the same form as the stored CreateDate.
                    wherelambda = wherelambda.And(p => p.CreateDate >= request.StartTime.ToUnixTimeStamp());
                }

                // The upper bound is skipped only when EndTime falls on the date of
                // DateTime.MaxValue; any other EndTime adds the bound.
                if (request.EndTime.Date < DateTime.MaxValue.Date)
                {
                    wherelambda = wherelambda.And(p => p.CreateDate <= request.EndTime.ToUnixTimeStamp());
                }
                // Export skips sorting and paging: every matching row is returned and the total is
                // the length of that list.
                if (request.IsExport)
                {
                    var list1 = modelRepository.LoadEntities(wherelambda).ToList();
                    return new PagedResult<CarVisitorModel>(_mapper.Map<List<CarVisitorModel>>(list1), list1.Count);
                }

                // SortName picks the sort column. "CreateDate" and "CreateDateName" both sort by
                // CreateDate and keep their name. Any other value, such as an empty string, also
                // sorts by CreateDate but rewrites SortName to "CreateDate" on the caller's
                // request.
                Expression<Func<CarParking.DAL.Entity.CarVisitor, object>> sortLmbday = null;
                //排序
                switch (request.SortName)
                {
                    case "CarNo":
                        sortLmbday = u => u.CarNo;
                        break;
                    case "TrueName":
                        sortLmbday = u => u.TrueName;
                        break;
                    case "Phone":
                        sortLmbday = u => u.Phone;
                        break;
                    case "VisitorHouse":
                        sortLmbday = u => u.VisitorHouse;
                        break;
                    case "Remark":
                        sortLmbday = u => u.Remark;
                        break;
                    case "CreateDate":
                    case "CreateDateName":
                        sortLmbday = u => u.CreateDate;
                        break;
                    default:
                        sortLmbday = u => u.CreateDate;
                        request.SortName = "CreateDate";
                        break;
                }
                //查询
                int totalCount = 0;
                // The last argument is the negation of IsDesc, so IsDesc=true passes false;
                // totalCount is filled by the repository for the filtered query, not taken from
                // this page.
                var list = modelRepository.LoadEntities(request.Page, request.PageSize, out totalCount, wherelambda, sortLmbday, !request.IsDesc);
                //创建返回
                return new PagedResult<CarVisitorModel>(_mapper.Map<List<CarVisitorModel>>(list), totalCount);

            }
            catch (Exception ex)
            {
                //记录日志
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            // Reached only after an exception was logged, returning the default-constructed
            // result.
            return result;
        }
        //添加
        public CarParking.DAL.Entity.CarVisitor Add(CarParking.DAL.Entity.CarVisitor entity)
        {
            CarParking.DAL.Entity.CarVisitor cur = new CarVisitor();
            try
            {
                cur = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                //记录日志
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
                // null means the add or its commit threw and the error was logged.
                cur = null;
            }
            return cur;
        }
        //更新
        public bool Update(CarParking.DAL.Entity.CarVisitor entity)
        {
            bool b = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                //记录日志
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
                // false means the update or its commit threw and the error was logged.
                b = false;
            }
            return b;
        }
        //根据Id删除
        public bool Delete(int id)
        {
            bool b = true;
            try
            {
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                //记录日志
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Delete", id);
                // false means the delete or its commit threw and the error was logged.
                b = false;
            }
            return b;
        }
        //根据Id列表删除
        public async Task<int> DeleteRange(List<int> ids)
        {
            int n = 0;
            try
            {
                n = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // -1 marks failure; otherwise n is the count returned by DeleteRangeByIds.
                n = -1;
                //记录日志
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "DeleteRange", ids);
            }
            return n;
        }

        /// <summary>
        /// Returns every visit whose CarNo equals carNo exactly, or an empty list when there is
        /// none.
        /// </summary>
        public List<CarParking.DAL.Entity.CarVisitor> GetByCarNo(string carNo)
        {
            return modelRepository.LoadEntities().Where(e => e.CarNo == carNo).ToList();
        }

        #region 变量定义
        /// <summary>
        /// Each manager instance creates and owns its own repository, and every Commit here goes
        /// through this repository's UnitOfWork.
        /// </summary>
        CarVisitorRepository modelRepository = new CarVisitorRepository();

        IMapper _mapper = AutoMap.Mapper;

        ILogServices _log = new LogServices();
        /// <summary>
        /// Passed with every log entry to name the class the error came from.
        /// </summary>
        string _className = "CarVisitorManager";
        #endregion
    }
}
