/*
 * Manages parking discount records. It reads them through ParkingDiscountRepository, converts
 * entities to ParkingDiscountModel with the shared AutoMapper instance, and writes changes by
 * calling the repository and then committing its UnitOfWork. The paged query builds a predicate
 * from optional plate and date-range filters. It then either returns every match for export or
 * passes the predicate, a sort key and the page settings to the repository's paged loader. Write
 * methods and the paged query catch every exception and log it with the class name, method name
 * and input. They report failure through the return value (null, false, -1 or an empty page)
 * instead of throwing, so callers must check the result.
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
using System.Threading.Tasks;

namespace CarParking.Service.Manager
{
    public class ParkingDiscountManager
    {
        /// <summary>
        /// Each manager instance creates its own repository, and every write here commits through
        /// that repository's UnitOfWork straight after the change.
        /// </summary>
        private ParkingDiscountRepository modelRepository = new ParkingDiscountRepository();
        private IMapper _mapper = CarParking.DAL.AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        private string _className = "ParkingDiscountManager";

        public List<ParkingDiscountModel> GetAll()
        {
            var entities = modelRepository.LoadEntities();
            return _mapper.Map<List<ParkingDiscountModel>>(entities);
        }
        public List<ParkingDiscountModel> GetByCarNoLike(string carno)
        {
            // Matches any plate that contains carno as a substring, so "A1" finds both "A123" and
            // "BA19".
            var entities = modelRepository.LoadEntities().Where(o => o.CarNo.Contains(carno)).ToList();
            return _mapper.Map<List<ParkingDiscountModel>>(entities);
        }
        public int GetCount()
        {
            // Counts every stored discount, with no filter applied.
            var count = modelRepository.LoadEntities().Count;
            return count;
        }
        public ParkingDiscountModel ToModel(ParkingDiscount item)
        {
            return _mapper.Map<ParkingDiscountModel>(item);
        }

        public ParkingDiscount GetById(int id)
        {
            // Returns the entity itself rather than a model, or null when no row has this id.
            var modle = modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
            return modle;
        }

        public ParkingDiscount GetByOrderId(string orderId)
        {
            // If several discounts share an order id, only the first one the repository yields is
            // returned, whereas Delete(string) removes all of them.
            var modle = modelRepository.LoadEntities().FirstOrDefault(item => item.OrderId == orderId);
            return modle;
        }
        public PagedResult<ParkingDiscountModel> GetAllPaged(ParkingDiscountRequest request)
        {
            var response = new PagedResult<ParkingDiscountModel>();
            try
            {
                // Starts from an always-true predicate so each optional filter can be ANDed on;
                // with no filters set, every row matches.
                var predicate = PredicateBuilder.True<ParkingDiscount>();
                if (!string.IsNullOrEmpty(request.CarNo))
                    predicate = predicate.And(p => p.CarNo.Contains(request.CarNo));

                // The bounds are compared with UpdateDate after converting the request dates
                // through ToUnixTimeStamp, so UpdateDate is held as a timestamp number, not a
                // DateTime.
                if (request.StartDate.Date > DateTime.MinValue.Date)
                {
                    predicate = predicate.And(p => p.UpdateDate >= request.StartDate.ToUnixTimeStamp());
                }
                // A request whose EndDate is left at DateTime.MaxValue skips the upper bound.
                if (request.EndDate.Date < DateTime.MaxValue.Date)
                {
                    predicate = predicate.And(p => p.UpdateDate <= request.EndDate.ToUnixTimeStamp());
                }

                // Export ignores Page, PageSize and sorting and returns every match, with the
                // total set to the number of rows loaded.
                if (request.IsExport)
                {
                    var dataList = modelRepository.LoadEntities(predicate).ToList();
                    return new PagedResult<ParkingDiscountModel>(_mapper.Map<List<ParkingDiscountModel>>(dataList), dataList.Count);
                }

                //排序
                System.Linq.Expressions.Expression<Func<ParkingDiscount, object>> orderBy_predicate = null;
                // CarNo selects its own sort key; UpdateDate, UpdateDateName and any other
                // SortName sort by UpdateDate.
                switch (request.SortName)
                {
                    case "CarNo":
                        orderBy_predicate = u => u.CarNo;
                        break;
                    case "UpdateDate":
                    case "UpdateDateName":
                        orderBy_predicate = u => u.UpdateDate;
                        break;
                    default:
                        orderBy_predicate = u => u.UpdateDate;
                        break;
                }
                int totalRecords = 0;
                // The last argument is the inverse of IsDesc, and totalRecords comes back through
                // the out parameter from the repository alongside the page of rows.
                var entiyts = modelRepository.LoadEntities(request.Page, request.PageSize,
                    out totalRecords, predicate, orderBy_predicate, !request.IsDesc);

                return new PagedResult<ParkingDiscountModel>(_mapper.Map<List<ParkingDiscountModel>>(entiyts), totalRecords);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.GetExceptionMessage(), _className, "GetAllPaged", request);
            }
            // Reached only after an exception, and returns the empty result created at the top.
            return response;
        }

        public ParkingDiscount Add(ParkingDiscount entity)
        {
            var res = new ParkingDiscount();
            try
            {
                res = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // A null result tells the caller that the insert or the commit failed; the error
                // itself is only logged.
                res = null;
                _log.LogError(ex.GetExceptionMessage(), _className, "Add", entity);
            }

            return res;
        }

        public bool Update(ParkingDiscount entity)
        {
            var result = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, "Update", entity);
            }
            return result;
        }

        public bool Delete(int id)
        {
            var result = true;
            try
            {
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, "Delete", id);
            }
            return result;
        }

        public async Task<int> DeleteRange(List<int> ids)
        {
            int result = 0;
            try
            {
                // On success the repository's return value is passed back; -1 marks a failure, so
                // callers can tell it apart from zero rows.
                result = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = -1;
                _log.LogError(ex.GetExceptionMessage(), _className, "DeleteRange", ids);
            }
            return result;
        }

        public bool Delete(string orderId)
        {
            var result = true;
            try
            {
                var models = modelRepository.LoadEntities().Where(o => o.OrderId == orderId).ToList();
                var _discountManager = new DiscountRecordManager();

                // Each matching row is deleted and committed on its own, so if a later one fails,
                // the earlier deletions are already committed while the method returns false.
                foreach (var item in models)
                {
                    modelRepository.DeleteById(item.Id);
                    modelRepository.UnitOfWork.Commit();
                }
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, "Delete", orderId);
            }
            return result;
        }
    }
}
