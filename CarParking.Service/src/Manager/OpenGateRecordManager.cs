/*
 * Keeps the log of manual barrier openings. It lists records newest first, fetches one by id,
 * serves filtered and sorted pages or an unpaged export, and adds, updates and deletes records.
 * Every method goes through the single repository this manager creates, and each write counts as
 * done only after a commit on that repository's unit of work. Entities become view models through
 * the shared AutoMapper instance. Failures in paging and in writes are caught and logged with the
 * method name and input, then reported as an empty page, null, a false flag or -1 instead of an
 * exception.
 */
using AutoMapper;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.DAL.Request;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;



namespace CarParking.Service.Manager
{
    /// <summary>
    ///开闸记录
    /// </summary>
    public class OpenGateRecordManager
    {
        /// <summary>
        /// Created per manager instance, so all reads and writes made through one manager share
        /// this repository and its unit of work.
        /// </summary>
        OpenGateRecordRepository modelRepository = new OpenGateRecordRepository();

        /// <summary>
        /// Shared mapper from the DAL, used for every entity-to-model conversion in this manager.
        /// </summary>
        IMapper _mapper = CarParking.DAL.AutoMap.Mapper;

        ILogServices _log = new LogServices();

        /// <summary>
        /// Passed to the logger as the source name of every error this manager records.
        /// </summary>
        string _className = "OpenGateReasonManager";
        /// <summary>  
        /// 获取所有记录
        /// </summary>  
        /// <returns>返回所有记录</returns>  
        public List<OpenGateRecordModel> GetAll()
        {
            //获取所有的记录信息
            var list = modelRepository.LoadEntities().OrderByDescending(o => o.CreateDate);

            //映射
            return this._mapper.Map<List<OpenGateRecordModel>>(list);
        }

        /// <summary>  
        /// 通过主键获取指定的entity对象
        /// </summary>  
        /// <param id="id">主键Id</param>  
        /// <returns>entity对象</returns>  
        public OpenGateRecord GetById(int id)
        {
            //获取所有的记录信息
            var list = modelRepository.LoadEntities();

            //过滤
            var entity = list.FirstOrDefault(item => item.Id == id);

            //返回
            return entity;
        }

        /// <summary>
        /// Lets callers turn an entity from GetById, which returns the raw entity, into the same
        /// model shape that the list methods produce.
        /// </summary>
        public OpenGateRecordModel ToModel(OpenGateRecord item)
        {
            return _mapper.Map<OpenGateRecordModel>(item);
        }
        /// <summary>
        /// 根据条件分页获取数据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PagedResult<OpenGateRecordModel> GetAllPaged(OpenGateRecordRequest request)
        {
            // Returned only when an exception is caught, so a failed query gives the caller an
            // empty page rather than an error.
            PagedResult<OpenGateRecordModel> result = new PagedResult<OpenGateRecordModel>();

            try
            {
                // Starts from an always-true predicate so each optional filter below can be ANDed
                // onto it; with no filters set, every record matches.
                var expression = PredicateBuilder.True<OpenGateRecord>();

                //添加查询条件
                if (!string.IsNullOrEmpty(request.Username))
                {
                    expression = expression.And(p => p.Username.Contains(request.Username));
                }

                // An unset DateTime is DateTime.MinValue, so the lower bound applies only when a
                // real start was given; CreateDate is compared with the Unix timestamp of that
                // moment.
                if (request.StartTime.Date > DateTime.MinValue.Date)
                {
                    expression = expression.And(p => p.CreateDate >= request.StartTime.ToUnixTimeStamp());
                }

                // The upper bound is skipped only when EndTime falls on the last representable
                // day, for example when it is DateTime.MaxValue.
                if (request.EndTime.Date < DateTime.MaxValue.Date)
                {
                    expression = expression.And(p => p.CreateDate <= request.EndTime.ToUnixTimeStamp());
                }

                //创建排序lambada表达式
                if (request.IsExport)
                {
                    //导出

                    //获取数据
                    var list1 = modelRepository.LoadEntities(expression).ToList();

                    //映射并返回
                    return new PagedResult<OpenGateRecordModel>(_mapper.Map<List<OpenGateRecordModel>>(list1), list1.Count);
                }

                Expression<Func<OpenGateRecord, object>>? keySelector = null;

                // Turns the requested column name into a sort key; a null or unknown name falls to
                // the default case and sorts by CreateDate.
                switch (request.SortName)
                {
                    // The way-name column is sorted by WayId, so its order follows the ids, not
                    // the names in alphabetical order.
                    case nameof(OpenGateRecordModel.WayName):
                        keySelector = u => u.WayId;
                        break;
                    case nameof(OpenGateRecord.Username):
                        keySelector = u => u.Username;
                        break;
                    case nameof(OpenGateRecord.Reason):
                        keySelector = u => u.Reason;
                        break;
                    case nameof(OpenGateRecord.CreateDate):
                    // Both the raw timestamp column and the model's formatted date column sort by
                    // the same CreateDate value.
                    case nameof(OpenGateRecordModel.CreateDateName):
                        keySelector = u => u.CreateDate;
                        break;
                    default:
                        keySelector = u => u.CreateDate;
                        break;
                }

                var totalCount = 0;
                // The repository filters, sorts and pages the records, and sets totalCount to the
                // number that matched before paging; the last argument is the inverse of IsDesc.
                var list = modelRepository.LoadEntities(request.Page, request.PageSize, out totalCount, expression, keySelector, !request.IsDesc);

                return new PagedResult<OpenGateRecordModel>(_mapper.Map<List<OpenGateRecordModel>>(list), totalCount);
            }
            catch (Exception ex)
            {
                // The error is only logged; control then falls through and returns the empty
                // result.
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(GetAllPaged), request);
            }

            return result;
        }

        /// <summary>
        /// 添加
        /// </summary>  
        /// <param name="entity">外部查询传入参数</param>  
        /// <returns>添加的entity对象</returns>  
        public OpenGateRecord Add(OpenGateRecord entity)
        {
            // Set to null when the repository's Add or the commit throws, so the caller can tell
            // that the record was not saved; the failure is also logged.
            OpenGateRecord persistedEntity = new OpenGateRecord();

            try
            {

                persistedEntity = modelRepository.Add(entity);

                // The repository's Add is made durable here; records added without this commit are
                // not saved by this method.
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
        public bool Update(OpenGateRecord entity)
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
            // True unless deleting or committing throws; the result does not say whether a record
            // with this id existed.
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
            // Holds the count reported by the repository, or -1 when deleting or committing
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
