/*
 * The device layer's jobs that run without vendor libraries: the remaining-space push to the
 * enabled boards (against the RemainLedBoard stand-in, addressed through the database rows), the
 * lane sign's display and voice packets, the recent passages kept per lane, the gate-board
 * commands published through an in-process MQTT broker, UDP broadcast and listening on loopback,
 * and the LAN search on a machine without the vendors' SDKs.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.Service.Device.RemainLed;
using CarParking.Service.Device.SDK;
using CarParking.Service.Manager;
using CarParking.Service.Service.Device;
using CarParking.Service.Service.Device.Model;
using CarParking.Service.Service.Mqtt;
using CarParking.Service.Service.Mqtt.Model;
using CarParking.Service.Service.Search;
using CarParking.Service.Service.Udp;
using CarParking.Stubs.RemainLedBoard;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CarParking.Tests
{
    [Collection("db")]
    public class DeviceTests
    {
        /// <summary>
        /// Binding to port 0 lets the OS choose a free port. The listener is stopped again so the
        /// broker below can bind that port.
        /// </summary>
        private static int FreeTcpPort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static int FreeUdpPort()
        {
            // Same approach for UDP; the socket is disposed on return, which frees the port for
            // the service that takes it.
            using var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)u.Client.LocalEndPoint!).Port;
        }

        [Fact]
        public async Task RemainingSpacePushShowsTheCountsOnEachEnabledBoard()
        {
            // Starts from a fresh SQLite database, so the three boards added below are the only
            // rows the push can find.
            TestDb.UseFreshSqlite();
            using var board = new RemainLedBoardListener();
            board.Start();
            var leds = new ParkRemainLedManager();
            // Board 3 is disabled, so the push must reach two boards and report 2.
            foreach (var (wid, enabled) in new[] { (1, 1), (2, 1), (3, 0) })
            {
                leds.Add(new ParkRemainLed
                {
                    Name = "余位屏" + wid, IpAddress = "127.0.0.1", TcpPort = board.Port, Wid = wid, Enabled = enabled,
                    TextTemplate = "总{1} 已停{2} 空{0}",
                });
            }

            // The expected text traces the arguments into the template: 100 fills {1}, 37 fills
            // {2} and 63 fills {0}, which gives "总100 已停37 空63".
            var (ok, message, pushed) = await RemainLedPushService.PushAsync(100, 37, 63);

            Assert.True(ok, message);
            Assert.Equal(2, pushed);
            Assert.Empty(board.Rejected);
            // Sorted by Wid because the two boards may receive their pushes in either order.
            Assert.Equal(new[] { (1, "总100 已停37 空63"), (2, "总100 已停37 空63") },
                board.Received.Select(s => (s.Wid, s.Text)).OrderBy(s => s.Wid).ToArray());
        }

        [Fact]
        public void LaneSignPacketsCarryTheDisplayRowsAndTheVoice()
        {
            var culture = CultureInfo.CurrentUICulture;
            // Pins the UI culture so the test runs the same on any machine; the finally block
            // restores it.
            CultureInfo.CurrentUICulture = new CultureInfo("zh-CN");
            try
            {
                var rows = new List<LedDisplay> { new(0, 0, "粤B12345", 1, 60), new(1, 0, "欢迎光临", 1, 60) };
                var packets = new LedForLcdDt().SetDisplayWithVoice(rows, "粤B12345，欢迎光临");

                // Two packets come out, and their fifth bytes must match these values in order.
                Assert.Equal(new byte[] { 0x6F, 0x30 }, packets.Select(p => p.text[4]).ToArray());
                foreach (var p in packets)
                {
                    var bytes = p.text.Take(p.pos).ToArray();
                    Assert.Equal(new byte[] { 0x00, 0x64, 0xFF, 0xFF }, bytes.Take(4).ToArray());
                    // Byte 5 must equal the written length minus 8, so a 40-byte packet must carry
                    // 32.
                    Assert.Equal(p.pos - 8, bytes[5]);
                    var crc = Crc16Helper.MB_CRC16(ref bytes, p.pos - 2);
                    // The last two bytes must hold the CRC-16 of everything before them, low byte
                    // first.
                    Assert.Equal(crc, bytes[p.pos - 2] | (bytes[p.pos - 1] << 8));
                }
                // The first packet shows the two rows twice as L1 to L4 with a short voice text.
                // The second holds the full voice, with the full-width comma written as ",".
                Assert.Equal("L1=\"#ff0000 粤B12345\" L2=\"#00ff00 欢迎光临\" L3=\"#ff0000 粤B12345\" L4=\"#00ff00 欢迎光临\" voice=\"欢迎\"",
                    LedPacketLog.DescribePayload(packets[0].text, packets[0].pos));
                Assert.Equal("voice=\"粤B12345,欢迎光临\"", LedPacketLog.DescribePayload(packets[1].text, packets[1].pos));
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void EachLaneKeepsItsLatestHundredPassages()
        {
            // The lane ids are kept away from ordinary ones because WayRecordHelper is static and
            // keeps its records between tests.
            const int lane = 9001, other = 9002;
            for (int i = 1; i <= 105; i++)
                WayRecordHelper.Add(lane, new WayCarRecordModel { WayId = lane, CarNo = $"粤B{i:D5}" });
            WayRecordHelper.Add(other, new WayCarRecordModel { WayId = other, CarNo = "粤A00001" });

            var kept = WayRecordHelper.GetItem(lane).ToList();
            // 105 passages are added, so the 5 oldest are dropped: the list starts at 00006 and
            // ends at 00105. The other lane's single record and the unknown lane 9003 are
            // unaffected.
            Assert.Equal(WayRecordHelper.MaxRecords, kept.Count);
            Assert.Equal("粤B00006", kept[0].CarNo);
            Assert.Equal("粤B00105", kept[^1].CarNo);
            Assert.Equal("粤A00001", Assert.Single(WayRecordHelper.GetItem(other)).CarNo);
            Assert.Empty(WayRecordHelper.GetItem(9003));
        }

        [Fact]
        public async Task GateBoardCommandsArePublishedOnTheDeviceTopic()
        {
            var port = FreeTcpPort();
            // The broker listens only on loopback, on the free port found above.
            var options = new MqttServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
                .WithDefaultEndpointBoundIPV6Address(IPAddress.IPv6Loopback)
                .WithDefaultEndpointPort(port)
                .Build();
            using var server = new MqttServerFactory().CreateMqttServer(options);
            await server.StartAsync();
            using var device = new MqttClientFactory().CreateMqttClient();
            var got = new ConcurrentQueue<(string Topic, JObject Json)>();
            device.ApplicationMessageReceivedAsync += e =>
            {
                got.Enqueue((e.ApplicationMessage.Topic, JObject.Parse(e.ApplicationMessage.ConvertPayloadToString())));
                return Task.CompletedTask;
            };
            // The client id GATE01 is the same serial passed to every publisher call, and the
            // subscription is on that device's topic.
            await device.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).WithClientId("GATE01").Build());
            await device.SubscribeAsync(new MqttClientSubscribeOptionsBuilder()
                .WithTopicFilter("/DeviceWay/GATE01", MqttQualityOfServiceLevel.AtLeastOnce).Build());

            var publisher = new MqttPublisher(server);
            await publisher.Control("GATE01", "粤B12345", "欢迎光临", true, "qr", "led");
            await publisher.PosPayControl("GATE01", "请付款", "请付款", 0, 1, "qr", "led", 500, "T1", 2);
            await publisher.GoChat("GATE01", "app1", "room1");
            await publisher.Reboot("GATE01");
            await publisher.RebootTime("GATE01", 3, 30);
            await publisher.Ad("GATE01", new List<AdModel> { new() { Sec = 5, Pic = "a.jpg" } }, "v.mp4");
            await publisher.Network("GATE01", "127.0.0.2", "255.0.0.0", "127.0.0.1", "127.0.0.1");
            await publisher.Volume("GATE01", new List<VolumeModel> { new() { Hour = 22, Min = 0, Val = 3 } });
            await publisher.Update("GATE01", "http://127.0.0.1/app.apk");

            // Waits up to 100 × 50 ms = 5 s for all nine messages. The index checks below depend
            // on them arriving in the order they were published.
            for (var wait = 0; got.Count < 9 && wait < 100; wait++)
                await Task.Delay(50);
            var msgs = got.ToArray();
            Assert.All(msgs, m => Assert.Equal("/DeviceWay/GATE01", m.Topic));
            Assert.All(msgs, m => Assert.Equal("GATE01", (string?)m.Json["Sn"]));
            Assert.All(msgs, m => Assert.StartsWith("GATE01", (string?)m.Json["MsgId"]));
            // PosPayControl also goes out as "Control", while network and volume go out in lower
            // case.
            Assert.Equal(new[] { "Control", "Control", "GoChat", "Reboot", "RebootTime", "Ad", "network", "volume", "Update" },
                msgs.Select(m => (string?)m.Json["Method"]).ToArray());
            Assert.Equal(1, (int)msgs[0].Json["Gate"]!);
            Assert.Equal("粤B12345", (string?)msgs[0].Json["Display"]);
            Assert.Equal(500, (int)msgs[1].Json["Amount"]!);
            Assert.Equal("room1", (string?)msgs[2].Json["Room"]);
            Assert.Equal(30, (int)msgs[4].Json["Min"]!);
            Assert.Equal("a.jpg", (string?)msgs[5].Json["Data"]![0]!["Pic"]);
            Assert.Equal("127.0.0.2", (string?)msgs[6].Json["Ip"]);
            Assert.Equal(3, (int)msgs[7].Json["Data"]![0]!["Val"]!);
            Assert.Equal("http://127.0.0.1/app.apk", (string?)msgs[8].Json["Url"]);
            await server.StopAsync();
        }

        [Fact]
        public void UdpBroadcastAndListeningWorkOnLoopback()
        {
            var listenPort = FreeUdpPort();
            // Two UdpService instances, each on its own free port. The sender's broadcast address
            // is set to loopback so its packets reach this listener on the same machine.
            using var listener = new UdpService(listenPort);
            var got = new BlockingCollection<string>();
            listener.StartListening(text => got.Add(text));
            using var sender = new UdpService(FreeUdpPort(), listenPort) { BroadcastAddress = IPAddress.Loopback };

            Assert.Equal(1, sender.SendOnce("HELLO"));
            // TryTake waits up to 3 s. The listener adds text of its own before the payload, so
            // only the ending "]: HELLO" is checked.
            Assert.True(got.TryTake(out var once, 3000));
            Assert.EndsWith("]: HELLO", once);

            // Repeats PING every 200; the test needs two copies, each within 3 s, before stopping
            // the broadcast.
            sender.StartBroadcast("PING", 200);
            Assert.True(got.TryTake(out var first, 3000));
            Assert.True(got.TryTake(out var second, 3000));
            sender.StopBroadcast();
            Assert.EndsWith("]: PING", first);
            Assert.EndsWith("]: PING", second);
        }

        [Fact]
        public void SearchWithoutVendorLibrariesReportsSkipsAndNoDevices()
        {
            // A shared instance. Polls up to 300 × 50 ms = 15 s until all four skip codes have
            // been reported, then stops the search.
            var search = SearchService.GetInstance();
            search.StartFind();
            var expected = new[] { "ZsSdkMissing", "QySdkMissing", "HxSdkMissing", "XltInitFail" };
            for (var wait = 0; wait < 300 && !expected.All(search.GetSearchSkips().Contains); wait++)
                Thread.Sleep(50);
            search.StopFind();

            // Compared after sorting because the skips may be reported in any order. No errors and
            // an empty camearaArray are expected.
            Assert.Equal(expected.OrderBy(s => s), search.GetSearchSkips().OrderBy(s => s));
            Assert.Empty(search.GetSearchErrors());
            Assert.Empty(search.camearaArray);
        }
    }
}
