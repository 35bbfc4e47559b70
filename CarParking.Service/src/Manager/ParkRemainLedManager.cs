/*
 * Stores the settings of the free-space LED displays and returns them as mapped models, with add,
 * update and delete methods that each commit their change at once.
 */
using AutoMapper;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;

namespace CarParking.Service.Manager
{
    public class ParkRemainLedManager
    {
        private readonly ParkRemainLedRepository _repo = new();
        private readonly IMapper _mapper = DAL.AutoMap.Mapper;
        private readonly ILogServices _log = new LogServices();

        private const string ClassName = "ParkRemainLedManager";

        public List<ParkRemainLedModel> GetAll()
        {
            var list = _repo.LoadEntities();
            return _mapper.Map<List<ParkRemainLedModel>>(list);
        }

        /// <summary>
        /// Maps every record first and then filters the models; only an Enabled value of exactly 1
        /// counts as enabled.
        /// </summary>
        public List<ParkRemainLedModel> GetEnabled()
        {
            return GetAll().Where(x => x.Enabled == 1).ToList();
        }

        public ParkRemainLed? GetById(int id)
        {
            // Returns null when no record has the id.
            return _repo.LoadEntities().FirstOrDefault(x => x.Id == id);
        }

        public ParkRemainLed Add(ParkRemainLed entity)
        {
            try
            {
                var result = _repo.Add(entity);
                _repo.UnitOfWork.Commit();
                return result;
            }
            catch (Exception ex)
            {
                // Unlike Update and Delete, a failed add is logged and then rethrown, so callers
                // must handle the exception.
                _log.LogError(ex.GetExceptionMessage(), ClassName, "Add", entity);
                throw;
            }
        }

        public bool Update(ParkRemainLed entity)
        {
            try
            {
                _repo.Update(entity);
                _repo.UnitOfWork.Commit();
                return true;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.GetExceptionMessage(), ClassName, "Update", entity);
                // A failure is logged and reported as false rather than thrown.
                return false;
            }
        }

        public bool Delete(int id)
        {
            try
            {
                _repo.DeleteById(id);
                _repo.UnitOfWork.Commit();
                return true;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.GetExceptionMessage(), ClassName, "Delete", id);
                return false;
            }
        }
    }
}
