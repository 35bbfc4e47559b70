/*
 * Manages user roles through one repository created with the manager. Lookups return Role
 * entities, and listing and paging map them to RoleModel with AutoMapper. Paging filters by a
 * role-name substring, then either exports every match or sorts by a chosen column and fetches one
 * page with a total. Add, Update, Delete and DeleteRange each commit the repository's unit of work
 * after the repository call. Any exception is logged and turned into null, false or -1.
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
    public class RoleManager
    {
        /// <summary>
        /// Shared by every method of this instance; each Commit applies to this repository's
        /// UnitOfWork.
        /// </summary>
        private RoleRepository modelRepository = new RoleRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        /// <summary>
        /// Source label passed with every logged error.
        /// </summary>
        private string _className = "RoleManager";

        public List<RoleModel> GetAll()
        {
            List<Role> entities = modelRepository.LoadEntities();
            // Loads all roles into a List and maps them together; failures are not caught here.
            return _mapper.Map<List<RoleModel>>(entities); // 使用 AutoMapper 映射
        }
        /// <summary>
        /// 转换成VIEW Model
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public RoleModel ToModel(Role entity)
        {
            return _mapper.Map<RoleModel>(entity);
        }
        public Role GetById(int id)
        {
            // Matches on RoleId, not Id, scanning all roles in memory; returns null when none
            // matches.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.RoleId == id);
        }

        /// <summary>
        /// 分页加载角色信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PagedResult<RoleModel> GetAllPaged(RoleRequest request)
        {
            PagedResult<RoleModel> result = new PagedResult<RoleModel>();
            try
            {
                System.Linq.Expressions.Expression<Func<Role, bool>> predicate = PredicateBuilder.True<Role>();

                // A null or empty RoleName adds no filter, so every role is listed.
                if (!string.IsNullOrEmpty(request.RoleName))
                {
                    // Contains gives a substring match, so a RoleName of "adm" matches any role
                    // whose name includes those letters.
                    predicate = predicate.And(p => p.RoleName.Contains(request.RoleName));
                }

                // Export returns all matches unpaged and unsorted, with the count taken from the
                // list itself.
                if (request.IsExport)
                {
                    var lista = modelRepository.LoadEntities(predicate).ToList();
                    return new PagedResult<RoleModel>(_mapper.Map<List<RoleModel>>(lista), lista.Count);
                }

                // Unlike the lane managers, an unknown or null SortName sorts by RoleName rather
                // than by an id.
                System.Linq.Expressions.Expression<Func<Role, object>> orderBy = null;
                switch (request.SortName)
                {
                    case "RoleId":
                        orderBy = u => u.RoleId;
                        break;
                    case "RoleName":
                        orderBy = u => u.RoleName;
                        break;
                    case "RoleRemark":
                        orderBy = u => u.RoleRemark;
                        break;
                    default:
                        orderBy = u => u.RoleName;
                        break;
                }

                int total = 0;
                // The page and total come back from the repository; IsDesc is inverted before it
                // is passed along.
                var list = modelRepository.LoadEntities<object>(request.Page, request.PageSize, out total, predicate, orderBy, !request.IsDesc);
                return new PagedResult<RoleModel>(_mapper.Map<List<RoleModel>>(list), total);

            }
            catch (Exception ex)
            {
                // Any failure, including mapping, is logged with the request, and the
                // default-constructed result is returned.
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            return result;
        }

        /// <summary>
        /// 添加角色信息
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public Role Add(Role entity)
        {
            // Always replaced by the repository's returned Role or by null.
            Role parkway = new Role();
            try
            {
                parkway = modelRepository.Add(entity);
                // Commit runs only after Add returns; if either throws, the caller sees null.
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
        public bool Update(Role entity)
        {
            bool boo = true;
            try
            {
                modelRepository.Update(entity);
                // True only when both Update and Commit finish without an exception.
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
                modelRepository.DeleteById(id);
                // On failure the role id is logged and false is returned.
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
                // The count from DeleteRangeByIds is returned after Commit; -1 signals that the
                // delete or the commit threw.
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
