/*
 * The lane jobs of the service on a seeded SQLite database: a plate read at an entry lane and
 * later at an exit lane through WayService, the operator release WayProcess.LetGo, and the
 * display and voice text ParseService makes of each response code.
 */
using CarParking.Comm.Extension;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.Service;
using CarParking.Service.Manager;
using CarParking.Service.Way;
using Xunit;

namespace CarParking.Tests
{
    /// <summary>
    /// Every test rebuilds the shared database, so the db collection runs them one after another,
    /// and never alongside another class in the same collection.
    /// </summary>
    [Collection("db")]
    public class ServiceLaneTests
    {
        /// <summary>
        /// First throws when no lane has the number; the seeded lanes used here are No1 to No4.
        /// </summary>
        private static int Lane(string wayNo) => new ParkWayManager().GetAll().First(w => w.WayNo == wayNo).Id;

        /// <summary>A fresh database whose four seeded lanes the operator has opened.</summary>
        private static void OpenLanes()
        {
            // A freshly seeded database, so plates, records and day totals start empty for every
            // test.
            TestDb.UseFreshSqlite();
            var ways = new ParkWayManager();
            foreach (var way in ways.GetData())
            {
                // Every seeded lane gets IsAllowEnter 1 and is saved on its own; the tests below
                // expect entries to be let in.
                way.IsAllowEnter = 1;
                ways.Update(way);
            }
        }

        /// <summary>Moves the car's entry back so the stay lasts the given time.</summary>
        private static void ParkedFor(string carNo, TimeSpan stay)
        {
            var inManager = new ParkingInRecordManager();
            // The car must already be parked: with no in-record this is null and the next line
            // throws.
            var carIn = inManager.GetByCarNo(carNo);
            // The stored entry time becomes now minus the stay, so a later exit is priced as a
            // stay of exactly that length.
            carIn.InTime = DateTime.Now.Add(-stay).ToUnixTimeStamp();
            inManager.Update(carIn);
        }

        [Fact]
        public void EntryThenExitPricesTheStayAndCashReleaseWritesTheExit()
        {
            OpenLanes();
            var service = new WayService();

            var entry = service.Receive(Lane("No1"), "粤B12345", 0, 0, "", CarNoSourceEnum.Video, "admin", "p1");
            Assert.Equal(WayCarStatus.Welcome, entry.Code);
            Assert.True(entry.IsOpen);
            Assert.Contains("粤B12345", entry.Display);
            Assert.NotEmpty(entry.Voice);
            Assert.NotNull(new ParkingInRecordManager().GetByCarNo("粤B12345"));

            ParkedFor("粤B12345", TimeSpan.FromHours(3));
            // Lane No2 is the exit lane; with the three-hour stay the seeded rule is expected to
            // charge 9.
            var exit = service.Receive(Lane("No2"), "粤B12345", 0, 0, "", CarNoSourceEnum.Video, "admin", "p2");
            Assert.Equal(WayCarStatus.WaitingPay, exit.Code);
            // A car that still owes money is held at a closed gate.
            Assert.False(exit.IsOpen);
            Assert.Equal(9m, exit.NeedPayMoney);
            Assert.Contains("9", exit.Display);

            // Read again after Receive, because the waiting plate is stored on the lane row and
            // LetGo is handed way.CarNo.
            var way = new ParkWayManager().GetById(Lane("No2"));
            // A manual release that takes the whole 9 due, so no arrears are left.
            var paid = new WayProcess(way.Id).LetGo(way, way.CarNo, TranTypeEnum.Manual, 2, 9m, "");
            Assert.Equal(WayCarStatus.GoodTrip, paid.Code);
            // The exit removes the in-record, which is how an exit is seen here.
            Assert.Null(new ParkingInRecordManager().GetByCarNo("粤B12345"));
            var carOut = new ParkingOutRecordManager().GetByCarLast("粤B12345");
            Assert.Equal(9m, carOut.PaidMoney);

            var sum = SumService.GetToday();
            // The day's totals count this one entry, this one exit and the 9 paid.
            Assert.Equal((1, 1, 9m), (sum.CarInCount, sum.CarOutCount, sum.Paid));
        }

