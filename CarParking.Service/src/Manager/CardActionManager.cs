/*
 * Wraps CardActionRepository so callers can read, filter, page, total and change card payment
 * records, each mapped to CardActionModel through the shared AutoMapper instance. Reads build
 * queries on the repository's LoadEntities and shape them here. Writes go through the repository
 * and are saved by committing its UnitOfWork right after. Every write catches all exceptions, logs
 * them with class name, method name and input, and reports failure through its return value
 * instead of throwing. Add also hands each saved payment to SumService.SumAction.
 */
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;


namespace CarParking.Service.Manager
{
    public class CardActionManager
    {
        /// <summary>
        /// Each manager instance creates its own repository, and every write below commits through
        /// this repository's UnitOfWork.
        /// </summary>
        private CardActionRepository modelRepository = new CardActionRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        private string _className = nameof(CardActionManager);
        public List<CardActionModel> GetAll()
        {
            // Newest first; UpdateDate is compared with ToUnixTimeStamp values elsewhere, so it
            // holds a numeric timestamp and the latest change comes first.
            var entityList = modelRepository.LoadEntities().OrderByDescending(o => o.UpdateDate);
            return _mapper.Map<List<CardActionModel>>(entityList);
        }
        public decimal GetCount(CardTypeEnum type)
        {
            // CardTypeEnum.Temp maps to OpKind 0 and every other card type to 1, so all non-Temp
            // values total the same set of records.
            var kind = type == CardTypeEnum.Temp ? 0 : 1;
            return modelRepository.LoadEntities().Where(o => o.OpKind == kind).Sum(o => o.OpMoney);
        }
        public decimal GetCount(CardTypeEnum type, DateTime dt)
        {
            var kind = type == CardTypeEnum.Temp ? 0 : 1;
            // Adds a lower bound only: records with UpdateDate at or after dt as a Unix timestamp,
            // so passing today's midnight totals everything from then on.
            return modelRepository.LoadEntities().Where(o => o.OpKind == kind && o.UpdateDate >= dt.ToUnixTimeStamp()).Sum(o => o.OpMoney);
        }
        public CardActionModel ToModel(CardAction entity)
        {
            return _mapper.Map<CardActionModel>(entity);
        }
        public CardAction GetById(int id)
        {
            // Returns null when no record has this id.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// Builds one filter from the request, then returns either every match for export or one
        /// sorted page with the total match count; on any exception it logs and returns the empty
        /// result created first.
        /// </summary>
        public PagedResult<CardActionModel> GetAllPaged(CardActionRequest request)
        {
            PagedResult<CardActionModel> pageList = new PagedResult<CardActionModel>();
            try
            {
                var pre = PredicateBuilder.True<CardAction>();
                // A negative OpKind means no kind filter, so records of both kinds are kept.
                if (request.OpKind >= 0)
                {
                    pre = pre.And(p => p.OpKind == request.OpKind);
                }
                if (!String.IsNullOrEmpty(request.CarNo))
                {
                    // Substring match, so part of a plate finds every record containing it;
                    // GetByCarNo needs an exact match.
                    pre = pre.And(p => p.CarNo.Contains(request.CarNo));
                }

                // A default StartTime (DateTime.MinValue) means no lower bound; any later value
                // bounds UpdateDate by its timestamp, time of day included.
                if (request.StartTime.Date > DateTime.MinValue.Date)
                {
                    pre = pre.And(p => p.UpdateDate >= request.StartTime.ToUnixTimeStamp());
                }
                // Only an EndTime on DateTime.MaxValue's date skips the upper bound.
                if (request.EndTime.Date < DateTime.MaxValue.Date)
                {
                    pre = pre.And(p => p.UpdateDate <= request.EndTime.ToUnixTimeStamp());
                }
                if (request.IsExport)
                {
                    // Export ignores Page, PageSize and SortName, loads every match unsorted and
                    // uses the list length as the count.
                    var data = modelRepository.LoadEntities(pre).ToList();
                    return new PagedResult<CardActionModel>(_mapper.Map<List<CardActionModel>>(data), data.Count);
                }
                Expression<Func<CardAction, object>> sort = null; ;
                switch (request.SortName)
                {
                    case "CarNo":
                        sort = (u => u.CarNo); break;
                    case "CardName":
                        sort = (u => u.CardName); break;
                    case "ValidFrom":
                    case "ValidFromName":
                        sort = (u => u.ValidFrom); break;
                    case "ValidEnd":
                    case "ValidEndName":
                        sort = (u => u.ValidEnd); break;
                    case "OpMoney":
                        sort = (u => (double)u.OpMoney); break;
                    case "UpdateUser":
                        sort = (u => u.UpdateUser); break;
                    case "UpdateDate":
                    case "UpdateDateName":
                        sort = (u => u.UpdateDate); break;
                    case "Remark":
                        sort = (u => u.Remark); break;
                    default:
                        // Unknown or empty sort names fall back to UpdateDate and rewrite
                        // request.SortName, so the caller's request shows the sort actually used.
                        sort = (u => u.UpdateDate);
                        request.SortName = "UpdateDate";
                        break;

                }
                var count = 0;
                // The repository sets count to the number of filtered records before paging and
                // receives the negation of IsDesc as its direction flag.
                var data2 = modelRepository.LoadEntities<object>(request.Page, request.PageSize, out count, pre, sort, !request.IsDesc);
                return new PagedResult<CardActionModel>(_mapper.Map<List<CardActionModel>>(data2), count);
            }
            catch (Exception e)
            {
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(GetAllPaged), request);
            }
            return pageList;
        }
        /// <summary>
        /// If adding or committing throws, a blank CardAction is returned; if only SumService
        /// throws, the record stays saved and is returned.
        /// </summary>
        public CardAction Add(CardAction entity)
        {
            var csl = new CardAction();
            try
            {
                csl = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
                // Runs only after Commit succeeds, so totals follow saved payments only; it
                // receives the passed entity, not the returned one.
                SumService.SumAction(entity);
            }
            catch (Exception e)
            {
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Add), entity);
            }

            return csl;
        }
        /// <summary>
        /// True unless updating or committing throws; the error is logged, not rethrown.
        /// </summary>
        public bool Update(CardAction entity)
        {
            var flag = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                flag = false;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Update), entity);
            }
            return flag;


        }

        public bool Delete(int id)
        {
            var flag = true;
            try
            {
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                flag = false;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Delete), id);
            }
            return flag;
        }
        /// <summary>
        /// Returns the repository's count, or -1 when deleting or committing throws, so failure
        /// differs from a 0 count.
        /// </summary>
        public async Task<int> DeleteRange(List<int> ids)
        {
            var cnt = 0;
            try
            {
                cnt = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                cnt = -1;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(DeleteRange), ids);
            }
            return cnt;
        }
        public List<CardAction> GetByCarNo(string carNo)
        {
            // Exact plate match over all records, returned as entities rather than models.
            return modelRepository.LoadEntities().Where(e => e.CarNo == carNo).ToList();
        }
    }
}
