/*
 * The data layer on a real database: schema and seed of a fresh database, the repair of an older
 * one without losing rows (SQLite and MariaDB), a repository round trip with the paged query, and
 * the DataService lookups the models show.
 */
using CarParking.Comm;
using CarParking.Comm.Extension;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using Microsoft.EntityFrameworkCore;
using MySqlConnector;
using Xunit;

namespace CarParking.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one after another; each test here rebinds the shared
    /// database through TestDb, so in parallel one test's database could be switched under another.
    /// </summary>
    [Collection("db")]
    public class DalTests
    {
        /// <summary>
        /// Called on a fresh database and again after the repair with the same counts, so a repair
        /// that seeded a second time would fail here, for instance with 8 lanes instead of 4.
        /// </summary>
        private static void AssertSeeded(ParkContext db)
        {
            Assert.Equal(4, db.ParkWay.Count());
            Assert.Equal(2, db.ParkWay.Count(w => w.WayType == (int)WayTypeEnum.Export));
            Assert.Equal(UserTypeEnum.Admin, db.Users.Single(u => u.UserName == "admin").UserType);
            Assert.Equal(new[] { 1, 2 }, db.CardType.Select(c => c.Id).OrderBy(i => i).ToArray());
            // Checked through ParkSettingRepository rather than the open context, so GetData has
            // to find the seeded settings row as well.
            Assert.Equal(100, new ParkSettingRepository().GetData().TotalCars);
            Assert.Empty(db.ParkingHour24.ToList());
        }

        /// <summary>
        /// Shared by both providers: after storing one car it damages the seeded database by
        /// dropping a whole table and a single column, then requires the reopened database to hold
        /// the seed once, keep the car and have both the table and the column back.
        /// </summary>
        private static void AssertInitAndRepair()
        {
            using (var db = new ParkContext())
            {
                AssertSeeded(db);
                db.Car.Add(new Car { CarNo = "粤B12345" });
                // Committed before the schema is damaged, so the car is already a stored row that
                // the repair has to leave in place.
                db.Commit();
                db.Database.ExecuteSqlRaw("DROP TABLE ParkRemainLed");
                db.Database.ExecuteSqlRaw("ALTER TABLE ParkSetting DROP COLUMN country_code");
            }

            TestDb.Reopen();

            using (var db = new ParkContext())
            {
                AssertSeeded(db);
                Assert.Equal("粤B12345", db.Car.Single().CarNo);
                Assert.Empty(db.ParkRemainLed.ToList());
                Assert.Equal("", db.ParkSetting.Single().CountryCode);
            }
        }

        [Fact]
        public void SqliteIsCreatedSeededAndRepaired()
        {
            TestDb.UseFreshSqlite();
            AssertInitAndRepair();
        }

        [Fact]
        public void MariaDbIsCreatedSeededAndRepaired()
        {
            // Connects without a database name so the DROP and CREATE can run whether or not the
            // test database exists yet; the saved name goes into the command inside backticks.
            var builder = new MySqlConnectionStringBuilder(TestDb.MySqlConnection);
            var database = builder.Database;
            builder.Database = "";
            using (var conn = new MySqlConnection(builder.ConnectionString))
            {
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = $"DROP DATABASE IF EXISTS `{database}`; CREATE DATABASE `{database}`";
                cmd.ExecuteNonQuery();
            }
            // ServerVersion.AutoDetect connects to the database just created and reads the
            // server's version, which TestDb.Use receives as text together with the provider and
            // connection string.
            TestDb.Use(new Dictionary<string, string?>
            {
                ["ConnectionStrings:Provider"] = "MySql",
                ["ConnectionStrings:DefaultConnection"] = TestDb.MySqlConnection,
                ["ConnectionStrings:ServerVersion"] = ServerVersion.AutoDetect(TestDb.MySqlConnection).ToString(),
            });
            AssertInitAndRepair();
        }

        [Fact]
        public void RepositoryRoundTripWithPagedQuery()
        {
            TestDb.UseFreshSqlite();
            var repo = new BlackCarRepository();
            for (int i = 0; i < 3; i++)
                repo.Add(new BlackCar { CarNo = "粤B0000" + i });
            repo.UnitOfWork.Commit();

            // Three rows match the prefix; since the single row returned is the highest, the true
            // flag orders them ascending as 00000, 00001, 00002, and page 2 of size 2 holds only
            // the third while total still counts all 3.
            var page = repo.LoadEntities(2, 2, out int total, b => b.CarNo.StartsWith("粤B"), b => b.CarNo, true);
            Assert.Equal(3, total);
            Assert.Equal("粤B00002", Assert.Single(page).CarNo);

            // DeleteById reports 1 for the one row removed; after the Commit a new repository
            // loads the remaining 2.
            Assert.Equal(1, repo.DeleteById(page[0].Id));
            repo.UnitOfWork.Commit();
            Assert.Equal(2, new BlackCarRepository().LoadEntities().Count);
        }

        [Fact]
        public void DataServiceNamesTheSeededRows()
        {
            // A fresh seeded SQLite database supplies lane No2, card type 1, user 1 and fee rule
            // 1, which the lookups below name.
            TestDb.UseFreshSqlite();
            var exit = new ParkWayRepository().Load(w => w.WayNo == "No2");
            Assert.Equal("第二车道", DataService.GetWayNameById(exit.Id));
            // An unknown id yields an empty name rather than null or an exception.
            Assert.Equal("", DataService.GetWayNameById(999));
            Assert.Equal("临时车", DataService.GetCardTypeById(1).CardName);
            Assert.Equal("admin", DataService.GetUserNameById(1));
            Assert.Equal("临时车收费", DataService.GetFeeRuleNameById(1));
            // The model turns InWayId and RecStatus into display text on read: the lane's name and
            // the localized text for a normal record.
            var abnormal = new ParkingAbnormalModel { InWayId = exit.Id, RecStatus = (int)RecordStatusEnum.Normal };
            Assert.Equal(("第二车道", Comm.Helper.LocalizationHelper.GetString("ShengXiaoZhong")), (abnormal.InWayIdName, abnormal.RecStatusName));

            // Two fee rows share order A1; the lookup returns the one with PayMoney 7, which has
            // both the later FeeTime and was added second, so the test does not tell which of the
            // two decides.
            var fees = new ParkingFeesRepository();
            fees.Add(new ParkingFees { OrderId = "A1", FeeTime = DateTime.Now.AddHours(-1).ToUnixTimeStamp() });
            fees.Add(new ParkingFees { OrderId = "A1", FeeTime = DateTime.Now.ToUnixTimeStamp(), PayMoney = 7 });
            fees.UnitOfWork.Commit();
            Assert.Equal(7, DataService.GetParkingFeesByOrderId("A1").PayMoney);
        }
    }
}
