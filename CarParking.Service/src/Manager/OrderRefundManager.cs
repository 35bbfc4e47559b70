/*
 * Refund records are read, filtered, sorted, paged, totalled and changed here. Each call goes
 * straight to one OrderRefundRepository, and entities are converted to OrderRefundModel through
 * the shared AutoMapper instance. Refund and creation dates are stored as Unix timestamps, so
 * every date filter converts the incoming DateTime with ToUnixTimeStamp before comparing. Every
 * write first stages the change on the repository and then commits its unit of work. Failures in
 * paging and in writes are logged with the class name, method name and input, then turned into a
 * fallback return value instead of being rethrown.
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
using CarParking.Comm.Extension;
using CarParking.DAL.Repository;
using CarParking.DAL;
using CarParking.DAL.Request;

namespace CarParking.Service.Manager
{
    /// <summary>
    /// 退款表业务逻辑
    /// </summary>
    public class OrderRefundManager
    {
        /// <summary>
        /// 操作仓储层的对象
        /// </summary>
        private OrderRefundRepository modelRepository = new OrderRefundRepository();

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
        private string _className = "OrderRefundManager";

        /// <summary>
        /// 获取所有退款表数据
        /// </summary>
        /// <returns></returns>
        public List<OrderRefundModel> GetAll()
        {
            // CreateDate holds a timestamp number, so descending order puts the newest refund
            // first.
            var list = modelRepository.LoadEntities().OrderByDescending(o => o.CreateDate);
            return _mapper.Map<List<OrderRefundModel>>(list);
        }
        /// <summary>
        /// Converts one entity with the same mapping the list methods use, with no data access.
        /// </summary>
        public OrderRefundModel ToModel(OrderRefund entity)
        {
            return _mapper.Map<OrderRefundModel>(entity);
        }

        /// <summary>
        /// Returns null when no refund has this Id.
        /// </summary>
        public OrderRefund GetById(int id)
        {
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }


        /// <summary>
        /// Totals RefundMoney over every refund, with no date or status filter.
        /// </summary>
        public decimal GetCount()
        {
            return modelRepository.LoadEntities().Sum(o => o.RefundMoney);
        }
        /// <summary>
        /// RefundDate is compared as a timestamp, so the time of day in dt matters. A dt at
        /// midnight counts that whole day onward, while a dt at noon leaves out refunds from
        /// earlier that day.
        /// </summary>
        public decimal GetCount(DateTime dt)
        {
            return modelRepository.LoadEntities().Where(o => o.RefundDate >= dt.ToUnixTimeStamp()).Sum(o => o.RefundMoney);
        }
        


        /// <summary>
        /// 分页获取退款表数据
        /// </summary>
        /// <returns></returns>
        public PagedResult<OrderRefundModel> GetAllPaged(OrderRefundRequest request)
        {
            var pager = new PagedResult<OrderRefundModel>();
            try
            {
                // Starts from an always-true predicate so each supplied criterion can be ANDed on;
                // with no criteria every refund matches. PayOrder and RefundOrderId are turned
                // into strings, so a fragment such as "123" matches any number containing those
                // digits.
                var where = PredicateBuilder.True<OrderRefund>();

                //按购买人查询
                if (!string.IsNullOrEmpty(request.Buyer))
                {
                    where = where.And(p => p.Buyer.Contains(request.Buyer));
                }
                //按订单号查询
                if (!string.IsNullOrEmpty(request.PayOrder))
                {
                    where = where.And(p => p.PayOrder.ToString().Contains(request.PayOrder));
                }
                //按退款编号查询
                if (!string.IsNullOrEmpty(request.RefundOrderId))
                {
                    where = where.And(p => p.RefundOrderId.ToString().Contains(request.RefundOrderId));
                }
                // An unset StartDateTime keeps the date of DateTime.MinValue, so the lower bound
                // is added only when the caller actually gave a start.
                if (request.StartDateTime.Date > DateTime.MinValue.Date)
                {
                    where = where.And(p => p.CreateDate >= request.StartDateTime.ToUnixTimeStamp());
                }
                // The upper bound is likewise skipped when EndDateTime falls on the date of
                // DateTime.MaxValue. Otherwise CreateDate is compared with the exact end instant,
                // including its time of day.
                if (request.EndDateTime.Date < DateTime.MaxValue.Date)
                {
                    where = where.And(p => p.CreateDate <= request.EndDateTime.ToUnixTimeStamp());
                }

                List<OrderRefund> list;
                // Export returns every matching row without paging or sorting, and the total is
                // simply the list length.
                if (request.IsExport)
                {
                    list = modelRepository.LoadEntities(where).ToList();
                    return new PagedResult<OrderRefundModel>(_mapper.Map<List<OrderRefundModel>>(list), list.Count);
                }
                else
                {
                    //按排序名称排序
                    System.Linq.Expressions.Expression<Func<OrderRefund, object>> orderbyfunc = null;
                    // Sort names ending in "Name" are display columns and are mapped back to the
                    // stored field, so RefundStatusName orders by the RefundStatus value, not its
                    // text. A null or unrecognised SortName falls to the default and sorts by
                    // CreateDate.
                    switch (request.SortName)
                    {
                        case "ProductTypeName":
                            orderbyfunc = u => u.ProductType;
                            break;
                        case "ProductId":
                            orderbyfunc = u => u.ProductId;
                            break;
                        case "Buyer":
                            orderbyfunc = u => u.Buyer;
                            break;
                        case "OrderMoney":
                            // Money columns are sorted on their value converted to double.
                            orderbyfunc = u => (double)u.OrderMoney;
                            break;
                        case "RefundTypeName":
                            orderbyfunc = u => u.RefundType;
                            break;
                        case "RefundMoney":
                            orderbyfunc = u => (double)u.RefundMoney;
                            break;
                        case "Reason":
                            orderbyfunc = u => u.Reason;
                            break;
                        case "RefundStatusName":
                            orderbyfunc = u => u.RefundStatus;
                            break;
                        case "RefundRemark":
                            orderbyfunc = u => u.RefundRemark;
                            break;
                        default:
                            orderbyfunc = u => u.CreateDate;
                            break;
                    }

                    int recordCount = 0;

                    // The final argument receives the negation of IsDesc. recordCount, filled by
                    // the repository, becomes the total of the returned page.
                    var data = modelRepository.LoadEntities(request.Page, request.PageSize, out recordCount, where, orderbyfunc, !request.IsDesc);
                    return new PagedResult<OrderRefundModel>(_mapper.Map<List<OrderRefundModel>>(data), recordCount);
                }

            }
            catch (Exception ex)
            {
                // Any exception from filtering, querying or mapping ends here. Control then falls
                // through to return the empty PagedResult built at the start, so callers get an
                // empty page rather than an error.
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            return pager;
        }


        /// <summary>
        /// 添加退款表数据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public OrderRefund Add(OrderRefund entity)
        {
            // Set to null when the repository's Add or the commit throws, so the caller can tell
            // that the refund was not saved.
            var newObj = new OrderRefund();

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
        /// 更新退款表数据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(OrderRefund entity)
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
        /// 删除退款表数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Delete(int id)
        {
            var success = true;
            try
            {
                // An exception from either DeleteById or Commit makes the method return false.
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
        /// 批量删除退款表数据
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<int> DeleteRange(List<int> ids)
        {
            int count = 0;
            try
            {
                // The count is whatever DeleteRangeByIds reports, and Commit runs after the await.
                // A failure in either step replaces the count with -1, so only -1 marks an error
                // and 0 is an ordinary result.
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


    }
}
