/*
 * Reads and writes parking fee payment records through one ParkingFeesRepository, and uses
 * AutoMapper to turn entities into ParkingFeesModel for list results. Time filters compare the
 * numeric FeeTime (or UpdateDate) column with DateTime values converted by ToUnixTimeStamp, so
 * every range is expressed as a timestamp. Each write calls the repository and then commits its
 * unit of work, catching any exception, logging it with class name, method name and input, and
 * reporting failure through the return value instead of throwing. GetAllPaged builds a filter step
 * by step, then either returns every match for export or fetches one sorted page.
 */
using AutoMapper;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.DAL.Base;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.DAL.Request;
using CarParking.Comm;
using CarParking.Comm.Helper;
using CarParking.Comm.Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace CarParking.Service.Manager
{
    public class ParkingFeesManager
    {
        /// <summary>
        /// Each manager instance creates its own repository, and every Commit below goes through
        /// this repository's unit of work.
        /// </summary>
        private ParkingFeesRepository modelRepository = new ParkingFeesRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();

        /// <summary>
        /// Passed to every LogError call as the source label, next to the method name and the
        /// failing input.
        /// </summary>
        private string _className = "ParkingFeesManager";

        /// <summary>
        /// 获取所有支付记录
        /// </summary>
        /// <returns></returns>
        public List<ParkingFeesModel> GetAll()
        {
            var entities = modelRepository.LoadEntities();
            return _mapper.Map<List<ParkingFeesModel>>(entities);
        }

        /// <summary>
        /// 获取所有总金额
        /// </summary>
        /// <returns></returns>
        public decimal GetCount()
        {
            var entities = modelRepository.LoadEntities();
            // Loads every payment and adds up PayMoney, so the result is the all-time total; it is
            // zero when there are no rows.
            return entities.Sum(o => o.PayMoney);
        }
        /// <summary>
        /// 获取最近的支付记录
        /// </summary>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<ParkingFeesModel> GetLast(int total)
        {
            // Newest first by FeeTime; when fewer than total rows exist, all of them are returned,
            // and a total of zero gives an empty list.
            var entitys = modelRepository.LoadEntities().OrderByDescending(o => o.FeeTime).Take(total);
            return _mapper.Map<List<ParkingFeesModel>>(entitys);
        }

        /// <summary>
        /// 获取某日起支付数据
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public List<ParkingFeesModel> GetDataByTime(DateTime dt)
        {
            // The bound is inclusive, so a payment stamped exactly at dt is included.
            var entitys = modelRepository.LoadEntities().Where(o => o.FeeTime >= dt.ToUnixTimeStamp());
            return _mapper.Map<List<ParkingFeesModel>>(entitys);
        }

        /// <summary>
        /// 获取某日起总支付金额
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal GetCount(DateTime dt)
        {
            // Unlike the other time queries, this one filters on UpdateDate, not FeeTime, and
            // counts rows updated at or after dt.
            var entities = modelRepository.LoadEntities().Where(o => o.UpdateDate >= dt.ToUnixTimeStamp()).Sum(o => o.PayMoney);
            return entities;
        }

        /// <summary>
        /// 转为model
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkingFeesModel ToModel(ParkingFees entity)
        {
            return _mapper.Map<ParkingFeesModel>(entity);
        }

        /// <summary>
        /// 获取某小时停车收入
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public decimal GetForTime(int i)
        {
            // Formatting today as a date string and parsing it back gives today at midnight, which
            // is the base for the hour offset.
            DateTime dt = Formatter.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd"));
            // Example: i = 14 gives start 14:00 today and end 15:00, a half-open range; i = 23
            // ends at 00:00 tomorrow, and values outside 0-23 move into the previous or next day.
            var start = Formatter.ToDateTime(dt.AddHours(i).ToString("yyyy-MM-dd HH:00:00")).ToUnixTimeStamp();
            var end = Formatter.ToDateTime(dt.AddHours(i + 1).ToString("yyyy-MM-dd HH:00:00")).ToUnixTimeStamp();
            return modelRepository.LoadEntities().Where(o => o.FeeTime >= start &&  o.FeeTime < end).Sum(o => o.PayMoney);

        }

        /// <summary>
        /// 获取时间段停车收入
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public decimal GetForDay(DateTime start,DateTime end)
        {
            // Both bounds are exclusive, so payments stamped exactly at start or at end are left
            // out of the sum.
            return modelRepository.LoadEntities().Where(o => o.FeeTime > start.ToUnixTimeStamp() && o.FeeTime < end.ToUnixTimeStamp()).Sum(o => o.PayMoney);

        }

        /// <summary>
        /// 通用-通过主键，获取指定对象
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ParkingFees GetById(int id)
        {
            // Returns the raw entity, not a model, and null when no row has this id.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// 通用-新增指定对象
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkingFees Add(ParkingFees entity)
        {
            // If the insert or commit throws, this empty entity is returned instead of null, so
            // callers cannot detect failure by a null check.
            ParkingFees returnEntity = new ParkingFees();
            try
            {
                returnEntity = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
                // Runs only after the commit succeeds; if it throws, the payment is already saved
                // and the exception is logged like a failed insert.
                SumService.SumFee(entity);
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }
            return returnEntity;
        }

        /// <summary>
        /// 通用-根据对象，更新指定对象
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(ParkingFees entity)
        {
            // Stays true unless the repository call or the commit throws, and in that case the
            // entity is logged.
            bool validate = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                validate = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }
            return validate;
        }

        /// <summary>
        /// 通用-单个数据删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Delete(int id)
        {
            // Returns false only when DeleteById or the commit throws; the id is logged as the
            // input.
            bool validate = true;
            try
            {
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                validate = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Delete", id);
            }
            return validate;
        }

        /// <summary>
        /// 通用-批量物理删除
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            // On success this holds the count returned by DeleteRangeByIds; -1 marks a failure, so
            // callers can tell it apart from zero rows deleted.
            int validate = 0;
            try
            {
                validate = await modelRepository.DeleteRangeByIds(ids);
                // The commit runs only after the awaited delete has finished.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                validate = -1;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "DeleteRange", ids);
            }
            return validate;
        }


        /// <summary>
        /// Returns entities, not models, oldest payment first, and an empty list when the order has
        /// no payments.
        /// </summary>
        public List<ParkingFees> GetByOrderId(string orderId)
        {
            return modelRepository.LoadEntities().Where(item => item.OrderId == orderId).OrderBy(o => o.FeeTime).ToList();
        }

        /// <summary>
        /// 通用-分页数据显示
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PagedResult<ParkingFeesModel> GetAllPaged(ParkingFeesRequest request)
        {
            // Returned only when an exception is caught, so a failed query shows up as an empty
            // result rather than an error.
            PagedResult<ParkingFeesModel> result = new PagedResult<ParkingFeesModel>();

            try
            {
                // Starts from an always-true predicate, so each filter below is optional and is
                // added with And only when its request field is set.
                Expression<Func<ParkingFees, bool>> condition = PredicateBuilder.True<ParkingFees>();
                if (!string.IsNullOrEmpty(request.CarNo))
                {
                    // A substring match, so a partial plate number returns every plate that
                    // contains it.
                    condition = condition.And(p => p.CarNo.Contains(request.CarNo));
                }
                // A StartTime on DateTime.MinValue's date counts as not set, and no lower bound is
                // added.
                if (request.StartTime.Date > System.DateTime.MinValue.Date)
                {
                    condition = condition.And(p => p.FeeTime >= request.StartTime.ToUnixTimeStamp());
                }
                // The upper bound is skipped only when EndTime falls on DateTime.MaxValue's date.
                if (request.EndTime.Date < System.DateTime.MaxValue.Date)
                {
                    condition = condition.And(p => p.FeeTime <= request.EndTime.ToUnixTimeStamp()); ;
                }
                // Export ignores paging and sorting and returns every matching row, with the total
                // set to the number of rows returned.
                if (request.IsExport)
                {
                    var list =  modelRepository.LoadEntities(condition).ToList();
                    return new PagedResult<ParkingFeesModel>(_mapper.Map<List<ParkingFeesModel>>(list), list.Count);
                }

                // Maps the requested column name to a sort key; names not listed here, including
                // null, fall back to FeeTime.
                Expression<Func<ParkingFees, object>> express = null;
                switch (request.SortName)
                {
                    case "CarNo":
                        express = u =>u.CarNo;
                        break;
                    case "CardName":
                        express = u =>u.CardName;
                        break;
                    case "PayMoney":
                        express = u =>(double)u.PayMoney;
                        break;
                    case "PayTypeName":
                        // The name PayTypeName is sorted by the underlying PayType value.
                        express = u =>u.PayType;
                        break;
                    case "PayOrder":
                        express = u =>u.PayOrder;
                        break;
                    case "PayName":
                        express = u =>u.PayName;
                        break;
                    case "FeeTimeName":
                    case "FeeTime":
                        express = u =>u.FeeTime;
                        break;
                    default:
                        express = u =>u.FeeTime;
                        break;
                }
                int totalRow = 0;
                // Sends the page number, page size, filter and sort key, with the negation of
                // IsDesc as the last argument; totalRow is filled with the filtered row count
                // before paging.
                var entities = modelRepository.LoadEntities(request.Page, request.PageSize, out totalRow, condition, express, !request.IsDesc);

                return new PagedResult<ParkingFeesModel>(_mapper.Map<List<ParkingFeesModel>>(entities), totalRow);
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            return result;
        }

        /// <summary>
        /// 获取车辆上次支付
        /// </summary>
        /// <param name="carNo"></param>
        /// <returns></returns>
        public ParkingFees GetForCarLastPay(string carNo)
        {
            // The newest payment for this exact plate, or null if the plate has never paid.
            return modelRepository.LoadEntities().Where(item => item.CarNo == carNo).OrderByDescending(o => o.FeeTime).FirstOrDefault();
        }

        /// <summary>
        /// 获取车辆今日支付
        /// </summary>
        /// <param name="carNo"></param>
        /// <returns></returns>
        public ParkingFees GetForCarTodayPay(string carNo)
        {
            // No order is applied, so when a car has several payments since
            // DateExtensions.TodayStamp, any one of them may be returned; null when there is none.
            return modelRepository.LoadEntities().Where(item => item.CarNo == carNo && item.FeeTime >= DateExtensions.TodayStamp).FirstOrDefault();
        }

        /// <summary>
        /// 获取车辆时间段的支付记录
        /// </summary>
        /// <param name="carNo"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public List<ParkingFees> GetForCarDateRange(string carNo, DateTime startDate, DateTime endDate)
        {
            // Both ends are inclusive and the plate must match exactly; the result is not sorted.
            return modelRepository.LoadEntities().Where(item => item.CarNo == carNo && item.FeeTime >= startDate.ToUnixTimeStamp() && item.FeeTime <= endDate.ToUnixTimeStamp()).ToList();
        }
    }
}
