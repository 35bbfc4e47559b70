/*
 * Keeps holiday calendar records through CalendarRepository and turns them into lists of weekend
 * and holiday periods. Reads go through LoadEntities and are mapped to CalendarModel with the
 * shared AutoMapper instance. Writes call the repository and then UnitOfWork.Commit. Errors are
 * logged and returned as null, false or -1 instead of being thrown. CheckRepeat compares unix
 * timestamps to find a stored record that overlaps a new range. GetByRange fetches the records
 * that overlap a span through GetByDateRange and fills the gaps between them with Saturday–Sunday
 * periods built by CreateHoliday.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Request;
using CarParking.DAL.Repository;
using AutoMapper;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.Comm.Extension;
using System.Threading.Tasks;
using CarParking.Comm.Helper;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace CarParking.Service.Manager
{
    /// <summary>
    /// 假日設定
    /// </summary>
    public class CalendarManager
    {
        /// <summary>
        /// 資料存取物件
        /// </summary>
        CalendarRepository modelRepository = new CalendarRepository();

        #region 宣告Logger實體
        /// <summary>
        /// AutoMapper Object
        /// </summary>
        IMapper _mapper = AutoMap.Mapper;

        /// <summary>
        /// Log
        /// </summary>
        ILogServices _log = new LogServices();

        /// <summary>
        /// 類別名稱
        /// </summary>
        private string _className = "CalendarManager";
        #endregion

        /// <summary>
        /// 假日設定取得
        /// </summary>
        /// <returns></returns>
        public List<CalendarModel> GetAll()
        {
            // Ordered by CalendarName, so the full unfiltered list comes back alphabetically.
            var list = modelRepository.LoadEntities().OrderBy(o => o.CalendarName);

            return _mapper.Map<List<CalendarModel>>(list);
        }

        /// <summary>
        /// 轉換成Model
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public CalendarModel ToModel(Calendar entity)
        {
            return _mapper.Map<CalendarModel>(entity);
        }

        /// <summary>
        /// 假日設定取得
        /// </summary>
        /// <returns></returns>
        public Calendar GetById(int id)
        {
            // Returns the entity itself rather than a model, or null when no record has that id.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// 取得假日設定
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PagedResult<CalendarModel> GetAllPaged(CalendarRequest request)
        {
            // Returned only when an exception is caught, so a failed query reaches the caller as
            // an empty result.
            PagedResult<CalendarModel> pagedResult = new PagedResult<CalendarModel>();
            try
            {
                #region 條件
                // Starts from an always-true predicate so optional filters can be AND-ed on; with
                // no CalendarName every record matches.
                Expression<Func<Calendar, bool>> predicate = PredicateBuilder.True<Calendar>();

                //條件查詢
                if (!string.IsNullOrEmpty(request.CalendarName))
                {
                    // This is a substring match on the name; a null or empty filter adds no
                    // condition.
                    predicate = predicate.And(p => p.CalendarName.Contains(request.CalendarName));
                }
                #endregion

                #region Export Data

                // Export skips sorting and paging and returns every matching record, with the
                // total set to the list length.
                if (request.IsExport)
                {
                    var list = modelRepository.LoadEntities(predicate).ToList();
                    return new PagedResult<CalendarModel>(_mapper.Map<List<CalendarModel>>(list), list.Count);
                }
                #endregion

                #region 排序

                Expression<Func<Calendar, object>> sortExpression = null;

                // The raw field name and its display variant (for example StartDate and
                // StartDateName) map to the same column; an unknown or null SortName falls to the
                // default and sorts by CalendarName.
                switch (request.SortName)
                {
                    case "CalendarName":
                        sortExpression = u => u.CalendarName;
                        break;
                    case "StartDate":
                    case "StartDateName":
                        sortExpression = u => u.StartDate;
                        break;
                    case "EndDate":
                    case "EndDateName":
                        sortExpression = u => u.EndDate;
                        break;
                    case "IsHoliday":
                    case "IsHolidayName":
                        sortExpression = u => u.IsHoliday;
                        break;
                    default:
                        sortExpression = u => u.CalendarName;
                        break;
                }
                #endregion

                #region 分頁&取得資料
                int count = 0;
                // The last argument is the negation of IsDesc. The out count receives the total
                // number of matching rows for the pager.
                var pagedList = modelRepository.LoadEntities(request.Page, request.PageSize, out count, predicate, sortExpression, !request.IsDesc);

                return new PagedResult<CalendarModel>(_mapper.Map<List<CalendarModel>>(pagedList), count);
                #endregion
            }
            catch (Exception ex)
            {
                _log.LogError(ex.GetExceptionMessage(), _className, nameof(GetAllPaged), request);
            }
            return pagedResult;
        }

        /// <summary>
        /// 新增Model
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public Calendar Add(Calendar entity)
        {
            Calendar result = new Calendar();
            try
            {
                // Commit runs only after Add returns. If either step throws, the result is set to
                // null, so callers must check for null.
                result = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = null;
                _log.LogError(ex.GetExceptionMessage(), _className, nameof(Add), entity);
            }
            return result;
        }

        /// <summary>
        /// 修改Model
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(Calendar entity)
        {
            bool result = true;
            try
            {
                // Any exception from the update or the commit is logged and reported as false.
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, nameof(Update), entity);
            }
            return result;

        }

        /// <summary>
        /// 刪除Model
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
                _log.LogError(ex.GetExceptionMessage(), _className, nameof(Delete), id);
            }
            return result;
        }

        /// <summary>
        /// 批次刪除Model
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            int number = 0;
            try
            {
                // The repository's count is passed back as is; -1 marks a failure, so callers can
                // tell it apart from 0 deleted rows.
                number = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                number = -1;
                _log.LogError(ex.GetExceptionMessage(), _className, nameof(DeleteRange), ids);
            }
            return number;
        }

        /// <summary>
        /// 新增時間重疊檢查
        /// </summary>
        /// <param name="startDate">開始時間</param>
        /// <param name="endDate">結束時間</param>
        /// <returns></returns>
        public bool CheckRepeat(string startDate, string endDate, int id = 0)
        {
            // Returns true when the given range overlaps a stored record. Example: stored 1 to 5
            // Mar, new 3 to 8 Mar; the first check finds the stored record, because its start is
            // on or before 3 Mar and its end is not before it.
            bool blRC = true;

            var list = modelRepository.LoadEntities().Where(item => id <= 0 || item.Id != id);
            // Both strings are parsed with Convert.ToDateTime, which throws on unparsable text.
            // They are then converted with ToUnixTimeStamp so they compare with the stored long
            // StartDate and EndDate.
            long dt1 = Convert.ToDateTime(startDate).ToUnixTimeStamp();
            long dt2 = Convert.ToDateTime(endDate).ToUnixTimeStamp();

            // 起始時間交錯
            Calendar entity = list.FirstOrDefault(item => item.StartDate <= dt1 && !(item.EndDate < dt1));

            // The three lookups look for a record containing the new start, then one containing
            // the new end, then one lying wholly inside the new range. Both ends are inclusive
            // because of the !(EndDate < x) form.
            if (entity == null)
            {
                // 結束時間交錯
                entity = list.FirstOrDefault(item => item.StartDate <= dt2 && !(item.EndDate < dt2));

                if (entity == null)
                {
                    // 整個區間交錯
                    entity = list.FirstOrDefault(item => dt1 <= item.StartDate && !(dt2 < item.EndDate));

                    // Reached only when the first two checks found nothing; a match here also
                    // counts as overlap.
                    blRC = (entity != null);
                }
            }

            // 編輯時驗證
            if (entity != null && id > 0 && entity.Id == id)
            {
                // When editing, the record being edited is left out of the lookups above, so only
                // another record can be reported as overlapping.
                blRC = false;
            }

            return blRC;
        }

        /// <summary>
        /// 依區間時間取得資料
        /// </summary>
        /// <param name="dateStart"></param>
        /// <param name="dateEnd"></param>
        /// <returns></returns>
        public List<Calendar> GetByDateRange(DateTime dateStart, DateTime dateEnd)
        {
            // Every record that overlaps the window is returned: it starts on or before dateEnd and
            // ends on or after dateStart.
            return modelRepository.LoadEntities().Where(item => item.StartDate.FromUnixTimeStamp() <= dateEnd && item.EndDate.FromUnixTimeStamp() >= dateStart).ToList();
        }

        /// <summary>
        /// 依區間取得休假日設定
        /// </summary>
        /// <param name="startDt"></param>
        /// <param name="endDt"></param>
        /// <returns></returns>
        public List<CalendarRunning> GetByRange(DateTime startDt, DateTime endDt)
        {
            // Overlapping records are processed in the order GetByDateRange returns them; no
            // sorting is applied here.
            List<Calendar> calendarList = GetByDateRange(startDt, endDt);
            List<CalendarRunning> holidayRangeList = new List<CalendarRunning>();

            // 若查不到休假設定預設週六日為假日
            if (calendarList.Count == 0)
            {
                // With no overlapping record, every Saturday–Sunday in the span is produced by
                // CreateHoliday.
                holidayRangeList = CreateHoliday(holidayRangeList, startDt, endDt);
            }
            else
            {
                // range1 tracks where the last processed record ended; range2 holds the start of
                // the last record that began after range1.
                DateTime range1 = startDt;
                DateTime range2 = range1;

                for (int i = 0; i < calendarList.Count; i++)
                {
                    DateTime start = calendarList[i].StartDate.FromUnixTimeStamp();

                    #region 休假設定日、假日交錯情況理論上不會有交集，先不判斷可能衝突的設定
                    // 只有區間中有設定假日才塞入區間假日，ex:上班日區間
                    if (range1 < start)
                    {
                        // The gap from range1 up to this record's start gets weekend periods
                        // before the record itself is considered.
                        range2 = start;
                        holidayRangeList = CreateHoliday(holidayRangeList, range1, range2);

                        // Only records with IsHoliday == 1 add their own period. Other records add
                        // nothing but still advance range1 below, so no weekend periods are
                        // generated inside them.
                        if (calendarList[i].IsHoliday == 1)
                        {
                            holidayRangeList.Add(
                                new CalendarRunning()
                                {
                                    IsCheck = false,
                                    StartDate = start,
                                    EndDate = calendarList[i].EndDate.FromUnixTimeStamp(),
                                });
                        }
                    }
                    else
                    {
                        if (calendarList[i].IsHoliday == 1)
                        {
                            holidayRangeList.Add(
                                new CalendarRunning()
                                {
                                    IsCheck = false,
                                    StartDate = start,
                                    EndDate = calendarList[i].EndDate.FromUnixTimeStamp(),
                                });
                        }
                    }

                    // The next gap starts where this record ends.
                    range1 = calendarList[i].EndDate.FromUnixTimeStamp();
                }

                // After the loop, weekend periods are filled from the last record's end either to
                // range2 or, failing that, to the current time; endDt is not used as the bound
                // here.
                if (range1 < range2) // 判斷有區間設定且當前時間在假日時間內
                {
                    holidayRangeList = CreateHoliday(holidayRangeList, range1, range2);
                }
                else if (range1 < DateTime.Now) // 假日區間無法完全涵蓋目前時間，要計算差距
                {
                    holidayRangeList = CreateHoliday(holidayRangeList, range1, DateTime.Now);
                }
                #endregion
            }

            return holidayRangeList;
        }

        /// <summary>
        /// 依區間設定假日
        /// </summary>
        /// <param name="holidays"></param>
        /// <param name="dtStart"></param>
        /// <param name="dtEnd"></param>
        /// <returns></returns>
        private static List<CalendarRunning> CreateHoliday(List<CalendarRunning> holidays, System.DateTime dtStart, System.DateTime dtEnd)
        {
            // Appends to the holidays list passed in and returns that same list. The loop visits
            // the ceiling of the span in days plus one, so a partial day at either end is still
            // visited. Example: Fri 10:00 to Sun 12:00 is 2.08 days, ceiling 3, plus 1 gives 4
            // days: Fri, Sat, Sun, Mon.
            TimeSpan diff = (dtEnd - dtStart);

            int days = Formatter.ToInt(Math.Ceiling(diff.TotalDays)) + 1;

            for (int i = 0; i < days; i++)
            {
                // Each day is cut to midnight by formatting it as yyyy/MM/dd and parsing it back.
                // A period can therefore start at the midnight before dtStart; a Saturday 10:00
                // start yields a period from Saturday 00:00.
                DateTime sDt = Formatter.ToDateTime(dtStart.AddDays(i).ToString("yyyy/MM/dd"));
                DateTime eDt = sDt; // 原始時間

                if (sDt.DayOfWeek == DayOfWeek.Saturday || sDt.DayOfWeek == DayOfWeek.Sunday)
                {
                    // A Saturday period runs to Monday 00:00, and i is bumped so Sunday is not
                    // added again. A span whose first weekend day is a Sunday gives Sunday 00:00
                    // to Monday 00:00.
                    if (sDt.DayOfWeek == DayOfWeek.Saturday)
                    {
                        eDt = sDt.AddDays(2);
                        i++; // 週日不檢查
                    }
                    else if (sDt.DayOfWeek == DayOfWeek.Sunday)
                    {
                        eDt = sDt.AddDays(1);
                    }

                    // The end is clipped to dtEnd. In the example, Saturday's Monday 00:00 end
                    // passes Sun 12:00, so the period becomes Sat 00:00 to Sun 12:00.
                    if (eDt > dtEnd)
                    {
                        eDt = dtEnd;
                    }

                    // A zero-length period, where clipping made the end equal to the start, is
                    // dropped.
                    if (sDt != eDt)
                    {
                        holidays.Add(
                            new CalendarRunning()
                            {
                                IsCheck = false,
                                StartDate = sDt,
                                EndDate = eDt,
                            });
                    }
                }
            }

            return holidays;
        }
    }
}
