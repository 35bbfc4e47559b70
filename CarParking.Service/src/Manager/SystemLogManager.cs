/*
 * Writes and reads audit log rows for gates and staff actions. Way and User build a SystemLog with
 * a type, a source, a key and a Unix timestamp of the local current time, then pass it to Add,
 * which stores and commits it at once. Readers can match on LogKey and type, take the newest rows
 * for one gate, or use the combined filter in GetAllPaged, which serves both paged lists and full
 * exports. Each instance owns its own repository, and failures in the paged and write methods are
 * logged rather than thrown.
 */
using System.Linq.Expressions;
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
namespace CarParking.Service.Manager
{
    /// <summary>
    /// 系统日志业务处理
    /// </summary>
    public class SystemLogManager
    {
        /// <summary>
        /// Created per manager instance; every read and commit below goes through this one
        /// repository and its UnitOfWork.
        /// </summary>
        private SystemLogRepository modelRepository = new SystemLogRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        private string _className = "SystemLogManager";

        /// <summary>
        /// 写入出入口日志
        /// </summary>
        /// <param name="wayId">出入口ID</param>
        /// <param name="orderId">订单Key</param>
        /// <param name="title">日志标题</param>
        /// <param name="desc">日志描述</param>
        /// <param name="data">日志数据</param>
        public void Way(int wayId, string orderId, string title, string desc, string data = "")
        {
            // Source stores the gate ID as decimal text, the same form GetRecentByWay compares
            // against, and the order ID goes into LogKey so GetByKey can find every entry for one
            // order.
            var item = new SystemLog()
            {
                LogType = LogTypeEnum.Way,
                Source = wayId.ToString(),
                LogTitle = title,
                LogDesc = desc,
                LogData = data,
                CreateDate = DateExtensions.ToUnixTimeStamp(DateTime.Now),
                LogKey = orderId,
            };
            // The entity returned by Add is discarded, so a failed write shows up only in the
            // error log.
            Add(item);
        }

        /// <summary>
        /// 写入用户操作日志
        /// </summary>
        /// <param name="operatorName">操作人</param>
        /// <param name="logKey">日志Key</param>
        /// <param name="title">日志标题</param>
        /// <param name="data">日志数据</param>
        public void User(string operatorName, string logKey, string title, string desc = "", string data = "")
        {
            // Null text arguments are stored as empty strings, and an empty desc falls back to the
            // title, so User("admin", "42", "Edit gate") stores "Edit gate" as both title and
            // description.
            var item = new SystemLog()
            {
                LogType = LogTypeEnum.User,
                Source = operatorName ?? "",
                LogKey = logKey ?? "",
                LogTitle = title ?? "",
                LogDesc = !string.IsNullOrEmpty(desc) ? desc : (title ?? ""),
                LogData = data ?? "",
                CreateDate = DateExtensions.ToUnixTimeStamp(DateTime.Now),
            };
            Add(item);
        }

        /// <summary>
        /// Matches LogKey exactly across all log types and maps every matching row.
        /// </summary>
        public List<SystemLogModel> GetByKey(string key)
        {
            var list = modelRepository.LoadEntities().Where(e => e.LogKey == key);
            return _mapper.Map<List<SystemLogModel>>(list);
        }

        public List<SystemLogModel> GetByKey(string key, LogTypeEnum logType)
        {
            var list = modelRepository.LoadEntities().Where(e => e.LogKey == key && e.LogType == logType);
            return _mapper.Map<List<SystemLogModel>>(list);
        }

        /// <summary>
        /// Hands back the repository's LoadAll query unfiltered and unmapped, so callers add their
        /// own filtering and receive entities rather than models.
        /// </summary>
        public IQueryable<SystemLog> GetBySource()
        {
            return modelRepository.LoadAll();
        }

        public List<SystemLogModel> GetRecentByWay(int wayId, int take = 100)
        {
            // A non-positive gate ID or limit returns an empty list without querying.
            if (wayId <= 0 || take <= 0) return new List<SystemLogModel>();
            var source = wayId.ToString();
            // Newest first by CreateDate, and in the same second the last written first, capped at
            // take rows; with take = 100 and 250 stored rows for the gate, only the 100 latest are
            // returned.
            var list = modelRepository.LoadEntities()
                .Where(e => e.LogType == LogTypeEnum.Way && e.Source == source)
                .OrderByDescending(e => e.CreateDate)
                .ThenByDescending(e => e.Id)
                .Take(take)
                .ToList();
            return _mapper.Map<List<SystemLogModel>>(list);
        }

        public SystemLogModel ToModel(SystemLog entity)
        {
            return _mapper.Map<SystemLogModel>(entity);
        }

        /// <summary>
        /// 获取系统日志列表
        /// </summary>
        public List<SystemLogModel> GetAll()
        {
            // Oldest first, since CreateDate sorts ascending here.
            var list = modelRepository.LoadEntities().OrderBy(o => o.CreateDate);
            return _mapper.Map<List<SystemLogModel>>(list);
        }

