/*
 * Serves discount-ticket records to callers. Read methods query the repository and map entities to
 * DiscountTicketModel through the shared AutoMapper instance. Write methods change the repository,
 * then commit its unit of work. GetAllPaged builds a filter from the request, then returns either
 * every match for export or one sorted page with a total count. Every write method catches all
 * exceptions, logs them with the class and method name, and reports failure through its return
 * value instead of throwing.
 */
using CarParking.Comm;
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
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace CarParking.Service.Manager
{
    public class DiscountTicketManager
    {
        /// <summary>
        /// Each manager instance creates its own repository, and every method in the class reads
        /// and writes through it.
        /// </summary>
        DiscountTicketRepository modelRepository = new DiscountTicketRepository();
        private AutoMapper.IMapper _mapper = AutoMap.Mapper;
        ILogServices _log = new LogServices();
        string _className = " DiscountTicketManager";

        public List<DiscountTicketModel> GetByCarNo(string carNo)
        {
            // Matches the plate exactly, not as a substring, so an unknown plate yields an empty
            // list.
            var entity = modelRepository.LoadEntities().Where(e => e.CarNo == carNo);
            return this._mapper.Map<List<DiscountTicketModel>>(entity);
        }

        public DiscountTicketModel ToModel(DiscountTicket entity)
        {
            return this._mapper.Map<DiscountTicketModel>(entity);
        }
        public List<DiscountTicketModel> GetAll()
        {
            // Sorting by CarNo groups each vehicle's tickets together in the mapped list.
            var entity = modelRepository.LoadEntities().OrderBy(o => o.CarNo);
            return this._mapper.Map<List<DiscountTicketModel>>(entity);
        }

        public List<DiscountTicketModel> GetAll(int discountId)
        {
            // Unsorted, unlike the parameterless overload; the order is whatever the repository
            // query yields.
            var entity = modelRepository.LoadEntities().Where(o => o.DiscountId == discountId);
            return this._mapper.Map<List<DiscountTicketModel>>(entity);
        }

        public DiscountTicket GetById(int id)
        {
            // Returns the raw entity rather than a model, and null when no ticket has this id.
            var item = modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
            return item;
        }

        public PagedResult<DiscountTicketModel> GetAllPaged(DiscountTicketRequest request)
        {
            var data = new PagedResult<DiscountTicketModel>();
            try
            {
                // Starts from an always-true predicate so each optional filter can be And-ed on;
                // with no filters set, every ticket matches.
                var whereExpr = PredicateBuilder.True<DiscountTicket>();

                if (!string.IsNullOrEmpty(request.CarNo))
                {
                    whereExpr = whereExpr.And(p => p.CarNo.Contains(request.CarNo));
                }
                if (request.DiscountId > 0)
                {
                    whereExpr = whereExpr.And(p => p.DiscountId == request.DiscountId);
                }
                // A negative IsUsed turns this filter off; for example, -1 returns used and unused
                // tickets alike, while 0 or 1 selects exactly that value.
                if (request.IsUsed >= 0)
                {
                    whereExpr = whereExpr.And(p => p.IsUsed == request.IsUsed);
                }
                // Export ignores Page, PageSize and SortName, and its total is simply the number
                // of rows loaded.
                if (request.IsExport)
                {
                    var exportEntities = modelRepository.LoadEntities(whereExpr).ToList();
                    return new PagedResult<DiscountTicketModel>(_mapper.Map<List<DiscountTicketModel>>(exportEntities), exportEntities.Count);
                }

                Expression<Func<DiscountTicket, object>>? sortFun = null;
                // Accepts both raw field names and their display "…Name" column names; a null or
                // unrecognised SortName falls to the default and sorts by CarNo.
                switch (request.SortName)
                {
                    case "CarNo":
                        sortFun = u => u.CarNo;
                        break;
                    case "IsUsed":
                    case "IsUsedName":
                        sortFun = u => u.IsUsed;
                        break;
                    case "TicketCode":
                        sortFun = u => u.TicketCode;
                        break;
                    case "ExpireDate":
                    case "ExpireDateName":
                        sortFun = u => u.ExpireDate;
                        break;
                    case "UsedDate":
                    case "UsedDateName":
                        sortFun = u => u.UsedDate;
                        break;
                    default:
                        sortFun = u => u.CarNo;
                        break;
                }

                var total = 0;
                // The repository takes an ascending flag, so IsDesc is negated here.
                var entities = modelRepository.LoadEntities(request.Page, request.PageSize, out total, whereExpr, sortFun, !request.IsDesc);

                return new PagedResult<DiscountTicketModel>(_mapper.Map<List<DiscountTicketModel>>(entities), total);
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }

            // Reached only after an exception; the caller then gets the default-constructed result
            // created before the try.
            return data;
        }

        public DiscountTicket Add(DiscountTicket entity)
        {
            // Starts as a blank entity, so a failed Add or Commit returns this empty ticket rather
            // than null.
            var entityReturns = new DiscountTicket();
            try
            {
                entityReturns = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }

            return entityReturns;
        }

        public bool Update(DiscountTicket entity)
        {
            bool isSuccess = true;
            try
            {
                modelRepository.Update(entity);
                // Update and Commit run in this order: if Commit throws, the tracked change is
                // left in the repository and false is returned.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                isSuccess = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }

            return isSuccess;
        }

        public bool Delete(int id)
        {
            bool isSuccess = true;
            try
            {
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                isSuccess = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Delete", id);
            }

            return isSuccess;
        }

        /// <summary>
        /// Returns the repository's count of deleted rows, or -1 after any exception, so callers
        /// can tell failure from zero deletions.
        /// </summary>
        public async Task<int> DeleteRange(List<int> ids)
        {
            var reg = 0;
            try
            {
                reg = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                reg = -1;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "DeleteRange", ids);
            }
            return reg;
        }
    }
}
