/*
 * Manages the records linking a card type to the parking areas open to it, loading and saving them
 * through CardTypeAreaRepository and mapping lists to CardTypeAreaModel with the shared AutoMapper
 * instance. Add, Update and Delete commit the repository's UnitOfWork right after each change,
 * while lookups by id or card return entities as loaded. Failures are logged with class name,
 * method and input rather than thrown, and surface as a blank entity, false or -1.
 */
using AutoMapper;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CarParking.Service.Manager
{
    /// <summary>
    /// 卡类型与车场共享关系
    /// </summary>
    public class CardTypeAreaManager
    {
        private CardTypeAreaRepository modelRepository = new CardTypeAreaRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        private string _className = nameof(CardTypeAreaManager);

        public List<CardTypeAreaModel> GetAll()
        {
            // Sorted by AreaId ascending, so links for one area come out together.
            var entityList = modelRepository.LoadEntities().OrderBy(o => o.AreaId);
            return _mapper.Map<List<CardTypeAreaModel>>(entityList);
        }
        public CardTypeArea GetById(int id)
        {
            // Returns null when no record has this id.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }
        public CardTypeArea Add(CardTypeArea entity)
        {
            // If adding or committing throws, callers get this object with default values rather
            // than null.
            var csl = new CardTypeArea();
            try
            {
                csl = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(Add), entity);
            }

            return csl;
        }
        public bool Update(CardTypeArea entity)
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

        /// <summary>
        /// True unless deleting or committing throws.
        /// </summary>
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
        public async Task<int> DeleteRange(List<int> ids)
        {
            var cnt = 0;
            try
            {
                // Returns the repository's count, or -1 when it throws, so failure differs from a
                // 0 count.
                cnt = await modelRepository.DeleteRange(ids);
            }
            catch (Exception e)
            {
                cnt = -1;
                _log.LogError(Functions.GetExceptionMessage(e), _className, nameof(DeleteRange), ids);
            }
            return cnt;
        }

        public List<CardTypeArea> GetByCardId(int cardId)
        {
            // Lookup by card id happens in the repository; the result is entities, not models.
            return modelRepository.GetByCardId(cardId);
        }
    }
}
