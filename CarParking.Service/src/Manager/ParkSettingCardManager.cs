/*
 * Keeps the card-setting records for parked vehicles. It serves plain reads, a paged and sorted
 * list with an export path, and single or bulk edits that commit at once. Combined operations
 * create, update or delete a CardType together with its setting row and its ParkWayCard links
 * inside one transaction opened on modelRepository's DbContext. Some steps commit part-way so that
 * later steps can use generated ids. Failures are logged and reported through return values (null,
 * false or -1) rather than thrown.
 */
using AutoMapper;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Request;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL.Repository;

namespace CarParking.Service.Manager
{
    public class ParkSettingCardManager
    {
        
        /// <summary>
        /// Each manager instance builds its own repositories; the transactional methods open their
        /// transaction on this repository's context.
        /// </summary>
        private ParkSettingCardRepository modelRepository = new ParkSettingCardRepository();
        private CardTypeRepository cardManager = new CardTypeRepository();
        private ParkWayCardRepository wayCardManager = new ParkWayCardRepository();
        private string _className = "ParkSettingCardManager";
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();

        #region GetALl

        public List<ParkSettingCardModel> GetAll()
        {
            return _mapper.Map<List<ParkSettingCardModel>>(modelRepository.LoadEntities());
        }

        #endregion

        #region ToModel

        public ParkSettingCardModel ToModel(ParkSettingCard entity)
        {
            return _mapper.Map<ParkSettingCardModel>(entity);
        }
        #endregion

        #region GetByCard

        /// <summary>
        /// Matches on CardNo, which the transactional Add sets to the generated CardType Id, so
        /// cardId is a card type id and not the setting row's Id.
        /// </summary>
        public List<ParkSettingCardModel> GetByCard(int cardId)
        {
            var list = modelRepository.LoadEntities().Where(o => o.CardNo ==cardId).ToList();
            return _mapper.Map<List<ParkSettingCardModel>>(list);
        }
        #endregion

        #region GetEntityByCard

        public ParkSettingCard GetEntityByCard(int cardId)
        {
            // Returns the first matching setting row, or null when the card has none.
            return modelRepository.LoadEntities().Where(o => o.CardNo ==(cardId)).FirstOrDefault();
        }
        #endregion

        #region GetById

        public ParkSettingCard GetById(int id)
        {
            return modelRepository.LoadEntities().Where(item => item.Id == id).FirstOrDefault();
        }

        #endregion

        #region GetAll

        /// <summary>
        /// The empty PagedResult created first is returned after any exception is logged, so to the
        /// caller a failure looks the same as a page with no rows.
        /// </summary>
        public PagedResult<ParkSettingCardModel> GetAllPaged(ParkSettingCardRequest request)
        {
            var result = new PagedResult<ParkSettingCardModel>();
            try
            {
                // The predicate starts as always-true and no filters are added to it, so every row
                // qualifies for both export and paging.
                var expression = PredicateBuilder.True<ParkSettingCard>();

            // Export
            if (request.IsExport)
            {
                // Export ignores Page, PageSize and sorting, returning every matched row with the
                // list count as the total.
                var listExport = modelRepository.LoadEntities(expression).ToList();
                return new PagedResult<ParkSettingCardModel>(_mapper.Map<List<ParkSettingCardModel>>(listExport),listExport.Count);
            }
           
            // Sort 

            System.Linq.Expressions.Expression<Func<ParkSettingCard, object>> orderBy = null;

            // "CardName", any unrecognised name and a null SortName all sort by CardNo; for
            // example "CarColorName" sorts by CarColor.
            switch (request.SortName)
            {
                case "CardName":
                    orderBy = u => u.CardNo;
                    break;
                case "CarColorName":
                    orderBy = u => u.CarColor;
                    break;
                case "CarTypeName":
                    orderBy = u => u.CarType;
                    break;
                default:
                    orderBy = u => u.CardNo;
                    break;
            }

            int totalRow = 0;
            // The ascending flag is the inverse of IsDesc, and totalRow is filled by reference to
            // become the result's total.
            var entities = modelRepository.LoadEntities<System.Object>(request.Page, request.PageSize, out totalRow, expression, orderBy, !request.IsDesc);

            result = new PagedResult<ParkSettingCardModel>(_mapper.Map<List<ParkSettingCardModel>>(entities), totalRow);
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "GetAllPaged", request);

            }
            return result;
        }

        #endregion