        [Fact]
        public void BlackListedPlateIsRefusedAndCardSwipeEntersLikeAPlate()
        {
            OpenLanes();
            // No end time is set, so the entry stays in force from a day ago onward.
            new BlackCarManager().Add(new BlackCar { CarNo = "粤B66666", StartTime = DateTime.Now.AddDays(-1).ToUnixTimeStamp() });
            var service = new WayService();

            var black = service.Receive(Lane("No1"), "粤B66666", 0, 0, "", CarNoSourceEnum.Video, "admin", "b1");
            Assert.Equal(WayCarStatus.NoThrough_Black, black.Code);
            Assert.False(black.IsOpen);
            // A refused car gets no in-record.
            Assert.Null(new ParkingInRecordManager().GetByCarNo("粤B66666"));

            // The card overload takes a card number in place of a plate; the in-record is then
            // found by that card number.
            var card = service.Receive(Lane("No3"), "12345678", CardSourceEnum.RFID, "admin");
            Assert.Equal(WayCarStatus.Welcome, card.Code);
            Assert.NotNull(new ParkingInRecordManager().GetByCarNo("12345678"));
        }

        [Fact]
        public void ReleaseOnArrearsThenThePaidArrearsOrder()
        {
            OpenLanes();
            var service = new WayService();
            service.Receive(Lane("No1"), "粤B44444", 0, 0, "", CarNoSourceEnum.Video, "admin", "a1");
            ParkedFor("粤B44444", TimeSpan.FromHours(2));
            // The two-hour stay is expected to be priced at 7, and the car is left waiting at No2.
            service.Receive(Lane("No2"), "粤B44444", 0, 0, "", CarNoSourceEnum.Video, "admin", "a2");

            var way = new ParkWayManager().GetById(Lane("No2"));
            // Released with 0 paid, so the whole 7 becomes arrears against the plate.
            var released = new WayProcess(way.Id).LetGo(way, way.CarNo, TranTypeEnum.Manual, 1, 0, "");
            Assert.Equal(WayCarStatus.GoodTrip, released.Code);
            var arrears = new ParkingArrearsManager();
            Assert.Equal(7m, arrears.GetMoneyByCar("粤B44444"));

            // Single requires exactly one arrears row for the plate.
            var owed = arrears.GetByCarNo("粤B44444").Single();
            // Paying the 7 clears the arrears total to 0 and writes a fee record of 7.
            Assert.True(ParkingOrder.CreateArrearsOrder(owed, PayTypeEnum.Qrcode, "", 7m).Status);
            Assert.Equal(0m, arrears.GetMoneyByCar("粤B44444"));
            Assert.Equal(7m, new ParkingFeesManager().GetForCarLastPay("粤B44444").PayMoney);
        }

        [Fact]
        public void ElectronicPaymentLetsTheWaitingCarOut()
        {
            OpenLanes();
            var service = new WayService();
            service.Receive(Lane("No1"), "粤B55555", 0, 0, "", CarNoSourceEnum.Video, "admin", "e1");
            ParkedFor("粤B55555", TimeSpan.FromHours(3));
            var exit = service.Receive(Lane("No2"), "粤B55555", 0, 0, "", CarNoSourceEnum.Video, "admin", "e2");
            Assert.Equal(9m, exit.NeedPayMoney);

            // The car paid electronically while waiting at No2 leaves without an operator release.
            ParkingOrder.CompleteElectronicPaidExit("粤B55555", Lane("No2"), 9m, PayTypeEnum.Qrcode, "", "PAY1");
            Assert.Null(new ParkingInRecordManager().GetByCarNo("粤B55555"));
            Assert.Equal(9m, new ParkingOutRecordManager().GetByCarLast("粤B55555").PaidMoney);
            // The one entry raised the used lots from 0 to 1; the exit brings them back to 0.
            Assert.Equal(0, new ParkSettingManager().GetEntity().UsedLots);
        }

