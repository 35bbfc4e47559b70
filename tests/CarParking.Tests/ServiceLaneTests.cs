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
using Xunit;

namespace CarParking.Tests
{
    [Collection("db")]
    public class ServiceLaneTests
    {
        private static int Lane(string wayNo) => new ParkWayManager().GetAll().First(w => w.WayNo == wayNo).Id;

        /// <summary>A fresh database whose four seeded lanes the operator has opened.</summary>
        private static void OpenLanes()
        {
            TestDb.UseFreshSqlite();
            var ways = new ParkWayManager();
            foreach (var way in ways.GetData())
            {
                way.IsAllowEnter = 1;
                ways.Update(way);
            }
        }

        /// <summary>Moves the car's entry back so the stay lasts the given time.</summary>
        private static void ParkedFor(string carNo, TimeSpan stay)
        {
            var inManager = new ParkingInRecordManager();
            var carIn = inManager.GetByCarNo(carNo);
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
            var exit = service.Receive(Lane("No2"), "粤B12345", 0, 0, "", CarNoSourceEnum.Video, "admin", "p2");
            Assert.Equal(WayCarStatus.WaitingPay, exit.Code);
            Assert.False(exit.IsOpen);
            Assert.Equal(9m, exit.NeedPayMoney);
            Assert.Contains("9", exit.Display);

            var way = new ParkWayManager().GetById(Lane("No2"));
            var paid = new WayProcess(way.Id).LetGo(way, way.CarNo, TranTypeEnum.Manual, 2, 9m, "");
            Assert.Equal(WayCarStatus.GoodTrip, paid.Code);
            Assert.Null(new ParkingInRecordManager().GetByCarNo("粤B12345"));
            var carOut = new ParkingOutRecordManager().GetByCarLast("粤B12345");
            Assert.Equal(9m, carOut.PaidMoney);
        }

        [Fact]
        public void PayingEntryLaneChargesTheDayTicket()
        {
            OpenLanes();
            var rules = new FeeRuleManager();
            var rule = rules.GetById(1);
            rule.FeeRuleType = FeeRuleTypeEnum.Day;
            rule.FeeRuleData = "{\"UnitMoney\":10,\"UnitHours\":24,\"IsMultiple\":true}";
            rules.Update(rule);
            var ways = new ParkWayManager();
            var entryLane = ways.GetById(Lane("No1"));
            entryLane.IsPaid = 1;
            ways.Update(entryLane);

            var entry = new WayService().Receive(entryLane.Id, "粤B22222", 0, 0, "", CarNoSourceEnum.Video, "admin", "p3");
            Assert.Equal(WayCarStatus.WaitingPay, entry.Code);
            Assert.Equal(10m, entry.NeedPayMoney);

            // A day ticket paid within its hours lets the car in again without a new charge.
            new ParkingFeesManager().Add(new ParkingFees { CarNo = "粤B33333", PayMoney = 10, FeeTime = DateTime.Now.AddHours(-1).ToUnixTimeStamp() });
            var again = new WayService().Receive(entryLane.Id, "粤B33333", 0, 0, "", CarNoSourceEnum.Video, "admin", "p4");
            Assert.Equal(WayCarStatus.Welcome, again.Code);
        }
    }
}
