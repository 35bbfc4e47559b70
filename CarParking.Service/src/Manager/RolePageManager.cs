/*
 * Wraps a role-page repository so callers can read, write and delete the links that say which page
 * a role may open, mapping entities to models with AutoMapper for list reads. Every write goes to
 * the repository and is then committed through its unit of work. Any exception is logged with the
 * method name and arguments and turned into a return value (null, false or -1) instead of being
 * rethrown. Add(roleId, pages) replaces a role's whole page set in one commit.
 */
using AutoMapper;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CarParking.Service.Manager
{
    public class RolePageManager
    {
        /// <summary>
        /// One repository per manager instance; every write method commits through this
        /// repository's UnitOfWork.
        /// </summary>
        RolePageRepository modelRepository = new RolePageRepository();
        IMapper _mapper = AutoMap.Mapper;
        ILogServices _log = new LogServices(); string _className = "RolePageManager";

        public List<RolePageModel> GetAll()
        {
            List<RolePage> list = modelRepository.LoadEntities();
            return _mapper.Map<List<RolePageModel>>(list);
        }

        public RolePageModel ToModel(RolePage entity)
        {
            return _mapper.Map<RolePageModel>(entity);
        }

        public RolePage GetById(int id)
        {
            // LoadEntities returns a List, so this filter runs in memory; gives null when no row
            // has the id.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }

        public RolePage Add(RolePage entity)
        {
            // This new RolePage is only a placeholder; it becomes the repository's result, or null
            // on failure.
            RolePage result = new RolePage();
            try
            {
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

        public bool Update(RolePage entity)
        {
            bool result = true;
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
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Delete", id);
            }

            return result;
        }

        /// <summary>
        /// Returns the repository's count on success and -1 on failure, so callers can tell a
        /// failure from zero rows deleted.
        /// </summary>
        public async Task<int> DeleteRange(List<int> ids)
        {
            int result = 0;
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

        public List<RolePage> GetByRoleId(int roleId)
        {
            return modelRepository.LoadEntities().Where(item => item.RoleId == roleId).ToList();
        }

        public bool IsRoleByRoleIdAndPageId(int roleId, string pageId)
        {
            // True when at least one link matches, so duplicate rows for the same pair still give
            // true; page ids are compared by ordinary string equality.
            return modelRepository.LoadEntities().Where(item => item.RoleId == roleId && item.PageId == pageId).Count() > 0;
        }

        /// <summary>
        /// Replaces every link of the role with the given pages; for role 3 with pages A and B the
        /// role ends with exactly two links, and an empty list leaves it with none. Returns 1 on
        /// success, -1 on failure.
        /// </summary>
        public int Add(int roleId, List<string> pages)
        {
            int result = 1;
            try
            {
                // Old links are read and removed before the adds, and nothing is committed until
                // the single Commit below, so removal and additions are saved together.
                List<RolePage> pageOld = GetByRoleId(roleId);
                modelRepository.Delete(pageOld);
                for (int i = 0; i < pages.Count; i++)
                {
                    RolePage item = new RolePage()
                    {
                        RoleId = roleId,
                        PageId = pages[i]
                    };
                    modelRepository.Add(item);
                }
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = -1;
                // Both arguments go into one list because the logger takes a single parameter
                // object.
                List<object> lstParam = new List<object>();
                lstParam.Add(roleId);
                lstParam.Add(pages);
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", lstParam);
            }

            return result;
        }
    }
}
