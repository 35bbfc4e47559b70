/*
 * Serves abnormal parking records from ParkingAbnormalRepository. It offers whole-table lists and
 * counts, counts by update time or abnormal type, lookups by id or plate number, and a filtered,
 * sorted, paged query that also serves exports. Entities become ParkingAbnormalModel through the
 * shared AutoMapper instance. Each write calls the repository and then commits its UnitOfWork.
 * Failures are logged under the class name and returned as a blank entity, false or -1 instead of
 * an exception. Date criteria are converted with ToUnixTimeStamp before they are compared with
 * InTime and UpdateDate.
 */
using AutoMapper;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.DAL.Request;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;


namespace CarParking.Service.Manager
{
    public class ParkingAbnormalManager
    {
        private ParkingAbnormalRepository modelRepository = new ParkingAbnormalRepository();

        private AutoMapper.IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        private string _className = "ParkingAbnormalManager";

        /// <summary>
        /// 获取列表
        /// </summary>
        /// <returns></returns>
        public List<ParkingAbnormalModel> GetAll()
        {
            List<ParkingAbnormalModel> list = new List<ParkingAbnormalModel>();

            var entitys = modelRepository.LoadEntities();
            // Maps every record in one call; an empty table gives an empty list.
            list = _mapper.Map<List<ParkingAbnormalModel>>(entitys);
            return list;
        }


        /// <summary>
        /// 统计总数
        /// </summary>
        /// <returns></returns>
        public int GetCount()
        {
            var entitys = modelRepository.LoadEntities();
            // Counts every record, with no filter applied.
            int count = entitys.Count();

            return count;
        }

        /// <summary>
        /// 按日期统计：返回更新时间晚于指定日期的数量
        /// </summary>
        /// <param name="dt">统计日期</param>
        public int GetCount(DateTime dt)
        {
            // The comparison is strictly later than dt, so a record whose UpdateDate equals dt's
            // timestamp is not counted.
            var count = modelRepository.LoadEntities()
                        .Where(o => o.UpdateDate > dt.ToUnixTimeStamp())
                        .Count();
            return count;
        }

        /// <summary>
        /// 按异常类型统计
        /// </summary>
        /// <param name="type">异常类型</param>
        public int GetCount(AbnormalTypeEnum type)
        {
            // Counts only records whose AbnormalType equals the given enum value.
            var count = modelRepository.LoadEntities()
                        .Where(o => o.AbnormalType == type)
                        .Count();
            return count;
        }

        /// <summary>
        /// 实体转换Model
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkingAbnormalModel ToModel(ParkingAbnormal entity)
        {
            return _mapper.Map<ParkingAbnormalModel>(entity);
        }

        /// <summary>
        /// 根据Id获取实体
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ParkingAbnormal GetById(int id)
        {
            // Returns null when no record has this id.
            ParkingAbnormal entitys = modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
            return entitys;
        }

