/*
 * The booth's live updates and devices against the fee server started for the test, each job from
 * the main view model's start: the SignalR lane and space pushes (and the lanes joined again after
 * the server comes back), the MQTT lane feed through a mosquitto broker started on a free port, the
 * remaining-space boards pushed from the booth (RemainLedBoard stand-in, addressed through the
 * server's data), the Remote-mode camera previews (CameraPreview stand-in) shown on the lane cards,
 * and Local device mode: a session per camera lane through the service bridge, which off Windows
 * says why it is not connected, and the plate pipeline with the device callback and its offline
 * queue.
 */
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CarParking.Comm.Extension;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.FeeClient.Camera;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Device;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Services;
using CarParking.FeeClient.ViewModels;
using CarParking.FeeClient.Views;
using CarParking.Service.Manager;
using CarParking.Stubs.CameraPreview;
using CarParking.Stubs.RemainLedBoard;
using Microsoft.Extensions.DependencyInjection;
using MQTTnet;
using Xunit;

namespace CarParking.Tests
{
    /// <summary>
    /// Tests in the "db" collection run one at a time, with every other class in that collection.
    /// They all write to the database that ParkContext and the managers open, and the server's data
    /// is read back after each step.
    /// </summary>
    [Collection("db")]
    public class BoothLiveTests
    {
        /// <summary>
        /// Expected status and preview texts are built through the same localization instance the
        /// view models use, so the assertions hold in whichever language it is set to.
        /// </summary>
        private static readonly ILocalizationService Loc = LocalizationService.Instance;

        /// <summary>A 1×1 PNG, the capture a camera would save.</summary>
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        /// <summary>
        /// The server with its lanes open and the given lane cameras in its data, and the main view
        /// model logged in and started on it with the given options.
        /// </summary>
        private sealed class Booth : IAsyncDisposable
        {
            /// <summary>
            /// Server, Services, Vm and Options are only set by StartAsync; until it returns they
            /// hold null despite the null! initializers.
            /// </summary>
            public WebServer Server = null!;
            public ServiceProvider Services = null!;
            public MainViewModel Vm = null!;
            public FeeClientOptions Options = null!;
            /// <summary>
            /// The login token from the server, reused by AllowEnter and handed to the view model,
            /// so booth calls and the test's own calls act as the same admin session.
            /// </summary>
            public string Token = "";
            /// <summary>
            /// Throws if the type was not registered by MainServices, so a missing registration
            /// fails the test at once instead of returning null.
            /// </summary>
            public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

            /// <summary>
            /// The order matters. The server's lanes are opened first, seed then adds rows
            /// (cameras, boards) before login and before the view model starts, so InitializeAsync
            /// loads them. configure runs after the defaults below, so it can override any of them.
            /// </summary>
            public static async Task<Booth> StartAsync(Action<FeeClientOptions>? configure = null, Action? seed = null,
                params string[] serverSettings)
            {
                // serverSettings are passed straight to the server, as in the Remote test's
                // "--DeviceOwnership=Box".
                var booth = new Booth { Server = new WebServer(serverSettings) };
                WebTests.OpenLanes(booth.Server);
                seed?.Invoke();
                booth.Token = WebTests.Login(booth.Server);
                var options = booth.Options = new FeeClientOptions { ApiBaseUrl = booth.Server.BaseUrl };
                // The booth's device callback token must match the server's, or the server would
                // not accept plate reports sent by the booth.
                options.Device.CallbackToken = WebServer.CallbackToken;
                // The offline queue lives under this server's own directory, so each booth starts
                // with its own queue file.
                options.Device.OfflineQueuePath = Path.Combine(booth.Server.Dir, "offline-queue");
                configure?.Invoke(options);
                // One FeeApiClient over a fresh HttpClient is given to the service container, so
                // every service resolved from it shares that client and its session.
                booth.Services = FeeClientTests.MainServices(options, new FeeApiClient(new HttpClient(), options));
                // The session is set before the view model is resolved and started, so calls made
                // during InitializeAsync already carry the token.
                booth.Get<IFeeApiClient>().SetSession("admin", booth.Token);
                booth.Vm = booth.Get<MainViewModel>();
                booth.Vm.UserName = "admin";
                booth.Vm.Token = booth.Token;
                // Realtime, MQTT, board and device jobs connect in the background, so the tests
                // wait on Until for each effect rather than expecting it right after this returns.
                await booth.Vm.InitializeAsync();
                return booth;
            }

