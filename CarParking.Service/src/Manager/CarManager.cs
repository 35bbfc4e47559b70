/*
 * Implements the car register on top of three repositories: cars, card types and the card
 * transaction log. Reads come from CarRepository and, for the listing methods, are mapped to
 * CarModel with the shared AutoMapper instance. GetAllPaged builds one predicate from the request
 * and returns either every match for export or one sorted page. Each write commits the car change
 * first, then builds a CardAction row from the car's card type and commits that separately.
 * Validity and update times are stored as Unix timestamps and turned into DateTime only to compare
 * or shift them. Write methods catch their own exceptions, log them, and report failure as null,
 * false or -1.
 */
using AutoMapper;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.DAL.Request;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CarParking.Service.Manager
{
    /// <summary>
    /// 停车场车辆档案管理
    /// </summary>
    public class CarManager
    {
        /// <summary>
        /// Source of every car read and write; each write on it is followed by a commit of its
        /// UnitOfWork, so the change is saved before anything else runs.
        /// </summary>
        CarRepository modelRepository = new CarRepository();
        /// <summary>
        /// Looked up by a car's CardId to give each transaction row its CardName and to choose
        /// OpKind: 0 for a Temp card type, 1 for any other.
        /// </summary>
        CardTypeRepository cardManager = new CardTypeRepository();
        /// <summary>
        /// Writes CardAction rows to the card transaction log through its own UnitOfWork, which is
        /// committed after each row.
        /// </summary>
        CardActionRepository actionManager = new CardActionRepository();
        /// <summary>
        /// Shared mapper from AutoMap, used to turn Car entities into CarModel for the listing
        /// methods.
        /// </summary>
        IMapper _mapper = AutoMap.Mapper;
        /// <summary>
        /// Passed to every LogError call as the source name, together with the method name and the
        /// input that failed.
        /// </summary>
        private string _className = "CarManager";
        private ILogServices _log = new LogServices();

        /// <summary>
        /// 获取所有车辆数据
        /// </summary>
        /// <returns></returns>
        public List<CarModel> GetAll()
        {
            // Returns every car with no RecStatus filter, mapped to CarModel.
            List<Car> item = modelRepository.LoadEntities();
            return _mapper.Map<List<CarModel>>(item);
        }

        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public CarModel ToModel(Car item)
        {
            // Uses the same mapper as the list methods, so a single car and a list of cars map the
            // same way.
            return _mapper.Map<CarModel>(item);
        }

        /// <summary>
        /// Returns cars with the given card type id and exact parking space, limited to RecStatus
        /// 0; GetAllPaged instead matches part of the space with Contains.
        /// </summary>
        public List<CarModel> GetDataBySpace(string parkSpace, int card)
        {
            IEnumerable<Car> item = modelRepository.LoadEntities().Where(o => o.CardId == card && o.RecStatus == 0 && o.ParkSpace == parkSpace);
            return _mapper.Map<List<CarModel>>(item);
        }
        public Car GetById(int id)
        {
            // Returns null when no car has the id; Charge and Delay check for this before changing
            // anything.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }
        /// <summary>
        /// 分页数据
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns></returns>
        public PagedResult<CarModel> GetAllPaged(CarRequest request)
        {
            // Returned as an empty result from the parameterless constructor only when building or
            // running the query throws.
            var result = new PagedResult<CarModel>();
            try
            {
                // Starts from an always-true predicate and ANDs one condition per filled request
                // field, so an empty request matches every car.
                var predicate = PredicateBuilder.True<Car>();
                // CarTypeType above zero is cast straight to CardTypeEnum; -1 selects Temp
                // and -2 Month; zero and any other negative value add no card-type
                // condition.
                if (request.CarTypeType > 0)
                {
                    predicate = PredicateBuilder.And(predicate, p => p.Cardtype == (CardTypeEnum)request.CarTypeType);
                }
                else if (request.CarTypeType != 0)
                {
                    if (request.CarTypeType == -1)
                    {
                        predicate = PredicateBuilder.And(predicate, p => p.Cardtype == CardTypeEnum.Temp);
                    }
                    else if (request.CarTypeType == -2)
                    {
                        predicate = PredicateBuilder.And(predicate, p => p.Cardtype == CardTypeEnum.Month);
                    }
                }
                if (request.CarTypeId > 0)
                {
                    predicate = PredicateBuilder.And(predicate, p => p.CardId == request.CarTypeId);
                }
                // Text filters use Contains, so part of a value matches, and a null or empty
                // string skips the filter. UserAddr is matched against UserRemark.
                if (!string.IsNullOrEmpty(request.Username))
                {
                    predicate = PredicateBuilder.And(predicate, p => p.Username.Contains(request.Username));
                }
                if (!string.IsNullOrEmpty(request.UserAddr))
                {
                    predicate = PredicateBuilder.And(predicate, p => p.UserRemark.Contains(request.UserAddr));
                }
                if (!string.IsNullOrEmpty(request.UserTel))
                {
                    predicate = PredicateBuilder.And(predicate, p => p.UserTel.Contains(request.UserTel));
                }
                if (!string.IsNullOrEmpty(request.ParkSpace))
                {
                    predicate = PredicateBuilder.And(predicate, p => p.ParkSpace.Contains(request.ParkSpace));
                }
                if (!string.IsNullOrEmpty(request.CarNo))
                {
                    predicate = PredicateBuilder.And(predicate, p => p.CarNo.Contains(request.CarNo));
                }
                // Date bounds compare PropertyFeeEnd, not ValidEnd, with the request dates
                // converted to Unix timestamps. Start is skipped when its date is
                // DateTime.MinValue's date; End is skipped only when its date is
                // DateTime.MaxValue's date.
                if (request.Start.Date > DateTime.MinValue.Date)
                {
                    predicate = PredicateBuilder.And(predicate, p => p.PropertyFeeEnd >= request.Start.ToUnixTimeStamp());
                }
                if (request.End.Date < DateTime.MaxValue.Date)
                {
                    predicate = PredicateBuilder.And(predicate, p => p.PropertyFeeEnd <= request.End.ToUnixTimeStamp());
                }
                // Status compares ValidEnd with now and with now plus seven days. ValidEnd three
                // days ahead matches status 2. Exactly seven days ahead matches status 1, because
                // that bound is inclusive. ValidEnd equal to now matches status 3. Values above 3
                // add no condition.
                if (request.Status > 0)
                {
                    var now = DateTime.Now.ToUnixTimeStamp();
                    var sevenDay = DateTime.Now.AddDays(7).ToUnixTimeStamp();
                    if (request.Status == 1)
                    {
                        //正常 当前时间+7天没有过期的车辆可以认为车辆有效期正常
                        predicate = PredicateBuilder.And(predicate, d => d.ValidEnd >= sevenDay);
                    }
                    else if (request.Status == 2)
                    {
                        //也就是快过期 七天内过期的车辆为快过期
                        predicate = PredicateBuilder.And(predicate, d => d.ValidEnd > now && d.ValidEnd < sevenDay);
                    }
                    else if (request.Status == 3)
                    {
                        //已过期
                        predicate = PredicateBuilder.And(predicate, d => d.ValidEnd <= now);
                    }
                }
                // Export skips paging and sorting and returns every matching car; the count comes
                // from the loaded list.
                if (request.IsExport)
                {
                    var items = modelRepository.LoadEntities(predicate).ToList();
                    return new PagedResult<CarModel>(_mapper.Map<List<CarModel>>(items), items.Count);
                }
                System.Linq.Expressions.Expression<Func<Car, object>>? order = null;
                // Maps column names, including display names such as ValidFromName, onto the
                // stored field; a null or unknown SortName falls back to CarNo.
                switch (request.SortName)
                {
                    case "CarCode": order = u => u.CarCode; break;
                    case "CardId": order = u => u.CardId; break;
                    case "CarNo": order = u => u.CarNo; break;
                    case "Balance": order = u => u.Balance; break;
                    case "ValidFrom":
                    case "ValidFromName":
                        order = u => u.ValidFrom;
                        break;
                    case "ValidEnd":
                    case "ValidEndName":
                        order = u => u.ValidEnd;
                        break;
                    case "Username": order = u => u.Username; break;
                    case "UserTel": order = u => u.UserTel; break;
                    case "UserRemark": order = u => u.UserRemark; break;
                    case "UpdateUser": order = u => u.UpdateUser; break;
                    case "UpdateDate":
                    case "UpdateDateName":
                        order = u => u.UpdateDate;
                        break;
                    case "ParkSpace": order = u => u.ParkSpace; break;
                    default: order = u => u.CarNo; break;
                }
                var recordCount = 0;
                // The repository fills recordCount with the total number of matches for the pager;
                // the last argument passed is the negation of IsDesc.
                var items1 = modelRepository.LoadEntities(request.Page, request.PageSize, out recordCount, predicate, order, !request.IsDesc);
                return new PagedResult<CarModel>(_mapper.Map<List<CarModel>>(items1), recordCount);
            }
            catch (Exception ex)
            {
                // The request is logged with the error so the failing filter combination can be
                // seen.
                _log.LogError(ex.GetExceptionMessage(), _className, "GetAllPaged", request);
            }
            return result;
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="entity">类型</param>
        /// <returns></returns>
        public Car Add(Car entity)
        {
            var car = new Car();
            try
            {
                // The car is committed before the card type lookup, so it exists even if no
                // transaction row follows; a missing card type skips the row without an error.
                car = modelRepository.Add(entity);
                //新增后提交数据库增加车辆数量
                modelRepository.UnitOfWork.Commit();

                //从第一卡类型中获取余额的单位
                CardType cardType = cardManager.GetById(entity.CardId);
                if (cardType != null)
                {
                    // The row records the new car's starting balance as OpMoney, its validity
                    // window and its update user and date, with the fixed pay type 现金.
                    CardAction action = new CardAction();
                    action.CarNo = entity.CarNo;
                    action.CardName = cardType.CardName;
                    action.OpKind = cardType.Cardtype == CardTypeEnum.Temp ? 0 : 1;
                    action.OpMoney = entity.Balance;
                    action.ValidFrom = entity.ValidFrom;
                    action.ValidEnd = entity.ValidEnd;
                    action.Remark = entity.Remark;
                    action.UpdateUser = entity.UpdateUser;
                    action.UpdateDate = entity.UpdateDate;
                    action.PayType = "现金";
                    actionManager.Add(action);
                    actionManager.UnitOfWork.Commit();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one raised after the car was committed, makes the
                // method return null.
                car = null;
                _log.LogError(ex.GetExceptionMessage(), _className, "Add", entity);
            }
            return car;
        }

        /// <summary>
        /// Adds cars one at a time and commits each car and its transaction row before moving to
        /// the next. An exception stops the loop, leaves earlier cars saved and returns false.
        /// </summary>
        public bool BatchAdd(List<Car> entities)
        {
            var result = true;
            try
            {
                foreach (var entity in entities)
                {
                    modelRepository.Add(entity);
                    //新增后提交数据库增加车辆数量
                    modelRepository.UnitOfWork.Commit();
                    //从第一卡类型中获取余额的单位
                    var cardType = cardManager.GetById(entity.CardId);
                    if (cardType != null)
                    {
                        CardAction action = new CardAction();
                        action.CarNo = entity.CarNo;
                        action.CardName = cardType.CardName;
                        action.OpKind = cardType.Cardtype == CardTypeEnum.Temp ? 0 : 1;
                        action.OpMoney = entity.Balance;
                        action.ValidFrom = entity.ValidFrom;
                        action.ValidEnd = entity.ValidEnd;
                        action.Remark = "新增车辆";
                        action.UpdateUser = entity.UpdateUser;
                        action.UpdateDate = entity.UpdateDate;
                        action.PayType = "现金";
                        actionManager.Add(action);
                        actionManager.UnitOfWork.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, "Add", entities);
            }
            return result;
        }
        /// <summary>
        /// Passes the entity to the repository's Update and commits. It reports success as a bool
        /// instead of throwing; the charge and delay methods save their changes through it.
        /// </summary>
        public bool Update(Car entity)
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

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">主键id</param>
        /// <returns></returns>
        public bool Delete(int id)
        {
            var result = true;
            try
            {
                // Deletes by primary key and commits; a failure is logged and returns false.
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

        /// <summary>
        /// Returns whatever the repository's range delete returns, or -1 when it throws.
        /// </summary>
        public async Task<int> DeleteRange(List<int> ids)
        {
            var result = 0;
            try
            {
                result = await modelRepository.DeleteRange(ids);
            }
            catch (Exception ex)
            {
                result = -1;
                _log.LogError(ex.GetExceptionMessage(), _className, "DeleteRange", ids);
            }
            return result;
        }


        /// <summary>
        /// Delegates to the repository query by card type id.
        /// </summary>
        public List<Car> GetByCardId(int cardid)
        {
            return modelRepository.GetByCardId(cardid);
        }
        /// <summary>
        /// Exact plate match within one card type, including records with any RecStatus.
        /// </summary>
        public List<Car> GetByCarNo(int cardid, string carNo)
        {
            List<Car> item = modelRepository.LoadEntities().Where(e => e.CardId == cardid && e.CarNo == carNo).ToList();
            return item;
        }

        public List<Car> GetByCarNo(string carNo)
        {
            // Matches the plate across all card types and RecStatus values; Import uses it to find
            // existing records to replace or skip.
            List<Car> item = modelRepository.LoadEntities().Where(e =>  e.CarNo == carNo).ToList();
            return item;
        }

        public Car GetbyCarNoOne(string carNo)
        {
            // Returns the first record with the plate and RecStatus 0, or null.
            return modelRepository.LoadEntities().Where(e => e.CarNo == carNo && e.RecStatus == 0).FirstOrDefault();
        }

        //有效期要在期限内
        public Car GetbyCarNoValid(string carNo)
        {
            // A car is returned only if now lies between ValidFrom and ValidEnd, both bounds
            // inclusive, after the stored timestamps are converted to DateTime.
            return modelRepository.LoadEntities().Where(e => e.CarNo == carNo && e.RecStatus == 0 && e.ValidFrom.FromUnixTimeStamp() <= DateTime.Now && e.ValidEnd.FromUnixTimeStamp() >= DateTime.Now).FirstOrDefault();
        }

        public List<Car> GetByCarMultil(int cardId, string userTel)
        {
            // Returns only cars whose ParkSpaceType is above 1. These fall in the same branch that
            // GetParkSpaceTypeName counts by phone.
            List<Car> item = modelRepository.LoadEntities().Where(e => e.CardId == cardId && e.UserTel == userTel && e.ParkSpaceType > 1 && e.RecStatus == 0).ToList();
            return item;
        }

        public List<Car> GetByUserTel(int cardId, string userTel)
        {
            // A blank phone returns an empty list instead of matching cars that have no phone.
            if (string.IsNullOrWhiteSpace(userTel))
            {
                return new List<Car>();
            }
            // Narrower than GetByCarMultil: the car must also be on a Month card and have a
            // positive balance.
            List<Car> item = modelRepository.LoadEntities().Where(e => e.CardId == cardId && e.UserTel == userTel && e.ParkSpaceType > 1 && e.RecStatus == 0 && e.Balance > 0 && e.Cardtype == CardTypeEnum.Month).ToList();
            return item;
        }

        public string GetParkSpaceTypeName(Car parkCar)
        {
            // ParkSpaceType 1 with a blank ParkSpace keeps this default label.
            var parkSpace = "1位1车";
            if (parkCar.ParkSpaceType == 1)
            {
                if(!string.IsNullOrWhiteSpace(parkCar.ParkSpace))
                {
                    // For ParkSpaceType 1 the car count comes from DataService by parking space,
                    // so two cars on one space give 1位2车.
                    var num = DataService.GetCarNumByParkSpace(parkCar.ParkSpace);
                    parkSpace = "1位" + num + "车";
                }
                
            }
            else
            {
                // Any other ParkSpaceType, including 0, counts cars by phone and uses the car's
                // SpaceNum as the number of spaces; SpaceNum 2 with three cars gives 2位3车.
                var num = DataService.GetCarNumByTel(parkCar.UserTel);
                parkSpace = parkCar.SpaceNum + "位" + (num) + "车";
            }

            return parkSpace;
        }

        public async Task<bool> Import(List<Car> entities, bool isRepeat)
        {
            var result = true;
            try
            {
                foreach (var item in entities)
                {
                    // Existing records are found by plate in any status. With isRepeat, all of
                    // them are deleted and the row is added again; without it, the row is skipped.
                    var cars = GetByCarNo(item.CarNo);
                    if (cars.Count > 0 & isRepeat)
                    {
                        await DeleteRange(cars.Select(o => o.Id).ToList());
                    }
                    else if (cars.Count > 0 && !isRepeat)
                    {
                        continue;
                    }
                    // Add and DeleteRange catch their own exceptions, so a row that fails there is
                    // logged by them and the loop goes on; the outer catch only sees failures from
                    // the plate lookup.
                    Add(item);
                }
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, "Import", entities);
            }
            return result;
        }

        /// <summary>
        /// Adds the amount to each car's balance and writes one transaction row per car, which is
        /// also added to the day's totals; ids with no car are skipped.
        /// </summary>
        public bool Charge(List<int> ids, decimal rechargeAmount, string remark, string username)
        {
            var result = true;
            try
            {
                foreach (var item in ids)
                {
                    Car entity = GetById(item);
                    if (entity != null)
                    {
                        // OpMoney records the amount added, not the new balance: a balance of 50
                        // charged 100 becomes 150, while the row shows 100.
                        entity.Balance += rechargeAmount;
                        if (!Update(entity))
                        {
                            result = false;
                            continue;
                        }

                        //从第一卡类型中获取余额的单位
                        CardType cardType = cardManager.GetById(entity.CardId);
                        if (cardType != null)
                        {
                            CardAction action = new CardAction();
                            action.CarNo = entity.CarNo;
                            action.CardName = cardType.CardName;
                            action.OpKind = cardType.Cardtype == CardTypeEnum.Temp ? 0 : 1;
                            action.OpMoney = rechargeAmount;
                            action.ValidFrom = entity.ValidFrom;
                            action.ValidEnd = entity.ValidEnd;
                            action.Remark = "车辆充值";
                            action.UpdateUser = username;
                            action.UpdateDate = DateTime.Now.ToUnixTimeStamp();
                            action.PayType = "现金";
                            actionManager.Add(action);
                            actionManager.UnitOfWork.Commit();
                            SumService.SumAction(action);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, "Recharge", ids);
            }
            return result;
        }

        /// <summary>
        /// Extends several cars by the same period and writes one transaction row for the whole
        /// batch.
        /// </summary>
        public bool Delay(List<int> ids, int unit, int value, decimal paid, string remark, string username)
        {
            var result = true;
            try
            {
                Car? targetCar = null;
                CardType? targetCardType = null;
                var carNos = new List<string>();
                foreach (var item in ids)
                {
                    Car entity = GetById(item);
                    if (entity != null)
                    {
                        var startvalid = entity.ValidFrom;
                        // ValidFrom moves to now when it is unset (the DateTime.MinValue
                        // timestamp) or already past, so after a delay it is never earlier than
                        // the time of the delay.
                        if (startvalid == DateTime.MinValue.ToUnixTimeStamp() || startvalid < DateTime.Now.ToUnixTimeStamp())
                        {
                            startvalid = DateTime.Now.ToUnixTimeStamp();
                        }

                        // The extension starts from the later of ValidEnd and now, so an expired
                        // car gets no credit for time that has already passed.
                        var endvalid = entity.ValidEnd.FromUnixTimeStamp();
                        if (endvalid < DateTime.Now)
                        {
                            endvalid = DateTime.Now;
                        }
                        // unit 0 adds hours, 1 days, 2 months and 3 years. A car with five days
                        // left, extended by 1 day, ends six days from now. One that expired last
                        // week, extended by 1 month, ends one month from now. Any other unit
                        // leaves the end at that starting point.
                        if (unit == 0)
                        {
                            endvalid = endvalid.AddHours(value);
                        }
                        else if (unit == 1)
                        {
                            endvalid = endvalid.AddDays(value);
                        }
                        else if (unit == 2)
                        {
                            endvalid = endvalid.AddMonths(value);
                        }
                        else if (unit == 3)
                        {
                            endvalid = endvalid.AddYears(value);
                        }
                        entity.ValidFrom = startvalid;
                        entity.ValidEnd = endvalid.ToUnixTimeStamp();
                        entity.UpdateUser = username;
                        entity.UpdateDate = DateTime.Now.ToUnixTimeStamp();
                        if (!Update(entity))
                        {
                            result = false;
                            continue;
                        }
                        if (!string.IsNullOrEmpty(entity.CarNo))
                        {
                            carNos.Add(entity.CarNo);
                        }
                        // Only the first car found supplies the card type and the validity window
                        // written to the shared transaction row.
                        if (targetCar == null)
                        {
                            targetCar = entity;
                            targetCardType = cardManager.GetById(entity.CardId);
                        }
                    }
                }
                // No row is written when no id matched a car or the first car's card type is
                // missing.
                if (targetCar != null && targetCardType != null)
                {
                    CardAction action = new CardAction();
                    // All collected plates are joined with commas into one CarNo value, and paid
                    // is recorded once for the whole batch, not per car.
                    action.CarNo = carNos.Count > 0 ? string.Join(",", carNos) : targetCar.CarNo;
                    action.CardName = targetCardType.CardName;
                    action.OpKind = targetCardType.Cardtype == CardTypeEnum.Temp ? 0 : 1;
                    action.OpMoney = paid;
                    action.ValidFrom = targetCar.ValidFrom;
                    action.ValidEnd = targetCar.ValidEnd;
                    // A blank remark is replaced with 批量延期.
                    action.Remark = string.IsNullOrWhiteSpace(remark) ? "批量延期" : remark;
                    action.UpdateUser = username;
                    action.UpdateDate = DateTime.Now.ToUnixTimeStamp();
                    action.PayType = "现金";
                    actionManager.Add(action);
                    actionManager.UnitOfWork.Commit();
                    SumService.SumAction(action);
                }
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, "Delay", ids);
            }
            return result;
        }

        /// <summary>
        /// Uses the same date calculation as the batch overload for a single car, but writes its
        /// own transaction row with remark 车辆延期.
        /// </summary>
        public bool Delay(int id, int unit, int value, decimal paid, string remark, string username)
        {
            var result = true;
            try
            {
                Car entity = GetById(id);
                if (entity != null)
                {
                    var startvalid = entity.ValidFrom;
                    if (startvalid == DateTime.MinValue.ToUnixTimeStamp() || startvalid < DateTime.Now.ToUnixTimeStamp())
                    {
                        startvalid = DateTime.Now.ToUnixTimeStamp();
                    }

                    var endvalid = entity.ValidEnd.FromUnixTimeStamp();
                    if (endvalid < DateTime.Now)
                    {
                        endvalid = DateTime.Now;
                    }
                    if (unit == 0)
                    {
                        endvalid = endvalid.AddHours(value);
                    }
                    else if (unit == 1)
                    {
                        endvalid = endvalid.AddDays(value);
                    }
                    else if (unit == 2)
                    {
                        endvalid = endvalid.AddMonths(value);
                    }
                    else if (unit == 3)
                    {
                        endvalid = endvalid.AddYears(value);
                    }
                    entity.ValidFrom = startvalid;
                    entity.ValidEnd = endvalid.ToUnixTimeStamp();
                    entity.UpdateUser = username;
                    entity.UpdateDate = DateTime.Now.ToUnixTimeStamp();
                    if (!Update(entity))
                    {
                        return false;
                    }

                    //从第一卡类型中获取余额的单位
                    CardType cardType = cardManager.GetById(entity.CardId);
                    if (cardType != null)
                    {
                        CardAction action = new CardAction();
                        action.CarNo = entity.CarNo;
                        action.CardName = cardType.CardName;
                        action.OpKind = cardType.Cardtype == CardTypeEnum.Temp ? 0 : 1;
                        action.OpMoney = paid;
                        action.ValidFrom = entity.ValidFrom;
                        action.ValidEnd = entity.ValidEnd;
                        action.Remark = "车辆延期";
                        action.UpdateUser = username;
                        action.UpdateDate = DateTime.Now.ToUnixTimeStamp();
                        action.PayType = "现金";
                        actionManager.Add(action);
                        actionManager.UnitOfWork.Commit();
                        SumService.SumAction(action);
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, "Delay", id);
            }
            return result;
        }


        /// <summary>
        /// Extends several cars to a fixed end date instead of by a period, with one shared
        /// transaction row as in the period-based batch overload.
        /// </summary>
        public bool Delay(List<int> ids, DateTime start, DateTime end, decimal paid, string remark, string username)
        {
            var result = true;
            try
            {
                Car? targetCar = null;
                CardType? targetCardType = null;
                var carNos = new List<string>();
                foreach (var item in ids)
                {
                    Car entity = GetById(item);
                    if (entity != null)
                    {
                        var startvalid = entity.ValidFrom;
                        if (startvalid == DateTime.MinValue.ToUnixTimeStamp() || startvalid < DateTime.Now.ToUnixTimeStamp())
                        {
                            startvalid = DateTime.Now.ToUnixTimeStamp();
                        }

                        var endvalid = entity.ValidEnd.FromUnixTimeStamp();
                        // The end only moves forward. A car already valid 30 days ahead keeps that
                        // end when the target is 10 days ahead; a car ending sooner is set to the
                        // target.
                        if (endvalid < end)
                        {
                            endvalid = end;
                        }
                        entity.ValidFrom = startvalid;
                        entity.ValidEnd = endvalid.ToUnixTimeStamp();
                        if (!Update(entity))
                        {
                            result = false;
                            continue;
                        }
                        if (!string.IsNullOrEmpty(entity.CarNo))
                        {
                            carNos.Add(entity.CarNo);
                        }
                        if (targetCar == null)
                        {
                            targetCar = entity;
                            targetCardType = cardManager.GetById(entity.CardId);
                        }
                    }
                }
                if (targetCar != null && targetCardType != null)
                {
                    CardAction action = new CardAction();
                    action.CarNo = carNos.Count > 0 ? string.Join(",", carNos) : targetCar.CarNo;
                    action.CardName = targetCardType.CardName;
                    action.OpKind = targetCardType.Cardtype == CardTypeEnum.Temp ? 0 : 1;
                    action.OpMoney = paid;
                    action.ValidFrom = targetCar.ValidFrom;
                    action.ValidEnd = targetCar.ValidEnd;
                    action.Remark = string.IsNullOrWhiteSpace(remark) ? "批量延期" : remark;
                    action.UpdateUser = username;
                    action.UpdateDate = DateTime.Now.ToUnixTimeStamp();
                    action.PayType = "现金";
                    actionManager.Add(action);
                    actionManager.UnitOfWork.Commit();
                    SumService.SumAction(action);
                }
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, "Delay", ids);
            }
            return result;
        }


        /// <summary>
        /// Extends a car the caller already holds, without loading it again; a null entity does
        /// nothing and still returns true.
        /// </summary>
        public bool Delay(Car entity, DateTime start, DateTime end, decimal paid, string remark, string username)
        {
            var result = true;
            try
            {
                if(entity != null)
                {
                    var startvalid = entity.ValidFrom;
                    if (startvalid == DateTime.MinValue.ToUnixTimeStamp() || startvalid < DateTime.Now.ToUnixTimeStamp())
                    {
                        startvalid = DateTime.Now.ToUnixTimeStamp();
                    }

                    var endvalid = entity.ValidEnd.FromUnixTimeStamp();
                    if (endvalid < end)
                    {
                        endvalid = end;
                    }
                    entity.ValidFrom = startvalid;
                    entity.ValidEnd = endvalid.ToUnixTimeStamp();
                    if (!Update(entity))
                    {
                        return false;
                    }
                    //从第一卡类型中获取余额的单位
                    CardType cardType = cardManager.GetById(entity.CardId);
                    // The card type comes from the entity's CardId; without one, the car is still
                    // updated but no transaction row is written.
                    if (cardType != null)
                    {
                        CardAction action = new CardAction();
                        action.CarNo = entity.CarNo;
                        action.CardName = cardType.CardName;
                        action.OpKind = 0;
                        action.OpMoney = paid;
                        action.ValidFrom = entity.ValidFrom;
                        action.ValidEnd = entity.ValidEnd;
                        action.Remark = "车辆延期";
                        action.UpdateUser = username;
                        action.UpdateDate = DateTime.Now.ToUnixTimeStamp();
                        action.PayType = "现金";
                        actionManager.Add(action);
                        actionManager.UnitOfWork.Commit();
                        SumService.SumAction(action);
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, "Delay", entity);
            }
            return result;
        }
    }
}