        /// <summary>
        /// 获取分页数据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PagedResult<ParkingAbnormalModel> GetAllPaged(ParkingAbnormalRequest request)
        {
            PagedResult<ParkingAbnormalModel> pagedResult = new PagedResult<ParkingAbnormalModel>();
            try
            {
                //筛选条件
                Expression<Func<ParkingAbnormal, bool>> predicate = PredicateBuilder.True<ParkingAbnormal>();

                // Each supplied criterion is ANDed onto an always-true start, so with no criteria
                // every record matches. A null or empty CarNo adds no filter; any other value
                // matches plates that contain that text anywhere.
                if (!string.IsNullOrEmpty(request.CarNo))
                {
                    predicate = predicate.And(p => p.CarNo.Contains(request.CarNo));
                }
                // A default StartDateTime equals DateTime.MinValue, so an unset start adds no
                // lower bound. Any later date keeps records whose InTime is at or after its
                // timestamp.
                if (request.StartDateTime.Date > DateTime.MinValue.Date)
                {
                    predicate = predicate.And(p => p.InTime >= request.StartDateTime.ToUnixTimeStamp());
                }
                // The upper bound is skipped only when EndDateTime falls on the date of
                // DateTime.MaxValue; any other value keeps records whose InTime is at or before
                // its timestamp.
                if (request.EndDateTime.Date < DateTime.MaxValue.Date)
                {
                    predicate = predicate.And(p => p.InTime <= request.EndDateTime.ToUnixTimeStamp());
                }

                // An export ignores Page, PageSize and sorting: it loads all matching rows, and
                // the reported total equals the number of rows returned.
                if (request.IsExport)//导出不分页
                {
                    List<ParkingAbnormal> listExport = modelRepository.LoadEntities(predicate).ToList();
                    return new PagedResult<ParkingAbnormalModel>(_mapper.Map<List<ParkingAbnormalModel>>(listExport), listExport.Count);
                }
                else
                {
                    //排序条件
                    Expression<Func<ParkingAbnormal, object>> sortExpression = null;
                    // Maps the requested column name to the property used for ordering. InTimeName
                    // sorts by InTime and InWayIdName by InWayId, and an unknown or null name
                    // falls back to UpdateDate.
                    switch (request.SortName)
                    {
                        case "CarNo":
                            sortExpression = u => u.CarNo;
                            break;
                        case "CardName":
                            sortExpression = u => u.CardName;
                            break;
                        case "InTime":
                        case "InTimeName":
                            sortExpression = u => u.InTime;
                            break;
                        case "UpdateDate":
                            sortExpression = u => u.UpdateDate;
                            break;
                        case "InWayIdName":
                            sortExpression = u => u.InWayId;
                            break;
                        case "Remark":
                            sortExpression = u => u.Remark;
                            break;
                        default:
                            sortExpression = u => u.UpdateDate;
                            break;
                    }
                    int rowCount = 0;
                    // The repository receives the page, page size, filter, sort key and the
                    // negation of IsDesc, so a request with IsDesc false passes true. It reports
                    // the match count through rowCount.
                    List<ParkingAbnormal> list = modelRepository.LoadEntities(request.Page, request.PageSize, out rowCount, predicate, sortExpression, !request.IsDesc);

                    // The total comes from rowCount as set by the repository, not from list.Count.
                    return new PagedResult<ParkingAbnormalModel>(_mapper.Map<List<ParkingAbnormalModel>>(list), rowCount);
                }


            }
            catch (Exception e)
            {
                // On any failure the request is logged and the caller gets the empty PagedResult
                // built before the try.
                _log.LogError(e.GetExceptionMessage(), _className, "GetAllPaged", request);
            }
            return pagedResult;
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkingAbnormal Add(ParkingAbnormal entity)
        {
            // If the insert or the commit throws, this freshly constructed ParkingAbnormal is
            // returned instead of the input.
            var entityRes = new ParkingAbnormal();
            try
            {
                // Keeps the object returned by the repository's Add; it is committed on the next
                // line.
                entityRes = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                _log.LogError(e.GetExceptionMessage(), _className, "Add", entity);
            }
            return entityRes;
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(ParkingAbnormal entity)
        {
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                // A failing commit also lands in the catch, so false covers both the update and
                // the save.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                result = false;
                _log.LogError(e.GetExceptionMessage(), _className, "Update", entity);
            }
            return result;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Delete(int id)
        {
            bool result = true;
            try
            {
                modelRepository.DeleteById(id);
                // An exception from either the delete or the commit gives false.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                result = false;
                _log.LogError(e.GetExceptionMessage(), _className, "Delete", id);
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
            // Starts at 1, but success overwrites it with the repository's result and failure with
            // -1, so 1 is never returned.
            int iResult = 1;
            try
            {
                iResult = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                iResult = -1;
                _log.LogError(e.GetExceptionMessage(), _className, "DeleteRange", ids);
            }
            return iResult;
        }

        /// <summary>
        /// 根据车牌号查询异常记录
        /// </summary>
        /// <param name="carNo">车牌号</param>
        /// <returns></returns>
        public List<ParkingAbnormal> GetByCarNo(string carNo)
        {
            // Uses an exact plate match, unlike the Contains filter in GetAllPaged, and returns an
            // empty list when nothing matches.
            var list = modelRepository.LoadEntities()
                .Where(e => e.CarNo == carNo)
                .ToList();
            return list;
        }
    }
}
