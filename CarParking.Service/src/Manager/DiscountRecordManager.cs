/*
 * Manages discount records issued to vehicles, reading and writing them through the discount
 * record repository and mapping them to DiscountRecordModel with AutoMapper. GetByCarNoWait hands
 * callers a vehicle's unused and partly used records in a fixed order. GetRecordNumber counts
 * records in a date range, with dates stored as Unix timestamps. GetAllPaged builds a predicate
 * from optional request filters, then either returns every match for export or one sorted page.
 * Add, Update, Delete and DeleteRange commit through the repository's UnitOfWork, log failures
 * under _className and report them only through their return values.
 */
using AutoMapper;
using CarParking.DAL;
using CarParking.DAL.Base;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.DAL.Request;
using CarParking.Comm.Helper;
using CarParking.Comm.Extension;
using CarParking.Comm.Logs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace CarParking.Service.Manager
{
    /// <summary>
    /// 优惠记录
    /// </summary>
    public class DiscountRecordManager
    {
        /// <summary>
        /// Each manager owns its repository, so commits here cover only this repository's pending
        /// changes.
        /// </summary>
        private DiscountRecordRepository modelRepository = new DiscountRecordRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        private string _className;

        public DiscountRecordManager()
        {
            // Used as the class name in every LogError call.
            _className = "DiscountRecordManager";
        }
        /// <summary>
        /// 获取正常使用的优惠券
        /// </summary>
        /// <param name="carNo"></param>
        /// <returns></returns>
        public List<DiscountRecord> GetByCarNoWait(string carNo)
        {
            // Exact car number match, status Wait or Calculate. Results come back with the highest
            // DiscountType value first, then by lower Id, and are materialised with ToList.
            return modelRepository.LoadEntities().Where(e=>e.CarNo==carNo && (e.UsedStatus == UsedStatusEnum.Wait || e.UsedStatus == UsedStatusEnum.Calculate)).OrderByDescending(o=>o.DiscountType).ThenBy(o=>o.Id).ToList();
        }
        /// <summary>
        /// 输出为模型
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public DiscountRecordModel ToModel(DiscountRecord entity)
        {
            // Maps one entity to its model through the shared AutoMapper configuration.
            return _mapper.Map<DiscountRecordModel>(entity);
        }
        /// <summary>
        /// 查询指定时间段
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public int GetRecordNumber(string userName, DateTime start, DateTime end)
        {
            // Matches on UpdateUser, not the creator. Both DateTime bounds become Unix timestamps
            // and are inclusive. For example, start 00:00:00 and end 23:59:59 of one day count
            // every record created that day.
            return modelRepository.LoadEntities().Where(e => e.UpdateUser == userName && e.CreateDate >= start.ToUnixTimeStamp() && e.CreateDate <= end.ToUnixTimeStamp()).Count();
        }
        /// <summary>
        /// 获取所有优惠记录
        /// </summary>
        /// <returns></returns>
        public List<DiscountRecordModel> GetAll()
        {
            // All records, sorted by CarNo ascending.
            var orders = modelRepository.LoadEntities().OrderBy(o => o.CarNo);
            return _mapper.Map<List<DiscountRecordModel>>(orders);
        }
        /// <summary>
        /// 主键查询
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DiscountRecord GetById(long id)
        {
            return modelRepository.LoadEntities()
               .FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// 查询对象
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PagedResult<DiscountRecordModel> GetAllPaged(DiscountRecordRequest request)
        {
            // Left empty and returned only if an exception is caught below.
            PagedResult<DiscountRecordModel> result = new PagedResult<DiscountRecordModel>();
            try
            {
                //参数数据
                var expressions = PredicateBuilder.True<DiscountRecord>();
                if (!string.IsNullOrEmpty(request.CarNo))
                {
                    // Car number and discount name filters are substring matches and are skipped
                    // when null or empty.
                    expressions = expressions.And(p => p.CarNo.Contains(request.CarNo));
                }
                if (request.DiscountType != DiscountTypeEnum.ALL)
                {
                    // The enum values are compared as ints. DiscountTypeEnum.ALL disables this
                    // filter.
                    expressions = expressions.And(p => (int)p.DiscountType == (int)request.DiscountType);
                }
                // DateTime.MinValue is treated as no lower bound on CreateDate.
                if (request.StartTime != DateTime.MinValue)
                {
                    expressions = expressions.And(p => p.CreateDate >= request.StartTime.ToUnixTimeStamp());
                }
                // DateTime.MaxValue is treated as no upper bound on CreateDate.
                if (request.EndTime != DateTime.MaxValue)
                {
                    expressions = expressions.And(p => p.CreateDate <= request.EndTime.ToUnixTimeStamp());
                }
                if (request.SendType != SendTypeEnum.Unkown)
                {
                    // SendTypeEnum.Unkown disables this filter, and otherwise the values are compared
                    // as ints.
                    expressions = expressions.And(p => (int)p.SendType == (int)request.SendType);
                }
                if (!string.IsNullOrEmpty(request.DiscountName))
                {
                    expressions = expressions.And(p => p.DiscountName.Contains(request.DiscountName));
                }
                //导出
                if (request.IsExport)
                {
                    // Export ignores Page, PageSize, SortName and IsDesc. It loads every matching
                    // row and reports the list length as the total.
                    var entities1 = modelRepository.LoadEntities(expressions).ToList();
                    return new PagedResult<DiscountRecordModel>(_mapper.Map<List<DiscountRecordModel>>(entities1), entities1.Count);
                }
                //排序
                System.Linq.Expressions.Expression<Func<DiscountRecord, object>> orderby = null;
                // Maps grid column names to entity fields. DiscountDesc and ConvertMoney sort by
                // their values cast to double. An unknown or null SortName sorts by CreateDate.
                switch (request.SortName)
                {
                    case "CarNo":
                        orderby = u => u.CarNo;
                        break;
                    case "DiscountName":
                        orderby = u => u.DiscountName;
                        break;
                    case "DiscountDesc":
                        orderby = u => (double)u.DiscountVal;
                        break;
                    case "StartDateName":
                        orderby = u => u.StartDate;
                        break;
                    case "EndDateName":
                        orderby = u => u.EndDate;
                        break;
                    case "ValidTypeName":
                        orderby = u => u.ValidType;
                        break;
                    case "Remark":
                        orderby = u => u.Remark;
                        break;
                    case "UpdateUser":
                        orderby = u => u.UpdateUser;
                        break;
                    case "CreateDateName":
                        orderby = u => u.CreateDate;
                        break;
                    case "ConvertMoney":
                        orderby = u => (double)u.ConvertMoney;
                        break;
                    case "RecordStatusName":
                        orderby = u => u.RecordStatus;
                        break;
                    default:
                        orderby = u => u.CreateDate;
                        break;
                }
                //执行查询
                int totalrow = 0;
                // Same paging call as the coupon manager: the page, the page size, the predicate,
                // the sort key and the negation of IsDesc, with totalrow filled from the
                // repository.
                var entities = modelRepository.LoadEntities(request.Page, request.PageSize, out totalrow, expressions, orderby, !request.IsDesc);
                return new PagedResult<DiscountRecordModel>(_mapper.Map<List<DiscountRecordModel>>(entities), totalrow);
            }
            catch (Exception ex)
            {
                // Logs the whole request with the error, and the empty result above is returned.
                _log.LogError(ex.GetExceptionMessage(), _className, "GetAllPaged", request);
            }
            return result;
        }
        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="entity">新增对象</param>
        /// <returns>新增后的对象</returns>
        public DiscountRecord Add(DiscountRecord entity)
        {
            // Returned in place of the stored entity if Add or Commit throws, so it carries no
            // stored values.
            var t = new DiscountRecord();
            try
            {
                t = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                _log.LogError(ex.GetExceptionMessage(), _className, "Add", entity);
            }
            return t;
        }
        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="entity">修改对象</param>
        /// <returns>bool</returns>
        public bool Update(DiscountRecord entity)
        {
            // False only when Update or Commit throws, and the entity is logged with the error.
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, "Update", entity);
            }
            return result;
        }
        /// <summary>
        /// 根据ID删除
        /// </summary>
        /// <param name="id">主键id</param>
        /// <returns>bool</returns>
        public bool Delete(int id)
        {
            // True unless DeleteById or Commit throws.
            bool result = true;
            try
            {
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, "Delete", id);
            }
            return result;
        }
        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="ids">主键序值列表</param>
        /// <returns>删除数量，失败为-1</returns>
        public async Task<int> DeleteRange(List<long> ids)
        {
            int result = 0;
            try
            {
                // The deleted count is taken from the awaited repository call before Commit. Any
                // exception from either call gives -1.
                result = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = -1;
                _log.LogError(ex.GetExceptionMessage(), _className, "DeleteRange", ids);
            }
            return result;
        }
    }
}
