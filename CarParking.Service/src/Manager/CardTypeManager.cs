/*
 * Manages car park card types and their linked records, turning repository entities into mapped
 * models for lists and pages. Add and Update save the card type first, then write its area links,
 * lane links and, for temporary types, a fee-setting record keyed by the card type's Id.
 * DeleteRange removes card types and then every area link, lane link, car and fee setting that
 * points at them. The batch methods walk each car of the chosen types, write a CardAction row with
 * the amount or validity change, and update the car. Failures are caught and logged under this
 * class's name, and a null, false, -1 or empty result is returned instead.
 */
using System.Linq.Expressions;
using System.Reflection;
using AutoMapper;
using CarParking.Comm.Extension;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.DAL.Request;
using System.Text.Json;
using CarParking.Comm.Helper;

namespace CarParking.Service.Manager
{
    /// <summary>
    /// Every repository is created as a field, so each manager instance works with its own set;
    /// rows added through the area, lane, car and setting repositories are committed through
    /// modelRepository.UnitOfWork in this class.
    /// </summary>
    public class CardTypeManager
    {
        private CardTypeRepository modelRepository = new CardTypeRepository();
        private CardTypeAreaRepository cardTypeAreaManager = new CardTypeAreaRepository();
        private ParkWayCardRepository wayCardManager = new ParkWayCardRepository();
        private ParkSettingCardRepository tempCardManager = new ParkSettingCardRepository();
        private CarRepository carManager = new CarRepository();
        private CardActionRepository actionManager = new CardActionRepository();

        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        /// <summary>
        /// Passed as the source name with every LogError call, together with the method name and
        /// the failing input.
        /// </summary>
        private string _className = nameof(CardTypeManager);
        public List<CardTypeModel> GetAll()
        {
            // Sorted by CardName only; no filter is applied, so every card type of every kind is
            // returned.
            var entity = modelRepository.LoadEntities().OrderBy(o => o.CardName);

            return _mapper.Map<List<CardTypeModel>>(entity);
        }
        public CardTypeModel ToModel(CardType entity)
        {
            return _mapper.Map<CardTypeModel>(entity);
        }
        /// <summary>
        /// Returns null when no card type has this Id, since FirstOrDefault is used.
        /// </summary>
        public CardType GetById(int id)
        {
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }
        /// <summary>
        /// 获取车辆类型列表数据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PagedResult<CardTypeModel> GetAllPaged(CardTypeRequest request)
        {
            PagedResult<CardTypeModel> result = new PagedResult<CardTypeModel>();
            try
            {
                #region 查询条件
                // Starts from an always-true predicate, so each And below only narrows the result;
                // with an empty CardName only the type filter stays.
                Expression<Func<CardType, bool>> predicate = PredicateBuilder.True<CardType>();

                if (!string.IsNullOrEmpty(request.CardName))
                {
                    // The captured request.CardName is a substring match, so "Staff" also matches
                    // "Night Staff".
                    predicate = predicate.And(p => p.CardName.Contains(request.CardName));

                }
                // The kind filter is always applied, so a page only ever holds card types of one
                // CardTypeEnum value.
                predicate = predicate.And(p => p.Cardtype == request.CardType);
                #endregion
                // An export skips sorting and paging and returns every match, with the total equal
                // to the list length.
                if (request.IsExport)
                {
                    var list = modelRepository.LoadEntities(predicate).ToList();
                    return new PagedResult<CardTypeModel>(_mapper.Map<List<CardTypeModel>>(list), list.Count);
                }
                Expression<Func<CardType, object>>? order = null;
                // A null SortName becomes "" and falls to the default, which sorts by CardName;
                // the "...Name" aliases map display columns back to the stored field.
                switch (request.SortName ?? "")
                {
                    case nameof(CardType.CardName):
                        order = u => u.CardName;
                        break;
                    case nameof(CardType.InCheck):
                    case "InCheckName":
                        order = u => u.InCheck;
                        break;
                    case nameof(CardType.Remark):
                        order = u => u.Remark;
                        break;
                    case nameof(CardType.TotalCar):
                        order = u => u.TotalCar;
                        break;
                    case nameof(CardType.OccupyCar):
                    case "OccupyCarName":
                        order = u => u.OccupyCar;
                        break;
                    case nameof(CardType.Amount):
                        {
                            // Builds u => (object)(double)u.Amount by hand, calling decimal's
                            // explicit-to-double operator found by reflection, so the sort key is
                            // a double instead of a decimal.
                            var p = Expression.Parameter(typeof(CardType), "u");
                            order = Expression.Lambda<Func<CardType, object>>(
                                Expression.Convert(
                            Expression.Convert(Expression.Property(p, typeof(CardType).GetMethod("get_Amount")), typeof(double), typeof(decimal).GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly).Single(m => m.Name == "op_Explicit" && m.ReturnType == typeof(double) && m.GetParameters().Select(p1 => p1.ParameterType).SequenceEqual(new[] { typeof(decimal) }))), typeof(object)), p);
                        }
                        break;
                    default:
                        order = u => u.CardName;
                        break;
                }
                int countPaging = 0;
                // order is set on every switch branch, so it is never null here; the negation of
                // IsDesc is passed, so IsDesc false gives ascending order, and countPaging
                // receives the total before paging.
                List<CardType> list1 = modelRepository.LoadEntities(request.Page, request.PageSize, out countPaging, predicate, order!, !request.IsDesc);
                return new PagedResult<CardTypeModel>(_mapper.Map<List<CardTypeModel>>(list1), countPaging);
            }
            catch (Exception e)
            {
                // On any failure the empty PagedResult made at the start is returned, so callers
                // get no rows instead of an exception.
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(GetAllPaged), request);
            }
            return result;
        }

        /// <summary>
        /// 添加车辆类型
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public CardType Add(CardType entity)
        {
            CardType model = new CardType();
            try
            {
                model = modelRepository.Add(entity);
                // On failure the method returns null, even if the insert worked and only the
                // commit failed.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                model = null!;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Add), entity);
            }
            return model;
        }

        /// <summary>
        /// 添加车辆类型
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public CardType Add(CardType entity, List<int> wayIds, string userName)
        {
            CardType model = new CardType();
            try
            {
                model = modelRepository.Add(entity);
                // The card type is committed before any link is built, so model.Id holds the key
                // that each ParkWayCard refers to.
                modelRepository.UnitOfWork.Commit();
                foreach (int wayid in wayIds)
                {
                    ParkWayCard wayCard = new ParkWayCard
                    {
                        CardId = model.Id,
                        WayId = wayid,
                        IsConfirm = 0,
                        UpdateDate = DateTime.Now.ToUnixTimeStamp(),
                        UpdateUser = userName
                    };
                    wayCardManager.Add(wayCard);
                    // Each lane link is committed on its own, so if a later one fails the earlier
                    // links stay saved.
                    modelRepository.UnitOfWork.Commit();
                }
            }
            catch (Exception e)
            {
                // As in the other Add overloads, a failure gives null, even when the card type
                // itself was saved.
                model = null!;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Add), entity);
            }
            return model;
        }

        /// <summary>
        /// 添加车辆类型
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public CardType Add(CardType entity, List<int> areaIds, List<int> wayIds, string userName)
        {
            CardType model = new CardType();
            try
            {
                model = modelRepository.Add(entity);
                // Committing here gives model.Id its value before the area and lane links below
                // use it as CardId.
                modelRepository.UnitOfWork.Commit();

                foreach (int areaId in areaIds)
                {
                    CardTypeArea towerCard = new CardTypeArea
                    {
                        CardId = model.Id,
                        AreaId = areaId,
                        UpdateDate = DateTime.Now.ToUnixTimeStamp()
                    };
                    cardTypeAreaManager.Add(towerCard);
                    // Each area link is committed at once; a failure part way leaves the card type
                    // and the links made so far saved, while the method returns null.
                    modelRepository.UnitOfWork.Commit();
                }
                foreach (int wayid in wayIds)
                {
                    ParkWayCard wayCard = new ParkWayCard
                    {
                        CardId = model.Id,
                        WayId = wayid,
                        IsConfirm = 0,
                        UpdateDate = DateTime.Now.ToUnixTimeStamp(),
                        UpdateUser = userName
                    };
                    // Lane links start unconfirmed (IsConfirm 0) and record who made them and
                    // when, as Unix timestamps.
                    wayCardManager.Add(wayCard);
                    modelRepository.UnitOfWork.Commit();
                }
            }
            catch (Exception e)
            {
                model = null!;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Add), entity);
            }
            return model;
        }

        
        /// <summary>
        /// 添加车辆临时类型
        /// </summary>
        /// <param name="card"></param>
        /// <returns></returns>
        public CardType Add(ParkSettingCard park, CardType card, List<int> selecteds, string userName)
        {
            CardType model = new CardType();
            try
            {
                model = modelRepository.Add(card!);
                // The card must be committed first because the fee-setting row below stores
                // model.Id in CardNo.
                modelRepository.UnitOfWork.Commit();

                // The passed ParkSettingCard object itself is changed, so the caller's instance
                // also ends up holding the new card type Id.
                park.CardNo = model.Id;
                //添加临时类型
                tempCardManager.Add(park);
                // Saves the fee-setting record before the lane links, so a lane failure leaves the
                // card type and its setting in place while null is returned.
                modelRepository.UnitOfWork.Commit();


                //添加出入口
                foreach (int id in selecteds)
                {
                    ParkWayCard wayCard = new ParkWayCard
                    {
                        CardId = model.Id,
                        WayId = id,
                        IsConfirm = 0,
                        UpdateDate = DateTime.Now.ToUnixTimeStamp(),
                        UpdateUser = userName
                    };
                    // Links use the ids from selecteds; an empty list saves a temporary type with
                    // no lanes.
                    wayCardManager.Add(wayCard);
                    modelRepository.UnitOfWork.Commit();
                }
            }
            catch (Exception e)
            {
                model = null!;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Add), card!);
            }
            return model;
        }


        /// <summary>
        /// 更新车辆信息
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(CardType entity)
        {
            // Returns true unless Update or Commit throws, in which case the error is logged and
            // false is returned.
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Update), entity);
            }
            return result;
        }
        /// <summary>
        /// 更新车辆信息
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task<bool> Update(CardType entity, List<int> areaIds, List<int> wayIds, string userName)
        {
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                // The card type row is committed before the links are replaced, so it stays
                // updated even if the link work below fails.
                modelRepository.UnitOfWork.Commit();
                //先删除旧的对应关系
                var towerIds = cardTypeAreaManager.GetByCardId(entity.Id).Select(o => o.Id).ToList();
                await cardTypeAreaManager.DeleteRange(towerIds);
                //添加新的对应关系
                foreach (int areaId in areaIds)
                {
                    CardTypeArea towerCard = new CardTypeArea
                    {
                        CardId = entity.Id,
                        AreaId = areaId,
                        UpdateDate = DateTime.Now.ToUnixTimeStamp()
                    };
                    cardTypeAreaManager.Add(towerCard);
                }
                //先删除旧的对应关系
                var wayIds1 = wayCardManager.GetByCardId(entity.Id).Select(o => o.Id).ToList();
                await wayCardManager.DeleteRange(wayIds1);
                //添加新的对应关系
                foreach (int wayid in wayIds)
                {
                    ParkWayCard wayCard = new ParkWayCard
                    {
                        CardId = entity.Id,
                        WayId = wayid,
                        IsConfirm = 0,
                        UpdateDate = DateTime.Now.ToUnixTimeStamp(),
                        UpdateUser = userName
                    };
                    wayCardManager.Add(wayCard);
                }
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Add), entity);
            }
            return result;
        }
        /// <summary>
        /// 更新车辆非固定信息
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task<bool> Update(CardType entity, List<int> wayIds, string userName)
        {
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                // For non-temporary types that have no area links; only the card row and its lane
                // links are touched, and any area links stay as they were.
                modelRepository.UnitOfWork.Commit();

                //先删除旧的对应关系
                var wayIds1 = wayCardManager.GetByCardId(entity.Id).Select(o => o.Id).ToList();
                // Removes the old lane links by their own row Ids, gathered from GetByCardId just
                // above.
                await wayCardManager.DeleteRange(wayIds1);
                //添加新的对应关系
                foreach (int wayid in wayIds)
                {
                    ParkWayCard wayCard = new ParkWayCard
                    {
                        CardId = entity.Id,
                        WayId = wayid,
                        IsConfirm = 0,
                        UpdateDate = DateTime.Now.ToUnixTimeStamp(),
                        UpdateUser = userName
                    };
                    wayCardManager.Add(wayCard);
                }
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Update), entity);
            }
            return result;
        }
        /// <summary>
        /// 更新临时车辆信息
        /// </summary>
        /// <param name="card"></param>
        /// <returns></returns>
        public async Task<bool> Update(ParkSettingCard park, CardType card, List<int> selecteds, string userName)
        {
            bool result = true;
            try
            {
                // Card and setting are updated without an immediate commit; the single Commit at
                // the end saves them along with the new lane links.
                modelRepository.Update(card!);
                tempCardManager.Update(park);

                //先删除旧的对应关系
                var wayIds1 = wayCardManager.GetByCardId(card!.Id).Select(o => o.Id).ToList();
                await wayCardManager.DeleteRange(wayIds1);
                //添加新的对应关系
                foreach (int wayid in selecteds)
                {
                    ParkWayCard wayCard = new ParkWayCard
                    {
                        CardId = card!.Id,
                        WayId = wayid,
                        IsConfirm = 0,
                        UpdateDate = DateTime.Now.ToUnixTimeStamp(),
                        UpdateUser = userName
                    };
                    wayCardManager.Add(wayCard);
                }
                // The one commit for this method comes after the lane loop, so an exception before
                // it leaves the card, the setting and the new links unsaved.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Update), card!);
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
                // Only the card type row is removed; unlike DeleteRange, its area links, lane
                // links, cars and fee settings are not touched.
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Delete), id);
            }
            return result;
        }
        /// <summary>
        /// 根据ids删除数据
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            int result = 0;
            try
            {
                // The card types are deleted and committed first; their linked rows are found
                // afterwards by card Id through each repository's GetByCardId.
                result = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();

                // Area link Ids for all given card types are gathered into one list so that a
                // single DeleteRange call removes them.
                List<int> list = new List<int>();
                //删除车辆类型对应的岗亭
                foreach (int id in ids)
                {
                    var towerIds = cardTypeAreaManager.GetByCardId(id).Select(o => o.Id).ToList();
                    list.AddRange(towerIds);
                }
                result = await cardTypeAreaManager.DeleteRange(list);
                //删除收费车辆类型对应的出入口
                List<int> wayIds = new List<int>();
                // Lane links are collected the same way for every card type in ids.
                foreach (int id in ids)
                {
                    var wayid = wayCardManager.GetByCardId(id).Select(o => o.Id).ToList();
                    wayIds.AddRange(wayid);
                }
                result = await wayCardManager.DeleteRange(wayIds);
                //删除车辆
                List<int> intCarId = new List<int>();
                // Cars of these card types are deleted as well, not just unlinked, so their
                // balances and validity go with them.
                foreach (int id in ids)
                {
                    var carId = carManager.GetByCardId(id).Select(o => o.Id).ToList();
                    intCarId.AddRange(carId);
                }
                result = await carManager.DeleteRange(intCarId);
                //删除临时车辆
                List<int> tempId = new List<int>();
                // Fee-setting rows of temporary types are found by card Id and removed last,
                // before the final commit.
                foreach (int id in ids)
                {
                    var id1 = tempCardManager.GetByCardId(id).Select(o => o.Id).ToList();
                    tempId.AddRange(id1);
                }
                result = await tempCardManager.DeleteRange(tempId);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                // Any failure gives -1; steps finished before the failure are not undone here.
                result = -1;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(DeleteRange), ids);
            }
            return result;
        }
        /// <summary>
        /// 根据车辆类型名称获取记录
        /// </summary>
        /// <param name="cardname"></param>
        /// <returns></returns>
        public List<CardType> GetByCardNameOfTemp(string cardname)
        {
            // Exact, case-as-stored match on the name, limited to temporary types; an unknown name
            // gives an empty list.
            return modelRepository.LoadEntities().Where(e => e.Cardtype == CardTypeEnum.Temp && e.CardName == cardname).ToList();
        }
        /// <summary>
        /// 获取全部储值卡
        /// </summary>
        /// <returns></returns>
        public List<CardTypeModel> GetAllOfValue()
        {
            // Only Stored types are mapped; the query runs when AutoMapper walks the
            // sequence.
            var result = modelRepository.LoadEntities().Where(e => e.Cardtype == CardTypeEnum.Stored);
            return _mapper.Map<List<CardTypeModel>>(result);
        }

        /// <summary>
        /// 获取全部长租卡
        /// </summary>
        /// <returns></returns>
        public List<CardTypeModel> GetAllOfLong()
        {
            // Only Month types are returned, with no ordering applied.
            var result = modelRepository.LoadEntities().Where(e => e.Cardtype == CardTypeEnum.Month);
            return _mapper.Map<List<CardTypeModel>>(result);
        }


        #region 车辆类型页面批量操作功能------------开始

        /// <summary>
        /// 批量清空金额
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public bool CleanAmount(List<int> ids, string username)
        {
            bool result = true;
            try
            {
                // Works per card type and then per car; a type with no cars adds no action, and an
                // empty ids list does nothing and returns true.
                foreach (int id in ids)
                {
                    var cars = carManager.GetByCardId(id);

                    foreach (var car in cars)
                    {
                        CardAction action = new CardAction
                        {
                            CarNo = car.CarNo!,
                            OpKind = 1,
                            OpMoney = 0 - car.Balance,
                            ValidFrom = car.ValidFrom,
                            ValidEnd = car.ValidEnd,
                            Remark = "清空余额",
                            UpdateUser = username,
                            UpdateDate = DateTime.Now.ToUnixTimeStamp()
                        };
                        // OpKind 1 is used for money actions here and in BacthRecharge, while the
                        // time actions below use 0.
                        actionManager.Add(action);

                        car.Balance = 0;
                        carManager.Update(car);
                    }
                }
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                // If one car fails, cars handled before it already carry their new balance and
                // action rows; the rest are skipped.
                result = false;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(CleanAmount), ids);
            }
            return result;
        }

        /// <summary>
        /// 批量充值
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public bool BacthRecharge(List<int> ids, decimal rechargeAmount, string username)
        {
            bool result = true;
            try
            {
                foreach (int id in ids)
                {
                    var cars = carManager.GetByCardId(id);

                    foreach (var car in cars)
                    {
                        CardAction action = new CardAction
                        {
                            CarNo = car.CarNo!,
                            OpKind = 1,
                            OpMoney = rechargeAmount,
                            ValidFrom = car.ValidFrom,
                            ValidEnd = car.ValidEnd,
                            Remark = "批量充值",
                            UpdateUser = username,
                            UpdateDate = DateTime.Now.ToUnixTimeStamp()
                        };
                        actionManager.Add(action);

                        // A negative rechargeAmount is not rejected, so it lowers the balance and
                        // is logged as a negative OpMoney.
                        car.Balance += rechargeAmount;
                        carManager.Update(car);
                    }
                }
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(BacthRecharge), ids);
            }
            return result;
        }

        /// <summary>
        /// 批量重置
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public bool ResetTime(List<int> ids, string username)
        {
            bool result = true;
            try
            {
                foreach (int id in ids)
                {
                    var cars = carManager.GetByCardId(id);
                    foreach (var car in cars)
                    {
                        CardAction action = new CardAction
                        {
                            CarNo = car.CarNo!,
                            OpKind = 0,
                            OpMoney = 0,
                            ValidFrom = car.ValidEnd,
                            ValidEnd = DateTime.Now.ToUnixTimeStamp(),
                            Remark = "批量重置",
                            UpdateUser = username,
                            UpdateDate = DateTime.Now.ToUnixTimeStamp()
                        };
                        actionManager.Add(action);

                        // Setting ValidEnd to now makes every car of the chosen types expire at
                        // once; ValidFrom is left as it was.
                        car.ValidEnd = DateTime.Now.ToUnixTimeStamp();
                        carManager.Update(car);
                    }
                }
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(ResetTime), ids);
            }
            return result;
        }

        /// <summary>
        /// 批量延期
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public bool BatchDelay(List<int> ids, DateTime start, DateTime end, string username)
        {
            bool result = true;
            try
            {
                foreach (int id in ids)
                {
                    var cars = carManager.GetByCardId(id);
                    foreach (var car in cars)
                    {
                        // A car whose ValidFrom equals the stored default date is treated as never
                        // started and gets the chosen start.
                        if (car.ValidFrom == DateExtensions.DefaultDate.ToUnixTimeStamp())
                        {
                            car.ValidFrom = start.ToUnixTimeStamp();
                        }

                        // The end only moves forward to the chosen end: an end before it becomes
                        // the chosen end, while a later end stays the same.
                        long endTime = car.ValidEnd;
                        if (endTime < end.ToUnixTimeStamp())
                        {
                            endTime = end.ToUnixTimeStamp();
                        }

                        // The action is built from the car's values after the start has been
                        // filled in and the end clamped.
                        CardAction action = new CardAction
                        {
                            CarNo = car.CarNo!,
                            OpKind = 0,
                            OpMoney = 0,
                            ValidFrom = car.ValidFrom,
                            ValidEnd = endTime,
                            Remark = "批量延期",
                            UpdateUser = username,
                            UpdateDate = DateTime.Now.ToUnixTimeStamp()
                        };
                        actionManager.Add(action);

                        // Only ValidEnd is written back here; the ValidFrom filled in above
                        // reaches storage through the same carManager.Update call.
                        car.ValidEnd = endTime;
                        carManager.Update(car);
                    }
                }
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(BatchDelay), ids);
            }
            return result;
        }
        /// <summary>
        /// 批量延期
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public int BatchDelay(List<int> ids, int timeUnit, int extension, string username)
        {
            // Returns 1 on success and -1 on failure, unlike the bool results of the other batch
            // methods.
            int result = 1;
            try
            {
                foreach (int id in ids)
                {
                    var cars = carManager.GetByCardId(id);
                    foreach (var car in cars)
                    {
                        // Cars whose end date is exactly DateTime.MinValue or DateTime.MaxValue
                        // are skipped, so those end values are never shifted.
                        if (car.ValidEnd.FromUnixTimeStamp().Date > DateTime.MinValue.Date && car.ValidEnd.FromUnixTimeStamp().Date < DateTime.MaxValue.Date)
                        {
                            // timeUnit picks the unit: 0 hours, 1 days, 2 months, 3 years; any
                            // other value leaves ValidEnd unchanged, yet the car is still updated
                            // and an action is logged.
                            if (timeUnit == 0)
                            {
                                //小时
                                car.ValidEnd = car.ValidEnd.FromUnixTimeStamp().AddHours(extension).ToUnixTimeStamp();
                            }
                            else if (timeUnit == 1)
                            {
                                //天
                                car.ValidEnd = car.ValidEnd.FromUnixTimeStamp().AddDays(extension).ToUnixTimeStamp();
                            }
                            else if (timeUnit == 2)
                            {
                                //月
                                car.ValidEnd = car.ValidEnd.FromUnixTimeStamp().AddMonths(extension).ToUnixTimeStamp();
                            }
                            else if (timeUnit == 3)
                            {
                                //年
                                car.ValidEnd = car.ValidEnd.FromUnixTimeStamp().AddYears(extension).ToUnixTimeStamp();

                            }
                            // The car is updated before the action is built, so the action records
                            // the new ValidEnd.
                            carManager.Update(car);
                            CardAction action = new CardAction
                            {
                                CarNo = car.CarNo!,
                                OpKind = 0,
                                OpMoney = 0,
                                ValidFrom = car.ValidFrom,
                                ValidEnd = car.ValidEnd,
                                Remark = "批量延期",
                                UpdateUser = username,
                                UpdateDate = DateTime.Now.ToUnixTimeStamp()
                            };
                            actionManager.Add(action);
                        }
                    }
                }
                // One commit after all cars; an exception before it means none of the changes or
                // actions from this call are committed here.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                result = -1;
                // The inputs are wrapped in one list so a single LogError call records ids, unit,
                // extension and user together.
                List<object> list = new List<object>();
                list.Add(ids);
                list.Add(timeUnit);
                list.Add(extension);
                list.Add(username);
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(BatchDelay), list);
            }
            return result;
        }
        #endregion----------------------------------结束


        /// <summary>
        /// 获取车辆类型名称
        /// </summary>
        /// <param name="cardType"></param>
        /// <returns></returns>
        public string GetCardTypeName(CardTypeEnum cardType)
        {
            string result;
            // Temp and Stored get their own labels; Month and any other enum value
            // fall to the default long-term label.
            switch (cardType)
            {
                case CardTypeEnum.Temp:
                    result = "收费车辆";
                    break;
                case CardTypeEnum.Stored:
                    result = "储值车辆";
                    break;
                default:
                    result = "长租车辆";
                    break;
            }
            return result;
        }
        /// <summary>
        /// 根据收费规则获取当日限额倍数
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        public double GetFeeRuleDayMultipleTimes(FeeRule rule)
        {
            // Only day-based rules can give a multiple; every other rule type returns 0.
            if (rule.FeeRuleType == FeeRuleTypeEnum.Day)
            {
                // FeeRuleData must hold FeeByDay JSON; malformed JSON makes JsonSerializer throw,
                // and that is not caught here, while the literal null gives a null rule and 0.
                FeeByDay? dayRule = JsonSerializer.Deserialize<FeeByDay>(rule.FeeRuleData);
                if (dayRule != null && dayRule.IsMultiple)
                {
                    // UnitHours is returned only when IsMultiple is set; a day rule without it
                    // also gives 0.
                    return dayRule.UnitHours;
                }
            }
            return 0;
        }



    }
}
