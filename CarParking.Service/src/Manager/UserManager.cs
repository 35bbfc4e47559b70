/*
 * Lists, finds, pages, adds, edits and deletes administrator accounts through one UserRepository
 * owned by each instance, and maps entities to UserModel with AutoMapper. GetAllPaged builds a
 * combined filter that always limits results to one user type, then either returns every match for
 * export or asks the repository for one sorted page with a total count. Writes commit right after
 * each repository call. Update first checks the context's tracked Users, so an edited copy does
 * not clash with an instance that is already loaded. Errors in the paged and write methods are
 * logged and become an empty result, null, false or -1.
 */
using System.Linq.Expressions;
using AutoMapper;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.DAL.Request;

namespace CarParking.Service.Manager
{
    /// <summary>
    /// 管理员业务处理
    /// </summary>
    public class UserManager
    {
        private UserRepository modelRepository = new UserRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        private string _className = "UserManager";

        /// <summary>
        /// 获取管理员列表
        /// </summary>
        public List<UserModel> GetAll()
        {
            // Applies no filter and no ordering, so accounts of every type are returned in the
            // repository's order.
            var list = modelRepository.LoadEntities();
            return _mapper.Map<List<UserModel>>(list);
        }

        public UserModel ToModel(User entity)
        {
            return _mapper.Map<UserModel>(entity);
        }

        /// <summary>
        /// 根据Id获取管理员
        /// </summary>
        /// <param name="id"></param>
        public User? GetById(int id)
        {
            // Returns the entity rather than a model, or null when no account has this ID.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// 获取管理员列表（分页）
        /// </summary>
        public PagedResult<UserModel> GetAllPaged(UserRequest request)
        {
            var result = new PagedResult<UserModel>();
            try
            {
                var predict = PredicateBuilder.True<User>();
                if (!string.IsNullOrEmpty(request.TrueName))
                {
                    predict = predict.And(p => p.TrueName.Contains(request.TrueName));
                }
                if (!string.IsNullOrEmpty(request.Phone))
                {
                    predict = predict.And(p => p.Phone.Contains(request.Phone));
                }
                // Unlike the optional name and phone filters, the user type is always applied, so
                // one call never pages across several types.
                predict = predict.And(p => p.UserType == request.UserType);
                //导出
                if (request.IsExport)
                {
                    // Export returns every matching account unsorted and unpaged, counted from the
                    // list itself.
                    var listAll = modelRepository.LoadEntities(predict).ToList();
                    return new PagedResult<UserModel>(_mapper.Map<List<UserModel>>(listAll), listAll.Count);
                }
                //获取总行数
                Expression<Func<User, object>> order = null;
                // Display column names map to their underlying field, so "RoleIdName" sorts by
                // RoleId and "LoginDateName" by LoginDate; any other name sorts by UserName.
                switch (request.SortName)
                {
                    case "RoleId":
                        order = u => u.RoleId;
                        break;
                    case "RoleIdName":
                        order = u => u.RoleId;
                        break;
                    case "UserName":
                        order = u => u.UserName;
                        break;
                    case "TrueName":
                        order = u => u.TrueName;
                        break;
                    case "Phone":
                        order = u => u.Phone;
                        break;
                    case "DateCreated":
                        order = u => u.DateCreated;
                        break;
                    case "DateCreatedName":
                        order = u => u.DateCreated;
                        break;
                    case "LoginDate":
                        order = u => u.LoginDate;
                        break;
                    case "LoginDateName":
                        order = u => u.LoginDate;
                        break;
                    case "IpAddress":
                        order = u => u.IpAddress;
                        break;
                    default:
                        order = u => u.UserName;
                        break;
                }
                var rowCount = 0;
                // rowCount is filled through the out argument, and the negation of IsDesc is
                // passed as the final argument.
                var list = modelRepository.LoadEntities(request.Page, request.PageSize, out rowCount, (predict), order, !request.IsDesc);
                return new PagedResult<UserModel>(_mapper.Map<List<UserModel>>(list), rowCount);
            }
            catch (Exception ex)
            {
                // The request is logged with the error, and the empty PagedResult from the start
                // is returned.
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            return result;
        }

        /// <summary>
        /// 添加管理员
        /// </summary>
        public User Add(User entity)
        {
            User result = new User();
            try
            {
                result = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // Unlike SystemLogManager.Add, a failure here returns null, so callers have to
                // check for it.
                result = null;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }
            return result;
        }

        /// <summary>
        /// 修改管理员
        /// </summary>
        public bool Update(User entity)
        {
            var result = true;
            try
            {
                // EF Core will not track two instances with the same key, so an entity already in
                // the context's local cache is updated in place instead of the incoming object
                // being attached.
                var context = modelRepository.DbContext;
                var local = context.Set<User>()
                    .Local
                    .FirstOrDefault(e => e.Id == entity.Id);
                if (local != null)
                {
                    // When the incoming object is the tracked one, its changes are already tracked
                    // and Commit alone saves them; otherwise its values are copied onto the
                    // tracked instance.
                    if (!ReferenceEquals(local, entity))
                    {
                        context.Entry(local)
                            .CurrentValues
                            .SetValues(entity);
                    }
                }
                else
                {
                    // Nothing with this ID is tracked, so the repository's own Update handles the
                    // incoming entity.
                    modelRepository.Update(entity);
                }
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
        /// 根据Id删除管理员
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
        /// 根据Ids批量删除管理员
        /// </summary>
        public async Task<int> DeleteRange(List<int> ids)
        {
            var result = 0;
            try
            {
                // Returns the repository's count, or -1 when the deletion or Commit throws.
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
        /// 根据用户名查询管理员
        /// </summary>
        public UserModel? GetByUsername(string username)
        {
            // Exact match on UserName; when no account matches, null is passed to the mapper and
            // the method can return null.
            var user = modelRepository.LoadEntities().FirstOrDefault(item => item.UserName == username);
            return _mapper.Map<UserModel>(user);
        }

        /// <summary>
        /// 根据类型查询用户列表
        /// </summary>
        public List<UserModel> GetByType(UserTypeEnum type)
        {
            // Loaded into a list before mapping; an empty list comes back when no account has this
            // type.
            var list = modelRepository.LoadEntities().Where(item => item.UserType == type).ToList();
            return _mapper.Map<List<UserModel>>(list);
        }
    }
}