            /// <summary>A plate report at a lane's device callback, as a lane camera sends it.</summary>
            public void Plate(int wayId, string plateNo) =>
                Server.Post("/api/Device/Callback", new { token = WebServer.CallbackToken, wayId, plateNo, resultId = Guid.NewGuid().ToString("N") });

            /// <summary>Allows or forbids entry at a lane from another booth of the same operator.</summary>
            public void AllowEnter(int wayId, bool allow) =>
                Server.Post("/api/ClientApi/SetAllowEnter", new { user = "admin", token = Token, wayId, allow });

            /// <summary>
            /// Single throws when no lane or more than one has the id, which turns a missing lane
            /// into a test failure.
            /// </summary>
            public WayInfo Lane(int id) => Vm.Ways.Single(w => w.Id == id);

            /// <summary>Lane cameras in the server's data, at 127.0.0.1.</summary>
            public static void Cameras(params (int WayId, CameraTypeEnum Type, int Port)[] cameras)
            {
                foreach (var (wayId, type, port) in cameras)
                    new ParkDeviceManager().Add(new ParkDevice { WayId = wayId, HasCarmera = 1, CameraType = type, CameraIp = "127.0.0.1", CameraPort = port, LedType = LedTypeEnum.DT });
            }

            /// <summary>
            /// The services are disposed before the server, so the booth's background jobs stop
            /// before the server they talk to goes away.
            /// </summary>
            public async ValueTask DisposeAsync()
            {
                await Services.DisposeAsync();
                Server.Dispose();
            }
        }

        /// <summary>Waits for a condition, running the UI jobs meanwhile, for at most the given seconds.</summary>
        private static async Task Until(Func<bool> done, int seconds = 10)
        {
            // The condition is polled every 50 ms for up to the given seconds (10 s by default, so
            // about 200 polls). Each poll runs the UI thread's queued jobs, because in a headless
            // test nothing else runs work posted to the dispatcher.
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(50);
            }
            // One last run of jobs and check after the loop, so an update posted during the final
            // delay still counts, and a timeout fails as Assert.True.
            Dispatcher.UIThread.RunJobs();
            Assert.True(done());
        }

        /// <summary>
        /// AvaloniaFact runs the test on the headless Avalonia UI thread, which Until drives
        /// through Dispatcher.UIThread.
        /// </summary>
        [AvaloniaFact]
        public async Task SignalR_pushes_update_lanes_and_space_and_lanes_are_joined_again_after_a_reconnect()
        {
            await using var booth = await Booth.StartAsync();
            var realtime = booth.Get<IFeeRealtimeClient>();
            await Until(() => booth.Vm.IsRealtimeConnected);
            // The server's lot counts before any car: 100 in total, 0 used, 100 remaining.
            Assert.Equal(("100", "0", "100"), (booth.Vm.TotalLotsText, booth.Vm.UsedLotsText, booth.Vm.RemainLotsText));

            booth.Plate(1, "粤B12345");
            // One car entering at lane 1 moves the used count to 1 and the remaining count to 99
            // (100 − 1), both pushed by the server.
            await Until(() => booth.Lane(1).CarNo == "粤B12345" && booth.Vm.UsedLotsText == "1");
            Assert.Equal(("临时车", "99"), (booth.Lane(1).CarType, booth.Vm.RemainLotsText));
            booth.AllowEnter(3, false);
            // A lane switched off from another booth reaches this booth as IsAllowEnter 0 on lane
            // 3.
            await Until(() => booth.Lane(3).IsAllowEnter == 0);

            // The server goes down and comes back: the hub reconnects, the console reloads its
            // lanes on the UI thread and joins them again, so later pushes still arrive.
            var offUiThread = false;
            // The |= keeps the flag set once any change to the lane list is seen off the UI
            // thread, even if later changes are on it.
            booth.Vm.Ways.CollectionChanged += (_, _) => offUiThread |= !Dispatcher.UIThread.CheckAccess();
            booth.Server.Stop();
            await Until(() => !realtime.IsConnected);
            booth.Server.Start();
            var refreshed = Loc.Format("Status.ReconnectedRefreshed", 0);
            // Reconnecting can take longer than the default wait, so this wait allows up to 40
            // seconds.
            await Until(() => realtime.IsConnected && booth.Vm.StatusText == refreshed, 40);
            Assert.False(offUiThread);
            Assert.True(booth.Vm.IsRealtimeConnected);
            booth.AllowEnter(3, true);
            booth.Plate(3, "粤A88888");
            // All three pushes must arrive after the reconnect. Remaining drops to 98, which is
            // 100 minus the cars at lanes 1 and 3.
            await Until(() => booth.Lane(3).CarNo == "粤A88888" && booth.Lane(3).IsAllowEnter == 1 && booth.Vm.RemainLotsText == "98");
        }

