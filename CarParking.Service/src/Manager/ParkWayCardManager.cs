/*
 * Maintains ParkWayCard rows, each linking a card id to a way id with an IsConfirm value. It
 * offers reads, single edits that commit at once, a per-way replacement of every link, and a
 * lookup of a card's IsConfirm state at a way. Errors are logged and reported as null, false or
 * -1. ParkSettingCardManager creates its own instances to read and delete a card's links.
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
    public class ParkWayCardManager
    {
        
        private ParkWayCardRepository modelRepository = new ParkWayCardRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        private string _className = "ParkWayCardManager";

        #region GetALl

        public List<ParkWayCardModel> GetAll()
        {
            return _mapper.Map<List<ParkWayCardModel>>(modelRepository.LoadEntities());
        }

        #endregion

        #region ToModel

        public ParkWayCardModel ToModel(ParkWayCard entity)
        {
            return _mapper.Map<ParkWayCardModel>(entity);
        }
        #endregion

        #region GetById

        /// <summary>
        /// Returns null when no row has this Id.
        /// </summary>
        public ParkWayCard GetById(int id)
        {
            return modelRepository.LoadEntities().Where(item => item.Id == id).FirstOrDefault();
        }

        #endregion

        public ParkWayCard Add(ParkWayCard entity)
        {
            var result = new ParkWayCard();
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

        public bool Update(ParkWayCard entity)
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
        /// Uses the repository's DeleteRange, and returns its count or -1 on failure.
        /// </summary>
        public async Task<int> DeleteRange(List<int> ids)
        {
            var result = 0;
            try
            {
                result = await modelRepository.DeleteRange(ids);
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
        /// Replaces every link of one way: each dictionary key is a card id and its value becomes
        /// IsConfirm. Example: wayid 2 with {5: 1, 8: 0} leaves exactly the rows (card 5, way 2,
        /// IsConfirm 1) and (card 8, way 2, IsConfirm 0). An empty dictionary clears the way's
        /// links. Returns 1, or -1 on failure.
        /// </summary>
        public int Setting(int wayid,Dictionary<int,int> settingInfo, long tempDt, string username)
        {
            var result = 1;
            try
            {
                var orglist = GetByWayId(wayid);
                // The old rows are removed before the new list is built, and both the removal and
                // the additions are saved by the single Commit below.
                modelRepository.Delete(orglist);

                var list = new List<ParkWayCard>();
                foreach (var item in settingInfo.Keys)
                {
                    var entity = new ParkWayCard()
                    {
                        CardId = item,
                        WayId = wayid,
                        IsConfirm = settingInfo[item],
                        UpdateDate = tempDt,
                        UpdateUser = username 
                    };
                    list.Add(entity);
                }
                modelRepository.Add(list);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = -1;
                var mylist = new List<object>();
                mylist.Add(wayid);
                mylist.Add(settingInfo);
                mylist.Add(tempDt);
                mylist.Add(username);
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", mylist);
            }
            return result;
        }

        /// <summary>
        /// Returns rows of every RecStatus, because no status filter is applied here.
        /// </summary>
        public List<ParkWayCard> GetByCardId(int cardId)
        {
            return modelRepository.LoadEntities().Where(item => item.CardId == cardId).ToList();
        }

        public List<ParkWayCard> GetByWayId(int wayId)
        {
            return modelRepository.LoadEntities().Where(item => item.WayId == wayId).ToList();
        }

        /// <summary>
        /// A card id of 0 gives false. When no row with RecStatus 0 exists for this way and card,
        /// the answer is true; otherwise it is true only when IsConfirm is 1. Example: way 3, card
        /// 7 with IsConfirm 0 gives false, and with no row gives true.
        /// </summary>
        public bool GetWayCardConfim(int wayId,int cardId)
        {
            if (cardId == 0)
            {
                return false;
            }
            var entity= modelRepository.LoadEntities().Where(item => item.WayId == wayId && item.RecStatus==0 && item.CardId==cardId).FirstOrDefault();
            if (entity == null)
                return true;
            return entity.IsConfirm == 1;
        }
    }
}
