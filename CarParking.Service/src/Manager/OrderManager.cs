/*
 * Keeps payment orders. It lists them newest first, fetches one by id, totals PayMoney overall or
 * from a paid date onward, serves pages filtered on many fields or an unpaged export, and adds,
 * updates and deletes orders. All work goes through the single repository this manager creates,
 * and each write is followed by a commit on that repository's unit of work. Entities become view
 * models through the shared AutoMapper instance. Errors in paging and writes are caught and
 * logged, then returned as an empty page, a false flag or -1.
 */
using AutoMapper;
using CarParking.Comm.Extension;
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
using System.Security.Principal;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace CarParking.Service.Manager
{
    /// <summary>
    ///订单
    /// </summary>
    public class OrderManager
    {
        /// <summary>
        /// Created per manager instance, so every read, total and write made through one manager
        /// shares this repository and its unit of work.
        /// </summary>
        OrderRepository modelRepository = new OrderRepository();

        IMapper _mapper = CarParking.DAL.AutoMap.Mapper;

        ILogServices _log = new LogServices();

        /// <summary>
        /// Passed to the logger as the source name of every error recorded here.
        /// </summary>
        string _className = "OrderManager";
        /// <summary>  
        /// 获取所有记录
        /// </summary>  
        /// <returns>返回所有记录</returns>  
        public List<OrderModel> GetAll()
        {
            //获取所有的记录信息
            var list = modelRepository.LoadEntities().OrderByDescending(o => o.CreateDate);

            //映射
            return this._mapper.Map<List<OrderModel>>(list);
        }
        /// <summary>
        ///  单条映射
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public OrderModel ToModel(Order entity)
        {
            // Used by callers that hold an entity from GetById, which does not map its result.
            return _mapper.Map<OrderModel>(entity);
        }
        /// <summary>  
        /// 通过主键获取指定的entity对象
        /// </summary>  
        /// <param id="id">主键Id</param>  
        /// <returns>entity对象</returns>  
        public Order GetById(int id)
        {
            //获取所有的记录信息
            var list = modelRepository.LoadEntities();

            //过滤
            var entity = list.FirstOrDefault(item => item.Id == id);

            //返回
            return entity;
        }
        /// <summary>
        ///获取总金额
        /// </summary>
        /// <returns></returns>
        public decimal GetCount()
        {
            // Total revenue is the plain sum of PayMoney over every order, with no filter on pay
            // status.
            var list = modelRepository.LoadEntities();
            var result = list.Sum(o => o.PayMoney);
            return result;
        }

        /// <summary>
        /// 获取指定时间以后的总金额
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal GetCount(DateTime dt)
        {
            var list = modelRepository.LoadEntities();
            // Only orders whose PaidDate, a Unix timestamp, is at or after dt's timestamp are
            // summed; for example, dt at midnight includes orders paid at that exact second.
            var result = list.Where(o => o.PaidDate >= dt.ToUnixTimeStamp()).Sum(o => o.PayMoney);
            return result;
        }
        /// <summary>
        /// 根据条件分页获取数据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PagedResult<OrderModel> GetAllPaged(OrderRequest request)
        {
            // Returned only when an exception is caught, giving the caller an empty page instead
            // of an error.
            PagedResult<OrderModel> result = new PagedResult<OrderModel>();

            try
            {
                // Always-true starting predicate; each filter that is set is ANDed onto it, and
                // with none set every order matches.
                var expression = PredicateBuilder.True<Order>();

                //添加查询条件
                if (!string.IsNullOrEmpty(request.PayName))
                {
                    // Pay name must match exactly, unlike merchant, buyer, order number and
                    // transaction id, which match on substrings.
                    expression = expression.And(p => p.PayName == request.PayName);
                }


                // A negative ProductType turns this filter off; 0 or above keeps only orders whose
                // ProductType, cast to int, equals it.
                if (request.ProductType >= 0)
                {
                    expression = expression.And(p => (int)p.ProductType == request.ProductType);
                }

                // StartDateTime and EndDateTime bound the creation time, while the nullable
                // StartTime and EndTime further down bound the payment time.
                if (request.StartDateTime.Date > DateTime.MinValue.Date)
                {
                    expression = expression.And(p => p.CreateDate >= request.StartDateTime.ToUnixTimeStamp());
                }

                // Skipped when EndDateTime falls on the last representable day, as it does when
                // EndDateTime is DateTime.MaxValue.
                if (request.EndDateTime.Date < DateTime.MaxValue.Date)
                {
                    expression = expression.And(p => p.CreateDate <= request.EndDateTime.ToUnixTimeStamp());
                }

                if (!string.IsNullOrEmpty(request.Merchant))
                {
                    expression = expression.And(p => p.Merchant.Contains(request.Merchant));
                }

                if (!string.IsNullOrEmpty(request.CarNo))
                {
                    // The plate number entered as CarNo is searched for inside the Buyer field.
                    expression = expression.And(p => p.Buyer.Contains(request.CarNo));
                }

                if (!string.IsNullOrEmpty(request.PayOrder))
                {
                    // PayOrder is converted to text so that part of an order number can match, for
                    // example "123" matches 41235.
                    expression = expression.And(p => p.PayOrder.ToString().Contains(request.PayOrder));
                }

                if (!string.IsNullOrEmpty(request.TransactionId))
                {
                    expression = expression.And(p => p.TransactionId.Contains(request.TransactionId));
                }

                // Applies only when a start is given and it is later than DateTime.MinValue;
                // orders are compared by PaidDate.
                if (request.StartTime != null && request.StartTime.Value.Date > DateTime.MinValue.Date)
                {
                    expression = expression.And(p => p.PaidDate >= request.StartTime.Value.ToUnixTimeStamp());
                }

                // Applies only when an end is given and it falls before DateTime.MaxValue's date.
                if (request.EndTime != null && request.EndTime.Value.Date < DateTime.MaxValue.Date)
                {
                    expression = expression.And(p => p.PaidDate <= request.EndTime.Value.ToUnixTimeStamp());
                }

                //创建排序lambada表达式
                if (request.IsExport)
                {
                    //导出

                    //获取数据
                    var list1 = modelRepository.LoadEntities(expression).ToList();

                    //映射并返回
                    return new PagedResult<OrderModel>(_mapper.Map<List<OrderModel>>(list1), list1.Count);
                }

                // Maps the requested column name to a sort key; several model display columns
                // ending in Name sort by the entity field they are built from.
                Expression<Func<Order, object>>? keySelector = null;

                switch (request.SortName)
                {
                    case nameof(Order.Merchant):
                        keySelector = u => u.Merchant;
                        break;

                    // The product-type label column sorts by the ProductType value, so the order
                    // follows that value, not the label text.
                    case nameof(OrderModel.ProductTypeName):
                        keySelector = u => u.ProductType;
                        break;

                    case nameof(Order.ProductId):
                        keySelector = u => u.ProductId;
                        break;

                    case nameof(Order.Buyer):
                        keySelector = u => u.Buyer;
                        break;

                    case nameof(Order.PayOrder):
                        keySelector = u => u.PayOrder;
                        break;

                    case nameof(Order.PayName):
                        keySelector = u => u.PayName;
                        break;

                    case nameof(Order.PayMoney):
                        // Amounts are sorted by PayMoney converted to double.
                        keySelector = u => System.Convert.ToDouble(u.PayMoney);
                        break;

                    case nameof(Order.CreateDate):
                        keySelector = u => u.CreateDate;
                        break;

                    // Status, pay type, client type, profit-sharing and invoice columns all sort
                    // by their stored values, not by the text shown to users.
                    case nameof(OrderModel.PayStatusName):
                        keySelector = u => u.PayStatus;
                        break;

                    case nameof(OrderModel.PayTypeName):
                        keySelector = u => u.PayType;
                        break;

                    case nameof(OrderModel.ClientTypeName):
                        keySelector = u => u.ClientType;
                        break;

                    case nameof(Order.ClientId):
                        keySelector = u => u.ClientId;
                        break;

                    case nameof(Order.PayUrl):
                        keySelector = u => u.PayUrl;
                        break;

                    case nameof(Order.ExpireDate):
                        keySelector = u => u.ExpireDate;
                        break;

                    case nameof(OrderModel.IsProfitSharingName):
                        keySelector = u => u.IsProfitSharing;
                        break;

                    case nameof(Order.TransactionId):
                        keySelector = u => u.TransactionId;
                        break;

                    case nameof(Order.Remark):
                        keySelector = u => u.Remark;
                        break;

                    case nameof(Order.Phone):
                        keySelector = u => u.Phone;
                        break;

                    case nameof(Order.BuyNumber):
                        keySelector = u => u.BuyNumber;
                        break;

                    case nameof(Order.StartTime):
                        keySelector = u => u.StartTime;
                        break;

                    case nameof(Order.EndTime):
                        keySelector = u => u.EndTime;
                        break;

                    case nameof(OrderModel.InvoiceName):
                        keySelector = u => u.Invoice;
                        break;

                    // A null or unknown column name sorts by creation time.
                    default:
                        keySelector = u => u.CreateDate;
                        break;
                }

                var totalCount = 0;
                // The repository filters, sorts and pages the orders, and sets totalCount to the
                // number that matched before paging; the last argument is the inverse of IsDesc.
                var list = modelRepository.LoadEntities(request.Page, request.PageSize, out totalCount, expression, keySelector, !request.IsDesc);

                return new PagedResult<OrderModel>(_mapper.Map<List<OrderModel>>(list), totalCount);
            }
            catch (Exception ex)
            {
                // Only logged; control falls through and returns the empty result.
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(GetAllPaged), request);
            }

            return result;
        }

        /// <summary>
        /// 添加
        /// </summary>  
        /// <param name="entity">外部查询传入参数</param>  
        /// <returns>添加的entity对象</returns>  
        public Order Add(Order entity)
        {
            // Set to null when the repository's Add or the commit throws, so the caller can
            // tell that the insert failed; the failure is also logged.
            Order persistedEntity = new Order();

            try
            {

                persistedEntity = modelRepository.Add(entity);

                // Makes the repository's Add durable; without it this method saves nothing.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                persistedEntity = null;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Add), entity);
            }

            return persistedEntity;
        }

        /// <summary>
        /// 修改
        /// </summary>  
        /// <param name="entity">外部查询传入参数</param>  
        public bool Update(Order entity)
        {
            // Starts true and is cleared only when the update or its commit throws.
            bool bResult = true;
            try
            {

                //更新
                modelRepository.Update(entity);

                modelRepository.UnitOfWork.Commit();

            }
            catch (Exception e)
            {
                bResult = false;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Update), entity);
            }

            return bResult;
        }

        /// <summary>
        /// 通过id删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Delete(int id)
        {
            // True unless deleting or committing throws; a missing id is not reported by this
            // flag.
            bool bResult = true;
            try
            {
                //删除
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                bResult = false;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Delete), id);
            }
            return bResult;
        }

        /// <summary>
        /// 通过ids批量删除
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            // Holds the repository's count of deleted orders, or -1 when the delete or commit
            // throws, so callers can tell a failure from zero deletions.
            int suc = 0;
            try
            {
                //删除
                suc = await modelRepository.DeleteRangeByIds(ids);
                // Runs only after the awaited bulk delete has finished.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                suc = -1;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(DeleteRange), ids);
            }
            return suc;
        }
    }
}
