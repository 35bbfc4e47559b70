/*
 * Manages the vehicle allow-list. Each WhiteCar row holds a CheckWord and a CheckType that says
 * whether a plate must contain, start with or end with that word. Writes go through the repository
 * and a UnitOfWork Commit, and failures are logged and turned into null, false or -1. GetAllPaged
 * builds a filter expression and then either sorts and pages the matches or returns all of them
 * for export. CarCanThrough tests a plate against every row to decide whether it may pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using CarParking.DAL;
using CarParking.Comm.Logs;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Repository;
using System.Linq.Expressions;
using CarParking.DAL.Request;
using CarParking.DAL.Model;
using CarParking.Comm.Helper;

namespace CarParking.Service.Manager
{
    public class WhiteCarManager
    {
        private WhiteCarRepository modelRepository = new WhiteCarRepository();  //初始化仓储
        private IMapper _mapper = AutoMap.Mapper;  //初始化Map映射
        private ILogServices _log = new LogServices();  //初始化日志
        private string _className = "WhiteCarManager";  //获取类名

        /// <summary>
        /// 查询所有
        /// </summary>
        /// <returns></returns>
        public List<WhiteCarModel> GetAll()
        {
            List<WhiteCar> entities = modelRepository.LoadEntities();
            return _mapper.Map<List<WhiteCarModel>>(entities);
        }

        /// <summary>
        /// 根据实体类返回模型
        /// </summary>
        /// <param name="entity">实体</param>
        /// <returns>车辆白名单模型</returns>
        public WhiteCarModel ToModel(WhiteCar entity)
        {
            return _mapper.Map<WhiteCarModel>(entity);
        }

        /// <summary>
        /// 根据ID查询
        /// </summary>
        /// <param name="id">白名单ID</param>
        /// <returns>车辆白名单实体</returns>
        public WhiteCar GetById(int id)
        {
            // Returns null when no loaded row has that Id.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns>分页列表</returns>
        public PagedResult<WhiteCarModel> GetAllPaged(WhiteCarRequest request)
        {
            // Returned only when the try block throws, for example on a null request, so callers
            // get an empty result instead of an exception.
            PagedResult<WhiteCarModel> result = new PagedResult<WhiteCarModel>();
            try
            {
                Expression<Func<WhiteCar, bool>> predicate = PredicateBuilder.True<WhiteCar>();
                // With an empty CarNo no condition is added to the starting predicate.
                if (!string.IsNullOrEmpty(request.CarNo))
                {
                    // The search matches rows whose stored CheckWord contains the typed text; for
                    // example, "B12" finds "AB123". This runs the opposite way from the plate test
                    // in CarCanThrough.
                    predicate = predicate.And(p => p.CheckWord.Contains(request.CarNo));
                }

                //如果是导出则取全部的数据
                if (request.IsExport)
                {
                    // Export ignores Page, PageSize and sorting and returns every matching row,
                    // with the row count as the total.
                    List<WhiteCar> allEntities = modelRepository.LoadEntities(predicate).ToList();
                    List<WhiteCarModel> allModels = _mapper.Map<List<WhiteCarModel>>(allEntities);
                    return new PagedResult<WhiteCarModel>(allModels, allEntities.Count);
                }


                Expression<Func<WhiteCar, object>> sortFun = null;
                // Any other SortName, including null, falls back to CheckType; IsDesc is passed
                // along with whichever key is chosen.
                switch (request.SortName)  //根据字段排序
                {
                    case "CheckType":
                        sortFun = u => u.CheckType;
                        break;
                    case "CheckWord":
                        sortFun = u => u.CheckWord;
                        break;
                    case "UpdateDate":
                        sortFun = u => u.UpdateDate;
                        break;
                    default:
                        sortFun = u => u.CheckType;
                        break;
                }

                int total = 0;
                // total is filled by the repository through out and returned alongside the page of
                // mapped models.
                List<WhiteCar> entities = modelRepository.LoadEntities(request.Page, request.PageSize, out total, predicate, sortFun, !request.IsDesc);
                return new PagedResult<WhiteCarModel>(_mapper.Map<List<WhiteCarModel>>(entities), total);
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            return result;
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="entity">实体</param>
        /// <returns>车辆白名单实体</returns>
        public WhiteCar Add(WhiteCar entity)
        {
            WhiteCar newEntity = new WhiteCar();
            try
            {
                newEntity = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // Unlike the blank entity created above, a failure here returns null, so callers
                // can detect it with a null check.
                newEntity = null;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }

            return newEntity;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="entity">实体</param>
        /// <returns>布尔值</returns>
        public bool Update(WhiteCar entity)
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

        /// <summary>
        /// 根据ID删除
        /// </summary>
        /// <param name="id">白名单ID</param>
        /// <returns>布尔值</returns>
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
        /// 批量删除车辆白名单
        /// </summary>
        /// <param name="ids">允许删除的ID</param>
        /// <returns>删除数量</returns>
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
                // -1 marks a failure, which keeps it apart from a valid 0 when nothing was
                // removed.
                result = -1;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "DeleteRange", ids);
            }
            return result;
        }


        /// <summary>
        /// 判断车辆是否能通行
        /// </summary>
        /// <param name="CarNo">车牌号</param>
        /// <returns>1通行，0拒绝</returns>
        public int CarCanThrough(string CarNo)
        {
            // Loads every allow-list row into memory and returns 1 if any single rule matches.
            // Contain means the plate contains CheckWord, while MatchFrist and MatchLast test the
            // plate's start or end. For plate "AB123", the rules (MatchFrist, "AB") and (MatchLast,
            // "23") each give 1, but (Contain, "XY") alone gives 0. A null CarNo throws once a
            // row of one of these types is tested, and this method does not catch it.
            return modelRepository.LoadEntities()
                .Where(o => (o.CheckType == CheckTypeEnum.Contain && CarNo.Contains(o.CheckWord)) ||
                            (o.CheckType == CheckTypeEnum.MatchFrist && CarNo.StartsWith(o.CheckWord)) ||
                            (o.CheckType == CheckTypeEnum.MatchLast && CarNo.EndsWith(o.CheckWord))
                ).Count() > 0 ? 1 : 0;
        }

    }
}
