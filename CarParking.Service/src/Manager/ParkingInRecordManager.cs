/*
 * Keeps the table of vehicles currently in the park and answers the lookups, counts, paged or
 * exported lists and fuzzy plate matches that the rest of the service runs against it. Reads go
 * through the entry-record repository and are mapped to view models with AutoMapper. Add and
 * Delete(entity) commit the record first and then adjust the shared lot counters through
 * ParkSettingManager, and Add also feeds the entry totals. OutRecord is the forced-exit path: it
 * can first copy each record into the abnormal table and then removes the records in bulk.
 * Failures in the write methods are logged and turned into a null, false or -1 result instead of
 * being thrown.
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

namespace CarParking.Service.Manager
{
    /// <summary>
    /// Every instance builds its own repositories, so a manager sees whatever unit of work those
    /// repositories create; the mapper is the shared static AutoMap instance.
    /// </summary>
    public class ParkingInRecordManager
    {
        ParkingInRecordRepository modelRepository = new ParkingInRecordRepository();
        ParkingAbnormalRepository abnormalRepository = new ParkingAbnormalRepository();
        ParkSettingRepository settingManager = new ParkSettingRepository();
        CardTypeRepository cardManager = new CardTypeRepository();
        IMapper _mapper = AutoMap.Mapper;
        ILogServices _log = new LogServices();
        /// <summary>
        /// Passed as the class tag on every error log written below.
        /// </summary>
        string _className = "ParkingInRecordManager";

        /// <summary>
        /// 加载符合条件的对象（LINQ）
        /// </summary>
        public IQueryable<ParkingInRecord> LoadAll(System.Linq.Expressions.Expression<Func<ParkingInRecord, bool>> predicate)
        {
            // The predicate is added to the repository query and nothing runs yet; the database is
            // hit only when the caller enumerates the result.
            return modelRepository.LoadAll().Where(predicate);
        }

        public List<ParkingInRecordModel> GetAll()
        {
            // LoadEntities with no predicate yields every in-park record, and the whole set is
            // mapped in one call.
            var list = modelRepository.LoadEntities();
            return _mapper.Map<List<ParkingInRecordModel>>(list);
        }

        public List<ParkingInRecordModel> GetDataByTime(DateTime dt)
        {
            // The window is the calendar day of dt, from its midnight up to the next midnight, so
            // any time of day gives the same records.
            long start = dt.Date.ToUnixTimeStamp();
            long end = dt.Date.AddDays(1).ToUnixTimeStamp();
            // The upper bound is exclusive, so a vehicle entering exactly at the next midnight
            // counts for the following day.
            var list = modelRepository.LoadEntities().Where(o => o.InTime >= start && o.InTime < end);
            return _mapper.Map<List<ParkingInRecordModel>>(list);
        }

        public int GetCountByInTime(DateTime start, DateTime end)
        {
            long s = start.ToUnixTimeStamp();
            long e = end.ToUnixTimeStamp();
            // Half-open range: entries at start are counted, entries at end are not.
            return modelRepository.LoadEntities().Count(o => o.InTime >= s && o.InTime < e);
        }

        public List<ParkingInRecordModel> GetLastCount(int count)
        {
            // Newest entries first; a count of zero or less gives an empty list because Take
            // returns nothing then.
            var list = modelRepository.LoadEntities().OrderByDescending(o => o.InTime).Take(count);
            return _mapper.Map<List<ParkingInRecordModel>>(list);
        }

        public ParkingInRecordModel GetLastRecord()
        {
            // Takes the last element in the order the repository returns, not the latest InTime;
            // with no record in the park the result is null.
            var item = modelRepository.LoadEntities().LastOrDefault();
            return _mapper.Map<ParkingInRecordModel>(item);
        }

        public List<ParkingInRecordModel> GetCarNoByLike(string carno)
        {
            // A null or empty search returns nothing rather than every record.
            if (string.IsNullOrEmpty(carno))
            {
                return new List<ParkingInRecordModel>();
            }
            // Both sides are upper-cased, so the substring match ignores letter case; records with
            // no plate are skipped.
            var list = modelRepository.LoadEntities().Where(o => o.CarNo != null && o.CarNo.ToUpper().Contains(carno.ToUpper())).ToList();
            return _mapper.Map<List<ParkingInRecordModel>>(list);
        }

        public int GetCount()
        {
            // Count is read from the loaded collection, so all in-park records are fetched to
            // count them.
            return modelRepository.LoadEntities().Count;
        }

        public int GetTempCount()
        {
            //查询所有临时车
            var tempArray = cardManager.GetAll(CardTypeEnum.Temp).Select(o => o.Id).ToArray();
            // CardNo holds the card type id, so a record counts as temporary when its card type is
            // one of the Temp types.
            return modelRepository.LoadEntities(o => tempArray.Contains(o.CardNo)).Count;
        }
        public int GetOverTimeCount(int days)
        {
            // Records that entered before the moment days days ago; for days = 0 this is every
            // record that entered before now.
            long lastDate = DateTime.Now.AddDays(0 - days).ToUnixTimeStamp();
            return modelRepository.LoadEntities(o => o.InTime < lastDate).Count;
        }

        public ParkingInRecordModel ToModel(ParkingInRecord item)
        {
            if (item == null)
            {
                // Keeps null as null instead of handing it to the mapper.
                return null;
            }
            return _mapper.Map<ParkingInRecordModel>(item);
        }

        public ParkingInRecord GetById(int id)
        {
            // Returns null when no record has this id; callers such as OutRecord skip such ids.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }

        public ParkingInRecord GetByOrderId(string orderId)
        {
            // First record with an exact OrderId match, or null.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.OrderId == orderId);
        }

        /// <summary>
        /// 多表分页查询
        /// </summary>
        /// <returns></returns>
        public PagedResult<ParkingInRecordModel> GetAllPaged(ParkingInRecordRequest request)
        {
            // Returned unchanged if an exception is caught below, so callers get an empty page
            // instead of an error.
            PagedResult<ParkingInRecordModel> pagedResult = new PagedResult<ParkingInRecordModel>();

            try
            {
                // Starts from an always-true expression so each optional filter below can be
                // And-ed on.
                var predicate = PredicateBuilder.True<ParkingInRecord>();//组合条件
                //卡类型
                if (request.CarTypeId >= 0)
                {
                    // A negative CarTypeId turns this filter off, while 0 is a real card type id
                    // to match.
                    predicate = predicate.And(p => p.CardNo == request.CarTypeId);
                }
                //出入场设备
                if (request.InWayId > 0)
                {
                    // Only positive entry-way ids filter; 0 or less means any entry way.
                    predicate = predicate.And(p => p.InWayId == request.InWayId);
                }
                if (!string.IsNullOrEmpty(request.UserRemark))
                {
                    predicate = predicate.And(p => p.Remark.Contains(request.UserRemark));
                }
                if (!string.IsNullOrEmpty(request.CarNo))
                {
                    predicate = predicate.And(p => p.CarNo.Contains(request.CarNo));
                }
                // An unset DateTime has Date equal to MinValue.Date, so a StartTime left at its
                // default adds no lower bound.
                if (request.StartTime.Date > DateTime.MinValue.Date)
                {
                    predicate = predicate.And(p => p.InTime >= request.StartTime.ToUnixTimeStamp());
                }
                // Likewise an EndTime whose date is MaxValue's date adds no upper bound; both
                // bounds include their endpoint.
                if (request.EndTime.Date < DateTime.MaxValue.Date)
                {
                    predicate = predicate.And(p => p.InTime <= request.EndTime.ToUnixTimeStamp());
                }
                if (request.Days > 0)
                {
                    // Selects vehicles that have been parked about Days days: with Days = 3 the
                    // window is InTime after now minus 4 days and up to now minus 3 days, a
                    // 24-hour band.
                    var inTimeMin = DateTime.Now.AddDays(0 - (request.Days + 1)).ToUnixTimeStamp();
                    var inTimeMax = DateTime.Now.AddDays(0 - request.Days).ToUnixTimeStamp();
                    predicate = predicate.And(p => p.InTime > inTimeMin && p.InTime <= inTimeMax);
                }

                if (request.IsExport)
                {
                    // Export bypasses paging and sorting and returns every filtered record, with
                    // the total set to the list length.
                    var outList = modelRepository.LoadEntities(predicate).ToList();
                    return new PagedResult<ParkingInRecordModel>(_mapper.Map<List<ParkingInRecordModel>>(outList), outList.Count());
                }

                System.Linq.Expressions.Expression<Func<ParkingInRecord, object>> orderby = null;
                // SortName carries the grid column name, so display columns such as InWayIdName
                // map back to the entity field they show; any unknown name sorts by InTime.
                switch (request.SortName)
                {
                    case "InWayIdName": orderby = u => u.InWayId; break;
                    case "CardNoName": orderby = u => u.CardNo; break;
                    case "CarNo": orderby = u => u.CarNo; break;
                    case "InTimeName": orderby = u => u.InTime; break;
                    case "InTime": orderby = u => u.InTime; break;
                    case "InTypeName": orderby = u => u.InType; break;
                    // Money columns are cast to double before being boxed into the object-typed
                    // sort key.
                    case "PaidMoney": orderby = u => (double)u.PaidMoney; break;
                    case "DiscountMoney": orderby = u => (double)u.DiscountMoney; break;
                    case "Remark": orderby = u => u.Remark; break;
                    default: orderby = u => u.InTime; break;
                }
                int totalCount = 0;


                // The repository fills totalCount with the number of filtered rows before paging;
                // the sort flag is passed as the inverse of IsDesc.
                var records = modelRepository.LoadEntities(request.Page, request.PageSize, out totalCount, predicate, orderby, !request.IsDesc);
                return new PagedResult<ParkingInRecordModel>(_mapper.Map<List<ParkingInRecordModel>>(records), totalCount);

            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);
            }

            return pagedResult;
        }

        /// <summary>
        /// 增加
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkingInRecord Add(ParkingInRecord entity)
        {
            // Replaced by the repository's result; a failed save leaves Id 0, which callers test.
            ParkingInRecord result = new ParkingInRecord();
            try
            {
                result = modelRepository.Add(entity);
                // The record is committed before the counters change, so if the counter update
                // below throws the record stays saved and is still returned.
                modelRepository.UnitOfWork.Commit();

                //更新车位
                var settingManager = new ParkSettingManager();
                var lot = settingManager.GetEntity();
                lot.UsedLots++;
                //增加外部车辆，内部车辆不算作无位车辆
                CarManager carManager = new CarManager();
                // A plate with no valid registered car is treated as outside traffic, so only
                // those raise the temporary-car counter; UsedLots rises for every entry.
                var car = carManager.GetbyCarNoValid(entity.CarNo);
                if (car == null)
                {
                    lot.UsedLots_TempCar++;
                }
                settingManager.Update(lot);

                //进场金额汇总增加
                SumService.SumIn(entity);

            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }
            return result;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(ParkingInRecord entity)
        {
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                // Only the record changes; lot counters and entry totals are left as they are.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }
            return result;
        }

        //通过id删除对象
        public bool Delete(int id)
        {
            // Goes through Delete(ParkingInRecord), so the lot counters are freed as well; an id
            // with no record counts as already gone.
            return Delete(modelRepository.Load(o => o.Id == id));
        }

        /// <summary>
        /// 删除实体对象
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Delete(ParkingInRecord entity)
        {
            bool result = true;
            // A null entity or one with Id 0 counts as already gone and returns true without
            // touching the database or counters.
            if (entity == null || entity.Id == 0)
            {
                return result;
            }
            try
            {
                modelRepository.Delete(entity);
                modelRepository.UnitOfWork.Commit();

                //更新车位
                var settingManager = new ParkSettingManager();
                var lot = settingManager.GetEntity();
                // Reverses what Add did: one lot freed for every record, plus one temporary-car
                // lot when the plate has no valid registered car.
                lot.UsedLots--;
                CarManager carManager = new CarManager();
                // The temporary check is repeated now, so a car registered or expired since entry
                // moves a different counter than Add did.
                var car = carManager.GetbyCarNoValid(entity.CarNo);
                if (car == null)
                {
                    lot.UsedLots_TempCar--;
                }
                settingManager.Update(lot);

            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Delete", entity);
            }
            return result;
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            int result = 0;
            try
            {
                // Returns what the repository reports for the batch, and -1 if anything throws;
                // lot counters are not adjusted here.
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

        public ParkingInRecord GetByCarNo(string carNo)
        {
            // Exact plate match; when a plate appears more than once the first loaded record wins.
            return modelRepository.LoadEntities().Where(e => e.CarNo == carNo).FirstOrDefault();
        }

        /// <summary>
        /// 返回时长卡其他车辆在场数量
        /// </summary>
        /// <param name="cardId"></param>
        /// <param name="carNo"></param>
        /// <returns></returns>
        public int GetCarCardParkinCount(int cardId, string carNo)
        {
            // Counts in-park records on the same card id but with another plate, so the vehicle
            // being checked is never counted against itself.
            return modelRepository.LoadEntities().Where(e => e.CardNo == cardId && e.CarNo != carNo).ToList().Count;
        }

        /// <summary>
        /// 获取在场停车位相关数据用于进场分区
        /// </summary>
        /// <param name="carNO"></param>
        /// <param name="parkSpace"></param>
        /// <param name="cardId"></param>
        /// <param name="isInArea"></param>
        /// <returns></returns>
        public List<ParkingInRecord> GetDataForInArea(string carNO, string parkSpace, int cardId, bool isInArea)
        {
            // Empty means either no cars are registered for the space and card or none of them is
            // in the park.
            List<ParkingInRecord> result = new List<ParkingInRecord>();
            //1.1 按此类卡查询分区车辆
            var cars = new CarManager().GetDataBySpace(parkSpace, cardId);
            if (cars.Count == 0)
            {
                return result;
            }

            foreach (var item in cars)
            {
                // The vehicle now entering is excluded so only its companions are returned.
                if (item.CarNo == carNO)
                    continue;

                //1.2 按车牌查询在场车辆
                ParkingInRecord inModel = new ParkingInRecord();
                // isInArea set limits the result to records already placed in an area, AreaId
                // above 0.
                if (isInArea)
                {
                    //只查询已分区的
                    inModel = modelRepository.LoadEntities().Where(e => e.CarNo == item.CarNo && e.AreaId > 0).FirstOrDefault();
                }
                else
                {
                    //所有的
                    inModel = modelRepository.LoadEntities().Where(e => e.CarNo == item.CarNo).FirstOrDefault();
                }

                // Registered cars that are not in the park are left out, so the result can be
                // shorter than the car list.
                if (inModel != null)
                {
                    result.Add(inModel);
                }
            }

            return result;
        }

        /// <summary>
        /// 获取多车位的在场车辆
        /// </summary>
        /// <param name="carNO"></param>
        /// <param name="userTel"></param>
        /// <param name="cardId"></param>
        /// <param name="isInArea"></param>
        /// <returns></returns>
        public List<ParkingInRecord> GetDataForInAreaMulti(string carNO, string userTel, int cardId, bool isInArea)
        {
            // Same steps as GetDataForInArea, but the candidate cars come from the card id and the
            // owner's phone number instead of a parking space.
            List<ParkingInRecord> result = new List<ParkingInRecord>();
            //1.1 按此类卡查询分区车辆
            var cars = new CarManager().GetByCarMultil(cardId, userTel);
            if (cars.Count == 0)
            {
                return result;
            }

            foreach (var item in cars)
            {
                if (item.CarNo == carNO)
                    continue;

                //1.2 按车牌查询在场车辆
                ParkingInRecord inModel = new ParkingInRecord();
                if (isInArea)
                {
                    //只查询已分区的
                    inModel = modelRepository.LoadEntities().Where(e => e.CarNo == item.CarNo && e.AreaId > 0).FirstOrDefault();
                }
                else
                {
                    //所有的
                    inModel = modelRepository.LoadEntities().Where(e => e.CarNo == item.CarNo).FirstOrDefault();
                }

                if (inModel != null)
                {
                    result.Add(inModel);
                }
            }

            return result;
        }

        /// <summary>
        /// 获取分区中所有车辆
        /// </summary>
        /// <param name="areaId"></param>
        /// <returns></returns>
        public List<ParkingInRecord> GetDatasByArea(int areaId)
        {
            // Exact area id match; passing 0 returns records with no area set.
            return modelRepository.LoadEntities().Where(e => e.AreaId == areaId).ToList();
        }

        /// <summary>
        /// 匹配在场车
        /// </summary>
        /// <param name="carNo"></param>
        /// <param name="carNoColor"></param>
        /// <param name="carNoType"></param>
        /// <returns></returns>
        public ParkingInRecord GetMatchParkingByCarNo(string carNo, int carNoColor, int carNoType)
        {
            // This blank record is returned when nothing matches, so callers always get a non-null
            // value and should test fields such as Id rather than null.
            ParkingInRecord inModel = new ParkingInRecord();
            //1，模糊识别成功查询
            try
            {
                // AutoMatch in the park settings picks the matching rule; values without a branch
                // below leave the blank record.
                var carConfig = new ParkSettingManager().GetData();
                //1.1按系统配置的匹配方式匹配
                if (carConfig.AutoMatch == 1)
                {
                    //1.1.2 按照智能匹配查询记录，匹配过程可以完全交给算法逻辑处理
                    var records = modelRepository.LoadEntities();
                    // Threshold: at least six of the summed character hits are needed for a record
                    // to count as the same vehicle.
                    int intPercentageBottom = 6;//相同字符位数大于或等于此配置则判断可以匹配成功
                    // The first stored record over the threshold is taken, so the outcome depends
                    // on the order LoadEntities returns.
                    foreach (var item in records)
                    {
                        // Each character of the read plate is searched anywhere in the stored
                        // plate, not at the same position, so "ABCDEFG" and "GFEDCBA" share all
                        // seven characters.
                        int intStation0 = item.CarNo.IndexOf(carNo.Substring(0, 1));
                        int intStation1 = item.CarNo.IndexOf(carNo.Substring(1, 1));
                        int intStation2 = item.CarNo.IndexOf(carNo.Substring(2, 1));
                        int intStation3 = item.CarNo.IndexOf(carNo.Substring(3, 1));
                        int intStation4 = item.CarNo.IndexOf(carNo.Substring(4, 1));
                        // A read plate shorter than seven characters makes Substring throw; the
                        // catch below logs it and the blank record is returned.
                        int intStation5 = item.CarNo.IndexOf(carNo.Substring(5, 1));
                        int intStation6 = item.CarNo.IndexOf(carNo.Substring(6, 1));
                        int intStation7 = 0;
                        // The eighth character is compared only when both plates have eight
                        // characters.
                        if (carNo.Length == 8 && item.CarNo.Length == 8)
                        {
                            intStation7 = item.CarNo.IndexOf(carNo.Substring(7, 1));
                        }
                        // Each position is reduced to 1 when its character was found and 0 when
                        // not, so the sum below counts hits.
                        intStation0 = intStation0 == -1 ? 0 : 1;
                        intStation1 = intStation1 == -1 ? 0 : 1;
                        intStation2 = intStation2 == -1 ? 0 : 1;
                        intStation3 = intStation3 == -1 ? 0 : 1;
                        intStation4 = intStation4 == -1 ? 0 : 1;
                        intStation5 = intStation5 == -1 ? 0 : 1;
                        intStation6 = intStation6 == -1 ? 0 : 1;
                        intStation7 = intStation7 == -1 ? 0 : 1;
                        if ((intStation0 + intStation1 + intStation2 + intStation3 + intStation4 + intStation5 + intStation6 + intStation7) >= intPercentageBottom)
                        {
                            inModel = item;
                            break;
                        }
                    }
                }
                //1.2按交换左右2个车牌匹配
                else if (carConfig.AutoMatch == 2)
                {
                    // Compares six-character windows, so one differing character at either end or
                    // a one-place shift still matches: a read "ABCDEFG" finds a stored "XABCDEF"
                    // on the second try, where the stored window from 1 equals the read window
                    // from 0.
                    if (carNo.Length == 7)
                    {
                        //交换1，2
                        inModel = modelRepository.LoadEntities().Where(o => o.CarNo.Substring(0, 6) == carNo.Substring(0, 6)).FirstOrDefault();
                        if (inModel == null)
                        {
                            inModel = modelRepository.LoadEntities().Where(o => o.CarNo.Substring(1, 6) == carNo.Substring(0, 6)).FirstOrDefault();
                            if (inModel == null)
                            {
                                inModel = modelRepository.LoadEntities().Where(o => o.CarNo.Substring(0, 6) == carNo.Substring(1, 6)).FirstOrDefault();
                                if (inModel == null)
                                {
                                    inModel = modelRepository.LoadEntities().Where(o => o.CarNo.Substring(1, 6) == carNo.Substring(1, 6)).FirstOrDefault();
                                }
                            }
                        }
                    }
                    else if (carNo.Length == 8)
                    {
                        //交换2，3
                        inModel = modelRepository.LoadEntities().Where(o => o.CarNo.Substring(0, 6) == carNo.Substring(0, 6)).FirstOrDefault();
                        if (inModel == null)
                        {
                            inModel = modelRepository.LoadEntities().Where(o => o.CarNo.Substring(1, 6) == carNo.Substring(0, 6)).FirstOrDefault();
                            if (inModel == null)
                            {
                                inModel = modelRepository.LoadEntities().Where(o => o.CarNo.Substring(2, 6) == carNo.Substring(0, 6)).FirstOrDefault();
                                if (inModel == null)
                                {
                                    inModel = modelRepository.LoadEntities().Where(o => o.CarNo.Substring(0, 6) == carNo.Substring(1, 6)).FirstOrDefault();
                                    if (inModel == null)
                                    {
                                        inModel = modelRepository.LoadEntities().Where(o => o.CarNo.Substring(1, 6) == carNo.Substring(1, 6)).FirstOrDefault();
                                        if (inModel == null)
                                        {
                                            inModel = modelRepository.LoadEntities().Where(o => o.CarNo.Substring(2, 6) == carNo.Substring(1, 6)).FirstOrDefault();
                                            if (inModel == null)
                                            {
                                                inModel = modelRepository.LoadEntities().Where(o => o.CarNo.Substring(0, 6) == carNo.Substring(2, 6)).FirstOrDefault();
                                                if (inModel == null)
                                                {
                                                    inModel = modelRepository.LoadEntities().Where(o => o.CarNo.Substring(1, 6) == carNo.Substring(2, 6)).FirstOrDefault();
                                                    if (inModel == null)
                                                    {
                                                        inModel = modelRepository.LoadEntities().Where(o => o.CarNo.Substring(2, 6) == carNo.Substring(2, 6)).FirstOrDefault();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                //1.3按颜色匹配
                else if (carConfig.AutoMatch == 3)
                {
                    //只处理8位车牌
                    if (carNo.Length == 7)
                    {
                    }
                    else if (carNo.Length == 8)
                    {
                    }
                }
                //1.4按车牌颜色，车牌长度匹配
                else if (carConfig.AutoMatch == 4)
                {
                    //只处理8位车牌
                    if (carNo.Length == 7)
                    {
                    }
                    else if (carNo.Length == 8)
                    {
                    }
                }
                //1.5替换首位匹配
                else if (carConfig.AutoMatch == 5)
                {
                    // Ignores only the first character: a read "XBCDEFG" matches a stored
                    // "ABCDEFG"; an empty read plate makes Substring throw into the catch.
                    inModel = modelRepository.LoadEntities().Where(o => o.CarNo.Substring(1) == carNo.Substring(1)).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged straight through Serilog and the method falls back to the
                // blank record.
                Serilog.Log.Error("从数据库查询相似车牌错误：" + ex.Message);
            }
            //未匹配
            if (inModel == null)
            {
                // The window and substring rules use FirstOrDefault and can leave null here, which
                // is swapped for a blank record.
                inModel = new ParkingInRecord();
            }
            // Every call is logged with the read plate and the matched plate, which is empty when
            // nothing matched.
            _log.LogInfo("模糊匹配" + carNo, "匹配车辆:" + inModel.CarNo);
            return inModel;
        }

        /// <summary>
        /// 出场放行 此方法不建议事务中使用
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="username"></param>
        /// <returns></returns>
        public async Task<int> OutRecord(List<int> ids, string username)
        {
            int result = 1;
            try
            {
                // Uses the settings repository field, not the ParkSettingManager that Add and
                // Delete use.
                var setitem = settingManager.GetData();
                //保存手动强制出场车辆
                if (setitem.UnsaveManualAbnormal == 1)
                {
                    foreach (var id in ids)
                    {
                        var record = GetById(id);
                        if (record != null)
                        {
                            // The card type is looked up from the record's CardNo; an unknown type
                            // leaves CardName empty.
                            var model = DataService.GetCardTypeById(record.CardNo);
                            // Marked as Manual with status Normal, and the remark records
                            // the operator and plate so the forced exit can be traced.
                            var abnormal = new ParkingAbnormal()
                            {
                                AbnormalType = AbnormalTypeEnum.Manual,
                                CarColor = record.CarColor,
                                CardName = model == null ? "" : model.CardName.ToString(),
                                CarNo = record.CarNo,
                                InCpChanged = record.IncpChanged,
                                InImg = record.InImg,
                                InTime = record.InTime,
                                InType = record.InType,
                                InWayId = record.InWayId,
                                OrderId = record.OrderId,
                                RecStatus = (int)RecordStatusEnum.Normal,
                                Remark = LocalizationHelper.LogCombine(LocalizationHelper.LogPart("ShouDongChuChang", username), LocalizationHelper.LogPart("ChePaiHaoMa", record.CarNo)),
                                UpdateUser = username,
                                UpdateDate = DateTime.Now.ToUnixTimeStamp()
                            };
                            abnormalRepository.Add(abnormal);
                        }
                    }
                }
                // Each record goes through Delete(ParkingInRecord), which frees its lot as well;
                // the abnormal rows are added before this and are not removed if it fails.
                result = ids.Select(GetById).Count(record => record != null && Delete(record));
            }
            catch (Exception e)
            {
                result = -1;
                _log.LogError(Functions.GetExceptionMessage(e), _className, "OutRecord", ids);
            }

            return result;
        }

        public bool Import(List<ParkingInRecord> entities)
        {
            bool result = true;
            try
            {
                foreach (var item in entities)
                {
                    // A plate already in the park is skipped, so importing the same list twice
                    // adds nothing new.
                    var car = GetByCarNo(item.CarNo);
                    if (car == null)
                    {
                        // Add logs and swallows its own errors and its return value is ignored, so
                        // a failed row does not make Import return false; each added row also
                        // moves the lot counters and entry totals.
                        Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(e), _className, "Import", entities);
            }
            return result;
        }

    }
}
