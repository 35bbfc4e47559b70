/*
 * Reads and saves the park's general settings record and copies its currency display type and
 * country code into the static CurrencyHelper. As a result, currency display elsewhere follows the
 * settings most recently read or saved here. Both reads refresh CurrencyHelper when a record
 * exists, and Update changes it only after a successful commit.
 */
using AutoMapper;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;


namespace CarParking.Service.Manager
{
    public class ParkSettingManager
    {
        
        private ParkSettingRepository modelRepository = new ParkSettingRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        private string _className = "ParkSettingManager";

        #region GetALl
        /// <summary>
        /// When the repository returns null, CurrencyHelper keeps whatever values it held before.
        /// </summary>
        public ParkSettingModel GetData()
        {
            var setEntity= modelRepository.GetData();

            if (setEntity != null)
            {
                CurrencyHelper.CurrencyDisplayType = setEntity.CurrencyDisplayType;
                CurrencyHelper.CountryCode = setEntity.CountryCode;
            }
            return _mapper.Map<ParkSettingModel>(setEntity);
        }

        /// <summary>
        /// Same helper refresh as GetData, but the entity itself is returned instead of a mapped
        /// model.
        /// </summary>
        public ParkSetting GetEntity()
        {
            var setEntity = modelRepository.GetEntity();

            if (setEntity != null)
            {
                CurrencyHelper.CurrencyDisplayType = setEntity.CurrencyDisplayType;
                CurrencyHelper.CountryCode = setEntity.CountryCode;
            }
            return setEntity;
        }

        #endregion

        #region ToModel

        /// <summary>
        /// On failure the error is logged and whatever entity holds at that point is returned, so
        /// the return value alone does not show whether the save worked.
        /// </summary>
        public ParkSetting Add(ParkSetting entity)
        {
            try
            {
               entity= modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }

            return entity;
        }

        public bool Update(ParkSetting entity)
        {
            bool result = false;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();

                // The helper is set only after the commit succeeds, so a failed save leaves the
                // currency display unchanged.
                CurrencyHelper.CurrencyDisplayType = entity.CurrencyDisplayType;
                CurrencyHelper.CountryCode = entity.CountryCode;
                result = true;
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }

            return result;
        }
        #endregion
    }
}
