/*
 * Points the data layer at a scratch database for a test: a new SQLite file in a temporary folder
 * (or the MariaDB database named by CARPARKING_TEST_MYSQL), registers the AutoMapper maps as the
 * programs do at start, and runs ParkContext.EnsureInitialized on it. Tests that use the database
 * share this static state, so they sit in one collection and run one at a time.
 */
using CarParking.Comm;
using CarParking.DAL;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace CarParking.Tests
{
    [CollectionDefinition("db", DisableParallelization = true)]
    public class DbCollection
    {
    }

    public static class TestDb
    {
        public static string MySqlConnection =>
            Environment.GetEnvironmentVariable("CARPARKING_TEST_MYSQL")
            ?? "Server=localhost;Database=carparking_test;User ID=carparking;Password=carparking";

        /// <summary>A fresh SQLite file, schema and seed; returns its path.</summary>
        public static string UseFreshSqlite()
        {
            var dir = Path.Combine(Path.GetTempPath(), "carparking-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "park.db");
            Use(new Dictionary<string, string?>
            {
                ["ConnectionStrings:Provider"] = "Sqlite",
                ["ConnectionStrings:DefaultConnection"] = $"Data Source={file}",
                ["PicFullPath"] = Path.Combine(dir, "car"),
            });
            return file;
        }

        public static void Use(Dictionary<string, string?> settings)
        {
            AppSetting.Configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
            Reopen();
        }

        /// <summary>Starts the data layer again on the current settings, as a new process would.</summary>
        public static void Reopen()
        {
            ParkContext.ifDbConfig = false;
            CallContext.SetData("context", null);
            CarParking.Service.SumService.sumObj = new CarParking.DAL.Entity.Sum();
            AutoMap.RegisterMappings();
            ParkContext.EnsureInitialized();
        }
    }
}
