/*
 * Keeps the single park settings row, the one with Id 1, present and usable. GetData loads that
 * row. When the row is missing, GetData inserts a default from CreateDefaultParkSetting, commits
 * and reloads. When the row exists, GetData passes it through RepairCorruptedRecordIfNeeded, which
 * resets out-of-range fields and commits only if something changed. GetEntity reads the same row
 * with neither step.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;
using System.Linq.Expressions;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 停车场设置仓储
    /// </summary>
    public class ParkSettingRepository : BaseRepository<ParkSetting>, IRepository<ParkSetting>
    {

        /// <summary>
        /// 获取停车场配置数据。
        /// 如果数据不存在，则创建默认数据；若数据存在但有损坏项（如关键参数为空或非法），则自动修复损坏字段。
        /// </summary>
        /// <returns>修复或初始化后的 ParkSetting 实体实例</returns>
        public ParkSetting GetData()
        {
            // Only the row with Id 1 is consulted; no other row in the table affects the result.
            var result = this.LoadEntities().FirstOrDefault(d => d.Id == 1);

            // 如果记录不存在，直接创建默认数据并返回
            if (result == null)
            {
                result = CreateDefaultParkSetting();
                result = Add(result);
                UnitOfWork.Commit();
                // Reloads by Id 1 after the commit instead of returning the object from Add, so
                // the caller sees the row as stored.
                result = this.LoadEntities().FirstOrDefault(d => d.Id == 1);
            }
            else
            {
                result = RepairCorruptedRecordIfNeeded(result);
            }

            return result;
        }

        /// <summary>
        /// 创建默认的停车场设置实体实例
        /// </summary>
        /// <returns>默认初始化的 ParkSetting 实体</returns>
        internal static ParkSetting CreateDefaultParkSetting()
        {
            // Seeds 100 total spaces and 0 used, card ids 1 and 2 as the default and motorbike
            // cards, and 60 days for log and picture retention. MerchantName and CountryCode get
            // empty strings rather than null.
            return new ParkSetting
            {
                ParkName = "Smart Parking",
                TotalCars = 100,
                UsedLots = 0,
                LeaveDate = 15,
                MerchantName = "",
                AbnormalSetting = 0,
                AutoMatch = 0,
                CarUpperLimit = 0,
                CarUpperLimitProcess = 0,
                ChangeTempCar = 0,
                DefaultCardId = 1,
                DelayBySpace = 0,
                DelayTime = 30,
                EntryWayWaittingCar = 0,
                FreeTime = 0,
                IsNeedReason = 0,
                IsSelfEntry = 0,
                MotorbikeDefaultCard = 2,
                FreeCarOccupySpace = 0,
                MulSpace = 0,
                MulSpaceExpired = 0,
                OneLotMoreCarEnter = 0,
                OneLotMoreCarTempCar = 0,
                ParkingFull = 0,
                ResCanOpenTime = 120,
                MonthWarnDay = 30,
                ShowTodayIncome = 0,
                TempCarManager = 0,
                UnlicensedModel = 0,
                UnsaveInAbnormal = 0,
                UnsaveManualAbnormal = 0,
                UnsaveOutAbnormal = 0,
                ValueCardDeduction = 0,
                OneMoreCar = 0,
                OneMoreCarDelay = 0,
                TempCarCheckIn = 0,
                LogSaveDay = 60,
                PicSaveDay = 60,
                CurrencyDisplayType = 0,
                CountryCode = ""
            };
        }

        /// <summary>
        /// 修复停车场设置记录中的非法字段，如有修复则回写数据库
        /// </summary>
        /// <param name="result">当前获取的停车场设置记录</param>
        /// <returns>修正后的 ParkSetting 实体</returns>
        private ParkSetting RepairCorruptedRecordIfNeeded(ParkSetting result)
        {
            // Tracks whether any field was reset, so a valid record costs no write and is returned
            // as the same instance.
            bool needSave = false;

            // 以下字段不能为空，否则视为脏数据，自动复原
            if (result.TotalCars <= 0) { result.TotalCars = 100; needSave = true; }
            // Each check treats zero and negatives alike. For example, a stored ResCanOpenTime of
            // -5 becomes 30 and a PicSaveDay of 0 becomes 60, and both set needSave.
            if (result.ResCanOpenTime <= 0)
            { result.ResCanOpenTime = 30; needSave = true; }
            if (result.LogSaveDay <= 0)
            { result.LogSaveDay = 60; needSave = true; }
            if (result.PicSaveDay <= 0)
            { result.PicSaveDay = 60; needSave = true; }
            if (result.DefaultCardId <= 0)
            { result.DefaultCardId = 1; needSave = true; }
            if (result.MotorbikeDefaultCard <= 0)
            { result.MotorbikeDefaultCard = 2; needSave = true; }

            // 如有字段被修复，需要回写到数据库
            if (needSave)
            {
                // All resets are saved in one Update and Commit, and then the row is read again by
                // Id 1.
                Update(result);
                UnitOfWork.Commit();
                result = this.LoadEntities().FirstOrDefault(d => d.Id == 1);
            }

            // The ! only suppresses the nullable warning on the reloaded value; it performs no
            // runtime check.
            return result!;
        }
        
        /// <summary>
        /// 尝试
        /// </summary>
        /// <returns></returns>
        public ParkSetting GetEntity() { 
        
          // Reads the Id 1 row directly with no creation or repair, so a stored value such as a
          // TotalCars of 0 comes back unchanged.
          return this.Load(o=>o.Id==1);
        }
    }

}
