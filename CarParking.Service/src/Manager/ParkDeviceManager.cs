/*
 * Wraps ParkDeviceRepository for lane devices. Reads go through LoadEntities and either map the
 * whole set to ParkDeviceModel with the shared AutoMapper instance or pick one device with
 * FirstOrDefault. Writes call the repository and then UnitOfWork.Commit on that same repository,
 * so each call persists its own change. Failed Update, Delete and DeleteRange calls are logged
 * under the class name and reported through their return value, while Add logs and rethrows.
 * Lookups by lane prefer a device that has a camera or card reader serial number.
 */
using AutoMapper;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CarParking.Service.Manager
{
    public class ParkDeviceManager
    {
        /// <summary>
        /// Each manager instance creates its own repository, and every write method commits through
        /// this instance's UnitOfWork.
        /// </summary>
        private ParkDeviceRepository modelRepository = new ParkDeviceRepository();
        private IMapper _mapper = AutoMap.Mapper;
        private ILogServices _log = new LogServices();
        /// <summary>
        /// Passed to every error log entry, together with the method name and the input that
        /// failed.
        /// </summary>
        private string _className = "ParkDeviceManager";

        /// <summary>
        /// 获取列表
        /// </summary>
        /// <returns></returns>
        public List<ParkDeviceModel> GetAll()
        {
            List<ParkDeviceModel> list = new List<ParkDeviceModel>();

            var entitys = modelRepository.LoadEntities();
            // Maps the whole device set in one call; an empty store gives an empty list.
            list = _mapper.Map<List<ParkDeviceModel>>(entitys);

            return list;
        }

        /// <summary>
        /// 实体转换Model
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkDeviceModel ToModel(ParkDevice entity)
        {
            return _mapper.Map<ParkDeviceModel>(entity);
        }

        /// <summary>
        /// 根据Id获取实体
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ParkDevice GetById(int id)
        {
            // Returns null when no device has this id.
            ParkDevice entitys = modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
            return entitys;
        }

        /// <summary>
        /// 根据WayId获取实体
        /// </summary>
        /// <param name="wayId"></param>
        /// <returns></returns>
        public ParkDevice GetByWayId(int wayId)
        {
            // Loads every device on the lane into memory so the preference below can run as a
            // second pass. Example: devices A (no serials) and then B (CameraSn set) on lane 2
            // give B; if neither had a serial, A would be returned.
            List<ParkDevice> entitys = modelRepository.LoadEntities().Where(item => item.WayId == wayId).ToList();
            // A lane with no devices gives null rather than an exception.
            if (!entitys.Any())
            {
                return null;
            }

            // 优先返回有CameraSn或CardSn的设备，没有则返回第一个设备
            return entitys.FirstOrDefault(e => !string.IsNullOrWhiteSpace(e.CameraSn) || !string.IsNullOrWhiteSpace(e.CardSn)) 
                   ?? entitys.FirstOrDefault();
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkDevice Add(ParkDevice entity)
        {
            try
            {
                modelRepository.Add(entity);
                // The commit comes before the re-read so that the query runs against the stored
                // data.
                modelRepository.UnitOfWork.Commit();

                // 优先通过Id查询，如果Id为0则通过WayId查询
                ParkDevice result;
                // When the entity carries a positive Id, the stored row is read again by that key.
                if (entity.Id > 0)
                {
                    result = modelRepository.LoadEntities().FirstOrDefault(e => e.Id == entity.Id);
                }
                else if (entity.WayId > 0)
                {
                    // Without an Id, the first device with the same WayId is returned, and it need
                    // not be the device just added if the lane already held others.
                    result = modelRepository.LoadEntities().FirstOrDefault(e => e.WayId == entity.WayId);
                }
                else
                {
                    result = entity;
                }
                
                // If the re-read finds nothing, the caller still gets back the entity it passed
                // in.
                return result ?? entity;
            }
            catch (Exception e)
            {
                _log.LogError(e.GetExceptionMessage(), _className, "Add", entity);
                // Unlike Update and Delete, a failed insert is logged and then reaches the caller
                // as an exception.
                throw;
            }
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(ParkDevice entity)
        {
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                // A failing commit also lands in the catch, so false covers both the update and
                // the save.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                result = false;
                _log.LogError(e.GetExceptionMessage(), _className, "Update", entity);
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
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                result = false;
                _log.LogError(e.GetExceptionMessage(), _className, "Delete", id);
            }
            return result;
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            int iResult = 0;
            try
            {
                // Holds the value DeleteRangeByIds returns; any failure turns it into -1, which is
                // distinct from the starting 0.
                iResult = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                iResult = -1;
                _log.LogError(e.GetExceptionMessage(), _className, "DeleteRange", ids);
            }
            return iResult;
        }

        /// <summary>
        /// 根据WayId获取PCDevice
        /// </summary>
        /// <param name="wayId">车道ID</param>
        /// <returns></returns>
        public ParkDevice GetDeviceByWayId(int wayId)
        {
            // 先查出所有匹配的设备
            var devices = modelRepository.LoadEntities().Where(e => e.WayId == wayId).ToList();
            // Uses the same selection as GetByWayId: null for an empty lane, otherwise the first
            // device with a camera or card serial, else the first device.
            if (!devices.Any())
            {
                return null;
            }

            // 优先返回有CameraSn或CardSn的设备，没有则返回第一个设备
            return devices.FirstOrDefault(e => !string.IsNullOrWhiteSpace(e.CameraSn) || !string.IsNullOrWhiteSpace(e.CardSn)) 
                   ?? devices.FirstOrDefault();
        }

        /// <summary>
        /// 根据CameraSn获取PCDevice
        /// </summary>
        /// <param name="sn">摄像头序列号</param>
        /// <returns></returns>
        public ParkDevice GetDeviceByCameraSn(string sn)
        {
            // Returns null when no device has this camera serial, and only the first match when
            // several share it.
            var device = modelRepository.LoadEntities().Where(e => e.CameraSn == sn).FirstOrDefault();
            return device;
        }

        /// <summary>
        /// 获取PCDevice通过刷卡设备序列号
        /// </summary>
        /// <param name="sn">刷卡设备序列号(IC卡或ID卡)</param>
        /// <returns></returns>
        public ParkDevice GetDeviceByCardSn(string sn)
        {
            // Same rule as the camera lookup, matched on the card reader serial.
            var device = modelRepository.LoadEntities().Where(e => e.CardSn == sn).FirstOrDefault();
            return device;
        }

        /// <summary>
        /// 根据摄像头IP获取PCDevice
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public ParkDevice GetDeviceByCameraIp(string ip)
        {
            // Matches the camera IP string exactly as stored; null when there is none.
            var device = modelRepository.LoadEntities().Where(e => e.CameraIp == ip).FirstOrDefault();
            return device;
        }

        /// <summary>
        /// 获取同车道下其他有摄像头的设备
        /// </summary>
        /// <param name="wayId">车道ID</param>
        /// <param name="excludeId">排除的设备ID（当前设备）</param>
        /// <returns>符合条件的其他设备；不存在返回null</returns>
        public ParkDevice GetOtherDeviceByWayId(int wayId, int excludeId = 0)
        {
            // Finds a device on the same lane whose HasCarmera equals 1 and whose Id differs from
            // excludeId. With the default excludeId of 0, only a device with Id 0 is excluded.
            var devices = modelRepository.LoadEntities()
                .Where(e => e.WayId == wayId && e.Id != excludeId && e.HasCarmera == 1)
                .FirstOrDefault();
            return devices;
        }
    }
}
