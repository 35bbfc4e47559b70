/*
 * Reads, filters, pages and changes unpaid parking-fee records through one repository per manager
 * instance. Reads map entities to ParkingArrearsModel with the shared AutoMapper instance. Each
 * write calls the repository method and then commits the unit of work, so the change is saved only
 * when both succeed. Most write methods catch exceptions, log them with this class name and the
 * method name, and return a fallback value instead of throwing.
 */
using CarParking.Comm;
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
    public class ParkingArrearsManager
    {
        /// <summary>
        /// Each manager creates its own repository, and every write in this class commits through
        /// that repository's UnitOfWork.
        /// </summary>
        private ParkingArrearsRepository modelRepository = new ParkingArrearsRepository();
        private AutoMapper.IMapper _mapper = AutoMap.Mapper;
        ILogServices _log = new LogServices();
        /// <summary>
        /// Passed to every log entry so errors can be traced to this class.
        /// </summary>
        private string _className = "ParkingArrearsManager";

        public List<ParkingArrearsModel> GetAll()
        {
            var list = modelRepository.LoadEntities();
            return _mapper.Map<List<ParkingArrearsModel>>(list);
        }

        public int GetCount()
        {
            // Reads the Count property of what LoadEntities returns, with no filter, so every
            // record is counted whatever its status.
            return modelRepository.LoadEntities().Count;
        }
        public int GetCount(DateTime dt)
        {
            // Counts records whose OutTime is strictly later than dt converted to a Unix
            // timestamp. A record leaving exactly at dt is not counted.
            return modelRepository.LoadEntities().Where(o => o.OutTime > Comm.Extension.DateExtensions.ToUnixTimeStamp(dt)).Count();
        }
        public ParkingArrearsModel ToModel(ParkingArrears entity)
        {
            return _mapper.Map<ParkingArrearsModel>(entity);
        }

        /// <summary>
        /// 根据主键Id获取实体
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ParkingArrears GetById(int id)
        {
            // Returns the raw entity rather than a model, or null when no record has that Id.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id) ;
        }

        /// <summary>
        /// 分页数据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PagedResult<ParkingArrearsModel> GetAllPaged(ParkingArrearsRequest request)
        {
            PagedResult<ParkingArrearsModel> page = new PagedResult<ParkingArrearsModel>();
            try
            {
                // Starts from an always-true predicate, so each filter below narrows it with And.
                // An empty request matches every record.
                var predicate = PredicateBuilder.True<ParkingArrears>();

                // A negative RecStatus turns the status filter off. Zero and above must match
                // exactly.
                if (request.RecStatus >= 0)
                {
                    predicate = predicate.And(p => p.RecStatus == request.RecStatus);
                }

                // Matches the plate as a substring, so "A12" finds "XA123".
                if (!string.IsNullOrEmpty(request.CarNo))
                {
                    predicate = predicate.And(p => p.CarNo.Contains(request.CarNo));
                }

                // An Id of zero or less means no lane filter.
                if (request.InWayId > 0)
                {
                    predicate = predicate.And(p => p.InWayId == request.InWayId);
                }

                if (request.OutWayId > 0)
                {
                    predicate = predicate.And(p => p.OutWayId == request.OutWayId);

                }
                // A StartInTime on the date of DateTime.MinValue, which is also the default value,
                // leaves the lower bound off. Bounds compare Unix timestamps and include both
                // ends.
                if (request.StartInTime.Date > DateTime.MinValue.Date)
                {
                    predicate = predicate.And(p => p.InTime >= request.StartInTime.ToUnixTimeStamp());
                }

                // The upper bound is skipped only when EndInTime falls on the date of
                // DateTime.MaxValue. Any other value, including the default, adds the bound.
                if (request.EndInTime.Date < DateTime.MaxValue.Date)
                {
                    predicate = predicate.And(p =>
                        p.InTime <= request.EndInTime.ToUnixTimeStamp());
                }

                if (request.StartOutTime.Date > DateTime.MinValue.Date)
                {
                    predicate = predicate.And(p => p.OutTime >= request.StartOutTime.ToUnixTimeStamp());
                }

                if (request.EndOutTime.Date < DateTime.MaxValue.Date)
                {
                    predicate = predicate.And(p =>
                        p.OutTime <= request.EndOutTime.ToUnixTimeStamp());
                }
                //导出数据不用分页
                if (request.IsExport)
                {
                    // Export returns every matching row unsorted and unpaged, and the total is
                    // simply the row count.
                    List<ParkingArrears> list1 = modelRepository.LoadEntities(predicate).ToList();
                    return new PagedResult<ParkingArrearsModel>(_mapper.Map<List<ParkingArrearsModel>>(list1), list1.Count);
                }
                else
                {
                    Expression<Func<ParkingArrears, object>> exp;
                    // Maps the grid's column name to a sort key. Display names such as
                    // "InTimeName" sort by the underlying field, and a null or unknown name falls
                    // back to OutTime.
                    switch (request.SortName)
                    {
                        case "CarNo":
                            exp = u => u.CarNo; break;
                        case "CardNoName":
                            exp = u => u.CardNo; break;
                        case "InTimeName":
                        case "InTime":
                            exp = u => u.InTime; break;
                        case "OutTimeName":
                        case "OutTime":
                            exp = u => u.OutTime; break;
                        case "PaidTimeName":
                        case "PaidTime":
                            exp = u => u.PaidTime; break;
                        case "AmountMoney":
                            // Money fields are cast to double before being boxed into the
                            // object-typed sort expression.
                            exp = u => (double)u.AmountMoney; break;
                        case "DiscountMoney":
                            exp = u => (double)u.DiscountMoney; break;
                        case "PaidMoney":
                            exp = u => (double)u.PaidMoney; break;
                        case "Fee":
                            exp = u => (double)u.Fee; break;
                        case "OutRemark":
                            exp = u => u.OutRemark; break;
                        case "OutWayIdName":
                            exp = u => u.OutWayId; break;
                        default:
                            exp = u => u.OutTime; break;
                    }
                    int count = 0;

                    // count receives the total number of matches across all pages, not only this
                    // page. The flag passed is the negation of IsDesc.
                    List<ParkingArrears> list = modelRepository.LoadEntities(request.Page, request.PageSize, out count, predicate, exp, !request.IsDesc);

                    return new PagedResult<ParkingArrearsModel>(_mapper.Map<List<ParkingArrearsModel>>(list), count);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }
            // Reached only after an exception, and returns the empty PagedResult built at the
            // start, so callers see no rows rather than an error.
            return page;
        }


        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkingArrears Add(ParkingArrears entity)
        {
            // If Add or Commit throws, this blank entity is returned rather than null, so a
            // failure looks like an empty record.
            ParkingArrears result = new ParkingArrears();
            try
            {
                result = modelRepository.Add(entity);
                // Commits right away. If Add throws, nothing is committed.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }

            return result;
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(ParkingArrears entity)
        {
            // Starts as true and becomes false only when Update or Commit throws.
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }

            return result;
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Delete(int id)
        {
            bool result = true;
            try
            {
                // Deletes by key and commits. Any exception gives false.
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
        /// 删除
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Delete(ParkingArrears entity)
        {
            bool result = true;
            try
            {
                // Same as deleting by Id, but takes the entity itself.
                modelRepository.Delete(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Delete", entity);

            }

            return result;
        }


        /// <summary>
        /// 批量根据Id删除
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            int result = 0;
            try
            {
                // The repository's count is awaited before the commit runs. An exception gives -1,
                // which sets it apart from a successful 0.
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
        /// 根据车牌号查找欠费记录
        /// </summary>
        /// <param name="carNo"></param>
        /// <returns></returns>
        public List<ParkingArrears> GetByCarNo(string carNo)
        {
            // Exact plate match, limited to records with RecStatus 0. These are the same rows that
            // GetMoneyByCar totals.
            return modelRepository.LoadEntities().Where(e => e.CarNo == carNo && e.RecStatus == 0).ToList();
        }

        public decimal GetMoneyByCar(string carNo)
        {
            // Filters in the query, loads the rows with ToList, then sums Fee in memory. For fees
            // of 10 and 5.5 it returns 15.5, and with no matching rows it returns 0.
            return modelRepository.LoadEntities().Where(e => e.CarNo == carNo && e.RecStatus == 0).ToList().Sum(o=>o.Fee);
        }
    }
}
