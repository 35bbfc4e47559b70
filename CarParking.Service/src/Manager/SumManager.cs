/*
 * Reads and writes car-park takings records through SumRepository and turns them into SumModel
 * objects for reports. Simple lookups filter the loaded entities by id or by a time window and sum
 * one column, while the handover total keeps only the highest-Id record of each calendar day
 * before summing. The three paged reports map every record, filter by the request's date bounds,
 * optionally group by day or month, sort by the requested column, cut out one page and append a
 * grand-total row labelled by the caller. Add, Update, Delete and DeleteRange each make one
 * repository change and then commit its unit of work, logging a failure and returning a failure
 * value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using CarParking.DAL;
using CarParking.DAL.Base;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using System.Threading.Tasks;
using CarParking.DAL.Request;
using System.Linq.Expressions;

namespace CarParking.Service.Manager
{
    /// <summary>
    /// Keeps no state between calls apart from the repository, mapper and logger fields, so each
    /// public method stands alone and can be called in any order.
    /// </summary>
    public class SumManager
    {
        /// <summary>
        /// Each manager instance creates its own repository, and every write below commits through
        /// this repository's UnitOfWork, so changes made through another instance are not committed
        /// here.
        /// </summary>
        private SumRepository modelRepository = new SumRepository();

        /// <summary>
        /// Shared AutoMapper instance used to turn Sum entities into SumModel objects for every
        /// read and report method.
        /// </summary>
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();        //日志记录
        /// <summary>
        /// Passed to every error log as the source class, together with the method name and the
        /// failing input.
        /// </summary>
        private string _className = "SumManager";



        public List<SumModel> GetAll()
        {
            // Loads every record with no filter, so the cost grows with the whole table.
            List<Sum> items = modelRepository.LoadEntities();
            return _mapper.Map<List<SumModel>>(items);
        }

        public SumModel ToModel(Sum entity)
        {
            return _mapper.Map<SumModel>(entity);
        }

        public List<SumModel> GetAll(DateTime start, DateTime end)
        {
            // Both bounds are inclusive and compare full timestamps, so a record stamped exactly
            // at end is included but one a second later is not.
            List<Sum> items = modelRepository.LoadEntities().Where(o => o.Dt >= start && o.Dt <= end).ToList();
            return _mapper.Map<List<SumModel>>(items);
        }

        /// <summary>
        /// 合计某段时间收入，先以日期统计（收银统计，取最有一条）
        /// 再合计
        /// </summary>
        public (int, int, decimal, decimal, decimal, decimal) AggregateForHandOver(DateTime start, DateTime end)
        {
            // Any records in the range go on to the per-day step below.
            var list = GetAll(start, end) ?? new List<SumModel>();
            // With no records in the range every total is zero, so the caller always gets a full
            // tuple.
            if (list.Count == 0)
            {
                return (0, 0, 0, 0, 0, 0);
            }

            //一天可能有多条， 需要按照日期分组后找到id最大的一条
            var join = list.GroupBy(o => o.Dt.Date)
                .Select(g => g.OrderByDescending(x => x.Id).First()).ToList();
            // Sums only one record per day: with day one holding Id 3 (Cash 10) and Id 5 (Cash 25)
            // and day two holding Id 7 (Cash 8), Cash comes to 25 + 8 = 33, and the other five
            // totals are built the same way in the order in-count, out-count, Cash, Epay, Paid,
            // Chuzhika.
            return (join.Sum(o => o.CarInCount), join.Sum(o => o.CarOutCount),
                join.Sum(o => o.Cash), join.Sum(o => o.Epay), join.Sum(o => o.Paid), join.Sum(o => o.Chuzhika));
        }

        /// <summary>
        /// 获取总流水
        /// </summary>
        /// <returns></returns>
        public decimal GetTotal()
        {
            // Sums Paid over every stored record, with no date filter and without the
            // one-record-per-day rule used by AggregateForHandOver.
            return modelRepository.LoadEntities().Sum(o => o.Paid);
        }

        /// <summary>
        /// 获取指定时间起一天内的入场车辆数
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public int GetInCar(DateTime dt)
        {
            // The window is [dt, dt + 1 day) and dt is not cut to midnight, so a dt of 08:00
            // counts records up to, but not including, 08:00 the next day; the methods below use
            // the same window.
            return modelRepository.LoadEntities().Where(o => dt <= o.Dt && o.Dt < dt.AddDays(1)).Sum(o => o.CarInCount);
        }


        /// <summary>
        /// 获取指定时间起一天内的出场车辆数
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public int GetOutCar(DateTime dt)
        {
            // Same half-open window as GetInCar, summing CarOutCount instead.
            return modelRepository.LoadEntities().Where(o => dt <= o.Dt && o.Dt < dt.AddDays(1)).Sum(o => o.CarOutCount);
        }

        /// <summary>
        /// 获取指定时间起一天内的现金收入
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal GetCash(DateTime dt)
        {
            // Same window, summing Cash.
            return modelRepository.LoadEntities().Where(o => dt <= o.Dt && o.Dt < dt.AddDays(1)).Sum(o => o.Cash);
        }

        /// <summary>
        /// 获取指定时间起一天内的电子支付收入
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal GetEpay(DateTime dt)
        {
            // Same window, summing Epay.
            return modelRepository.LoadEntities().Where(o => dt <= o.Dt && o.Dt < dt.AddDays(1)).Sum(o => o.Epay);
        }

        /// <summary>
        /// 获取指定时间起一天内的实收金额
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal GetPaid(DateTime dt)
        {
            // Same window, summing Paid.
            return modelRepository.LoadEntities().Where(o => dt <= o.Dt && o.Dt < dt.AddDays(1)).Sum(o => o.Paid);
        }

        public Sum GetById(int id)
        {
            // Returns null when no record has this id.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// 取指定日期的最后一条记录
        /// </summary>
        public Sum GetByDate(DateTime dt)
        {
            // Unlike GetCash and the other window sums, the time part of dt is dropped here, so
            // any time on a day selects that whole calendar day.
            DateTime start = dt.Date, end = start.AddDays(1);
            // When a day has several records the one with the highest Id wins, matching the
            // per-day rule in AggregateForHandOver; returns null for a day with no records.
            return modelRepository.LoadEntities().Where(item => item.Dt >= start && item.Dt < end).OrderByDescending(item => item.Id).FirstOrDefault();
        }

        /// <summary>
        /// 新增记录
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public Sum Add(Sum entity)
        {
            // If the add or commit throws, the caller gets this empty Sum rather than null, so a
            // failure has to be detected from its contents.
            var result = new Sum();
            try
            {
                // The value returned is whatever the repository's Add hands back, and it is only
                // kept if the commit on the next line also succeeds.
                result = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // The failing entity is logged with the message so the rejected input can be
                // traced.
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }
            return result;
        }

        /// <summary>
        /// 修改记录
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(Sum entity)
        {
            // Starts as true and only turns false in the catch block, so any exception from Update
            // or Commit yields false.
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // A false result means the change was not confirmed by a commit.
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }
            return result;
        }

        /// <summary>
        /// 根据Id删除一条记录
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Delete(int id)
        {
            bool result = true;
            try
            {
                // The delete is only staged here and becomes permanent at the commit on the next
                // line.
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
        /// 批量删除多条记录
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            // Holds whatever count DeleteRangeByIds returns, and is replaced by -1 on any failure
            // so callers can tell an error from zero deletions.
            var result = 0;
            try
            {
                // The commit runs only after the awaited bulk delete finishes.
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

        /// <summary>
        /// 分页查询不同日期的总计
        /// </summary>
        /// <param name="request"></param>
        /// <param name="totalCount"></param>
        /// <param name="totalText">合计行的描述文本，不同语言（页面）可能不同</param>
        /// <returns></returns>
        public List<SumModel> GetAllPaged(SumRequest request, out int totalCount, string totalText = "总计")
        {
            // Returned as an empty list if anything fails before the result is built.
            List<SumModel> result = new List<SumModel>();
            // If an exception happens after the count has been set, the caller can see a nonzero
            // totalCount together with an empty list.
            totalCount = 0;

            try
            {
                var items = modelRepository.LoadEntities();
                // Every record is mapped into a list first, so the filtering, grouping, sorting
                // and paging below all run in memory on that list.
                IQueryable<SumModel> query = _mapper.Map<List<SumModel>>(items).AsQueryable();
                Expression<Func<SumModel, bool>> predicate = PredicateBuilder.True<SumModel>();
                // A start left at DateTime.MinValue, which is also the default value of DateTime,
                // adds no lower bound.
                if (request.StartDateTime.Date > DateTime.MinValue.Date)
                {
                    predicate = predicate.And(p => p.Dt >= request.StartDateTime.Date);
                }
                // An end left at DateTime.MaxValue adds no upper bound; when set, the bound is
                // midnight of the end date, so only a record stamped exactly at that midnight is
                // kept from that day.
                if (request.EndDateTime.Date < DateTime.MaxValue.Date)
                {
                    predicate = predicate.And(p => p.Dt <= request.EndDateTime.Date);
                }
                // The filtered records are then grouped by calendar day, with DtMonth holding the
                // day as yyyy-MM-dd text and each money column summed; vehicle counts are not
                // carried into these rows.
                query = query.Where(predicate);
                //SqlSugar优秀，支持分组后的查询，EntityFrameworkCore至今不支持
                query = query.ToList().GroupBy(item => item.Dt.Date).Select(group => new SumModel
                {
                    Dt = group.Key,
                    DtMonth = group.Key.ToString("yyyy-MM-dd"),
                    Cash = group.Sum(item => item.Cash),
                    Chuzhi = group.Sum(item => item.Chuzhi),
                    Chuzhika = group.Sum(item => item.Chuzhika),
                    Discount = group.Sum(item => item.Discount),
                    NeedPay = group.Sum(item => item.NeedPay),
                    Paid = group.Sum(item => item.Paid),
                    Epay = group.Sum(item => item.Epay),
                    Yueka = group.Sum(item => item.Yueka)
                })
                .OrderByDescending(order => order.Dt)
                .AsQueryable();
                // Counts the grouped days before paging, so it is the number of day rows across
                // all pages.
                totalCount = query.Count();

                // Keys are boxed as object so that a single variable can hold both string and
                // numeric sort keys.
                Expression<Func<SumModel, Object>> order = null;
                switch (request.SortName)
                {
                    case "DtMonth":
                        {
                            order = u => u.DtMonth;
                        }
                        break;
                    case "Cash":
                        {
                            // Money columns are sorted as double values; the other numeric cases
                            // below follow the same pattern.
                            order = u => (double)u.Cash;
                        }
                        break;
                    case "Chuzhi":
                        {
                            order = u => (double)u.Chuzhi;
                        }
                        break;
                    case "Chuzhika":
                        {
                            order = u => (double)u.Chuzhika;
                        }
                        break;
                    case "Discount":
                        {
                            order = u => (double)u.Discount;
                        }
                        break;
                    case "NeedPay":
                        {
                            order = u => (double)u.NeedPay;
                        }
                        break;
                    case "Paid":
                        {
                            order = u => (double)u.Paid;
                        }
                        break;
                    case "Epay":
                        {
                            order = u => (double)u.Epay;
                        }
                        break;
                    case "Yueka":
                        {
                            order = u => (double)u.Yueka;
                        }
                        break;
                    // An unknown or empty SortName falls back to DtMonth, and the request is
                    // updated so the caller can see which column was actually used.
                    default:
                        {
                            order = u => u.DtMonth;
                            request.SortName = "DtMonth";
                        }
                        break;
                }

                // OrderBy replaces the earlier newest-first order, but LINQ ordering is stable, so
                // rows with equal keys stay in newest-first order.
                if (request.IsDesc)
                {
                    query = query.ToList().AsQueryable().OrderByDescending(order);
                }
                else
                {
                    query = query.ToList().AsQueryable().OrderBy(order);
                }

                // Page is 1-based and either value set to -1 returns every row; Page 3 with
                // PageSize 20 skips 40 rows and takes 20.
                if (request.Page != -1 && request.PageSize != -1)
                {
                    query = query.Skip((request.Page - 1) * request.PageSize).Take(request.PageSize);
                }

                // The grand-total row is built from this list only, so it adds up the rows on the
                // current page, not every row counted in totalCount.
                result = query.ToList();
                //add last
                var totalInfo = result.GroupBy(_ => 1)
                    .Select(group => new SumModel
                    {
                        DtMonth = totalText,
                        Cash = group.Sum(item => item.Cash),
                        Chuzhi = group.Sum(item => item.Chuzhi),
                        Chuzhika = group.Sum(item => item.Chuzhika),
                        Discount = group.Sum(item => item.Discount),
                        NeedPay = group.Sum(item => item.NeedPay),
                        Paid = group.Sum(item => item.Paid),
                        Epay = group.Sum(item => item.Epay),
                        Yueka = group.Sum(item => item.Yueka)
                    })
                    .FirstOrDefault();
                // GroupBy on a constant gives one group for a non-empty page and none for an empty
                // one, so an empty page gets no total row; the total row leaves Dt at its default
                // value.
                if (totalInfo is not null)
                {
                    result.Add(totalInfo);
                }
            }
            catch (Exception ex)
            {
                // The request is logged so the failing filter and sort settings can be reproduced.
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            return result;
        }


        /// <summary>
        /// 分页查询不同月份的总计
        /// </summary>
        /// <param name="request"></param>
        /// <param name="totalCount"></param>
        /// <param name="totalText">合计行的描述文本，不同语言（页面）可能不同</param>
        /// <returns></returns>
        public List<SumModel> GetMonthPaged(SumRequest request, out int totalCount, string totalText = "总计")
        {
            List<SumModel> result = new List<SumModel>();
            totalCount = 0;

            try
            {
                var items = modelRepository.LoadEntities();
                // Mapping, date filtering and in-memory evaluation work the same way as in
                // GetAllPaged, including the midnight end bound.
                IQueryable<SumModel> query = _mapper.Map<List<SumModel>>(items).AsQueryable();
                Expression<Func<SumModel, bool>> predicate = PredicateBuilder.True<SumModel>();
                if (request.StartDateTime.Date > DateTime.MinValue.Date)
                {
                    predicate = predicate.And(p => p.Dt >= request.StartDateTime.Date);
                }
                if (request.EndDateTime.Date < DateTime.MaxValue.Date)
                {
                    predicate = predicate.And(p => p.Dt <= request.EndDateTime.Date);
                }
                // Records are then grouped by calendar year and month, and each money column is
                // summed per month.
                query = query.Where(predicate);
                //SqlSugar优秀，支持分组后的查询，EntityFrameworkCore至今不支持
                query = query.ToList().GroupBy(item => new { Year = item.Dt.Year, Month = item.Dt.Month }).Select(group =>
                {
                    SumModel sum = new SumModel();
                    // The year and month are joined into text and parsed back so the month is
                    // written with two digits, so month 7 becomes yyyy-07; if parsing fails the
                    // label is an empty string.
                    sum.DtMonth = DateTime.TryParse($"{group.Key.Year}-{group.Key.Month}", out DateTime dt) ? dt.ToString("yyyy-MM") : "";
                    sum.Cash = group.Sum(item => item.Cash);
                    sum.Chuzhi = group.Sum(item => item.Chuzhi);
                    sum.Chuzhika = group.Sum(item => item.Chuzhika);
                    sum.Discount = group.Sum(item => item.Discount);
                    sum.NeedPay = group.Sum(item => item.NeedPay);
                    sum.Paid = group.Sum(item => item.Paid);
                    sum.Epay = group.Sum(item => item.Epay);
                    sum.Yueka = group.Sum(item => item.Yueka);

                    return sum;
                })
                .OrderByDescending(order => order.DtMonth)
                .AsQueryable();

                // The number of month rows before paging.
                totalCount = query.Count();

                Expression<Func<SumModel, Object>> order = null;
                switch (request.SortName)
                {
                    case "DtMonth":
                        {
                            order = u => u.DtMonth;
                        }
                        break;
                    case "Cash":
                        {
                            order = u => (double)u.Cash;
                        }
                        break;
                    case "Chuzhi":
                        {
                            order = u => (double)u.Chuzhi;
                        }
                        break;
                    case "Chuzhika":
                        {
                            order = u => (double)u.Chuzhika;
                        }
                        break;
                    case "Discount":
                        {
                            order = u => (double)u.Discount;
                        }
                        break;
                    case "NeedPay":
                        {
                            order = u => (double)u.NeedPay;
                        }
                        break;
                    case "Paid":
                        {
                            order = u => (double)u.Paid;
                        }
                        break;
                    case "Epay":
                        {
                            order = u => (double)u.Epay;
                        }
                        break;
                    case "Yueka":
                        {
                            order = u => (double)u.Yueka;
                        }
                        break;
                    default:
                        {
                            order = u => u.DtMonth;
                            // DtMonth in yyyy-MM form sorts as text in the same order as the
                            // months themselves.
                            request.SortName = "DtMonth";
                        }
                        break;
                }

                // The sort and paging steps follow the same rules as in GetAllPaged, with the same
                // stable order for equal keys.
                if (request.IsDesc)
                {
                    query = query.ToList().AsQueryable().OrderByDescending(order);
                }
                else
                {
                    query = query.ToList().AsQueryable().OrderBy(order);
                }

                // Same 1-based paging, with -1 in either value returning every month row.
                if (request.Page != -1 && request.PageSize != -1)
                {
                    query = query.Skip((request.Page - 1) * request.PageSize).Take(request.PageSize);
                }

                result = query.ToList();
                //add last
                var totalInfo = result.GroupBy(_ => 1)
                    .Select(group => new SumModel
                    {
                        DtMonth = totalText,
                        Cash = group.Sum(item => item.Cash),
                        Chuzhi = group.Sum(item => item.Chuzhi),
                        Chuzhika = group.Sum(item => item.Chuzhika),
                        Discount = group.Sum(item => item.Discount),
                        NeedPay = group.Sum(item => item.NeedPay),
                        Paid = group.Sum(item => item.Paid),
                        Epay = group.Sum(item => item.Epay),
                        Yueka = group.Sum(item => item.Yueka)
                    })
                    .FirstOrDefault();
                // As in GetAllPaged, the total row covers only this page and is left out when the
                // page is empty.
                if (totalInfo is not null)
                {
                    result.Add(totalInfo);
                }
            }
            catch (Exception ex)
            {
                // Logged under this method's name; whatever result and totalCount were reached
                // before the failure are returned.
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetMonthPaged", request);
            }
            return result;
        }
        
        /// <summary>
        /// 分页查询每日的统计记录
        /// </summary>
        /// <param name="request"></param>
        /// <param name="totalCount"></param>
        /// <param name="totalText">合计行的描述文本，不同语言（页面）可能不同</param>
        /// <returns></returns>
        public List<SumModel> GetDayPaged(SumRequest request, out int totalCount, string totalText = "总计")
        {
            List<SumModel> result = new List<SumModel>();
            totalCount = 0;

            try
            {
                var items = modelRepository.LoadEntities();
                // Records are not grouped here, so each stored record becomes one row of the
                // report.
                IQueryable<SumModel> query = _mapper.Map<List<SumModel>>(items).AsQueryable();
                Expression<Func<SumModel, bool>> predicate = PredicateBuilder.True<SumModel>();
                if (request.StartDateTime.Date > DateTime.MinValue.Date)
                {
                    // Both bounds compare the record's date with the time dropped, so the whole
                    // end day is included here, unlike in the grouped reports.
                    predicate = predicate.And(p => p.Dt.Date >= request.StartDateTime.Date);
                }
                if (request.EndDateTime.Date < DateTime.MaxValue.Date)
                {
                    predicate = predicate.And(p => p.Dt.Date <= request.EndDateTime.Date);
                }
                // The filtered records go straight on to counting and sorting with no grouping
                // step.
                query = query.Where(predicate);

                // Counts individual records, so several records on one day each count as separate
                // rows.
                totalCount = query.Count();

                Expression<Func<SumModel, Object>> order = null;
                switch (request.SortName)
                {
                    case "DtDay":
                        {
                            order = u => u.DtDay;
                        }
                        break;
                    // CarOutCount is an integer and is boxed as it is, while the money columns
                    // below are cast to double.
                    case "CarOutCount":
                        {
                            order = u => u.CarOutCount;
                        }
                        break;
                    case "Cash":
                        {
                            order = u => (double)u.Cash;
                        }
                        break;
                    case "Chuzhi":
                        {
                            order = u => (double)u.Chuzhi;
                        }
                        break;
                    case "Chuzhika":
                        {
                            order = u => (double)u.Chuzhika;
                        }
                        break;
                    case "Discount":
                        {
                            order = u => (double)u.Discount;
                        }
                        break;
                    case "NeedPay":
                        {
                            order = u => (double)u.NeedPay;
                        }
                        break;
                    case "Paid":
                        {
                            order = u => (double)u.Paid;
                        }
                        break;
                    case "Epay":
                        {
                            order = u => (double)u.Epay;
                        }
                        break;
                    case "Yueka":
                        {
                            order = u => (double)u.Yueka;
                        }
                        break;
                    default:
                        {
                            // The fallback sort is DtDay rather than DtMonth, and the request is
                            // rewritten to match it.
                            order = u => u.DtDay;
                            request.SortName = "DtDay";
                        }
                        break;
                }

                if (request.IsDesc)
                {
                    query = query.ToList().AsQueryable().OrderByDescending(order);
                }
                else
                {
                    query = query.ToList().AsQueryable().OrderBy(order);
                }

                // Same 1-based paging as the other reports; a Page of 0 or below gives a zero or
                // negative skip, which LINQ treats as skipping nothing.
                if (request.Page != -1 && request.PageSize != -1)
                {
                    query = query.Skip((request.Page - 1) * request.PageSize).Take(request.PageSize);
                }

                // This total row also sums CarOutCount alongside the money columns and puts the
                // caller's label in DtDay.
                result = query.ToList();
                //add last
                var totalInfo = result.GroupBy(_ => 1)
                    .Select(group => new SumModel
                    {
                        DtDay = totalText,
                        CarOutCount = group.Sum(item => item.CarOutCount),
                        Cash = group.Sum(item => item.Cash),
                        Chuzhi = group.Sum(item => item.Chuzhi),
                        Chuzhika = group.Sum(item => item.Chuzhika),
                        Discount = group.Sum(item => item.Discount),
                        NeedPay = group.Sum(item => item.NeedPay),
                        Paid = group.Sum(item => item.Paid),
                        Epay = group.Sum(item => item.Epay),
                        Yueka = group.Sum(item => item.Yueka)
                    })
                    .FirstOrDefault();
                // No total row is added for an empty page.
                if (totalInfo is not null)
                {
                    result.Add(totalInfo);
                }
            }
            catch (Exception ex)
            {
                // Logged with the request; any partial result and count reached before the failure
                // are returned.
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetDayPaged", request);
            }
            return result;
        }
    }
}
