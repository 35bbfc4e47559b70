/*
 * Manages ParkWay lane records through one ParkWayRepository per instance, and maps them to
 * ParkWayModel with the shared AutoMapper instance for listing, paging and export. Writes follow
 * the same pattern as the group manager: each change is followed by a UnitOfWork commit, and
 * failures are logged and returned as null, false or -1. It also answers questions about lanes in
 * use: it fetches a lane with fresh database values, lists an area's lanes by type, and finds the
 * lane where a plate is waiting. ClearWayInfomation resets a lane after the car leaves and saves
 * it through Update.
 */
using AutoMapper;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.DAL.Request;
using System.Linq.Expressions;

namespace CarParking.Service.Manager
{
    public class ParkWayManager
    {
        /// <summary>
        /// GetById reaches into this repository's DbContext directly; every other method goes
        /// through the repository's own methods.
        /// </summary>
        ParkWayRepository modelRepository = new ParkWayRepository();
        IMapper _mapper = AutoMap.Mapper;

        ILogServices _log = new LogServices();
        string _className = "ParkWayManager";

        /// <summary>
        /// 获取全部车道
        /// </summary>
        /// <returns></returns>
        public List<ParkWayModel> GetAll()
        {
            var cacheList = modelRepository.LoadEntities();
            return _mapper.Map<List<ParkWayModel>>(cacheList);
        }

