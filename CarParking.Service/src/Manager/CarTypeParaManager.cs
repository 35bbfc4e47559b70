/*
 * Manages the vehicle-type settings (CarTypePara) for the back office. It reads them through its
 * own CarTypeParaRepository and maps entities to CarTypeParaModel with the shared AutoMapper
 * instance. Every write calls the repository's Add, Update or delete method and then commits that
 * repository's UnitOfWork, so a change is saved only once Commit has run after it. Failures in
 * paging and writes are caught and logged with the class name, the method name and the input. They
 * are then reported through a null, false or -1 return instead of an exception.
 */
using AutoMapper;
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
    public class CarTypeParaManager
    {
        //获取所有
        public List<CarTypeParaModel> GetAll()
        {
            // No ordering is applied here, unlike the visitor list, so rows come back in whatever
            // order the repository yields them.
            List<CarParking.DAL.Entity.CarTypePara> entities = modelRepository.LoadEntities();
            return _mapper.Map<List<CarTypeParaModel>>(entities);
        }

        /// <summary>
        /// Entity对象根据映射转为Model对象
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public CarTypeParaModel ToModel(CarParking.DAL.Entity.CarTypePara entity)
        {
            return _mapper.Map<CarParking.DAL.Model.CarTypeParaModel>(entity);
        }
        //根据Id获取数据
        public CarParking.DAL.Entity.CarTypePara GetById(int id)
        {
            // Returns null when no row has the given Id.
            return modelRepository.LoadEntities().Where(item => item.Id == id).FirstOrDefault();
        }
        //根据查询条件获取分页数据
        public PagedResult<CarTypeParaModel> GetAllPaged(CarTypeParaRequest request)
        {
            PagedResult<CarTypeParaModel> result = new PagedResult<CarTypeParaModel>();
            try
            {
                // Starts from an always-true predicate so each optional filter can be ANDed onto
                // it; with no CarTypeName the query matches every row.
                Expression<Func<CarParking.DAL.Entity.CarTypePara, bool>> wherelambda = PredicateBuilder.True<CarParking.DAL.Entity.CarTypePara>();
                //设置查询条件
                //查询条件--类型名称
                if (!string.IsNullOrEmpty(request.CarTypeName))
                {
                    wherelambda = wherelambda.And(p => p.CarTypeName.Contains(request.CarTypeName));
                }

                // Export skips sorting and paging: every matching row is returned and the total is
                // simply the length of that list.
                if (request.IsExport)
                {
                    var list1 = modelRepository.LoadEntities(wherelambda).ToList();
                    return new PagedResult<CarTypeParaModel>(_mapper.Map<List<CarTypeParaModel>>(list1), list1.Count);
                }

                // SortName picks the sort column. CardNoName sorts by CardNo and rewrites SortName
                // to "CardNo". Any other value, such as "Foo" or an empty string, sorts by
                // CarTypeName and rewrites SortName to "CarTypeName", so the caller's request ends
                // up holding the column actually used.
                Expression<Func<CarParking.DAL.Entity.CarTypePara, object>> sortLmbday = null;
                //排序
                switch (request.SortName)
                {
                    case "CarTypeName":
                        sortLmbday = u => u.CarTypeName;
                        break;
                    case "Width":
                        sortLmbday = u => u.Width;
                        break;
                    case "Height":
                        sortLmbday = u => u.Height;
                        break;
                    case "CardNoName":
                        sortLmbday = u => u.CardNo;
                        request.SortName = "CardNo";
                        break;
                    default:
                        sortLmbday = u => u.CarTypeName;
                        request.SortName = "CarTypeName";
                        break;
                }
                //查询
                int totalCount = 0;
                // The last argument is the negation of IsDesc, so IsDesc=true passes false;
                // totalCount is filled by the repository and is the count it reports for the
                // filtered query, not the length of this page.
                var list = modelRepository.LoadEntities(request.Page, request.PageSize, out totalCount, wherelambda, sortLmbday, !request.IsDesc);
                //创建返回
                return new PagedResult<CarTypeParaModel>(_mapper.Map<List<CarTypeParaModel>>(list), totalCount);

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
        public CarParking.DAL.Entity.CarTypePara Add(CarParking.DAL.Entity.CarTypePara entity)
        {
            CarParking.DAL.Entity.CarTypePara cur = new CarTypePara();
            try
            {
                cur = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // A null return tells the caller that the add or the commit threw.
                cur = null;
                //记录日志
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }
            return cur;
        }
        //更新
        public bool Update(CarParking.DAL.Entity.CarTypePara entity)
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
#region 变量定义
        /// <summary>
        /// Each manager instance creates and owns its own repository, and every Commit in this
        /// class goes through this repository's UnitOfWork.
        /// </summary>
        CarTypeParaRepository modelRepository = new CarParking.DAL.Repository.CarTypeParaRepository();

        /// <summary>
        /// Mapper used for every entity-to-model conversion in this class.
        /// </summary>
        IMapper _mapper = AutoMap.Mapper;

        ILogServices _log = new LogServices();
        /// <summary>
        /// Passed with every log entry to name the class the error came from.
        /// </summary>
        string _className = "CarTypeParaManager";
#endregion
    }
}
