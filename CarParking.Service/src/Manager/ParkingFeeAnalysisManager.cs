/*
 * Records and queries fee breakdowns for parked vehicles, each row holding a plate, order id,
 * start and end times, total and parking fees, Time1, Time2 and a remark. Create builds a row from
 * raw values and stores it through Add, which commits at once. Lookups return entities directly
 * rather than mapped models. Write methods and the paged query log any exception and signal
 * failure through a null, false or empty result instead of throwing.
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

namespace CarParking.Service.Manager
{
    public class ParkingFeeAnalysisManager
    {
        /// <summary>
        /// Each manager instance owns its own repository, and every write commits through its
        /// UnitOfWork immediately.
        /// </summary>
        private ParkingFeeAnalysisRepository modelRepository = new ParkingFeeAnalysisRepository();
        private IMapper _mapper = CarParking.DAL.AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        private string _className = "ParkingFeeAnalysisManager";

        public List<ParkingFeeAnalysis> GetByCarNo(string carno)
        {
            // Exact plate match, unlike GetAllPaged, which matches any plate containing the
            // requested text.
            var entities = modelRepository.LoadEntities().Where(o => o.CarNo == carno).ToList();
            return entities;
        }
        public ParkingFeeAnalysis GetById(int id)
        {
            // Returns null when no row has this id.
            var modle = modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
            return modle;
        }
        /// <summary>
        /// Always loads the first page of at most 100 rows ordered by Id; only the request's CarNo
        /// is read, and its paging and sort fields play no part.
        /// </summary>
        public PagedResult<ParkingFeeAnalysis> GetAllPaged(ParkingFeeAnalysisRequest request)
        {
            var response = new PagedResult<ParkingFeeAnalysis>();
            try
            {
                // Starts as always-true, so without a plate filter every row is eligible for the
                // page.
                var predicate = PredicateBuilder.True<ParkingFeeAnalysis>();

                if (!string.IsNullOrEmpty(request.CarNo))
                    predicate = predicate.And(p => p.CarNo.Contains(request.CarNo));

                //排序
                System.Linq.Expressions.Expression<Func<ParkingFeeAnalysis, object>> orderBy_predicate = null;
                orderBy_predicate = u => u.Id;

                int totalRecords = 0;
                var entiyts = modelRepository.LoadEntities(1, 100,
                    out totalRecords, predicate, orderBy_predicate, false);

                // The entities are mapped onto the same type before being wrapped with the total
                // reported by the repository.
                return new PagedResult<ParkingFeeAnalysis>(_mapper.Map<List<ParkingFeeAnalysis>>(entiyts), totalRecords);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.GetExceptionMessage(), _className, "GetAllPaged", request);
            }
            // Reached only after an exception, and returns the empty page created at the top.
            return response;
        }

        public void Create(string carNo, string orderId, DateTime startTime, DateTime endTime, decimal totalFee, DateTime time1, DateTime time2, decimal parkingFee, string remark)
        {
            // A null, empty or whitespace-only plate means no row is written and nothing is
            // logged, so the caller gets no signal.
            if (string.IsNullOrWhiteSpace(carNo))
            {
                return;
            }

            CarParking.DAL.Entity.ParkingFeeAnalysis entity = new CarParking.DAL.Entity.ParkingFeeAnalysis()
            {
                CarNo = carNo,
                OrderId = orderId,
                StartTime = startTime,
                EndTime = endTime,
                TotalFee = totalFee,
                Time1 = time1,
                Time2 = time2,
                ParkingFee = parkingFee,
                Remark = remark
            };
            // Add's result is discarded, so a failed insert shows up only in the log.
            Add(entity);
        }

        public ParkingFeeAnalysis Add(ParkingFeeAnalysis entity)
        {
            var res = new ParkingFeeAnalysis();
            try
            {
                res = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // A null result tells the caller that the insert or the commit failed.
                res = null;
                _log.LogError(ex.GetExceptionMessage(), _className, "Add", entity);
            }

            return res;
        }

        public bool Update(ParkingFeeAnalysis entity)
        {
            var result = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // False means the update or its commit threw; the exception is logged and not
                // rethrown.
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

        public bool Delete(string orderId)
        {
            var result = true;
            try
            {
                var models = modelRepository.LoadEntities().Where(o => o.OrderId == orderId).ToList();
                var _discountManager = new DiscountRecordManager();

                // Rows for the order are deleted and committed one at a time, so a failure partway
                // leaves the earlier deletions committed while the method returns false.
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
