/*
 * Builds parking exit-record queries and writes on one repository instance, maps the resulting
 * entities to ParkingOutRecordModel through AutoMapper, and stores times as Unix timestamps, so
 * each DateTime argument is converted before it is compared. Readers return either models or raw
 * entities. GetAllPaged turns the optional request fields into one combined predicate, then either
 * returns every match for export or one sorted page. The write methods commit the repository's
 * unit of work after each change and log any exception instead of rethrowing it. Add passes the
 * new record to SumService only after the commit has succeeded.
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
using System.Linq.Expressions;

using CarParking.Comm.Extension;
using System.Data;

namespace CarParking.Service.Manager
{
    /// <summary>
    /// 服务层，业务逻辑操作
    /// </summary>
    public class ParkingOutRecordManager
    {

        /// <summary>
        /// Each manager instance creates its own repository, and every query and commit in this
        /// class goes through it.
        /// </summary>
        ParkingOutRecordRepository modelRepository = new ParkingOutRecordRepository();
        IMapper _mapper = AutoMap.Mapper;
        ILogServices _log = new LogServices();
        /// <summary>
        /// Passed to every error log entry together with the method name and the failing input.
        /// </summary>
        string _className = "ParkingOutRecordManager";

        /// <summary>
        /// 获取所有数据
        /// </summary>
        /// <returns></returns>
        public List<ParkingOutRecordModel> GetAll()
        {
            var listEntity = modelRepository.LoadEntities();
            return _mapper.Map<List<ParkingOutRecordModel>>(listEntity);
        }

        /// <summary>
        /// 获取最新的一条记录
        /// </summary>
        /// <returns></returns>
        public ParkingOutRecordModel GetLastRecord()
        {
            // The record returned is whichever one the source yields last, since no ordering is
            // applied; Last throws when there are no records.
            var entity = modelRepository.LoadEntities().Last();
            return _mapper.Map<ParkingOutRecordModel>(entity);
        }

        /// <summary>
        /// 获取最新的若干条记录
        /// </summary>
        /// <returns></returns>
        public List<ParkingOutRecordModel> GetLastCount(int count)
        {
            // Newest first by OutTime, so a count of 5 gives the five most recent exits; a count
            // of zero or less gives an empty list.
            var entity = modelRepository.LoadEntities().OrderByDescending(o => o.OutTime).Take(count);
            return _mapper.Map<List<ParkingOutRecordModel>>(entity);
        }

        /// <summary>
        /// 按入场时间
        /// </summary>
        /// <returns></returns>
        public List<ParkingOutRecordModel> GetDataByInTime(DateTime dt)
        {
            // Keeps records whose entry time is at or after dt, with no upper bound.
            var entity = modelRepository.LoadEntities().Where(o => o.InTime >= dt.ToUnixTimeStamp() );
            return _mapper.Map<List<ParkingOutRecordModel>>(entity);
        }

        /// <summary>
        /// 按出场时间
        /// </summary>
        /// <returns></returns>
        public List<ParkingOutRecordModel> GetDataByOutTime(DateTime dt)
        {
            var entity = modelRepository.LoadEntities().Where(o => o.OutTime >= dt.ToUnixTimeStamp());
            return _mapper.Map<List<ParkingOutRecordModel>>(entity);
        }

        /// <summary>
        /// 按时段统计当天出场数量
        /// </summary>
        /// <param name="i">时</param>
        /// <returns></returns>
        public int GetForTime(int i)
        {
            // Cuts the current time down to today's midnight by formatting only the date and
            // parsing it back.
            DateTime dt = DateTime.Now.ToString("yyyy-MM-dd").ToDateTime();
            // For i = 9 the window is 09:00 to 10:00 today. For i = 23 the end lands on the next
            // day's midnight. Values outside 0–23 move the window onto other days.
            long start = dt.AddHours(i).ToString("yyyy-MM-dd HH:00:00").ToDateTime().ToUnixTimeStamp();
            long end =dt.AddHours(i+1).ToString("yyyy-MM-dd HH:00:00").ToDateTime().ToUnixTimeStamp();
            // The start is inclusive and the end exclusive, so an exit at exactly 10:00 counts
            // toward hour 10, not hour 9.
            return modelRepository.LoadEntities().Where(o => o.OutTime >= start && o.OutTime < end).Count();
        }

        /// <summary>
        /// 按时间段统计出场数量
        /// </summary>
        /// <param name="start">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <returns></returns>
        public int GetForDay(DateTime start,DateTime end)
        {
            // Half-open range, the same as GetForTime: start inclusive, end exclusive.
            return modelRepository.LoadEntities().Where(o => o.OutTime >= start.ToUnixTimeStamp() && o.OutTime < end.ToUnixTimeStamp()).Count();

        }


        /// <summary>
        /// 转为Model
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkingOutRecordModel ToModel(ParkingOutRecord entity)
        {
            return _mapper.Map<ParkingOutRecordModel>(entity);
        }

        /// <summary>
        /// 按Id获取实体
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ParkingOutRecord GetById(int id)
        {
            // Returns null when no record has this Id.
            var entity = modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
            return entity;
        }


        /// <summary>
        /// 条件查询
        /// </summary>
        /// <returns></returns>
        public PagedResult<ParkingOutRecordModel> GetAllPaged(ParkingOutRecordRequest request)
        {
            // Stays empty and is returned only when an exception is caught below.
            PagedResult<ParkingOutRecordModel> result = new PagedResult<ParkingOutRecordModel>();
            try
            {
                // Starts from an always-true predicate, so a request with no filter set matches
                // every record.
                var predicate = PredicateBuilder.True<ParkingOutRecord>();
                // A negative value switches this filter off. Zero is a real value and is filtered
                // on.
                if (request.CarTypeId >= 0)
                {
                    predicate = PredicateBuilder.And(predicate, p => p.CardNo == request.CarTypeId);
                }
                // Lane ids filter only when positive, so zero means any lane.
                if (request.InWayId > 0)
                {
                    predicate = PredicateBuilder.And(predicate, p => p.InWayId == request.InWayId);
                }
                if (request.OutType >= 0)
                {
                    // The enum is cast to int so it can be compared with the request's integer; a
                    // negative value switches the filter off.
                    predicate = PredicateBuilder.And(predicate, p => (int)p.OutType == request.OutType);
                }
                if (request.OutWayId > 0)
                {
                    predicate = PredicateBuilder.And(predicate, p => p.OutWayId == request.OutWayId);
                }
                // An unset DateTime has the value DateTime.MinValue, so a date at that minimum
                // means no lower bound on entry time.
                if (request.InStartTime.Date > DateTime.MinValue.Date)
                {
                    predicate = PredicateBuilder.And(predicate, p => p.InTime >=  request.InStartTime.ToUnixTimeStamp()  );
                }
                // An end date equal to DateTime.MaxValue's date means no upper bound; both bounds
                // here are inclusive.
                if (request.InEndTime.Date < DateTime.MaxValue.Date)
                {
                    predicate = PredicateBuilder.And(predicate, p => p.InTime <=  request.InEndTime.ToUnixTimeStamp() );
                }
                if (request.StartTime.Date > DateTime.MinValue.Date)
                {
                    predicate = PredicateBuilder.And(predicate, p => p.OutTime >=  request.StartTime.ToUnixTimeStamp()  );
                }
                if (request.EndTime.Date < DateTime.MaxValue.Date)
                {
                    predicate = PredicateBuilder.And(predicate, p => p.OutTime <=  request.EndTime.ToUnixTimeStamp() );
                }
                if (!string.IsNullOrEmpty(request.CarNo))
                {
                    // Substring match, so a partial plate finds every record that contains it.
                    predicate = PredicateBuilder.And(predicate, p => p.CarNo.Contains(request.CarNo));
                }
                
                if (request.IsExport)
                {
                    // The export path ignores paging and sorting and loads every match, with the
                    // total taken from the list's own count.
                    var voucherEntity= modelRepository.LoadEntities(predicate).ToList();
                    return new PagedResult<ParkingOutRecordModel>(_mapper.Map<List<ParkingOutRecordModel>>(voucherEntity), voucherEntity.Count());

                }

                // Maps the client's column name, including display-name variants such as
                // OutTimeName, to a sort key.
                Expression<Func<ParkingOutRecord, object>>? objOrder = null;
                switch (request.SortName)
                {
                    case "OutWayIdName":
                        objOrder = u => u.OutWayId;
                        break;
                    case "CardNoName":
                        objOrder = u => u.CardNo;
                        break;
                    case "OutOperatorId":
                        objOrder = u => u.OutOperatorId;
                        break;
                    case "CarNo":
                        objOrder = u => u.CarNo;
                        break;
                    case "InTime":
                    case "InTimeName":
                        objOrder = u => u.InTime;
                        break;
                    case "OutTimeName":
                    case "OutTime":
                        objOrder = u => u.OutTime;
                        break;
                    case "AmountMoney":
                        // The money columns are cast inside the expression so each key is returned
                        // as the same numeric type when boxed to object.
                        objOrder = u => (double)u.AmountMoney;
                        break;
                    case "DiscountMoney":
                        objOrder = u => (double)u.DiscountMoney;
                        break;
                    case "PaidMoney":
                        objOrder = u => (double)u.PaidMoney;
                        break;
                    case "Remark":
                        objOrder = u => u.Remark;
                        break;

                    // An unknown or null SortName falls back to sorting by exit time.
                    default:
                        objOrder = u => u.OutTime;
                        break;
                }
                int count = 0;
                // count is passed by reference and becomes the total in the returned result; the
                // sort flag is sent as the negation of IsDesc.
                var dataList = modelRepository.LoadEntities(request.Page, request.PageSize, out count, predicate, objOrder, !request.IsDesc);
                return new PagedResult<ParkingOutRecordModel>(_mapper.Map<List<ParkingOutRecordModel>>(dataList), count);
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(GetAllPaged), request);
            }

            return result;
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <returns></returns>
        public ParkingOutRecord Add(ParkingOutRecord entity)
        {
            // If adding or committing fails, this empty entity is returned instead of null.
            ParkingOutRecord result = new ParkingOutRecord();
            try
            {
                result = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
                // Runs only after a successful commit. If it throws, the record stays saved, the
                // error is logged, and the stored entity is still returned.
                SumService.SumOut(entity);
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(Add), entity);
            }
            return result;
        }

        /// <summary>
        /// 修改数据
        /// </summary>
        /// <returns></returns>
        public bool Update(ParkingOutRecord entity)
        {
            // Stays true unless the update or the commit throws.
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(Update), entity);
            }
            return result;
        }

        /// <summary>
        /// 按ID删除数据
        /// </summary>
        /// <returns></returns>
        public bool Delete(int id)
        {
            bool result = true;
            try
            {
                // A failure here or in the commit is reported as false and logged, never thrown.
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(Delete), id);
            }
            return result;
        }

        /// <summary>
        /// 批量删除数据
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            int result = 0;
            try
            {
                // Holds the number reported by the repository; the commit follows only after the
                // await finishes.
                result = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // -1 separates a failure from a successful call that deleted nothing (0).
                result = -1;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(DeleteRange), ids);
            }
            return result;
        }

        public List<ParkingOutRecord> GetByCarNo(string carNo)
        {
            // Exact plate match, unlike the substring search in GetAllPaged; all of this car's
            // exits, in source order.
            return modelRepository.LoadEntities().Where(e => e.CarNo == carNo).ToList();
        }

        /// <summary>
        /// 最近一条记录
        /// </summary>
        /// <param name="carNo"></param>
        /// <returns></returns>
        public ParkingOutRecord? GetByCarLast(string carNo)
        {
            // "Latest" means the highest Id, not the latest OutTime; returns null when the car has
            // no exits.
            return modelRepository.LoadEntities().Where(e => e.CarNo == carNo).OrderByDescending(o => o.Id).FirstOrDefault();
        }

        /// <summary>
        /// Returns null when the car has no paid exit within the last 24 hours.
        /// </summary>
        public ParkingOutRecord? GetDataByLastPaid(string carNo)
        {
            ///过滤临时车和缴费超过24小时
            return modelRepository.LoadEntities().Where(e => e.CarNo == carNo && e.PaidMoney>0&& e.OutTime.FromUnixTimeStamp() > DateTime.Now.AddDays(-1)).OrderByDescending(o => o.Id).FirstOrDefault();
        }

        public ParkingOutRecord? GetByOrderId(string orderId)
        {
            // Returns the first record with this order id, or null when none matches.
            return modelRepository.LoadEntities().Where(e => e.OrderId == orderId).FirstOrDefault();
        }
    }
}
