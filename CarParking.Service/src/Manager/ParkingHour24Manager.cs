/*
 * Looks up, adds, updates and deletes per-vehicle 24-hour parking records through a
 * ParkingHour24Repository, committing its unit of work after each change. Failures are caught and
 * logged with class name, method name and input, and reported as false or null instead of an
 * exception. Records can be found or removed either by primary key or by plate number.
 */
using CarParking.DAL.Entity;
using CarParking.DAL.Repository;
using CarParking.Comm.Logs;
using CarParking.Comm.Helper;
using System;
using System.Linq;

namespace CarParking.Service.Manager
{
    public class ParkingHour24Manager
    {
        private string _className = "ParkingHour24Manager";
        private ParkingHour24Repository modelRepository = new ParkingHour24Repository();
        private ILogServices _log = new LogServices();

        public ParkingHour24 GetByCarNo(string carno)
        {
            // Takes the first record for the exact plate and ignores any others.
            var entity = modelRepository.LoadEntities().Where(o => o.CarNo == carno).FirstOrDefault();
            if (entity == null)
            {
                // When there is no record, an unsaved new entity is returned instead of null, so
                // callers always get an object and must inspect its fields to see whether it was
                // found.
                entity = new ParkingHour24();
            }
            return entity;
        }

        /// <summary>
        /// 通用-通过主键，获取指定对象
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ParkingHour24 GetById(int id)
        {
            // Unlike GetByCarNo, this returns null when no record has the id.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// 通用-新增指定对象
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkingHour24 Add(ParkingHour24 entity)
        {
            ParkingHour24 returnEntity = new ParkingHour24();
            try
            {
                returnEntity = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // Unlike the fee manager's Add, a failed insert or commit returns null here.
                returnEntity = null;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }
            return returnEntity;
        }

        /// <summary>
        /// 通用-根据对象，更新指定对象
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(ParkingHour24 entity)
        {
            // False only when the update or its commit throws; the entity is logged with the
            // error.
            bool validate = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                validate = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }
            return validate;
        }

        /// <summary>
        /// 通用-单个数据删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Delete(int id)
        {
            // False only when DeleteById or the commit throws; the id is logged.
            bool validate = true;
            try
            {
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                validate = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Delete", id);
            }
            return validate;
        }

        /// <summary>
        /// 根据车牌删除数据
        /// </summary>
        /// <param name="carNo"></param>
        /// <returns></returns>
        public bool Delete(string carNo)
        {
            // Stays true when the plate has no records, because the loop then does nothing.
            bool validate = true;
            try
            {
                // All records for the exact plate are loaded first and then deleted one by one by
                // id.
                var models = modelRepository.LoadEntities().Where(o => o.CarNo == carNo).ToList();
                DiscountRecordManager dm = new DiscountRecordManager();
                foreach(var m in models)
                {
                    modelRepository.DeleteById(m.Id);
                    // Each deletion is committed separately, so if a later one fails, the earlier
                    // ones stay deleted even though false is returned.
                    modelRepository.UnitOfWork.Commit();
                }
            }
            catch (Exception ex)
            {
                validate = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Delete", carNo);
            }
            return validate;
        }

    }
}