        /// <summary>
        /// 根据Id获取系统日志
        /// </summary>
        /// <param name="id"></param>
        public SystemLog? GetById(int id)
        {
            // Returns the entity rather than a model, or null when no row has this ID.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// 获取系统日志列表（分页）
        /// </summary>
        public PagedResult<SystemLogModel> GetAllPaged(SystemLogRequest request, string desc = "")
        {
            var result = new PagedResult<SystemLogModel>();
            try
            {
                // Starts from an always-true predicate and ANDs one clause per supplied criterion,
                // so an empty request matches every row.
                var predict = PredicateBuilder.True<SystemLog>();
                if (!string.IsNullOrEmpty(request.LogKey))
                {
                    predict = predict.And(p => p.LogKey.Contains(request.LogKey));
                }
                if (!string.IsNullOrEmpty(request.LogTitle))
                {
                    predict = predict.And(p => p.LogTitle.Contains(request.LogTitle));
                }
                if (request.LogType != LogTypeEnum.Unkown)
                {
                    predict = predict.And(p => p.LogType == request.LogType);
                }
                // "-1" counts as no source filter, like an empty value; any other text is a
                // substring match, so "1" also matches the sources "10" and "21".
                if (!string.IsNullOrEmpty(request.Source) && request.Source != "-1")
                {
                    predict = predict.And(p => p.Source.Contains(request.Source));
                }
                // DateTime.MinValue and DateTime.MaxValue mean no bound; otherwise each bound is
                // converted with the same ToUnixTimeStamp used when writing, and both ends are
                // inclusive.
                if (request.StartTime != DateTime.MinValue)
                {
                    predict = predict.And(p => p.CreateDate >= request.StartTime.ToUnixTimeStamp());
                }
                if (request.EndTime != DateTime.MaxValue)
                {
                    predict = predict.And(p => p.CreateDate <= request.EndTime.ToUnixTimeStamp());
                }
                // Free-text search hits either the title or the description, on top of any
                // LogTitle filter above.
                if (!string.IsNullOrWhiteSpace(desc))
                {
                    predict = predict.And(p => p.LogTitle.Contains(desc) || p.LogDesc.Contains(desc));
                }
                //导出
                if (request.IsExport)
                {
                    // Export ignores paging and sorting and returns every matching row, with the
                    // count taken from the list itself.
                    var listAll = modelRepository.LoadEntities(predict).ToList();
                    return new PagedResult<SystemLogModel>(_mapper.Map<List<SystemLogModel>>(listAll), listAll.Count);
                }
                //获取总行数
                Expression<Func<SystemLog, object>> order = null;
                // An unknown, empty or null sort name falls back to CreateDate, the same key as
                // the explicit "CreateDate" case.
                switch (request.SortName)
                {
                    case "LogKey":
                        order = u => u.LogKey;
                        break;
                    case "LogTitle":
                        order = u => u.LogTitle;
                        break;
                    case "Source":
                        order = u => u.Source;
                        break;
                    case "CreateDate":
                        order = u => u.CreateDate;
                        break;
                    default:
                        order = u => u.CreateDate;
                        break;
                }
                var rowCount = 0;
                // The repository fills rowCount through the out argument and receives the negation
                // of IsDesc as its last argument; the page and that total are wrapped together.
                var list = modelRepository.LoadEntities(request.Page, request.PageSize, out rowCount, (predict), order, !request.IsDesc);
                return new PagedResult<SystemLogModel>(_mapper.Map<List<SystemLogModel>>(list), rowCount);
            }
            catch (Exception ex)
            {
                // On any failure the error is logged with the request, and the empty result
                // created at the start is returned, so callers see no rows instead of an
                // exception.
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            return result;
        }

        /// <summary>
        /// 添加系统日志
        /// </summary>
        public SystemLog Add(SystemLog entity)
        {
            // If Add or Commit throws, this blank SystemLog is returned rather than null.
            var result = new SystemLog();
            try
            {
                result = modelRepository.Add(entity);
                // Each add commits at once, so every log entry is saved on its own.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }
            return result;
        }

        /// <summary>
        /// 修改系统日志
        /// </summary>
        public bool Update(SystemLog entity)
        {
            var result = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {

                // Failure is reported only through the false return and the error log.
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }
            return result;
        }

        /// <summary>
        /// 根据Id删除系统日志
        /// </summary>
        public bool Delete(int id)
        {
            var result = true;
            try
            {
                // Deletion and commit share one try block, so a failed commit also yields false.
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
        /// 根据Ids批量删除系统日志
        /// </summary>
        public async Task<int> DeleteRange(List<long> ids)
        {
            var result = 0;
            try
            {
                // The count comes from the repository; it becomes -1 when the deletion or the
                // later Commit throws.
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
    }
}
