/*
 * Manages shift handover records through HandOverRepository: simple lookups, filtered listing that
 * returns either one sorted page or every match for export, and single or batch writes that each
 * commit the unit of work at once. Shift totals come from AggregateForShift, which counts entry
 * and exit records and splits fee records into cash, stored-value card and phone over a window in
 * Unix seconds. ApplyShiftStats copies those totals onto an entity, but the caller must still save
 * it through Update. When listing, FillFinishedWorkInfoBySum recomputes totals in memory for
 * finished shifts whose stored figures are all zero, so those rows show computed numbers without
 * being written back.
 */
using AutoMapper;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.DAL.Request;
using CarParking.Comm.Extension;
using CarParking.Comm.Logs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace CarParking.Service.Manager
{
    /// <summary>
    /// 交班表管理类
    /// </summary>
    public class HandOverManager
    {
        /// <summary>
        /// 交班表操作类
        /// </summary>
        private HandOverRepository modelRepository = new HandOverRepository();
        /// <summary>
        /// Shared mapper that turns HandOver entities into HandOverModel for every read that
        /// returns models.
        /// </summary>
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        /// <summary>
        /// Class name passed to each error log entry so failures can be traced to this manager.
        /// </summary>
        string _className = "HandOverManager";

        public List<HandOverModel> GetAll()
        {
            // Loads every handover with no filter and maps the list as stored; unlike GetAllPaged,
            // it fills in no totals.
            var list = modelRepository.LoadEntities();
            return _mapper.Map<List<HandOverModel>>(list);
        }

        /// <summary>
        /// 将实体转换成模型
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public HandOverModel ToModel(HandOver entity)
        {
            return _mapper.Map<HandOverModel>(entity);
        }

        /// <summary>
        /// 根据用户名获取未完成的交班表记录
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public HandOver GetByUser(string userName)
        {
            // Matches the user name exactly and takes the first open shift (IsFinished == 0);
            // returns null when the user has no open shift.
            return modelRepository.LoadEntities().Where(o => o.UserName == userName && o.IsFinished == 0).FirstOrDefault();
        }

        /// <summary>
        /// 根据交班表编号获取交班表记录
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public HandOver GetById(int id)
        {
            // Returns null when no record has this id.
            return modelRepository.LoadEntities().Where(item => item.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// Builds one filter from the request, then returns either every match (export) or one
        /// sorted page; in both cases finished shifts with all-zero totals get their figures
        /// recomputed. Any exception is logged, and an empty result is returned instead of the
        /// exception being thrown.
        /// </summary>
        public PagedResult<HandOverModel> GetAllPaged(HandOverRequest request)
        {
            PagedResult<HandOverModel> pageResult = new PagedResult<HandOverModel>();
            try
            {
                var predicate_where = PredicateBuilder.True<HandOver>();
                if (!string.IsNullOrEmpty(request.Username))
                {
                    // Partial match: a filter of "li" also keeps every user whose name merely
                    // contains "li".
                    predicate_where = predicate_where.And(p => p.UserName.Contains(request.Username));
                }

                // The default values DateTime.MinValue and DateTime.MaxValue mean "no bound". Both
                // bounds are converted to Unix seconds and compared against EndDate, so a shift is
                // selected by the time it ended, not the time it started.
                if (request.StartTime > DateTime.MinValue)
                {
                    predicate_where = predicate_where.And(o => o.EndDate >=  request.StartTime.ToUnixTimeStamp());
                }

                if (request.EndTime < DateTime.MaxValue)
                {
                    predicate_where = predicate_where.And(o => o.EndDate <= request.EndTime.ToUnixTimeStamp());
                }

                //导出全部数据
                if (request.IsExport)
                {
                    // Export ignores Page, PageSize and the sort order, returning every match with
                    // the count set to the list length.
                    var qryHandOvers = modelRepository.LoadEntities(predicate_where).ToList();
                    var list = _mapper.Map<List<HandOverModel>>(qryHandOvers);
                    FillFinishedWorkInfoBySum(list);
                    return new PagedResult<HandOverModel>(list, qryHandOvers.Count);
                }

                //查询数据
                Expression<Func<HandOver, Object>> predicate_order;
                // SortName carries grid column names, so the display columns StartDateName and
                // EndDateName sort on the underlying Unix fields; any unknown name falls back to
                // UserName.
                switch (request.SortName)
                {
                    case "Username":
                        predicate_order = u => u.UserName;
                        break;
                    case "StartDate":
                    case "StartDateName":
                        predicate_order = u => u.StartDate;
                        break;
                    case "EndDate":
                    case "EndDateName":
                        predicate_order = u => u.EndDate;
                        break;
                    case "InCar":
                        predicate_order = u => u.InCar;
                        break;
                    case "OutCar":
                        predicate_order = u => u.OutCar;
                        break;
                    #region 导出中用到的字段名
                    case "AbCar":
                        predicate_order = u => u.AbCar;
                        break;
                    case "ArrearsCar":
                        predicate_order = u => u.ArrearsCar;
                        break;
                    case "PhoneFee":
                        // Fee columns are sorted by their decimal values converted to double.
                        predicate_order = u => (double)(decimal)u.PhoneFee;
                        break;
                    case "CashFee":
                        predicate_order = u => (double)(decimal)u.CashFee;
                        break;
                    case "Etcfee":
                        predicate_order = u => (double)(decimal)u.Etcfee;
                        break;
                    case "ValueCardFee":
                        predicate_order = u => (double)(decimal)u.ValueCardFee;
                        break;
                    case "TotalFee":
                        predicate_order = u => (double)(decimal)u.TotalFee;
                        break;
                    #endregion
                    default:
                        predicate_order = u => u.UserName;
                        break;
                }
                int count = 0;
                // The last argument is !IsDesc, so true means ascending; count receives the total
                // number of matches across all pages, not the size of this page.
                var qryInfos = modelRepository.LoadEntities(request.Page, request.PageSize, out count, predicate_where, predicate_order, !request.IsDesc);

                var items = _mapper.Map<List<HandOverModel>>(qryInfos);
                FillFinishedWorkInfoBySum(items);
                return new PagedResult<HandOverModel>(items, count);
            }
            catch (Exception ex)
            {
                _log.LogError(Comm.Helper.Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            return pageResult;
        }

        /// <summary>
        /// 增加交班表记录
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public HandOver Add(HandOver entity)
        {
            // If the insert or commit throws, this blank HandOver is returned rather than null.
            HandOver result = new HandOver();
            try
            {
                result = modelRepository.Add(entity);
                // Each write commits straight away, so one call is one saved change.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                _log.LogError(Comm.Helper.Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }
            return result;
        }

        /// <summary>
        /// 更新交班表记录
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(HandOver entity)
        {
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {

                // Failure is reported only as false; the exception is logged, not rethrown.
                result = false;
                _log.LogError(Comm.Helper.Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }
            return result;
        }

        /// <summary>
        /// 删除交班表记录
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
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
                _log.LogError(Comm.Helper.Functions.GetExceptionMessage(ex), _className, "Delete", id);
            }
            return result;
        }

        /// <summary>
        /// 批量删除交班表记录
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            var result = 0;
            try
            {
                // Holds the repository's count of removed rows, or -1 when the delete or commit
                // throws, so a failure can be told apart from a run that removed 0 rows.
                result = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = -1;
                _log.LogError(Comm.Helper.Functions.GetExceptionMessage(ex), _className, "DeleteRange", ids);
            }
            return result;
        }

        /// <summary>
        /// 汇总指定时间段内的交班统计数据（车流 + 按支付方式聚合的金额）
        /// </summary>
        /// <param name="startUnix">班次开始时间（Unix 秒）</param>
        /// <param name="endUnix">统计截止时间（Unix 秒）</param>
        /// <returns>
        /// 元组：
        ///  [0] 入场车次合计（在场记录 + 已出场记录中入场时间在时间段内的）
        ///  [1] 出场车次合计
        ///  [2] 现金合计 CashFee
        ///  [3] 手机支付合计 PhoneFee
        ///  [4] 合计 TotalFee
        ///  [5] 储值卡合计 ValueCardFee
        /// </returns>
        public (int inCar, int outCar, decimal cashFee, decimal phoneFee, decimal totalFee, decimal valueCardFee) AggregateForShift(long startUnix, long endUnix)
        {
            // A shift with no start time yields all zeros instead of counting from the epoch.
            if (startUnix <= 0)
            {
                return (0, 0, 0m, 0m, 0m, 0m);
            }
            // A reversed range is clamped: start 1000 with end 900 becomes 1000 to 1000, which
            // counts only records stamped exactly at 1000.
            if (endUnix < startUnix)
            {
                endUnix = startUnix;
            }

            var inRepo = new ParkingInRecordRepository();
            var outRepo = new ParkingOutRecordRepository();
            var feeRepo = new ParkingFeesRepository();

            // Entries are the in records plus the out records whose InTime falls in the window, so
            // 4 plus 6 gives inCar 10. A null list counts as zero.
            var inCar = inRepo.LoadEntities(o => o.InTime >= startUnix && o.InTime <= endUnix)?.Count ?? 0;
            var outRecords = outRepo.LoadEntities(o => o.InTime >= startUnix && o.InTime <= endUnix)?.Count ?? 0;
            var outCar = outRepo.LoadEntities(o => o.OutTime >= startUnix && o.OutTime <= endUnix)?.Count ?? 0;
            decimal cashFee = 0m;
            decimal phoneFee = 0m;
            decimal valueCardFee = 0m;

            // Each fee record is bucketed by SumService.ClassifyPayChannel: 0 is cash, 1 is
            // stored-value card, and every other value counts as phone payment.
            foreach (var fee in feeRepo.LoadEntities(o => o.FeeTime >= startUnix && o.FeeTime <= endUnix) ?? new List<ParkingFees>())
            {
                var ch = SumService.ClassifyPayChannel(fee);
                if (ch == 0)
                {
                    cashFee += fee.PayMoney;
                }
                else if (ch == 1)
                {
                    valueCardFee += fee.PayMoney;
                }
                else
                {
                    phoneFee += fee.PayMoney;
                }
            }

            // TotalFee is the sum of the three buckets, so cash 10, card 5 and phone 3 give 18.
            // The tuple puts valueCardFee last, after totalFee.
            return (inCar + outRecords, outCar, cashFee, phoneFee, cashFee + phoneFee + valueCardFee, valueCardFee);
        }

        /// <summary>
        /// 将交班统计计算结果写入 HandOver 实体字段（确认交班时持久化快照）
        /// </summary>
        /// <param name="work">交班记录实体</param>
        /// <param name="endUnix">统计截止时间，null 则使用当前时间</param>
        public void ApplyShiftStats(HandOver work, long? endUnix = null)
        {
            // Leaves the entity untouched when it is null or has no start time.
            if (work == null || work.StartDate <= 0)
            {
                return;
            }

            // With no explicit end, the window closes now, so a call made at handover time
            // captures everything up to that moment. Nothing is saved until the caller runs
            // Update.
            var end = endUnix ?? DateTime.Now.ToUnixTimeStamp();
            var stats = AggregateForShift(work.StartDate, end);

            work.InCar = stats.inCar;
            work.OutCar = stats.outCar;
            work.CashFee = stats.cashFee;
            work.PhoneFee = stats.phoneFee;
            work.ValueCardFee = stats.valueCardFee;
            work.TotalFee = stats.totalFee;
        }

        /// <summary>
        /// Changes only the returned models, never the database, and only for finished shifts
        /// (IsFinished == 1). The window runs from each shift's StartDate to its EndDate; open
        /// shifts keep their stored values.
        /// </summary>
        private void FillFinishedWorkInfoBySum(List<HandOverModel> items)
        {
            if (items == null || items.Count == 0)
            {
                return;
            }

            foreach (var item in items)
            {
                if (item == null || item.IsFinished != 1)
                {
                    continue;
                }

                // All six fields at zero are taken to mean that no snapshot was stored. A finished
                // shift that really had no traffic is therefore recomputed on every listing and
                // comes out as zeros again.
                if (item.InCar == 0 && item.OutCar == 0 && item.TotalFee == 0 && item.CashFee == 0 && item.PhoneFee == 0 && item.ValueCardFee == 0)
                {
                    var stats = AggregateForShift(item.StartDate, item.EndDate);
                    item.InCar = stats.inCar;
                    item.OutCar = stats.outCar;
                    item.CashFee = stats.cashFee;
                    item.PhoneFee = stats.phoneFee;
                    item.ValueCardFee = stats.valueCardFee;
                    item.TotalFee = stats.totalFee;
                }
            }
        }


    }
}