        [Fact]
        public void ParseServiceGivesEachCodeItsText()
        {
            OpenLanes();
            var way = new CarParking.DAL.Model.ParkWayModel { CarNo = "粤B77777" };
            // Builds a response with only a code and an amount, and runs it through Parse and then
            // ParseDisplay, as the lane does.
            string Text(WayCarStatus code, decimal due = 0)
            {
                var response = new DeviceResponse { Code = code, NeedPayMoney = due };
                return ParseService.ParseDisplay(ParseService.Parse(response).ProcessResult, way, response);
            }

            Assert.True(ParseService.Parse(new DeviceResponse { Code = WayCarStatus.Welcome }).IsOpen);
            Assert.False(ParseService.Parse(new DeviceResponse { Code = WayCarStatus.NoThrough_Black }).IsOpen);
            // The display opens with the plate taken from the way model.
            Assert.StartsWith("粤B77777", Text(WayCarStatus.Welcome));
            Assert.Contains("欢迎光临", Text(WayCarStatus.Welcome));
            Assert.Contains("一路平安", Text(WayCarStatus.GoodTrip));
            Assert.Contains("12.5", Text(WayCarStatus.WaitingPay, 12.5m));
            Assert.Contains("车位已满", Text(WayCarStatus.NoThrough_LotOver_In));
            Assert.Contains("禁止通行", Text(WayCarStatus.NoThrough_Way));
            // An unread plate shows exactly ParseService.uncarno, with no plate text in it.
            Assert.Equal(ParseService.uncarno, Text(WayCarStatus.CarNo_Null));
        }

        [Fact]
        public void FactoryResetClearsRunningDataAndKeepsTheAdmin()
        {
            OpenLanes();
            new WayService().Receive(Lane("No1"), "粤B88888", 0, 0, "", CarNoSourceEnum.Video, "admin", "f1");
            // One entry counts as one used lot before the reset.
            Assert.Equal(1, new ParkSettingManager().GetEntity().UsedLots);

            Assert.True(new CarParking.Service.Member.FactoryResetService().Execute("admin").Ok);
            // A new context reads what the reset really saved.
            using var db = new CarParking.DAL.ParkContext();
            Assert.Empty(db.ParkingInRecord.ToList());
            Assert.Empty(db.ParkWay.ToList());
            Assert.Equal(0, db.ParkSetting.Single().UsedLots);
            // Single also proves that admin is the only account left.
            Assert.Equal("admin", db.Users.Single().UserName);
        }

        [Fact]
        public void PayingEntryLaneChargesTheDayTicket()
        {
            OpenLanes();
            var rules = new FeeRuleManager();
            var rule = rules.GetById(1);
            // Rule 1 becomes a day rule charging 10 per 24-hour unit; the entry lane below is
            // expected to use it.
            rule.FeeRuleType = FeeRuleTypeEnum.Day;
            rule.FeeRuleData = "{\"UnitMoney\":10,\"UnitHours\":24,\"IsMultiple\":true}";
            rules.Update(rule);
            var ways = new ParkWayManager();
            var entryLane = ways.GetById(Lane("No1"));
            // IsPaid 1 makes the entry lane charge on the way in, so the car waits to pay the 10.
            entryLane.IsPaid = 1;
            ways.Update(entryLane);

            var entry = new WayService().Receive(entryLane.Id, "粤B22222", 0, 0, "", CarNoSourceEnum.Video, "admin", "p3");
            Assert.Equal(WayCarStatus.WaitingPay, entry.Code);
            Assert.Equal(10m, entry.NeedPayMoney);

            // A day ticket paid within its hours lets the car in again without a new charge.
            new ParkingFeesManager().Add(new ParkingFees { CarNo = "粤B33333", PayMoney = 10, FeeTime = DateTime.Now.AddHours(-1).ToUnixTimeStamp() });
            // A 10 fee paid an hour earlier still falls within the 24 hours, so this car is
            // welcomed with nothing due.
            var again = new WayService().Receive(entryLane.Id, "粤B33333", 0, 0, "", CarNoSourceEnum.Video, "admin", "p4");
            Assert.Equal(WayCarStatus.Welcome, again.Code);
        }

        [Fact]
        public void ExitWithoutAnyEntryOrEarlierExitTakesThePlaceholderEntry()
        {
            OpenLanes();
            var settings = new ParkSettingManager();
            var set = settings.GetEntity();
            // AbnormalSetting -2 is the setting under which the test expects an exit with no entry
            // record to be let through.
            set.AbnormalSetting = -2;
            settings.Update(set);

            var exit = new WayService().Receive(Lane("No2"), "粤B70000", 0, 0, "", CarNoSourceEnum.Video, "admin", "t1");
            // The exit is let through with GoodTrip and an open gate even though the car has no
            // entry record.
            Assert.Equal(WayCarStatus.GoodTrip, exit.Code);
            Assert.True(exit.IsOpen);
        }
    }
}
