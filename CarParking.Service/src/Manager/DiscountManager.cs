/*
 * Serves car-park discount coupons from the discount repository. Read methods build LINQ queries
 * over LoadEntities and map the results to DiscountModel with the shared AutoMapper instance. The
 * per-user totals only count coupons whose EndDate has already passed, measured against the
 * current time as a Unix timestamp. GetAllPaged combines optional filters with PredicateBuilder,
 * turns a column name into a sort key and asks the repository for one page and a total row count.
 * Each write calls the repository, then UnitOfWork.Commit. Failures are logged under _className
 * and reported through the return value, never rethrown.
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
using System.Threading.Tasks;

namespace CarParking.Service.Manager
{
    /// <summary>
    /// 折扣信息
    /// </summary>
    public class DiscountManager
    {
        /// <summary>
        /// Each manager instance creates its own repository and logger, so writes commit through
        /// this repository's UnitOfWork.
        /// </summary>
        private DiscountRepository modelRepository = new DiscountRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        private string _className;

        public DiscountManager()
        {
            // Passed to every LogError call so log entries name this manager.
            _className = "DiscountManager";
        }

        /// <summary>
        /// 获取所有优惠券
        /// </summary>
        /// <returns></returns>
        public List<DiscountModel> GetAll()
        {
            // All coupons of every user, sorted by DiscountName ascending.
            var orders = modelRepository.LoadEntities().OrderBy(o => o.DiscountName);
            return _mapper.Map<List<DiscountModel>>(orders);
        }
        /// <summary>
        /// 获取指定用户优惠券
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public List<DiscountModel> GetAll(string userName)
        {
            // Matches the user name exactly, with no date or status filter and no ordering.
            var items = modelRepository.LoadEntities().Where(o => o.UserName == userName);
            return _mapper.Map<List<DiscountModel>>(items);
        }
        /// <summary>
        /// 获取用户有效优惠券列表
        /// </summary>
        /// <returns></returns>
        public List<DiscountModel> GetValidByUser(string userName)
        {
            // A null, empty or blank user name returns an empty list and never reaches the
            // repository.
            if(string.IsNullOrWhiteSpace(userName)) return new List<DiscountModel>();
            // StartDate and EndDate are compared as Unix timestamps, so the current time is
            // converted the same way once and used in the query.
            var now = DateTime.Now.ToUnixTimeStamp();
            // A coupon is valid when now falls inside StartDate..EndDate with both ends inclusive,
            // fewer than TotalNum have been sent and the status is Normal. For example, TotalNum 10
            // with SendNum 10 is excluded, while SendNum 9 is included.
            var orders = modelRepository.LoadEntities().Where(o => o.UserName==userName && o.StartDate<=now && o.EndDate >= now && o.SendNum < o.TotalNum && o.RecordStatus == RecordStatusEnum.Normal).OrderBy(o => o.DiscountName);
            return _mapper.Map<List<DiscountModel>>(orders);
        }
        /// <summary>
        /// 输出为模型
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public DiscountModel ToModel(Discount item)
        {
            return _mapper.Map<DiscountModel>(item);
        }
        /// <summary>
        /// 主键查询
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Discount GetById(int id)
        {
            return modelRepository.LoadEntities()
               .FirstOrDefault(item => item.Id == id);
        }
        /// <summary>
        /// 获取优惠券统计
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public int GetCount(string userName)
        {
            // Sums TotalNum over this user's coupons whose EndDate is already earlier than now.
            // Coupons still running add nothing, and a user with none gives 0.
            return modelRepository.LoadEntities().Where(o => o.UserName == userName && o.EndDate < DateTime.Now.ToUnixTimeStamp()).Sum(o => o.TotalNum);
        }
        /// <summary>
        /// 发送量统计
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public int GetSendCount(string userName)
        {
            // Same expired-only filter as GetCount, but sums SendNum.
            return modelRepository.LoadEntities().Where(o => o.UserName == userName && o.EndDate < DateTime.Now.ToUnixTimeStamp()).Sum(o => o.SendNum);
        }
        /// <summary>
        /// 优惠总额统计
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public decimal GetUsedCount(string userName)
        {
            // Same expired-only filter, but sums UsedNum and returns it as decimal.
            return modelRepository.LoadEntities().Where(o => o.UserName == userName && o.EndDate < DateTime.Now.ToUnixTimeStamp()).Sum(o => o.UsedNum);
        }
        /// <summary>
        /// 查询对象
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PagedResult<DiscountModel> GetAllPaged(DiscountRequest request)
        {
            // Returned unchanged when anything in the try block throws, so callers get an empty
            // page rather than an exception.
            PagedResult<DiscountModel> result = new PagedResult<DiscountModel>();
            try
            {
                //参数数据
                var expressions = PredicateBuilder.True<Discount>();
                if (!string.IsNullOrEmpty(request.DiscountName))
                {
                    // Name and user filters match substrings, not whole values, and are skipped
                    // when the request field is null or empty.
                    expressions = expressions.And(p => p.DiscountName.Contains(request.DiscountName));
                }
                if (!string.IsNullOrEmpty(request.UserName))
                {
                    expressions = expressions.And(p => p.UserName.Contains(request.UserName));
                }
                // One timestamp is shared by both status branches, so the expiry test uses a
                // single instant.
                var dtNom = DateTime.Now.ToUnixTimeStamp();
                // Status 0 keeps coupons that have not expired (EndDate >= now) and 1 keeps
                // expired ones. Any other value applies no date filter.
                if (request.Status == 0)
                {
                    expressions = expressions.And(p => p.EndDate >= dtNom);
                }
                else if (request.Status == 1)
                {
                    expressions = expressions.And(p => p.EndDate < dtNom);
                }
                //排序
                System.Linq.Expressions.Expression<Func<Discount, object>> orderby = null;
                // Maps the grid's column names to entity fields. DiscountDesc sorts by
                // DiscountVal, and each ...Name column sorts by its underlying field. An unknown
                // or null SortName falls to the default DiscountName.
                switch (request.SortName)
                {
                    case "UserName":
                        orderby = u => u.UserName;
                        break;
                    case "DiscountName":
                        orderby = u => u.DiscountName;
                        break;
                    case "DiscountDesc":
                        orderby = u => u.DiscountVal;
                        break;
                    case "ValidDaysName":
                        orderby = u => u.ValidDays;
                        break;
                    case "ValidTypeName":
                        orderby = u => u.ValidType;
                        break;
                    case "ValidStartName":
                        orderby = u => u.StartDate;
                        break;
                    case "CreateDateName":
                        orderby = u => u.CreateDate;
                        break;
                    default:
                        orderby = u => u.DiscountName;
                        break;
                }
                //执行查询
                int totalrow = 0;
                // Passes the page number and size, the combined predicate and the sort key, with
                // the negation of IsDesc as the last argument. totalrow receives the total count
                // the repository reports.
                var entities = modelRepository.LoadEntities(request.Page, request.PageSize, out totalrow, expressions, orderby, !request.IsDesc);
                return new PagedResult<DiscountModel>(_mapper.Map<List<DiscountModel>>(entities), totalrow);
            }
            catch (Exception ex)
            {
                // The request object is logged with the error message so the failing filter can be
                // seen.
                _log.LogError(ex.GetExceptionMessage(), _className, "GetAllPaged", request);
            }
            return result;
        }
        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="entity">新增对象</param>
        /// <returns>新增后的对象</returns>
        public Discount Add(Discount entity)
        {
            // If Add or Commit throws, this new, unsaved Discount is returned instead of the
            // stored entity.
            var t = new Discount();
            try
            {
                t = modelRepository.Add(entity);
                // Commit follows the repository call, and an exception from either is caught
                // below.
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
        public bool Update(Discount entity)
        {
            // Stays true unless Update or Commit throws.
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
            // Returns true whenever no exception occurs, whether or not a row with this id
            // existed.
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
        public async Task<int> DeleteRange(List<int> ids)
        {
            int result = 0;
            try
            {
                // The count comes from the repository, and Commit runs only after that awaited
                // call returns. Any exception turns the result into -1.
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
