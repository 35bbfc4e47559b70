/*
 * Manages which parking lanes each user may operate, stored as UserWay rows of user, lane and
 * area. Each write goes through the UserWay repository and is followed by a UnitOfWork Commit
 * inside a try block. That block logs any exception and turns it into a return value instead of
 * throwing. Add(userId, wayIds) replaces a user's whole lane set: it removes the old rows, looks
 * up each lane's area through ParkWayManager, and saves the removals and additions with one
 * Commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using CarParking.Comm.Logs;
using CarParking.Comm.Helper;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;

namespace CarParking.Service.Manager
{
    public class UserWayManager
    {
        /// <summary>
        /// Each manager instance creates its own repository, so the removals and additions staged
        /// through it in Add(userId, wayIds) are saved by that repository's single Commit.
        /// </summary>
        private UserWayRepository modelRepository = new UserWayRepository();  //初始化仓储
        /// <summary>
        /// Used in this class only to read all lanes, so that each new UserWay can copy its lane's
        /// AreaId.
        /// </summary>
        private ParkWayManager wayManager = new ParkWayManager();  //初始化车道管理器
        private IMapper _mapper = AutoMap.Mapper;  //初始化Map映射
        private ILogServices _log = new LogServices();  //初始化日志
        /// <summary>
        /// Passed to every LogError call as the source name of the failure.
        /// </summary>
        private string _className = "UserWayManager";  //获取类名

        /// <summary>
        /// 查询所有
        /// </summary>
        /// <returns></returns>
        public List<UserWayModel> GetAll()
        {
            List<UserWay> entities = modelRepository.LoadEntities();
            return _mapper.Map<List<UserWayModel>>(entities);
        }

        /// <summary>
        /// 根据实体类返回模型
        /// </summary>
        /// <param name="entity">实体</param>
        /// <returns>用户车道模型</returns>
        public UserWayModel ToModel(UserWay entity)
        {
            return _mapper.Map<UserWayModel>(entity);
        }

        /// <summary>
        /// 根据ID查询
        /// </summary>
        /// <param name="id">用户车道ID</param>
        /// <returns>用户车道实体</returns>
        public UserWay GetById(int id)
        {
            // LoadEntities returns a full List, so the Id match runs over every loaded row;
            // returns null when no row has that Id.
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="entity">实体</param>
        /// <returns>用户车道实体</returns>
        public UserWay Add(UserWay entity)
        {
            // Created up front, so a failed add returns this blank UserWay rather than null;
            // callers cannot detect failure with a null check.
            UserWay newEntity = new UserWay();
            try
            {
                newEntity = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", entity);
            }

            return newEntity;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="entity">实体</param>
        /// <returns>布尔值</returns>
        public bool Update(UserWay entity)
        {
            bool result = true;
            try
            {
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                // Any exception from Update or Commit is logged and reported as false and never
                // reaches the caller.
                result = false;
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Update", entity);
            }

            return result;
        }

        /// <summary>
        /// 根据ID删除
        /// </summary>
        /// <param name="id">用户车道ID</param>
        /// <returns>布尔值</returns>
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
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Delete", id);
            }

            return result;
        }

        /// <summary>
        /// 批量删除用户车道
        /// </summary>
        /// <param name="ids">允许删除的ID</param>
        /// <returns>删除数量</returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            int result = 0;
            try
            {
                // Awaited before Commit so the removal is in place when changes are saved; -1
                // marks a failure, which keeps it apart from a valid 0 when no Id matched.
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
        /// 根据用户ID查询可操作车道
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <returns>可操作车道列表</returns>
        public List<UserWay> GetByUserId(int userId)
        {
            // Filters the fully loaded list in memory and returns an empty list, never null, when
            // the user has no lanes.
            return modelRepository.LoadEntities().Where(item => item.UserId == userId).ToList();
        }

        /// <summary>
        /// 为用户添加可操作车道
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="wayIds">车道ID列表</param>
        /// <returns>影响行数，-1表示失败</returns>
        public int Add(int userId, List<int> wayIds)
        {
            // Stays 1 on success however many lanes were written; only the catch sets it to -1.
            int result = 1;
            try
            {
                // string.Join throws on a null wayIds here, before anything is removed, so a null
                // list yields -1 with the old lanes untouched.
                Console.WriteLine($"[UserWayManager.Add] userId={userId}, wayIds=[{string.Join(",", wayIds)}]");

                // 1. 删除用户原有的可操作车道
                List<UserWay> existingWays = GetByUserId(userId);
                Console.WriteLine($"[UserWayManager.Add] Step1: found {existingWays.Count} old records to delete");
                // An empty wayIds still reaches this step, so the call clears all of the user's
                // lanes and adds none.
                if (existingWays.Any())
                {
                    modelRepository.Delete(existingWays);
                }

                // 2. 获取车道的区域ID
                List<ParkWay> allWays = wayManager.GetData();
                Console.WriteLine($"[UserWayManager.Add] Step2: total ways in DB={allWays.Count}");

                // 3. 添加新的车道
                int addCount = 0;
                foreach (int wayId in wayIds)
                {
                    ParkWay way = allWays.FirstOrDefault(w => w.Id == wayId);  //查询车道，获取区域ID
                    // A lane Id missing from GetData still gets a row, with AreaId 0; for example,
                    // wayIds [3, 99] with no lane 99 saves (3, area of lane 3) and (99, 0).
                    int areaId = way?.AreaId ?? 0;
                    var newUserWay = new UserWay()  //初始化新的用户车道
                    {
                        UserId = userId,
                        WayId = wayId,
                        AreaId = areaId
                    };
                    // Ids are not de-duplicated, so wayIds [3, 3] adds two rows for lane 3.
                    modelRepository.Add(newUserWay);
                    addCount++;
                    Console.WriteLine($"[UserWayManager.Add] Step3: Adding UserWay UserId={userId}, WayId={wayId}, AreaId={areaId}");
                }

                Console.WriteLine($"[UserWayManager.Add] Step3: total {addCount} records marked for add");
                modelRepository.UnitOfWork.Commit();
                Console.WriteLine($"[UserWayManager.Add] Step4: Commit succeeded");

                // 验证：查询刚写入的数据
                var savedWays = GetByUserId(userId);
                Console.WriteLine($"[UserWayManager.Add] Verify: found {savedWays.Count} records after save");
                foreach (var sw in savedWays)
                {
                    Console.WriteLine($"[UserWayManager.Add] Verify: WayId={sw.WayId}, AreaId={sw.AreaId}");
                }
            }
            catch (Exception ex)
            {
                result = -1;
                Console.WriteLine($"[UserWayManager.Add] ERROR: {ex.Message}");
                Console.WriteLine($"[UserWayManager.Add] Stack: {ex.StackTrace}");
                // Both arguments are logged together as one list.
                _log.LogError(Functions.GetExceptionMessage(ex), _className, "Add", new List<object> { userId, wayIds });
            }

            return result;
        }
    }
}
