/*
 * Wipes the parking database back to a near-empty state in one transaction, keeping admin accounts
 * and the park and area parameter rows. Execute runs a fixed list of bulk deletes through
 * SafeDelete, which records each table's affected row count in a shared ResetResult and absorbs
 * only errors that look like a missing table. It then zeroes the occupancy counters on ParkSetting
 * and ParkArea, writes one SystemLog entry describing the reset, and commits. Any other exception
 * ends the run with Ok false and the transaction rolled back.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using Microsoft.EntityFrameworkCore;

namespace CarParking.Service.Member
{
    /// <summary>
    /// 恢复出厂服务：清理设备/车道/出入库/收费等运行数据及配置，保留管理员账户
    /// </summary>
    public class FactoryResetService
    {
        /// <summary>
        /// 确认口令
        /// </summary>
        public const string ConfirmPhrase = "确认删除";

        /// <summary>
        /// Instance logger used only for the completion and failure lines; the static helpers do
        /// not log.
        /// </summary>
        private readonly ILogServices _log = new LogServices();

        /// <summary>
        /// Outcome returned to the caller instead of throwing: Ok and Message summarize the run,
        /// and Deleted maps each label passed to SafeDelete to its deleted row count, with 0 for a
        /// table reported missing.
        /// </summary>
        public class ResetResult
        {
            public bool Ok { get; set; }
            public string Message { get; set; } = "";
            public Dictionary<string, int> Deleted { get; set; } = new Dictionary<string, int>();
        }

        /// <summary>
        /// 执行恢复出厂。每张表的清理独立捕获异常（缺表/缺列不中断），最后置空运行时状态列。
        /// </summary>
        public ResetResult Execute(string operatorName)
        {
            // Created before the try so that a failed run still returns the counts gathered so
            // far, even though those deletes are rolled back.
            var result = new ResetResult();
            try
            {
                var db = DbContextFactory.GetContext();
                // Every ExecuteDelete and both SaveChanges calls run inside this transaction; if
                // an exception leaves the block before Commit, disposing the transaction rolls all
                // of them back.
                using (var tran = db.Database.BeginTransaction())
                {
                    // ===================== 1) 删除运行数据 =====================
                    // 先子表后主表，降低外键冲突概率
                    SafeDelete(result, "ParkingWarn", () => db.ParkingWarn.ExecuteDelete());
                    // Each ExecuteDelete is sent to the database immediately rather than queued
                    // for SaveChanges, and returns the number of rows removed; a failure other
                    // than a missing table skips every remaining step.
                    SafeDelete(result, "ParkingAbnormal", () => db.ParkingAbnormal.ExecuteDelete());
                    SafeDelete(result, "ParkingAreaRecord", () => db.ParkingAreaRecord.ExecuteDelete());
                    SafeDelete(result, "ParkingInRecord", () => db.ParkingInRecord.ExecuteDelete());
                    SafeDelete(result, "ParkingOutRecord", () => db.ParkingOutRecord.ExecuteDelete());
                    SafeDelete(result, "ParkingFees", () => db.ParkingFees.ExecuteDelete());
                    SafeDelete(result, "ParkingArrears", () => db.ParkingArrears.ExecuteDelete());
                    SafeDelete(result, "ParkingDiscount", () => db.ParkingDiscount.ExecuteDelete());
                    SafeDelete(result, "ParkingFeeAnalysis", () => db.ParkingFeeAnalysis.ExecuteDelete());
                    SafeDelete(result, "OrderRefund", () => db.OrderRefund.ExecuteDelete());
                    SafeDelete(result, "Order", () => db.Order.ExecuteDelete());
                    SafeDelete(result, "Sum", () => db.Sum.ExecuteDelete());
                    SafeDelete(result, "HandOver", () => db.HandOver.ExecuteDelete());
                    SafeDelete(result, "OpenGateRecord", () => db.OpenGateRecord.ExecuteDelete());
                    SafeDelete(result, "DiscountRecord", () => db.DiscountRecord.ExecuteDelete());
                    SafeDelete(result, "DiscountTicket", () => db.DiscountTicket.ExecuteDelete());
                    SafeDelete(result, "Discount", () => db.Discount.ExecuteDelete());
                    // SystemLog is emptied here, before step 3, so the reset entry written
                    // afterward is not removed by the wipe.
                    SafeDelete(result, "SystemLog", () => db.SystemLog.ExecuteDelete());
                    SafeDelete(result, "Car", () => db.Car.ExecuteDelete());
                    SafeDelete(result, "CarFree", () => db.CarFree.ExecuteDelete());
                    SafeDelete(result, "BlackCar", () => db.BlackCar.ExecuteDelete());
                    SafeDelete(result, "WhiteCar", () => db.WhiteCar.ExecuteDelete());
                    SafeDelete(result, "CarVisitor", () => db.CarVisitor.ExecuteDelete());
                    SafeDelete(result, "CarConvert", () => db.CarConvert.ExecuteDelete());
                    SafeDelete(result, "ParkRemainLed", () => db.ParkRemainLed.ExecuteDelete());
                    SafeDelete(result, "ParkDevice", () => db.ParkDevice.ExecuteDelete());
                    SafeDelete(result, "UserWay", () => db.UserWay.ExecuteDelete());
                    SafeDelete(result, "ParkWayCard", () => db.ParkWayCard.ExecuteDelete());
                    SafeDelete(result, "ParkWayStopTime", () => db.ParkWayStopTime.ExecuteDelete());
                    SafeDelete(result, "ParkWayVoice", () => db.ParkWayVoice.ExecuteDelete());
                    SafeDelete(result, "ParkWayGroup", () => db.ParkWayGroup.ExecuteDelete());
                    // ParkWay is deleted after the ParkWay-prefixed tables above it.
                    SafeDelete(result, "ParkWay", () => db.ParkWay.ExecuteDelete());

                    // 仅删除非管理员账户，保留 UserType == Admin 的账户
                    SafeDelete(result, "Users(non-admin)", () => db.Users.Where(u => u.UserType != UserTypeEnum.Admin).ExecuteDelete());

                    // ===================== 2) 置空运行时状态，保留参数 =====================
                    var setting = db.ParkSetting.ToList();
                    // Rows are loaded and modified through change tracking so only these counters
                    // change; every other ParkSetting column keeps its configured value.
                    foreach (var item in setting)
                    {
                        item.UsedLots = 0;
                        item.UsedLots_TempCar = 0;
                    }

                    var areas = db.ParkArea.ToList();
                    foreach (var item in areas)
                    {
                        item.UsedCars = 0;
                    }

                    // Persists the counter resets before the log entry is added; both saves still
                    // depend on the Commit below.
                    db.SaveChanges();

                    // ===================== 3) 写恢复日志 =====================
                    db.SystemLog.Add(new SystemLog
                    {
                        LogType = LogTypeEnum.User,
                        LogKey = "恢复出厂",
                        LogTitle = "恢复出厂设备",
                        LogDesc = "操作人:" + operatorName + "；已清理车道/设备/出入库/收费/异常等运行数据",
                        Source = operatorName ?? "admin",
                        CreateDate = DateExtensions.ToUnixTimeStamp(DateTime.Now)
                    });
                    db.SaveChanges();

                    // Reached only after all deletes, the counter resets and the log entry have
                    // succeeded.
                    tran.Commit();

                    result.Ok = true;
                    result.Message = "ok";
                    // Written after the commit, so it reports only a completed reset, with counts
                    // formatted like "ParkingWarn=3,Order=0".
                    _log.LogInfo("[FactoryReset] 完成, operator=" + operatorName + ", deleted=" + string.Join(",", result.Deleted.Select(kv => kv.Key + "=" + kv.Value)), "FactoryReset");
                }
            }
            catch (Exception ex)
            {
                result.Ok = false;
                // Returns the inner exception's message when there is one, while the log line
                // below records the outer message.
                result.Message = ex.InnerException?.Message ?? ex.Message;
                _log.LogInfo("[FactoryReset] 失败: " + ex.Message, "FactoryReset");
            }

            return result;
        }

        /// <summary>
        /// 安全删除：忽略缺表/缺列异常，记录删除行数
        /// </summary>
        private static void SafeDelete(ResetResult result, string name, Func<int> delete)
        {
            // Only missing-table errors are absorbed here; any other exception propagates to
            // Execute and aborts the whole reset.
            try
            {
                var count = delete();
                // Indexer assignment, so a repeated name overwrites the earlier count instead of
                // throwing.
                result.Deleted[name] = count;
            }
            catch (Exception ex) when (IsMissingTable(ex))
            {
                // 表不存在视为已清理（0 行）
                result.Deleted[name] = 0;
            }
        }

        /// <summary>
        /// 判断是否为“表/列缺失”类异常（仅记录，不中断）
        /// </summary>
        private static bool IsMissingTable(Exception ex)
        {
            // Walks the exception and its whole InnerException chain, since the matching text may
            // be nested.
            Exception? e = ex;
            while (e != null)
            {
                var msg = e.Message ?? "";
                // Case-insensitive substring checks; for example a message containing "no such
                // table: ParkingWarn" at any depth returns true.
                if (msg.Contains("doesn't exist", StringComparison.OrdinalIgnoreCase)
                    || msg.Contains("does not exist", StringComparison.OrdinalIgnoreCase)
                    || msg.Contains("no such table", StringComparison.OrdinalIgnoreCase)
                    || msg.Contains("Unknown table", StringComparison.OrdinalIgnoreCase))
                    return true;
                e = e.InnerException;
            }
            // Anything else, such as a foreign key violation, fails the filter and propagates out
            // of SafeDelete.
            return false;
        }
    }
}
