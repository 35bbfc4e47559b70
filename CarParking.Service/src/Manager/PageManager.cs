/*
 * Menu pages are read and changed here. Lookups filter by system type, parent id or link URL, and
 * sibling pages are ordered by OrderSn so a menu comes out in its configured sequence. Entities go
 * through PageRepository and are mapped to PageModel with the shared AutoMapper instance. Writes
 * stage on the repository and then commit its unit of work; on failure they log the class name,
 * method name and input and return a fallback value. Pages are looked up by their string PageId,
 * while Delete and DeleteRange pass int ids to the repository.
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
using CarParking.DAL.Enums;
using CarParking.DAL;

namespace CarParking.Service.Manager
{
    /// <summary>
    /// 页面表业务逻辑
    /// </summary>
    public class PageManager
    {
        /// <summary>
        /// 操作页面仓储的对象
        /// </summary>
        private PageRepository modelRepository = new PageRepository();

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
        private string _className = "PageManager";

        /// <summary>
        /// 获取所有页面表数据
        /// </summary>
        /// <param name="type">0=管理后台菜单</param>
        /// <returns></returns>
        public List<PageModel> GetAll(SystemTypeEnum type = SystemTypeEnum.AvaloinaManager)
        {
            // With no argument only AvaloinaManager pages are returned, in ascending OrderSn.
            var list = modelRepository.LoadEntities().Where(o => o.SystemType == type).OrderBy(o => o.OrderSn);
            return _mapper.Map<List<PageModel>>(list);
        }

        /// <summary>
        /// 获得分类节点
        /// </summary>
        /// <param name="type"></param>
        /// <param name="pageId"></param>
        /// <returns></returns>
        public List<PageModel> GetByPageId(SystemTypeEnum type, string pageId)
        {
            // Returns only the direct children of one node within one system type. Deeper levels
            // need another call with each child's PageId.
            var list = modelRepository.LoadEntities().Where(o => o.ParentId == pageId && o.SystemType == type).OrderBy(o => o.OrderSn);
            return _mapper.Map<List<PageModel>>(list);
        }
        /// <summary>
        /// 获得分类节点
        /// </summary>
        /// <param name="pageId"></param>
        /// <returns></returns>
        public List<PageModel> GetByPageId(string pageId)
        {
            // Same as the overload above, but across every system type.
            var list = modelRepository.LoadEntities().Where(o => o.ParentId == pageId).OrderBy(o => o.OrderSn);
            return _mapper.Map<List<PageModel>>(list);
        }
        /// <summary>
        /// Matches on the string PageId and returns null when no page matches.
        /// </summary>
        public Page GetById(string id)
        {
            return modelRepository.LoadEntities().FirstOrDefault(item => item.PageId == id);
        }

        /// <summary>
        /// 添加页面表数据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public Page Add(Page entity)
        {
            // On failure, in the repository's Add or in Commit, null is returned.
            var newObj = new Page();
            try
            {
                newObj = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                newObj = null;

                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }
            return newObj;
        }


        /// <summary>
        /// 更新页面表数据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(Page entity)
        {
            // Stays true unless Update or Commit throws.
            var success = true;

            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                success = false;

                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }
            return success;
        }


        /// <summary>
        /// 删除页面表数据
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
        /// 批量删除页面表数据
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<int> DeleteRange(List<int> ids)
        {
            var count = 0;

            try
            {
                // A failure in the delete or the commit returns -1; otherwise the caller gets the
                // repository's count.
                count = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                count = -1;

                _log.LogError(Functions.GetExceptionMessage(ex), _className, "DeleteRange", ids);
            }
            return count;
        }

        /// <summary>
        /// 根据页面url获取菜单
        /// </summary>
        /// <param name="pageurl"></param>
        /// <returns></returns>
        public PageModel GetByPageUrl(string pageurl)
        {
            // Only enabled pages of Page type qualify, and only the stored Url is lowercased. So
            // pageurl must already be in lower case: "/admin/index" matches a stored
            // "/Admin/Index", but "/Admin/Index" matches nothing. The first qualifying page wins.
            var entity = modelRepository.LoadEntities()
                .FirstOrDefault(item => item.IsEnable && item.PageType == PageTypeEnum.Page && item.Url.ToLower() == pageurl);
            return _mapper.Map<PageModel>(entity);
        }
    }
}
