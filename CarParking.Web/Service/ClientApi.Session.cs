/*
 * The booth's session calls: unlocking the lock screen with the operator's own password, and the
 * operator's shift. A shift (HandOver) opens at login when the operator has none open; the shift
 * summary counts from its start to now, entries, exits and takings through
 * HandOverManager.ApplyShiftStats, abnormal and arrears records through their managers; WorkOff
 * stores those figures with the end time and closes the shift, so the next login opens a new one.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.Service.Manager;

namespace CarParking.Web.Service
{
    public static partial class ClientApi
    {
        /// <summary>
        /// 开班：操作员没有未交班的班次时，从当前时刻新开一个
        /// </summary>
        private static void StartShift(string userName)
        {
            var handOvers = new HandOverManager();
            if (handOvers.GetByUser(userName) != null)
                return;
            handOvers.Add(new HandOver { UserName = userName, StartDate = DateTime.Now.ToUnixTimeStamp(), IsFinished = 0 });
        }

        /// <summary>
        /// 锁屏解锁：核对当前操作员的密码
        /// </summary>
        private static object Unlock(ApiCall call)
        {
            if (call.Operator!.PassWord != Md5Helper.Encrypt(call.Str("password")))
                return ApiCall.Fail("密码错误");
            return ApiCall.Ok(null, "解锁成功");
        }

        /// <summary>
        /// 当班汇总：开班至今的进出场、异常、欠费车辆与各支付方式金额
        /// </summary>
        private static object GetWorkDetail(ApiCall call)
        {
            var work = new HandOverManager().GetByUser(call.OperatorName);
            if (work == null)
                return ApiCall.Fail("当前没有未交班的班次");
            CountShift(work, DateTime.Now.ToUnixTimeStamp());
            return ApiCall.Ok(ShiftReply(work));
        }

        /// <summary>
        /// 交班：记下结束时间与本班统计，结束班次
        /// </summary>
        private static object WorkOff(ApiCall call)
        {
            var handOvers = new HandOverManager();
            var work = handOvers.GetByUser(call.OperatorName);
            if (work == null)
                return ApiCall.Fail("当前没有未交班的班次");
            var end = DateTime.Now.ToUnixTimeStamp();
            CountShift(work, end);
            work.EndDate = end;
            work.IsFinished = 1;
            if (!handOvers.Update(work))
                return ApiCall.Fail("交班失败");
            return ApiCall.Ok(ShiftReply(work), "交班成功");
        }

        private static void CountShift(HandOver work, long endUnix)
        {
            new HandOverManager().ApplyShiftStats(work, endUnix);
            var since = work.StartDate.FromUnixTimeStamp();
            work.AbCar = new ParkingAbnormalManager().GetCount(since);
            work.ArrearsCar = new ParkingArrearsManager().GetCount(since);
        }

        private static object ShiftReply(HandOver work)
        {
            var model = new HandOverManager().ToModel(work);
            return new
            {
                id = work.Id, userName = work.UserName, startDate = work.StartDate, startDateName = model.StartDateName,
                isFinished = work.IsFinished, endDate = work.IsFinished == 0 ? 0 : work.EndDate,
                endDateName = work.IsFinished == 0 ? "" : model.EndDateName,
                inCar = work.InCar, outCar = work.OutCar, abCar = work.AbCar, arrearsCar = work.ArrearsCar,
                cashFee = work.CashFee, phoneFee = work.PhoneFee, totalFee = work.TotalFee, printUrl = "",
            };
        }
    }
}