        /// <summary>
        /// Returns the entity produced by the repository after the commit, or null when the add or
        /// the commit throws.
        /// </summary>
        public ParkSettingCard Add(ParkSettingCard entity)
        {
            var result = new ParkSettingCard();
            try
            {
                result = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();

            }
            catch (Exception ex)
            {
                result = null;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);

            }
            return result;
        }

        public bool Update(ParkSettingCard entity)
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
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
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
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Delete", id);
            }
            return result;
        }

        /// <summary>
        /// Returns the count from DeleteRangeByIds, or -1 on failure.
        /// </summary>
        public async Task<int> DeleteRange(List<int> ids)
        {
            var result = 0;
            try
            {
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
        /// Both color and car type must match exactly.
        /// </summary>
        public List<ParkSettingCard> GetByColorAndType(int color, int cartype)
        {
            return modelRepository.LoadEntities().Where(e => e.CarColor == color && e.CarType == cartype).ToList();
        }

        /// <summary>
        /// Removes setting rows, card types and their way links in one transaction, returning -1 on
        /// failure. On success the result is overwritten by the link deletion's value, so it is not
        /// the setting-row count. Example: ids [3], cardIds [7], where card 7 has links 11 and 12;
        /// row 3 is deleted and committed, card 7 is deleted, wayCardIds becomes [11, 12], and
        /// their deletion count is returned.
        /// </summary>
        public async Task<int> DeleteRange(List<int> ids, List<int> cardIds)
        {
            var result = 1;
            using (var transaction = modelRepository.DbContext.Database.BeginTransaction())
            {
                try
                {
                   

                    result = await modelRepository.DeleteRangeByIds(ids);
                    modelRepository.UnitOfWork.Commit();


                    await cardManager.DeleteRangeByIds(cardIds);

                    // Links are looked up per card id through a separate ParkWayCardManager, so
                    // duplicate card ids collect the same link ids twice.
                    var manager = new ParkWayCardManager();
                    List<int> wayCardIds = new List<int>();
                    foreach (var item in cardIds)
                    {
                        foreach (var data in manager.GetByCardId(item))
                        {
                            wayCardIds.Add(data.Id);
                        }
                    }
                    result = await manager.DeleteRange(wayCardIds);


                    modelRepository.UnitOfWork.Commit();
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    // Clearing the tracker drops entity states left from the rolled-back work, so
                    // a later Commit on this context does not try to save them again.
                    modelRepository.DbContext.ChangeTracker.Clear();
                    result = -1;

                    var mylist = new List<object>();
                    mylist.Add(ids);
                    mylist.Add(cardIds);
                    _log.LogError(Functions.GetExceptionMessage(ex), _className, "DeleteRange", mylist);

                }
            }
            return result;
        }

        /// <summary>
        /// Creates a card type, its setting row and one link per selected way id, returning 1 or
        /// -1. An empty selecteds list creates only the card and the setting row, and a way id
        /// listed twice gets two links.
        /// </summary>
        public int Add(ParkSettingCard park,CardType card, List<int> selecteds,long tempDt, string userName)
        {
            var result = 1;
            using (var transaction = modelRepository.DbContext.Database.BeginTransaction())
            {
                try
                {
                    var cardEntity= cardManager.Add(card);
                    // This commit lets the database assign cardEntity.Id, which the next line
                    // copies into park.CardNo and the links reuse.
                    modelRepository.UnitOfWork.Commit();

                    park.CardNo= cardEntity.Id;             
                    modelRepository.Add(park);
                    modelRepository.UnitOfWork.Commit();

                    foreach (var item in selecteds)
                    {
                        // New links start with IsConfirm 0 and carry tempDt and userName as their
                        // update stamp.
                        var wayCarEntity = new ParkWayCard
                        {
                            CardId = cardEntity.Id,
                            WayId = item,
                            IsConfirm=0,
                            UpdateDate=tempDt,
                            UpdateUser=userName,
                          
                        };
                        wayCardManager.Add(wayCarEntity);
                    }

                    modelRepository.UnitOfWork.Commit();
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    modelRepository.DbContext.ChangeTracker.Clear();
                    result = -1;

                    var mylist = new List<object>();
                    mylist.Add(park);
                    mylist.Add(card);
                    mylist.Add(selecteds);
                    mylist.Add(tempDt);
                    mylist.Add(userName);
                    _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", mylist);

                }
            }
            return result;
        }

        /// <summary>
        /// Replaces a card type, its setting row and the full set of the card's way links,
        /// returning 1 or -1. Links are keyed by park.CardNo rather than card.Id, so the caller
        /// must pass a park whose CardNo matches the card being edited.
        /// </summary>
        public int Update(ParkSettingCard park, CardType card, List<int> selecteds, long tempDt, string userName)
        {
            var result = 1;
            using (var transaction = modelRepository.DbContext.Database.BeginTransaction())
            {
                try
                {
                    cardManager.Update(card);
                    modelRepository.Update(park);


                    var manager = new ParkWayCardManager();
                   
                    // The old link ids are read before any new link is added, so the new rows are
                    // never among those removed.
                    var oldIds= manager.GetByCardId(park.CardNo).Select(s=>s.Id).ToList();
                    if (manager.DeleteRange(oldIds).GetAwaiter().GetResult() < 0)
                        throw new Exception("Deleting the old way links failed.");

                    foreach (var item in selecteds)
                    {
                        var wayCardEntity = new ParkWayCard
                        {
                            CardId = park.CardNo,
                            WayId = item,
                            IsConfirm = 0,
                            UpdateDate = tempDt,
                            UpdateUser = userName,
                        };
                        manager.Add(wayCardEntity);
                    }
                    // Saves the card and setting changes tracked on this context before the
                    // transaction commits.
                    modelRepository.UnitOfWork.Commit();
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    modelRepository.DbContext.ChangeTracker.Clear();
                    result = -1;

                    var mylist = new List<object>();
                    mylist.Add(park);
                    mylist.Add(card);
                    mylist.Add(selecteds);
                    mylist.Add(tempDt);
                    mylist.Add(userName);
                    _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", mylist);

                }
            }
            return result;
        }
    }
}