        [AvaloniaFact]
        public async Task A_new_login_joins_its_lanes_without_error()
        {
            await using var booth = await Booth.StartAsync();
            await Until(() => booth.Vm.IsRealtimeConnected);

            // Logged out and in again: the booth starts a new console on the same services.
            var token = WebTests.Login(booth.Server);
            booth.Get<IFeeApiClient>().SetSession("admin", token);
            // A second view model taken from the same container, set up as the first was, with the
            // new token.
            var next = booth.Get<MainViewModel>();
            next.UserName = "admin";
            next.Token = token;
            var statuses = new List<string>();
            // Every status text set during the second start is recorded, so a join failure shown
            // and then replaced would still be caught.
            next.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(MainViewModel.StatusText)) statuses.Add(next.StatusText); };
            await next.InitializeAsync();
            booth.Plate(1, "粤B12345");
            await Until(() => next.Ways.Single(w => w.Id == 1).CarNo == "粤B12345");
            // Formatting the join-failure text with an empty argument gives its fixed prefix,
            // which any failure status would start with.
            Assert.DoesNotContain(statuses, s => s.StartsWith(Loc.Format("Status.SignalRJoinFail", "")));
        }

        [AvaloniaFact]
        public async Task Mqtt_lane_feed_from_the_broker_updates_the_lane_and_drops_bad_payloads()
        {
            // A free port, so the broker does not clash with other listeners on the machine.
            var port = WebServer.FreePort();
            // Both output streams are redirected and read asynchronously below, so the broker's
            // output is drained and the broker cannot stall on a full pipe.
            using var broker = Process.Start(new ProcessStartInfo("/usr/sbin/mosquitto", $"-p {port}") { RedirectStandardError = true, RedirectStandardOutput = true })!;
            broker.BeginOutputReadLine();
            broker.BeginErrorReadLine();
            try
            {
                await Until(() => Listens(port));
                await using var booth = await Booth.StartAsync(o =>
                {
                    o.UseMqtt = true;
                    o.MqttHost = "127.0.0.1";
                    o.MqttPort = port;
                });
                // The default topic ends in the # wildcard, so it covers the
                // "carparking/feeclient/lanes" topic the sender publishes to.
                Assert.Equal("carparking/feeclient/#", booth.Options.MqttTopic);
                var mqtt = booth.Get<IFeeMqttClient>();
                Assert.True(mqtt.IsConnected);
                var raised = 0;
                mqtt.WayMessageReceived += (_, _) => Interlocked.Increment(ref raised);

                // A separate publisher connects to the same broker, so the booth's client receives
                // the messages as it would from any other sender.
                using var sender = new MqttClientFactory().CreateMqttClient();
                await sender.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).Build());
                // Two valid updates (lanes 2 and 4) surround five bad payloads: empty, blank, not
                // JSON, lane id 0, and a non-numeric lane id. The test waits on the last one, lane
                // 4, before checking the rest.
                foreach (var payload in new[]
                {
                    """{"wayId":2,"carNo":"粤C55555","carType":"月卡车","amountWaitPay":12.5,"remark":"到达出口"}""",
                    "", "   ", "not json", """{"wayId":0,"carNo":"粤X00000"}""", """{"wayId":"two"}""",
                    """{"wayId":4,"carNo":"粤D66666"}""",
                })
                    await sender.PublishStringAsync("carparking/feeclient/lanes", payload);

                await Until(() => booth.Lane(4).CarNo == "粤D66666");
                var lane2 = booth.Lane(2);
                Assert.Equal(("粤C55555", "月卡车", 12.5m, "到达出口"), (lane2.CarNo, lane2.CarType, lane2.AmountWaitPay, lane2.Remark));
                // Only the two valid payloads raise WayMessageReceived; all five bad ones are
                // dropped without raising it.
                Assert.Equal(2, raised);
                // The status names the lane of the last update applied, lane 4.
                Assert.Equal(Loc.Format("Status.MqttUpdate", booth.Lane(4).Name), booth.Vm.StatusText);
                // Lanes 1 and 3 keep an empty plate, so the lane id 0 payload changed no lane.
                Assert.All(new[] { 1, 3 }, id => Assert.Equal("", booth.Lane(id).CarNo));
            }
            finally
            {
                // The broker is killed in finally, so it does not outlive a failed test, and it is
                // waited on so the process has exited before the next test.
                broker.Kill();
                broker.WaitForExit();
            }
        }

        [AvaloniaFact]
        public async Task Remaining_space_boards_from_the_server_show_each_new_count()
        {
            // The board listener starts before the booth, so it can accept the very first push
            // made at booth start.
            using var board = new RemainLedBoardListener();
            board.Start();
            await using var booth = await Booth.StartAsync(seed: () =>
            {
                var leds = new ParkRemainLedManager();
                leds.Add(new ParkRemainLed { Name = "东门余位屏", IpAddress = "127.0.0.1", TcpPort = board.Port, Wid = 1, Enabled = 1, TextTemplate = "总{1} 已停{2} 空{0}" });
                // A second board on the same port but disabled (Enabled 0) and at Wid 2, so any
                // push to it would show up as a Wid 2 entry.
                leds.Add(new ParkRemainLed { Name = "停用屏", IpAddress = "127.0.0.1", TcpPort = board.Port, Wid = 2, Enabled = 0, TextTemplate = "停用{0}" });
            });

            var (ok, _, devices) = await booth.Get<IFeeApiClient>().GetRemainLedDevicesAsync();
            Assert.True(ok);
            // The device list returns only the enabled board. Its font color "green" and speed 5
            // are not seeded here, so the server fills them.
            var led = Assert.Single(devices);
            Assert.Equal(("东门余位屏", 1, "127.0.0.1", board.Port, 1, "总{1} 已停{2} 空{0}", "green", 5),
                (led.Name, led.Enabled, led.IpAddress, led.TcpPort, led.Wid, led.TextTemplate, led.FontColor, led.Speed));

            // The count at start, then two cars arriving at once: each new count reaches the board.
            await Until(() => board.Received.Any(s => s.Text == "总100 已停0 空100"));
            booth.Plate(1, "粤B12345");
            booth.Plate(3, "粤A88888");
            // The two plates are posted back to back. The wait is for the final count (2 used, 98
            // remaining), and the next line then checks that the count in between (1 used, 99
            // remaining) was sent too, rather than only the last.
            await Until(() => board.Received.Any(s => s.Text == "总100 已停2 空98"));
            Assert.Contains(board.Received, s => s.Text == "总100 已停1 空99");
            // Every frame carries Wid 1, so the disabled board was never addressed, and no frame
            // was rejected.
            Assert.All(board.Received, s => Assert.Equal(1, s.Wid));
            Assert.Empty(board.Rejected);
        }

        [AvaloniaFact]
        public async Task Remote_mode_lane_cards_show_the_camera_previews()
        {
            // One preview server on one port serves all three cameras: the HX preview port and the
            // QY and XLT camera ports.
            var port = WebServer.FreePort();
            using var camera = new CameraPreviewServer(port);
            camera.Start();
            await using var booth = await Booth.StartAsync(o =>
            {
                // Device mode and camera control mode are both set to Remote.
                o.Device.Mode = o.Camera.ControlMode = "Remote";
                o.Camera.SnapshotIntervalMs = 200;
                o.Camera.Hx.PreviewPort = port;
                o.Camera.Qy.SnapshotUrlTemplate = o.Camera.Xlt.SnapshotUrlTemplate = "http://{ip}:{port}/snapshot.jpg";
            }, () => Booth.Cameras((2, CameraTypeEnum.HX, 80), (3, CameraTypeEnum.QY, port), (4, CameraTypeEnum.XLT, port)), "--DeviceOwnership=Box");
            // The window is shown with the view model as its context, so the lane cards bind and
            // render their preview images.
            var window = new MainWindow { DataContext = booth.Vm };
            window.Show();

            var cameraLanes = new[] { 2, 3, 4 }.Select(booth.Lane).ToList();
            await Until(() => cameraLanes.All(w => w.HasPreviewImage));
            var first = cameraLanes.Select(w => w.PreviewImage).ToList();
            // Each lane's first frame is compared by reference with its current one. Every lane
            // must show a new image object, so the previews keep refreshing rather than stopping
            // after one frame.
            await Until(() => cameraLanes.Select(w => w.PreviewImage).Zip(first).All(p => !ReferenceEquals(p.First, p.Second)));
            // The HX lane's preview comes over WS-JPEG and the other two as plain JPEG snapshots.
            Assert.Equal(new[] { "Embedded(WS-JPEG)", "Embedded(JPEG)", "Embedded(JPEG)" }, cameraLanes.Select(w => w.PreviewMode));
            // The HX lane reports the preview port, not its camera port of 80.
            Assert.Equal(Loc.Format("Cam.PreviewOn", "HX", $"127.0.0.1:{port}"), booth.Lane(2).PreviewStatus);
            Assert.Equal(Loc["Cam.NoCamera"], booth.Lane(1).PreviewStatus);
            Assert.False(booth.Lane(1).HasPreviewImage);

            // Each camera lane's card shows its lane's current frame.
            Dispatcher.UIThread.RunJobs();
            // Jobs are run first so the bindings have applied. Then the sources of all visible
            // Image controls in the window are collected, and each camera lane's current frame
            // must be among them.
            var shown = window.GetVisualDescendants().OfType<Image>().Where(i => i.IsEffectivelyVisible).Select(i => i.Source).ToList();
            Assert.All(cameraLanes, w => Assert.Contains(w.PreviewImage, shown));
            window.Close();
        }

        /// <summary>A lane camera for the plate pipeline: connected, it reads the plates it is given and records what it is told.</summary>
        private sealed class PlateCamera(DeviceBindInfo bind) : IDeviceCamera
        {
            /// <summary>
            /// Gate, trigger and display commands in the order they arrive. Record locks the list
            /// because the pipeline may call from other threads.
            /// </summary>
            public readonly List<string> Done = new();
            public int WayId => bind.WayId;
            public int ParkId => bind.ParkId;
            public string Ip => bind.Ip;
            public int Port => bind.Port;
            public int CameraType => bind.CameraType;
            public string DeviceSn => bind.DeviceSn ?? "";
            public bool IsConnected { get; private set; }
            public string StatusText => IsConnected ? "connected" : "";
            public string VendorName => "test";
            public string ImplementationNote => "test";
            public bool IsSdkPlaying => false;
            public event EventHandler? StatusChanged;
            public event EventHandler<DevicePlateEventArgs>? PlateRecognized;

            /// <summary>
            /// Raises PlateRecognized at once on the calling thread, with a new result id for each
            /// read, so repeated reads of the same plate count as separate events.
            /// </summary>
            public void Read(string plateNo, string imagePath) => PlateRecognized?.Invoke(this, new DevicePlateEventArgs
            {
                WayId = WayId, Ip = Ip, PlateNo = plateNo, ImagePath = imagePath, ResultId = Guid.NewGuid().ToString("N"), CameraType = CameraType,
            });

            /// <summary>
            /// Connecting only sets the flag and raises StatusChanged, so the session sees the
            /// camera as connected straight away.
            /// </summary>
            public Task ConnectAsync(CancellationToken ct = default)
            {
                IsConnected = true;
                StatusChanged?.Invoke(this, EventArgs.Empty);
                return Task.CompletedTask;
            }

            /// <summary>
            /// The assignment sets IsConnected to false and its value becomes a completed
            /// Task&lt;bool&gt;, returned as a plain Task.
            /// </summary>
            public Task DisconnectAsync(CancellationToken ct = default) => Task.FromResult(IsConnected = false);
            public Task<bool> OpenGateAsync(CancellationToken ct = default) => Record("open");
            public Task<bool> CloseGateAsync(CancellationToken ct = default) => Record("close");
            public Task<bool> TriggerAsync(CancellationToken ct = default) => Record("trigger");
            /// <summary>
            /// No snapshot, so the only image the pipeline gets is the path passed to Read.
            /// </summary>
            public Task<string?> SnapAsync(CancellationToken ct = default) => Task.FromResult<string?>(null);
            public Task<bool> SendDisplayVoiceAsync(string display, string voice, CancellationToken ct = default) => Record("led " + display + " / " + voice);
            public Avalonia.Media.Imaging.Bitmap? TryGetPreviewFrame() => null;
            public bool StartSdkPlay(nint hwnd) => false;
            public void StopSdkPlay() { }
            public ValueTask DisposeAsync() => ValueTask.CompletedTask;

            /// <summary>
            /// Every command succeeds, so the pipeline's steps after a command are always reached.
            /// </summary>
            private Task<bool> Record(string what)
            {
                lock (Done) Done.Add(what);
                return Task.FromResult(true);
            }
        }

        private sealed class PlateCameraFactory : IDeviceCameraFactory
        {
            /// <summary>
            /// Cameras keyed by lane id. A later Create for the same lane replaces the earlier
            /// entry.
            /// </summary>
            public readonly Dictionary<int, PlateCamera> Made = new();
            public IDeviceCamera? Create(DeviceBindInfo bind) => Made[bind.WayId] = new PlateCamera(bind);
        }

        [AvaloniaFact]
        public async Task Local_mode_sessions_plate_pipeline_callback_and_offline_queue()
        {
            await using var booth = await Booth.StartAsync(o => o.Device.RetryIntervalMs = 1000,
                () => Booth.Cameras((1, CameraTypeEnum.ZS, 80), (2, CameraTypeEnum.HX, 80), (3, CameraTypeEnum.QY, 30000)));
            var options = booth.Options;

            // One session per camera lane through the service bridge; off Windows none connects
            // and each lane says why.
            var sessions = booth.Get<IDeviceSessionManager>();
            // Both the sessions and lane 2's preview status are set up in the background, so both
            // are waited for.
            await Until(() => new[] { 1, 2, 3 }.All(id => sessions.GetCamera(id) != null) && booth.Lane(2).PreviewStatus != "");
            Assert.Null(sessions.GetCamera(4));
            Assert.All(new[] { 1, 2, 3 }, id => Assert.False(sessions.GetCamera(id)!.IsConnected));
            Assert.IsType<ServiceBridgeDeviceCamera>(sessions.GetCamera(1));
            // The status text names the vendor and the runtime identifier the native SDK path
            // would use.
            Assert.Equal(Loc.Format("Cam.LinuxPending", "臻识", NativeSdkPathHelper.ResolveRid()), sessions.GetCamera(1)!.StatusText);
            Assert.Equal(Loc.Format("Cam.LinuxPending", "华夏", NativeSdkPathHelper.ResolveRid()), booth.Lane(2).PreviewStatus);
            // The QY lane shows a separate fixed text rather than the pending text the other
            // vendors use.
            Assert.Equal(Loc["Cam.QyLinuxStub"], booth.Lane(3).PreviewStatus);
            Assert.True(booth.Lane(1).UseSdkVideoHost);

            // A plate read: the capture is uploaded, the read reported to the device callback, and
            // the server's answer opens the gate and shows the text on the lane's sign.
            var callback = booth.Get<IDeviceCallbackClient>();
            var queue = booth.Get<IOfflineEventQueue>();
            var factory = new PlateCameraFactory();
            // A second session manager built on the test factory shares the booth's options and
            // callback client, so its reads reach the same server. Await using disposes the
            // worker, pipeline and manager in the reverse order of creation.
            await using var devices = new DeviceSessionManager(factory, options, callback);
            await using var pipeline = new LocalPlatePipeline(devices, callback, booth.Get<IFeeApiClient>());
            await using var worker = new OfflineQueueWorker(queue, callback, options);
            var handled = new List<LocalPlateHandledEventArgs>();
            // The lock matters because PlateHandled may be raised off the test thread while Until
            // reads the list.
            pipeline.PlateHandled += (_, e) => { lock (handled) handled.Add(e); };
            // Syncing from the view model's lanes creates a PlateCamera for each camera lane,
            // which fills factory.Made[1] and [3] used below.
            await devices.SyncWaysAsync(booth.Vm.Ways);
            var capture = Path.Combine(booth.Server.Dir, "capture.png");
            File.WriteAllBytes(capture, Png);

            factory.Made[1].Read("粤B12345", capture);
            // Two commands are expected for one read: the gate opening and the sign text.
            await Until(() => handled.Count == 1 && factory.Made[1].Done.Count == 2);
            var read = handled[0];
            Assert.True(read.Result.Ok && read.Result.IsOpen, read.Result.Message);
            // The uploaded capture is referred to by the server's /car/ path, not by the local
            // file path.
            Assert.StartsWith("/car/", read.Plate.ImagePath);
            Assert.Contains("open", factory.Made[1].Done);
            Assert.Contains("led " + read.Result.Display + " / " + read.Result.Voice, factory.Made[1].Done);
            Assert.Contains("粤B12345", read.Result.Display);
            using (var db = new ParkContext())
            {
                Assert.Equal(read.Plate.ImagePath, db.ParkingInRecord.Single(r => r.CarNo == "粤B12345").InImg);
                // The server logs the lane coming online and a data entry starting with
                // "local_open_ok". Until re-queries on the same context until both rows exist.
                await Until(() => db.SystemLog.Any(l => l.Source == "1" && l.LogTitle == "online")
                    && db.SystemLog.Any(l => l.Source == "1" && l.LogTitle == "data" && l.LogDesc.StartsWith("local_open_ok")));
            }

            // With the server down the read is kept in the offline queue file, and delivered once
            // the server is back.
            booth.Server.Stop();
            factory.Made[3].Read("粤A88888", capture);
            var file = Path.Combine(options.Device.OfflineQueuePath, "events.jsonl");
            // A read counts as queued while its result id is in the queue file; handled.Count
            // stays at 2 afterwards, so this only turns false once the id leaves the file.
            bool Queued() => handled.Count == 2 && File.ReadAllText(file).Contains(handled[1].Plate.ResultId!);
            await Until(() => Queued() && queue.PendingCount > 0);
            // The read made while the server was down failed, which is why it was queued.
            Assert.False(handled[1].Result.Ok);
            booth.Server.Start();
            // Up to 20 seconds for the worker's one-second retries to deliver the read and remove
            // it from the file.
            await Until(() => !Queued(), 20);
            using (var db = new ParkContext())
                Assert.Equal(3, db.ParkingInRecord.Single(r => r.CarNo == "粤A88888").InWayId);

            // A queue file that cannot be read at start is kept for the next start, not emptied.
            var kept = new FeeClientOptions { Device = { OfflineQueuePath = Path.Combine(booth.Server.Dir, "kept-queue") } };
            // Created new so this queue file is independent of the booth's own queue.
            var keptFile = Path.Combine(Directory.CreateDirectory(kept.Device.OfflineQueuePath).FullName, "events.jsonl");
            File.WriteAllText(keptFile, "{\"Id\":\"saved\",\"Payload\":{}}" + Environment.NewLine);
            OfflineEventQueue unread;
            // The exclusive handle (FileShare.None) is held only while the queue is constructed,
            // so the queue cannot read the file at start. The handle is released before the flush
            // and dispose run.
            using (File.Open(keptFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                unread = new OfflineEventQueue(kept);
            // The flush reports every event as delivered, yet the entry that could not be read
            // still remains in the file afterwards.
            await unread.FlushAsync((_, _) => Task.FromResult(true));
            await unread.DisposeAsync();
            Assert.Contains("saved", File.ReadAllText(keptFile));
        }

        /// <summary>
        /// A completed TCP connect means the port is listening. Only SocketException is caught, so
        /// other errors still fail the test.
        /// </summary>
        private static bool Listens(int port)
        {
            try
            {
                using var tcp = new TcpClient();
                tcp.Connect(IPAddress.Loopback, port);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
