/*
 * Keeps the inner-area passage records: one row each time a car passes a lane of an inner area,
 * IsIn 1 going in and 0 coming out, all rows of one stay sharing the stay's OrderId. Lookups by
 * order id and by plate come back oldest first, so the last element is the latest passage. The
 * stall figures of the inner areas come from the ParkArea rows. Failures in the write methods are
 * logged and turned into a blank record or false instead of being thrown.
 */
using AutoMapper;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Repository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CarParking.Service.Manager
{
    public class ParkingAreaRecordManager
    {
        ParkingAreaRecordRepository modelRepository = new ParkingAreaRecordRepository();
        ParkWayRepository wayRepository = new ParkWayRepository();
        ParkAreaRepository areaRepository = new ParkAreaRepository();
        IMapper _mapper = AutoMap.Mapper;
        ILogServices _log = new LogServices();
        string _className = "ParkingAreaRecordManager";

        /// <summary>
        /// 一次停车（订单号）的全部内场进出记录，按时间先后
        /// </summary>
        public List<ParkingAreaRecord> GetByOrderId(string orderId)
        {
            return modelRepository.LoadEntities(o => o.OrderId == orderId).OrderBy(o => o.TranTime).ThenBy(o => o.Id).ToList();
        }

        /// <summary>
        /// 车牌的全部内场进出记录，按时间先后
        /// </summary>
        public List<ParkingAreaRecord> GetByCarNo(string carNo)
        {
            return modelRepository.LoadEntities(o => o.CarNo == carNo).OrderBy(o => o.TranTime).ThenBy(o => o.Id).ToList();
        }

        /// <summary>
        /// 车牌最近一条内场进出记录，没有则为 null
        /// </summary>
        public ParkingAreaRecord GetByCarLast(string carNo)
        {
            return GetByCarNo(carNo).LastOrDefault();
        }

        /// <summary>
        /// 某内场各车道的进出记录，按时间先后
        /// </summary>
        public List<ParkingAreaRecord> GetDatasByArea(int areaId)
        {
            var wayIds = wayRepository.LoadEntities(w => w.AreaId == areaId).Select(w => w.Id).ToList();
            return modelRepository.LoadEntities(o => wayIds.Contains(o.WayId)).OrderBy(o => o.TranTime).ThenBy(o => o.Id).ToList();
        }

        /// <summary>
        /// 内场车位统计：[0] 内场数，[1] 该卡类在内场的车辆数，[2] 内场总车位，[3] 内场已用车位，[4] 内场保留车位（LotUpperLimit 之和）
        /// </summary>
        public int[] GetSubParkParkingStalls(int cardId)
        {
            var areas = areaRepository.LoadEntities(a => a.Id > 0);
            var areaWayIds = wayRepository.LoadEntities(w => w.AreaId > 0).Select(w => w.Id).ToList();
            var inArea = modelRepository.LoadEntities(o => o.CardNo == cardId && areaWayIds.Contains(o.WayId))
                .GroupBy(o => o.CarNo)
                .Count(g => g.OrderBy(o => o.TranTime).ThenBy(o => o.Id).Last().IsIn == 1);
            return new[] { areas.Count, inArea, areas.Sum(a => a.TotalCars), areas.Sum(a => a.UsedCars), areas.Sum(a => a.LotUpperLimit) };
        }

        public ParkingAreaRecord Add(ParkingAreaRecord entity)
        {
            try
            {
                entity = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
                return entity;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.GetExceptionMessage(), _className, "Add", entity);
                return new ParkingAreaRecord();
            }
        }

        public bool Delete(int id)
        {
            try
            {
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
                return true;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.GetExceptionMessage(), _className, "Delete", id);
                return false;
            }
        }
    }
}
