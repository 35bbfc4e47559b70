/*
 * The fee server from its own start: operator login, the lanes, a plate report at an entry lane
 * and then at the exit lane answered with the gate, display text and fee, the live WayMessage to
 * the lane's group, and a report with a wrong callback token refused.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Text.Json;
using CarParking.Comm.Extension;
using CarParking.DAL;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace CarParking.Tests
{
    /// <summary>
    /// Sits in the "db" collection because OpenLanes swaps the static data-layer settings in
    /// TestDb, which other database tests also use.
    /// </summary>
    [Collection("db")]
    public class WebTests
    {
        /// <summary>Opens the seeded lanes in the server's database, as an operator would.</summary>
        internal static void OpenLanes(WebServer server)
        {
            // Points this test process's data layer at the server's own SQLite file, so that the
            // changes below land in the database the server reads.
            TestDb.Use(new Dictionary<string, string?>
            {
                ["ConnectionStrings:Provider"] = "Sqlite",
                ["ConnectionStrings:DefaultConnection"] = $"Data Source={Path.Combine(server.Dir, "park.db")}",
            });
            using var db = new ParkContext();
            // Sets IsAllowEnter to 1 on every lane, so the plate reports that follow are accepted
            // at both the entry and the exit lane.
            foreach (var way in db.ParkWay) way.IsAllowEnter = 1;
            db.SaveChanges();
        }

        internal static string Login(WebServer server) =>
            server.Post("/api/ClientApi/Login", new { userName = "admin", password = "123456" }).GetProperty("token").GetString()!;

        [Fact]
        public async Task LoginLanesAndPlateReportsWithLivePush()
        {
            using var server = new WebServer();
            // A wrong password is reported through the reply's status field.
            Assert.False(server.Post("/api/ClientApi/Login", new { userName = "admin", password = "bad" }).GetProperty("status").GetBoolean());
            var token = Login(server);
            var ways = server.Post("/api/ClientApi/GetWays", new { user = "admin", token }).GetProperty("data");
            Assert.Equal(new[] { "No1", "No2", "No3", "No4" }, ways.EnumerateArray().Select(w => w.GetProperty("wayNo").GetString()));
            // An unknown token is refused with HTTP 401.
            Assert.Equal(401, (int)server.Http.PostAsJsonAsync(server.BaseUrl + "/api/ClientApi/GetWays", new { user = "admin", token = "x" }).Result.StatusCode);

            var pushed = new ConcurrentQueue<string>();
            await using var hub = new HubConnectionBuilder().WithUrl(server.BaseUrl + "/userHub").Build();
            hub.On<string>("WayMessage", pushed.Enqueue);
            await hub.StartAsync();
            // Joins the groups of lanes 1 and 2 before any report is sent, so the exit report's
            // WayMessage reaches this connection.
            await hub.InvokeAsync("JoinWaysForUser", "admin", token, new[] { 1, 2 });

            OpenLanes(server);
            var entry = server.Post("/api/Device/Callback", new { token = WebServer.CallbackToken, wayId = 1, plateNo = "粤B12345", resultId = "r1" });
            Assert.True(entry.GetProperty("isOpen").GetBoolean());
            Assert.Contains("粤B12345", entry.GetProperty("display").GetString());
            // Repeating the same resultId is flagged as a duplicate.
            Assert.True(server.Post("/api/Device/Callback", new { token = WebServer.CallbackToken, wayId = 1, plateNo = "粤B12345", resultId = "r1" }).GetProperty("duplicate").GetBoolean());
            // The lane's log lists the newest first, those of one second too.
            var logIds = server.Post("/api/ClientApi/GetWayEvents", new { user = "admin", token, wayId = 1 }).GetProperty("data").EnumerateArray().Select(e => e.GetProperty("id").GetInt64()).ToList();
            // Passes only if the ids come back in strictly descending order.
            Assert.Equal(logIds.OrderDescending(), logIds);

            using (var db = new ParkContext())
            {
                // Single also proves the duplicate report added no second in-record; moving InTime
                // back three hours gives the exit a fee to charge.
                db.ParkingInRecord.Single().InTime = DateTime.Now.AddHours(-3).ToUnixTimeStamp();
                db.SaveChanges();
            }
            var exit = server.Post("/api/Device/Callback", new { token = WebServer.CallbackToken, wayId = 2, plateNo = "粤B12345", resultId = "r2" });
            Assert.False(exit.GetProperty("isOpen").GetBoolean());
            // For a three-hour stay the seeded fee rules give 9, so the gate stays shut until
            // payment.
            Assert.Equal(9m, exit.GetProperty("needPayMoney").GetDecimal());
            Assert.Contains("9", exit.GetProperty("display").GetString());

            bool ExitPushed() => pushed.Select(m => JsonDocument.Parse(m).RootElement)
                .Any(m => m.GetProperty("id").GetInt32() == 2 && m.GetProperty("carNo").GetString() == "粤B12345");
            // The push arrives over SignalR after the HTTP reply, so this polls up to 50 times at
            // 100 ms, about five seconds in all.
            for (int i = 0; i < 50 && !ExitPushed(); i++) await Task.Delay(100);
            Assert.True(ExitPushed());

            using var board = new MQTTnet.MqttClientFactory().CreateMqttClient();
            // The server's MQTT broker listens on MqttPort; a board that connects with only a
            // client id and no credentials is turned away.
            var connect = await board.ConnectAsync(new MQTTnet.MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", server.MqttPort).WithClientId("GATE01").Build());
            Assert.Equal(MQTTnet.MqttClientConnectResultCode.BadUserNameOrPassword, connect.ResultCode);

            // A wrong callback token is refused with 401.
            var refused = server.Http.PostAsJsonAsync(server.BaseUrl + "/api/Device/Callback", new { token = "wrong", wayId = 1, plateNo = "粤B1" }).Result;
            Assert.Equal(401, (int)refused.StatusCode);
        }
    }
}
