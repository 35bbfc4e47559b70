/*
 * The managers of the service on a seeded SQLite database, one test per group of jobs: each adds
 * a row, finds it with the paged query, edits and deletes it, and checks the group's own rule —
 * a role's pages and an operator's lanes, fresh lane state, a card type's lane links, recharge,
 * extension and the batch card operations with their card transactions and day totals, plate
 * conversion and the black list at a lane, sectioned fee rules and holiday overlap, coupons from
 * batch to stay, the in-park records with the used-lots counter, the takings report kept by the
 * records, and a shift handover counted from the records. The managers of one flow share one
 * context, so where a write must really reach the database the row is read back through a
 * context of its own.
 */
using CarParking.Comm.Extension;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Request;
using CarParking.Service;
using CarParking.Service.Manager;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace CarParking.Tests
{
    [Collection("db")]
    public class ServiceManagerTests
    {
        private static int Lane(string wayNo) => new ParkWayManager().GetAll().First(w => w.WayNo == wayNo).Id;

        /// <summary>Reads what was really saved, through a context of its own.</summary>
        private static T Saved<T>(Func<ParkContext, T> read)
        {
            using var db = new ParkContext();
            return read(db);
        }

        private static Car SavedCar(int id) => Saved(db => db.Car.AsNoTracking().Single(c => c.Id == id));

        [Fact]
        public void AccountsRolesPagesAndOperatorLanes()
        {
            TestDb.UseFreshSqlite();
            var users = new UserManager();
            var user = users.Add(new User { UserName = "op1", TrueName = "值班员甲", Phone = "13800000001", RoleId = 1 });
            var found = users.GetAllPaged(new UserRequest { TrueName = "值班员", Page = 1 });
            Assert.Equal("op1", found.Items.Single().UserName);
            user.Phone = "13900000002";
            Assert.True(users.Update(user));
            Assert.Equal("13900000002", users.GetByUsername("op1")!.Phone);

            // A refused save leaves nothing behind for the next one.
            Assert.Null(users.Add(new User { UserName = null! }));
            // A refused page, gate opening or refund comes back as null too.
            Assert.Null(new PageManager().Add(new Page { PageId = "902", PageTitle = null! }));
            Assert.Null(new OpenGateRecordManager().Add(new OpenGateRecord { Reason = null! }));
            Assert.Null(new OrderRefundManager().Add(new OrderRefund { Reason = null! }));

            // A role's page set is replaced as a whole, and the permission check follows it.
            var role = new RoleManager().Add(new Role { RoleName = "收费员" });
            var pages = new PageManager();
            pages.Add(new Page { PageId = "901", PageTitle = "车辆管理", Url = "/car", PageType = PageTypeEnum.Page, IsEnable = true });
            var rolePages = new RolePageManager();
            rolePages.Add(role.RoleId, new List<string> { "900", "901" });
            rolePages.Add(role.RoleId, new List<string> { "901" });
            Assert.True(rolePages.IsRoleByRoleIdAndPageId(role.RoleId, "901"));
            Assert.False(rolePages.IsRoleByRoleIdAndPageId(role.RoleId, "900"));
            // Page keys are strings; a page is still deleted by its number.
            Assert.True(pages.Delete(901));
            Assert.Null(Saved(db => db.Page.AsNoTracking().FirstOrDefault(p => p.PageId == "901")));

            // An operator's lanes are replaced as a whole too.
            var userWays = new UserWayManager();
            userWays.Add(user.Id, new List<int> { Lane("No1"), Lane("No2") });
            userWays.Add(user.Id, new List<int> { Lane("No3") });
            Assert.Equal(new[] { Lane("No3") }, userWays.GetByUserId(user.Id).Select(w => w.WayId));

            Assert.True(users.Delete(user.Id));
            Assert.Null(users.GetById(user.Id));
        }

        [Fact]
        public void ParkLayoutAndSettings()
        {
            TestDb.UseFreshSqlite();
            var areas = new ParkAreaManager();
            var area = areas.Add(new ParkArea { AreaName = "地下B区", TotalCars = 50 });
            Assert.Equal(area.Id, areas.GetAllPaged(new ParkAreaRequest { AreaName = "B区", Page = 1 }).Items.Single().Id);

            var ways = new ParkWayManager();
            var way = ways.Add(new ParkWay { WayNo = "No5", WayName = "B区入口", AreaId = area.Id });
            Assert.Equal("No5", ways.GetAllPaged(new ParkWayRequest { WayName = "B区", Page = 1 }).Items.Single().WayNo);
            way.IsAllowEnter = 1;
            Assert.True(ways.Update(way));
            Assert.Equal(new[] { way.Id }, ways.GetByAreaId(area.Id, 0).Select(w => w.Id));

            // A lane changed by another process reads back fresh; clearing it empties it.
            using (var other = new ParkContext())
            {
                other.ParkWay.Single(w => w.Id == way.Id).CarNo = "粤B55555";
                other.Commit();
            }
            Assert.Equal("粤B55555", ways.GetById(way.Id).CarNo);
            Assert.Equal(way.Id, ways.GetCarWaittingWayId("粤B55555"));
            ways.ClearWayInfomation(way);
            Assert.Equal(0, ways.GetCarWaittingWayId("粤B55555"));

            // Of a lane's devices, the one with a camera is the lane's device.
            var devices = new ParkDeviceManager();
            devices.Add(new ParkDevice { WayId = way.Id, LedIp = "192.168.1.20" });
            var camera = devices.Add(new ParkDevice { WayId = way.Id, CameraSn = "SN-5", CameraIp = "192.168.1.21", HasCarmera = 1 });
            Assert.Equal(camera.Id, devices.GetByWayId(way.Id).Id);

            var leds = new ParkRemainLedManager();
            var led = leds.Add(new ParkRemainLed { Name = "B区余位屏", Enabled = 0 });
            Assert.Empty(leds.GetEnabled());
            led.Enabled = 1;
            Assert.True(leds.Update(led));
            Assert.Single(leds.GetEnabled());

            var settings = new ParkSettingManager();
            var setting = settings.GetEntity();
            setting.TotalCars = 150;
            Assert.True(settings.Update(setting));
            Assert.Equal(150, Saved(db => db.ParkSetting.AsNoTracking().Single().TotalCars));

            Assert.True(leds.Delete(led.Id));
            Assert.True(devices.Delete(camera.Id));
            Assert.True(ways.Delete(way.Id));
            Assert.True(areas.Delete(area.Id));
            Assert.Null(areas.GetById(area.Id));
            Assert.Equal(4, ways.GetData().Count);
        }

        [Fact]
        public async Task CardTypesWithTheirLaneAndAreaLinks()
        {
            TestDb.UseFreshSqlite();
            var area = new ParkAreaManager().Add(new ParkArea { AreaName = "A区" });
            var types = new CardTypeManager();
            var month = types.Add(new CardType { CardName = "业主月卡", Cardtype = CardTypeEnum.Month }, new List<int> { area.Id }, new List<int> { Lane("No1"), Lane("No2") }, "admin");
            Assert.Equal(month.Id, types.GetAllPaged(new CardTypeRequest { CardName = "月卡", CardType = CardTypeEnum.Month, Page = 1 }).Items.Single().Id);
            var wayCards = new ParkWayCardManager();
            Assert.Equal(2, wayCards.GetByCardId(month.Id).Count);
            Assert.Null(types.Add(new CardType { CardName = null! }, new List<int> { Lane("No1") }, "admin"));

            // An edit replaces the type's lane links; at a lane with no link the operator confirms.
            month.Remark = "只走三号口";
            Assert.True(await types.Update(month, new List<int> { area.Id }, new List<int> { Lane("No3") }, "admin"));
            Assert.Equal(new[] { Lane("No3") }, Saved(db => db.ParkWayCard.AsNoTracking().Where(c => c.CardId == month.Id).Select(c => c.WayId).ToList()));
            Assert.Equal(1, Saved(db => db.CardTypeArea.Count(c => c.CardId == month.Id)));
            Assert.False(wayCards.GetWayCardConfim(Lane("No3"), month.Id));
            Assert.True(wayCards.GetWayCardConfim(Lane("No1"), month.Id));

            // Deleting the type takes its links and its cars with it.
            new CarManager().Add(new Car { CarNo = "粤B30001", CardId = month.Id, Cardtype = CardTypeEnum.Month });
            await types.DeleteRange(new List<int> { month.Id });
            Assert.Equal((0, 0, 0, 0), Saved(db => (db.CardType.Count(c => c.Id == month.Id), db.ParkWayCard.Count(c => c.CardId == month.Id),
                db.CardTypeArea.Count(c => c.CardId == month.Id), db.Car.Count(c => c.CardId == month.Id))));
        }

        [Fact]
        public async Task CarsWithRechargeExtensionAndBatchCardOperations()
        {
            TestDb.UseFreshSqlite();
            var stored = new CardTypeManager().Add(new CardType { CardName = "储值卡", Cardtype = CardTypeEnum.Stored });
            var cars = new CarManager();
            var car = cars.Add(new Car
            {
                CarNo = "粤B20001", CardId = stored.Id, Cardtype = CardTypeEnum.Stored, Balance = 50, Username = "李四",
                ValidFrom = DateTime.Now.ToUnixTimeStamp(), ValidEnd = DateTime.Now.AddDays(5).ToUnixTimeStamp(), UpdateUser = "admin",
            });
            Assert.Equal("李四", cars.GetAllPaged(new CarRequest { CarNo = "20001", Page = 1 }).Items.Single().Username);
            car.UserTel = "13800000003";
            Assert.True(cars.Update(car));

            // A recharge raises the balance and goes into the card transactions and the day's totals.
            var dayBefore = new SumManager().GetByDate(DateTime.Today)?.Chuzhi ?? 0m;
            Assert.True(cars.Charge(new List<int> { car.Id }, 100, "", "admin"));
            Assert.Equal(150m, SavedCar(car.Id).Balance);
            Assert.Equal(dayBefore + 100, new SumManager().GetByDate(DateTime.Today).Chuzhi);

            // An extension of a car still valid runs on from its end, and its payment reaches the
            // day's totals too.
            var end = SavedCar(car.Id).ValidEnd;
            Assert.True(cars.Delay(car.Id, 1, 1, 30, "", "admin"));
            Assert.Equal(end + 86400, SavedCar(car.Id).ValidEnd);
            Assert.Equal(dayBefore + 130, new SumManager().GetByDate(DateTime.Today).Chuzhi);

            var actions = new CardActionManager();
            var log = actions.GetAllPaged(new CardActionRequest { CarNo = "粤B20001", OpKind = -1, Page = 1 });
            Assert.Equal(3, log.TotalCount);
            var recharge = log.Items.Single(a => a.Remark == "车辆充值");
            Assert.Equal(100m, recharge.OpMoney);
            Assert.True(actions.Delete((int)recharge.Id));
            Assert.Null(Saved(db => db.CardAction.AsNoTracking().FirstOrDefault(a => a.Id == recharge.Id)));

            // The batch operations on a card type are saved at once, stamp their transactions with
            // the car's dates, and extend to the chosen end.
            var types = new CardTypeManager();
            var ids = new List<int> { stored.Id };
            Assert.True(types.BacthRecharge(ids, 10, "admin"));
            var saved = SavedCar(car.Id);
            Assert.Equal(160m, saved.Balance);
            var batch = Saved(db => db.CardAction.AsNoTracking().Single(a => a.Remark == "批量充值"));
            Assert.Equal((saved.ValidFrom, saved.ValidEnd), (batch.ValidFrom, batch.ValidEnd));

            Assert.True(types.CleanAmount(ids, "admin"));
            Assert.Equal(0m, SavedCar(car.Id).Balance);

            Assert.True(types.ResetTime(ids, "admin"));
            Assert.True(SavedCar(car.Id).ValidEnd <= DateTime.Now.ToUnixTimeStamp());

            var newEnd = DateTime.Today.AddMonths(1);
            Assert.True(types.BatchDelay(ids, DateTime.Today, newEnd, "admin"));
            Assert.Equal(newEnd.ToUnixTimeStamp(), SavedCar(car.Id).ValidEnd);
            Assert.Equal(newEnd.ToUnixTimeStamp(), Saved(db => db.CardAction.AsNoTracking().Single(a => a.Remark == "批量延期").ValidEnd));

            Assert.True(cars.Delete(car.Id));
            Assert.Null(cars.GetById(car.Id));
        }

        [Fact]
        public void PlateListsAtTheLane()
        {
            TestDb.UseFreshSqlite();
            var whites = new WhiteCarManager();
            var a1 = whites.Add(new WhiteCar { CheckType = CheckTypeEnum.MatchLast, CheckWord = "A1" });
            whites.Add(new WhiteCar { CheckType = CheckTypeEnum.Contain, CheckWord = "B2" });
            // Ascending unless asked otherwise, as in every other list.
            Assert.Equal(new[] { "A1", "B2" }, whites.GetAllPaged(new WhiteCarRequest { SortName = "CheckWord", Page = 1 }).Items.Select(w => w.CheckWord));
            Assert.Equal(a1.Id, whites.GetAllPaged(new WhiteCarRequest { CarNo = "A", Page = 1 }).Items.Single().Id);
            Assert.Equal(1, whites.CarCanThrough("粤BXXA1"));
            a1.CheckType = CheckTypeEnum.MatchFrist;
            Assert.True(whites.Update(a1));
            Assert.Equal(0, whites.CarCanThrough("粤BXXA1"));
            Assert.True(whites.Delete(a1.Id));
            Assert.Single(whites.GetAll());

            // At a lane the read plate is converted first, and a black-list entry with no end date
            // refuses the converted plate.
            new CarConvertManager().Add(new CarConvert { CarNo = "粤B0000I", ConvertCarNo = "粤B00001" });
            var blacks = new BlackCarManager();
            blacks.Add(new BlackCar { CarNo = "粤B00001", Reason = "逃费" });
            Assert.Equal("逃费", blacks.GetAllPaged(new BlackCarRequest { CarNo = "B00001", Page = 1 }).Items.Single().Reason);
            var ways = new ParkWayManager();
            var entry = ways.GetById(Lane("No1"));
            entry.IsAllowEnter = 1;
            ways.Update(entry);
            var refused = new WayService().Receive(entry.Id, "粤B0000I", 0, 0, "", CarNoSourceEnum.Video, "admin", "p1");
            Assert.Equal(WayCarStatus.NoThrough_Black, refused.Code);
            Assert.Equal("粤B00001", ways.GetById(entry.Id).CarNo);

            // A free pass holds only inside its dates.
            var frees = new CarFreeManager();
            var free = frees.Add(new CarFree { CarNo = "粤B00002", FromTime = DateTime.Now.AddDays(-1).ToUnixTimeStamp() });
            Assert.NotNull(frees.GetByCarNoOne("粤B00002"));
            free.EndTime = DateTime.Now.AddHours(-1).ToUnixTimeStamp();
            frees.Update(free);
            Assert.Null(frees.GetByCarNoOne("粤B00002"));
        }

        [Fact]
        public async Task FeeRulesSectionsAndHolidayCalendar()
        {
            TestDb.UseFreshSqlite();
            var rules = new FeeRuleManager();
            var rule = rules.Add(new FeeRule { FeeRuleName = "分段收费", FeeRuleType = FeeRuleTypeEnum.Section, FeeRuleData = "{}" })!;
            Assert.Equal(rule.Id, rules.GetAllPaged(new FeeRuleRequest { FeeRuleName = "分段", Page = 1 }).Items.Single().Id);
            Assert.Equal(0, rules.GetAllPaged(new FeeRuleRequest { FeeRuleName = "分段", IsSection = false, Page = 1 }).TotalCount);
            rule.FeeRuleName = "分段收费（夜间）";
            Assert.True(rules.Update(rule));

            var sections = new FeeRuleSectionManager();
            sections.AddMultiple(new List<FeeRuleSection>
            {
                new() { FeeRuleId = rule.Id, SectionName = "一号口进", InWay = Lane("No1"), OutWay = Lane("No2"), ParkingFeeRule = 1 },
                new() { FeeRuleId = rule.Id, SectionName = "三号口进", InWay = Lane("No3"), OutWay = Lane("No4"), ParkingFeeRule = 1 },
            });
            Assert.Equal("三号口进", sections.GetAllPaged(new FeeRuleSectionRequest { FeeRuleId = rule.Id, InWay = Lane("No3"), OutWay = -1, Page = 1 }).Items.Single().SectionName);

            // Deleting a sectioned rule deletes its sections.
            Assert.Equal(1, await rules.DeleteRange(new List<int> { rule.Id }));
            Assert.Equal(0, rules.GetById(rule.Id).Id);
            Assert.Empty(sections.GetByRuleId(rule.Id));

            // A rule's cap lowers the fee only when it is above 0; a kindergarten rule caps at its
            // dayMoney.
            Assert.Equal(12m, rules.GetMoneyCompareDayMost(FeeRuleTypeEnum.Minute, "{\"mostMoney\":0}", 12m));
            Assert.Equal(10m, rules.GetMoneyCompareDayMost(FeeRuleTypeEnum.FeeByTimeInKindergarten, "{\"dayMoney\":10}", 12m));

            // Holidays may not overlap, except a holiday with itself while it is edited.
            var calendar = new CalendarManager();
            var holiday = calendar.Add(new Calendar { CalendarName = "国庆", IsHoliday = 1, StartDate = new DateTime(2030, 10, 1).ToUnixTimeStamp(), EndDate = new DateTime(2030, 10, 7, 23, 59, 59).ToUnixTimeStamp() });
            Assert.True(calendar.CheckRepeat("2030-10-06", "2030-10-10"));
            Assert.False(calendar.CheckRepeat("2030-10-08", "2030-10-10"));
            Assert.False(calendar.CheckRepeat("2030-10-02", "2030-10-03", holiday.Id));
            // A holiday inside a span is one of the span's holidays.
            Assert.Contains(calendar.GetByRange(new DateTime(2030, 9, 28), new DateTime(2030, 10, 10)), h => h.StartDate == new DateTime(2030, 10, 1));
            Assert.True(calendar.Delete(holiday.Id));
        }

        [Fact]
        public void DiscountsFromBatchToStay()
        {
            TestDb.UseFreshSqlite();
            var discounts = new DiscountManager();
            var batch = discounts.Add(new Discount
            {
                DiscountName = "商户满减券", UserName = "shop1", DiscountType = DiscountTypeEnum.Money, DiscountVal = 5, TotalNum = 2,
                StartDate = DateTime.Now.AddDays(-1).ToUnixTimeStamp(), EndDate = DateTime.Now.AddDays(30).ToUnixTimeStamp(),
            });
            Assert.Equal(batch.Id, discounts.GetAllPaged(new DiscountRequest { UserName = "shop1", Page = 1 }).Items.Single().Id);
            Assert.Single(discounts.GetValidByUser("shop1"));
            // A batch whose coupons are all handed out is no longer offered to its merchant.
            batch.SendNum = 2;
            Assert.True(discounts.Update(batch));
            Assert.Empty(discounts.GetValidByUser("shop1"));

            // A coupon given to a car waits for it until used.
            var records = new DiscountRecordManager();
            var coupon = records.Add(new DiscountRecord { DiscountId = batch.Id, DiscountName = batch.DiscountName, CarNo = "粤B40001", DiscountVal = 5, UsedStatus = UsedStatusEnum.Wait });
            Assert.Equal(coupon.Id, records.GetByCarNoWait("粤B40001").Single().Id);
            coupon.UsedStatus = UsedStatusEnum.Used;
            Assert.True(records.Update(coupon));
            Assert.Empty(records.GetByCarNoWait("粤B40001"));

            // The discount applied to a stay is listed, and removed with its order.
            var applied = new ParkingDiscountManager();
            applied.Add(new ParkingDiscount { DiscountId = coupon.Id, OrderId = "O40001", CarNo = "粤B40001", SpendValue = 5 });
            Assert.Equal("O40001", applied.GetAllPaged(new ParkingDiscountRequest { CarNo = "40001", EndDate = DateTime.MaxValue, Page = 1 }).Items.Single().OrderId);
            Assert.True(applied.Delete("O40001"));
            Assert.Null(applied.GetByOrderId("O40001"));

            Assert.True(records.Delete((int)coupon.Id));
            Assert.Null(Saved(db => db.DiscountRecord.AsNoTracking().FirstOrDefault(r => r.Id == coupon.Id)));
            Assert.True(discounts.Delete(batch.Id));
            Assert.Null(discounts.GetById(batch.Id));
        }

        [Fact]
        public async Task ParkingRecordsWithTheUsedLots()
        {
            TestDb.UseFreshSqlite();
            var settings = new ParkSettingManager();
            var used = settings.GetEntity().UsedLots;
            var ins = new ParkingInRecordManager();
            Assert.Null(ins.GetLastRecord());
            var carIn = ins.Add(new ParkingInRecord { CarNo = "粤B50001", CardNo = 1, InWayId = Lane("No1"), InTime = DateTime.Now.ToUnixTimeStamp(), OrderId = "O50001" });
            Assert.True(carIn.Id > 0);
            Assert.Equal(used + 1, settings.GetEntity().UsedLots);
            Assert.Equal("O50001", ins.GetAllPaged(new ParkingInRecordRequest { CarNo = "50001", CarTypeId = -1, Page = 1 }).Items.Single().OrderId);
            carIn.Remark = "补录";
            Assert.True(ins.Update(carIn));
            Assert.Equal(1, ins.GetAllPaged(new ParkingInRecordRequest { UserRemark = "补录", CarTypeId = -1, Page = 1 }).TotalCount);

            // Deleting by id frees the lot, as deleting the record does.
            Assert.True(ins.Delete(carIn.Id));
            Assert.Null(ins.GetById(carIn.Id));
            Assert.Equal(used, Saved(db => db.ParkSetting.AsNoTracking().Single().UsedLots));
            // So does a forced exit.
            var forced = ins.Add(new ParkingInRecord { CarNo = "粤B50002", CardNo = 1, InWayId = Lane("No1"), InTime = DateTime.Now.ToUnixTimeStamp() });
            Assert.Equal(1, await ins.OutRecord(new List<int> { forced.Id }, "admin"));
            Assert.Equal(used, Saved(db => db.ParkSetting.AsNoTracking().Single().UsedLots));

            // The exit record, and what the car still owes.
            var outs = new ParkingOutRecordManager();
            outs.Add(new ParkingOutRecord { CarNo = "粤B50001", OrderId = "O50001", CardNo = 1, InWayId = Lane("No1"), OutWayId = Lane("No2"), InTime = carIn.InTime, AmountMoney = 12, PaidMoney = 10 });
            Assert.Equal(10m, outs.GetAllPaged(new ParkingOutRecordRequest { CarNo = "50001", CarTypeId = -1, OutType = -1, Page = 1 }).Items.Single().PaidMoney);
            var arrears = new ParkingArrearsManager();
            arrears.Add(new ParkingArrears { CarNo = "粤B50001", OrderId = "O50001", Fee = 2 });
            arrears.Add(new ParkingArrears { CarNo = "粤B50001", OrderId = "O49999", Fee = 5, RecStatus = 1 });
            Assert.Equal(2m, arrears.GetMoneyByCar("粤B50001"));

            var logs = new SystemLogManager();
            logs.Way(Lane("No2"), "O50001", "出场", "粤B50001");
            var logged = logs.GetAllPaged(new SystemLogRequest { LogKey = "O50001", Page = 1 }).Items.Single();
            Assert.True(logs.Delete((int)logged.Id));
            Assert.Null(Saved(db => db.SystemLog.AsNoTracking().FirstOrDefault(l => l.Id == logged.Id)));

            // A failed add comes back with Id 0, and takes no lot.
            var failed = ins.Add(new ParkingInRecord { CarNo = null! });
            Assert.Equal(0, failed.Id);
            Assert.Equal(used, settings.GetEntity().UsedLots);
        }

        [Fact]
        public void TakingsReportKeptByTheRecords()
        {
            TestDb.UseFreshSqlite();
            var sums = new SumManager();
            var yesterday = sums.Add(new Sum { Dt = DateTime.Today.AddDays(-1), Cash = 20, Paid = 20, CarInCount = 3, CarOutCount = 3 });

            // Today's row is kept by the records as they are written.
            var inTime = DateTime.Now.AddHours(-2).ToUnixTimeStamp();
            new ParkingInRecordManager().Add(new ParkingInRecord { CarNo = "粤B60001", CardNo = 1, InTime = inTime });
            new ParkingOutRecordManager().Add(new ParkingOutRecord { CarNo = "粤B60001", CardNo = 1, InTime = inTime, AmountMoney = 6, PaidMoney = 6 });
            new ParkingFeesManager().Add(new ParkingFees { CarNo = "粤B60001", PayMoney = 6, PayType = PayTypeEnum.Cash });
            var today = sums.GetByDate(DateTime.Today);
            Assert.Equal((1, 1, 6m, 6m, 1, 1), (today.CarInCount, today.CarOutCount, today.Cash, today.Paid, today.TimeIn3, today.CarByTemp));
            Assert.Equal(6m, new ParkingFeesManager().GetForDay(DateTime.Today, DateTime.Now.AddMinutes(1)));

            // The day report lists both days, newest first, then their total.
            var report = sums.GetAllPaged(new SumRequest { Page = 1, IsDesc = true }, out var days);
            Assert.Equal(2, days);
            Assert.Equal(new[] { 6m, 20m, 26m }, report.Select(r => r.Cash));
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), sums.GetDayPaged(new SumRequest { Page = 1, IsDesc = true }, out _).First().DtDay);

            yesterday.Cash = 30;
            Assert.True(sums.Update(yesterday));
            Assert.Equal(30m, sums.GetCash(DateTime.Today.AddDays(-1)));
            Assert.True(sums.Delete(yesterday.Id));
            Assert.Null(sums.GetById(yesterday.Id));
        }

        [Fact]
        public void HandoverCountedFromTheRecords()
        {
            TestDb.UseFreshSqlite();
            var start = DateTime.Now.AddHours(-1).ToUnixTimeStamp();
            var handOvers = new HandOverManager();
            handOvers.Add(new HandOver { UserName = "admin", StartDate = start });
            var shift = handOvers.GetByUser("admin");

            // During the shift one car came in and stays, one came and went; it was paid in cash
            // and by phone. A car that left before the shift is not counted.
            var now = DateTime.Now.ToUnixTimeStamp();
            new ParkingInRecordManager().Add(new ParkingInRecord { CarNo = "粤B70001", CardNo = 1, InTime = now });
            var outs = new ParkingOutRecordManager();
            outs.Add(new ParkingOutRecord { CarNo = "粤B70002", CardNo = 1, InTime = now - 600, OutTime = now, PaidMoney = 8 });
            outs.Add(new ParkingOutRecord { CarNo = "粤B70003", CardNo = 1, InTime = start - 7200, OutTime = start - 3600 });
            var fees = new ParkingFeesManager();
            fees.Add(new ParkingFees { CarNo = "粤B70002", PayMoney = 5, PayType = PayTypeEnum.Cash, FeeTime = now });
            fees.Add(new ParkingFees { CarNo = "粤B70002", PayMoney = 3, PayType = PayTypeEnum.Qrcode, PayName = "微信", FeeTime = now });

            handOvers.ApplyShiftStats(shift);
            shift.IsFinished = 1;
            shift.EndDate = DateTime.Now.ToUnixTimeStamp();
            Assert.True(handOvers.Update(shift));
            var done = handOvers.GetAllPaged(new HandOverRequest { Username = "admin", Page = 1 }).Items.Single();
            Assert.Equal((2, 1, 5m, 3m, 8m), (done.InCar, done.OutCar, done.CashFee, done.PhoneFee, done.TotalFee));
            Assert.Null(handOvers.GetByUser("admin"));

            Assert.True(handOvers.Delete(shift.Id));
            Assert.Empty(handOvers.GetAll());
        }
    }
}