        /// <summary>
        /// 实体转模型
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkWayModel ToModel(ParkWay entity)
        {
            return _mapper.Map<ParkWayModel>(entity);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public List<ParkWay> GetData()
        {
            // Returns the repository's entities unmapped, unlike GetAll, which maps them to
            // ParkWayModel.
            return modelRepository.LoadEntities();
        }

        /// <summary>
        /// 通过id获取
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ParkWay GetById(int id)
        {
            try
            {
                var dbContext = modelRepository.DbContext;
                // Find returns an entity the context already tracks without querying, so Reload
                // then overwrites it with the current database row; without the reload, lane state
                // changed elsewhere could be read stale.
                var entry = dbContext.Set<ParkWay>().Find(id);
                if (entry is not null)
                {
                    dbContext.Entry(entry).Reload();
                }
                return entry;
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(GetById), (object)id);
                // If the lookup or reload throws, the error is logged and the lane is looked up
                // once more through the repository, which may return null.
                return modelRepository.LoadEntities(p => p.Id == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// 分页获取
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PagedResult<ParkWayModel> GetAllPaged(ParkWayRequest request)
        {
            PagedResult<ParkWayModel> result = new PagedResult<ParkWayModel>();
            try
            {
                Expression<Func<ParkWay, bool>> predicate = PredicateBuilder.True<ParkWay>();

                // A substring match, e.g. WayName "East" matches "East Exit 2"; a null or empty
                // name leaves every lane in.
                if (!string.IsNullOrEmpty(request.WayName))
                {
                    predicate = predicate.And(p => p.WayName.Contains(request.WayName));
                }
                // Export ignores SortName and paging and returns every matching lane, with the
                // total set to the list's length.
                if (request.IsExport)
                {
                    var list = modelRepository.LoadEntities(predicate).ToList();
                    return new PagedResult<ParkWayModel>(_mapper.Map<List<ParkWayModel>>(list), list.Count);
                }

                Expression<Func<ParkWay, object>> orderByExp = null;

                switch (request.SortName)
                {
                    case "Id":
                        orderByExp = u => u.Id;
                        break;
                    case "WayNo":
                        orderByExp = u => u.WayNo;
                        break;
                    case "WayName":
                        orderByExp = u => u.WayName;
                        break;
                    // Display column names sort on the stored codes: WayCarTypeName orders by
                    // WayCarType and WayTypeName by WayType; any other name sorts by WayName.
                    case "WayCarTypeName":
                        orderByExp = u => u.WayCarType;
                        break;
                    case "WayTypeName":
                        orderByExp = u => u.WayType;
                        break;
                    default:
                        orderByExp = u => u.WayName;
                        break;
                }

                var totalCount = 0;
                // The last argument is the inverse of IsDesc; totalCount comes back through the
                // out parameter and is paired with the mapped page.
                var resultList = modelRepository.LoadEntities<object>(request.Page, request.PageSize, out totalCount, predicate, orderByExp, !request.IsDesc);
                return new PagedResult<ParkWayModel>(_mapper.Map<List<ParkWayModel>>(resultList), totalCount);
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(GetAllPaged), (object)request);
            }
            return result;
        }
        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ParkWay Add(ParkWay entity)
        {
            ParkWay result = new ParkWay();
            try
            {
                result = modelRepository.Add(entity);
                // If Add or Commit throws, null is returned even when Add had already produced an
                // entity.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = null;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(Add), (object)entity);
            }
            return result;
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="entity"></param>
        public bool Update(ParkWay entity)
        {
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                // Success stays true unless Update or Commit throws; ClearWayInfomation persists
                // its reset through this method.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(Update), (object)entity);
            }
            return result;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        public bool Delete(int id)
        {
            bool result = true;
            try
            {
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(Delete), (object)id);
            }
            return result;
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="ids">需要删除的数据ID</param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            int result = 0;
            try
            {
                // Returns the count from DeleteRangeByIds on success and -1 on failure, so zero
                // deletions and an error stay distinct.
                result = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = -1;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, nameof(DeleteRange), (object)ids);
            }
            return result;
        }
        /// <summary>
        /// 获取区域下车道列表
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="wayType"></param>
        /// <returns></returns>
        public List<ParkWay> GetByAreaId(int areaId, int wayType = 2)
        {
            // A wayType of 0 or 1 returns only the area's lanes of that type with RecStatus 0, and
            // any other value, including the default 2, returns every lane in the area whatever
            // its type or RecStatus. E.g. GetByAreaId(3) lists all lanes with AreaId 3, while
            // GetByAreaId(3, 1) keeps only the WayType 1 lanes there with RecStatus 0.
            if (wayType == 0)
            {
                return modelRepository.LoadEntities().Where(item => item.AreaId == areaId && item.WayType == 0 && item.RecStatus == 0).ToList();
            }
            else if (wayType == 1)
            {
                return modelRepository.LoadEntities().Where(item => item.AreaId == areaId && item.WayType == 1 && item.RecStatus == 0).ToList();
            }
            else
            {
                return modelRepository.LoadEntities().Where(item => item.AreaId == areaId).ToList();
            }
        }
        /// <summary>
        /// 车辆离场后，清理车道的信息
        /// </summary>
        /// <param name="way"></param>
        /// <returns></returns>
        public ParkWay ClearWayInfomation(ParkWay way)
        {
            // Every vehicle, order, payment and display field goes back to its empty value so the
            // next car starts from a blank lane; PlateId becomes the string "0" rather than an
            // empty string, and InTime becomes the Unix timestamp of DateTime.MinValue.
            way.CarNo = "";
            way.CarNoColor = 0;
            way.CarNoType = 0;
            way.CarTypeId = 0;
            way.OrderId = "";
            way.InImage = "";
            way.InTime = DateTime.MinValue.ToUnixTimeStamp();
            way.Remark = "";
            way.Display = "";
            way.Voice = "";
            way.Amount = 0m;
            way.Discount = 0m;
            way.Paid = 0m;
            way.WaitPay = 0m;
            way.ChangedCarNo = 0;
            way.CarStatus = WayCarStatus.None;
            way.SpecialCar = 0;
            way.PlateId = "0";
            way.IsCsConfirm = 0;
            way.CarInId = 0;
            // The reset is saved through Update, and the same instance is returned; Update's
            // true/false result is not passed on, so the caller receives the cleared object
            // whether or not the save succeeded.
            Update(way);
            return way;
        }
        //根据车牌获取车道ID
        public int GetCarWaittingWayId(string carNo)
        {
            var ret = 0;
            // Takes the first lane whose CarNo equals the plate exactly. Because
            // ClearWayInfomation sets CarNo to an empty string, passing "" matches an idle lane
            // instead of giving 0.
            ParkWay model = modelRepository.LoadEntities().Where(item => item.CarNo == carNo).FirstOrDefault();
            if (model != null)
            {
                // When no lane holds the plate, the result stays 0.
                ret = model.Id;
            }
            return ret;
        }
    }
}
