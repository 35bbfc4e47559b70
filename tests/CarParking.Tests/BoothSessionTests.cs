/*
 * The booth's session jobs through their view models, with the real FeeApiClient against a fee
 * server started for the test: login (messages, language picker, settings button), the settings
 * dialog saving to the test output's appsettings.json, the main window's start-up with its two
 * guards answered from the server's settings, the lock screen, the shift summary and hand-over,
 * and logout.
 */
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Styling;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.FeeClient.Camera;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Device;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Services;
using CarParking.FeeClient.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CarParking.Tests
{
    /// <summary>
    /// The "db" collection makes xUnit run these tests one at a time with the other classes in that
    /// collection, because they share the database and the test output's appsettings.json.
    /// </summary>
    [Collection("db")]
    public class BoothSessionTests
    {
        /// <summary>
        /// Tests that switch language change this shared instance, so each of them sets it back to
        /// zh-CN in its finally block before later tests check Chinese messages.
        /// </summary>
        private static readonly ILocalizationService Loc = LocalizationService.Instance;
        /// <summary>
        /// The settings file in the test output directory, which the view models write to; tests
        /// that change it keep its text first and write it back afterwards.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(AppContext.BaseDirectory, "appsettings.json");

        /// <summary>
        /// Points the client at the started server and gives it the server's callback token, so
        /// device calls made under these options are accepted.
        /// </summary>
        private static FeeClientOptions Options(WebServer server) => new()
        {
            ApiBaseUrl = server.BaseUrl,
            Device = new DeviceOptions { CallbackToken = WebServer.CallbackToken },
        };

        /// <summary>
        /// The client keeps the options instance it is given, so later changes to that same
        /// instance show up in its next calls, as the settings test checks.
        /// </summary>
        private static FeeApiClient Api(FeeClientOptions options) => new(new HttpClient(), options);

        /// <summary>
        /// Sets up a logged-in main window without the login screen: the token goes on the
        /// container's API client and the same user and token go on the view model, and both must
        /// be in place before InitializeAsync runs.
        /// </summary>
        private static async Task<MainViewModel> StartMain(ServiceProvider services, WebServer server)
        {
            var token = WebTests.Login(server);
            services.GetRequiredService<IFeeApiClient>().SetSession("admin", token);
            var vm = services.GetRequiredService<MainViewModel>();
            vm.UserName = "admin";
            vm.Token = token;
            await vm.InitializeAsync();
            return vm;
        }

        [AvaloniaFact]
        public async Task Login_shows_the_messages_switches_language_and_opens_settings()
        {
            using var server = new WebServer();
            // Keeps the file text so the language change below can be undone exactly.
            var saved = File.ReadAllText(SettingsFile);
            var options = Options(server);
            var api = Api(options);
            var vm = new LoginViewModel(api, options, new AppSettingsService(options), Loc);
            var succeeded = false;
            var settingsOpened = false;
            vm.LoginSucceeded += (_, _) => succeeded = true;
            vm.OpenSettingsRequested += (_, _) => settingsOpened = true;
            try
            {
                // The user name is never set, so every attempt here uses the view model's default,
                // which the successful login at the end shows to be admin.
                vm.Password = "bad";
                await vm.LoginCommand.ExecuteAsync(null);
                Assert.Equal("用户名或密码错误", vm.StatusText);
                // An empty password gives the prompt for user name and password, and neither
                // failed attempt raises LoginSucceeded.
                vm.Password = "";
                await vm.LoginCommand.ExecuteAsync(null);
                Assert.Equal("请输入用户名和密码", vm.StatusText);
                Assert.False(succeeded);

                // The title changes as soon as the language is picked, but the file is written
                // later, so the loop waits up to 50 × 100 ms = 5 s for "en-US" to appear before
                // parsing it.
                vm.SelectedLanguage = vm.Languages.Single(l => l.Code == "en-US");
                Assert.Equal("Fee Client Login", vm.WindowTitle);
                for (int i = 0; i < 50 && !File.ReadAllText(SettingsFile).Contains("\"en-US\""); i++) await Task.Delay(100);
                Assert.Equal("en-US", JsonNode.Parse(File.ReadAllText(SettingsFile))!["FeeClient"]!["Language"]!.GetValue<string>());

                // The command only raises OpenSettingsRequested, and the handler above records it.
                vm.OpenSettingsCommand.Execute(null);
                Assert.True(settingsOpened);

                vm.Password = "123456";
                await vm.LoginCommand.ExecuteAsync(null);
                Assert.True(succeeded, vm.StatusText);
                Assert.Equal("admin", vm.SessionUserName);
                // After a good login the shared client carries the session, so this call needs no
                // token of its own and returns the four lanes.
                var (ok, _, ways) = await api.GetWaysAsync();
                Assert.True(ok);
                Assert.Equal(4, ways.Count);
            }
            finally
            {
                // Restores the culture and the file even when an assertion fails, so later tests
                // start from Chinese and the original settings.
                Loc.SetCulture("zh-CN");
                File.WriteAllText(SettingsFile, saved);
            }
        }

        [AvaloniaFact]
        public async Task Settings_dialog_saves_to_appsettings_and_applies_at_once()
        {
            using var server = new WebServer();
            var saved = File.ReadAllText(SettingsFile);
            // Port 1 on loopback has no server, so the login at the end can only succeed if saving
            // moved the client to the test server.
            var options = new FeeClientOptions { ApiBaseUrl = "http://127.0.0.1:1" };
            var api = Api(options);
            var vm = new SettingsViewModel(new AppSettingsService(options), options, Loc);
            try
            {
                // The theme is applied to the running application at once, before any save.
                vm.UseDarkTheme = false;
                Assert.Equal(ThemeVariant.Light, Application.Current!.RequestedThemeVariant);

                // The trailing slash is added on purpose: the file read back below holds the
                // address without it.
                vm.ApiBaseUrl = server.BaseUrl + "/";
                vm.MqttHost = "127.0.0.1";
                // 70000 is above the highest TCP port, 65535, so the save stops with the
                // invalid-port message and the file stays byte for byte as it was.
                vm.MqttPortText = "70000";
                await vm.SaveCommand.ExecuteAsync(null);
                Assert.Equal(Loc["Settings.InvalidPort"], vm.StatusText);
                Assert.Equal(saved, File.ReadAllText(SettingsFile));

                vm.MqttPortText = "18908";
                vm.MqttTopic = "park/booth/#";
                vm.UseMock = true;
                vm.UseSignalR = false;
                vm.UseMqtt = true;
                // As on the login screen, picking a language renames the window right away.
                vm.SelectedLanguage = vm.Languages.Single(l => l.Code == "en-US");
                Assert.Equal("Settings", vm.WindowTitle);
                await vm.SaveCommand.ExecuteAsync(null);
                Assert.Equal(Loc["Settings.Saved"], vm.StatusText);

                // Every field the view model edits ends up under the FeeClient section, with
                // UseDarkTheme = false written as Theme "Light" and Device.Mode written as "Local"
                // although this test never sets it.
                var file = JsonNode.Parse(File.ReadAllText(SettingsFile))!["FeeClient"]!;
                Assert.Equal(server.BaseUrl, file["ApiBaseUrl"]!.GetValue<string>());
                Assert.Equal(18908, file["MqttPort"]!.GetValue<int>());
                Assert.Equal("park/booth/#", file["MqttTopic"]!.GetValue<string>());
                Assert.True(file["UseMock"]!.GetValue<bool>());
                Assert.False(file["UseSignalR"]!.GetValue<bool>());
                Assert.True(file["UseMqtt"]!.GetValue<bool>());
                Assert.Equal("Light", file["Theme"]!.GetValue<string>());
                Assert.Equal("en-US", file["Language"]!.GetValue<string>());
                Assert.Equal("Local", file["Device"]!["Mode"]!.GetValue<string>());

                // the live options follow, so the next call goes to the saved address
                Assert.True((await api.LoginAsync("admin", "123456")).Status);
            }
            finally
            {
                // Sets the dark theme back so the other tests in the process run with it again.
                SettingsViewModel.ApplyTheme(true);
                Loc.SetCulture("zh-CN");
                File.WriteAllText(SettingsFile, saved);
            }
        }

        [AvaloniaFact]
        public async Task Main_start_up_applies_the_park_flags_and_loads_the_lanes()
        {
            using var server = new WebServer();
            WebTests.OpenLanes(server);
            using (var db = new ParkContext())
            {
                // The flag is set in the database before start-up, so the main window can only
                // learn it from the server's park settings.
                db.ParkSetting.Single().ShowTodayIncome = 1;
                db.SaveChanges();
            }
            var options = Options(server);
            await using var services = FeeClientTests.MainServices(options, Api(options));

            var vm = await StartMain(services, server);

            // The lane names come back in lane order, first to fourth.
            Assert.Equal(new[] { "第一车道", "第二车道", "第三车道", "第四车道" }, vm.Ways.Select(w => w.Name));
            Assert.True(vm.ShowParkIncome);
            // The flag is also set on the ParkUiSettings held by the container, which other view
            // models read.
            Assert.True(services.GetRequiredService<ParkUiSettings>().ShowIncome);
        }

        [AvaloniaFact]
        public async Task Main_start_up_stops_at_the_version_or_ownership_the_server_asks()
        {
            // 99.0 is set above the client's version, so start-up stops with a message naming both
            // versions and loads no lanes.
            using (var server = new WebServer("--MinClientVersion=99.0"))
            {
                var options = Options(server);
                await using var services = FeeClientTests.MainServices(options, Api(options));
                var vm = await StartMain(services, server);
                Assert.Equal(Loc.Format("Status.VersionTooLow", ClientVersionInfo.Current, "99.0"), vm.StatusText);
                Assert.Empty(vm.Ways);
            }

            // The server assigns device ownership to Box, which gives the message for a conflict
            // on the local side, and again no lanes are loaded.
            using (var server = new WebServer("--DeviceOwnership=Box"))
            {
                var options = Options(server);
                await using var services = FeeClientTests.MainServices(options, Api(options));
                var vm = await StartMain(services, server);
                Assert.Equal(Loc.Format("Status.OwnershipConflictLocal", "Box"), vm.StatusText);
                Assert.Empty(vm.Ways);
            }
        }

        [AvaloniaFact]
        public async Task Lock_screen_unlocks_only_with_the_operator_password()
        {
            using var server = new WebServer();
            var token = WebTests.Login(server);
            var api = Api(Options(server));
            api.SetSession("admin", token);
            var vm = new LockScreenViewModel(api, Loc, "admin", token);
            var closeRequested = false;
            vm.CloseRequested += (_, _) => closeRequested = true;

            // A wrong password leaves the screen locked and raises no close request.
            vm.Password = "654321";
            await vm.UnlockCommand.ExecuteAsync(null);
            Assert.Equal("密码错误", vm.StatusText);
            Assert.False(vm.Unlocked);
            Assert.False(closeRequested);

            vm.Password = "123456";
            await vm.UnlockCommand.ExecuteAsync(null);
            Assert.True(vm.Unlocked);
            Assert.True(closeRequested);
        }

        [AvaloniaFact]
        public async Task Shift_summary_counts_the_records_and_work_off_ends_the_shift()
        {
            using var server = new WebServer();
            var token = WebTests.Login(server);
            WebTests.OpenLanes(server);
            int shiftId;
            using (var db = new ParkContext())
            {
                // Logging in opened an unfinished hand-over row for admin; its start is moved back
                // by 3600 so records written during the test fall after it.
                var shift = db.HandOver.Single(h => h.UserName == "admin" && h.IsFinished == 0);
                shiftId = shift.Id;
                shift.StartDate -= 3600;
                db.SaveChanges();
            }
            // Two entries, on lanes 1 and 3, give the summary its in-count of 2.
            server.Post("/api/Device/Callback", new { token = WebServer.CallbackToken, wayId = 1, plateNo = "粤B10001", resultId = "a1" });
            server.Post("/api/Device/Callback", new { token = WebServer.CallbackToken, wayId = 3, plateNo = "粤B10002", resultId = "b1" });
            using (var db = new ParkContext())
            {
                db.ParkingInRecord.Single(r => r.CarNo == "粤B10002").InTime -= 300;
                db.SaveChanges();
            }
            // The lane 2 callback for 粤B10002 must open the gate, and that passage is the single
            // out-count.
            Assert.True(server.Post("/api/Device/Callback", new { token = WebServer.CallbackToken, wayId = 2, plateNo = "粤B10002", resultId = "b2" })
                .GetProperty("isOpen").GetBoolean());
            using (var db = new ParkContext())
            {
                // Trace of the money: cash 10 and QR-code 5 give cash 10.00, e-pay 5.00 and total
                // 15.00. The abnormal and arrears rows each give a count of 1.
                db.ParkingFees.Add(new ParkingFees { CarNo = "粤B10003", PayMoney = 10m, PayType = PayTypeEnum.Cash });
                db.ParkingFees.Add(new ParkingFees { CarNo = "粤B10004", PayMoney = 5m, PayType = PayTypeEnum.Qrcode });
                db.ParkingAbnormal.Add(new ParkingAbnormal { CarNo = "粤B10005", AbnormalType = AbnormalTypeEnum.LowBalance });
                db.ParkingArrears.Add(new ParkingArrears { CarNo = "粤B10006", AmountMoney = 7m });
                db.SaveChanges();
            }
            var api = Api(Options(server));
            api.SetSession("admin", token);
            var vm = new WorkInfoViewModel(api, Loc, new ParkUiSettings());
            var closeRequested = false;
            vm.CloseRequested += (_, _) => closeRequested = true;

            await vm.LoadAsync();
            Assert.True(vm.HasData, vm.EmptyMessage);
            Assert.Equal(new[] { "admin", "2", "1", "1", "1" }, new[] { vm.ValueUser, vm.ValueIn, vm.ValueOut, vm.ValueAb, vm.ValueArrears });
            Assert.Equal(new[] { 10m, 5m, 15m }.Select(m => m.ToString("0.00")), new[] { vm.ValueCash, vm.ValueEpay, vm.ValueTotal });

            // Only runs off Windows, where printing must report that no printer was found.
            if (!OperatingSystem.IsWindows())
            {
                await vm.PrintCommand.ExecuteAsync(null);
                Assert.Equal(Loc["WorkInfo.NoPrinter"], vm.StatusText);
            }

            // Working off closes the shift row with the counts above, and the old token can no
            // longer read work details. A fresh login then opens a new shift with a different id.
            await vm.WorkOffCommand.ExecuteAsync(null);
            Assert.True(vm.WorkedOff, vm.StatusText);
            Assert.True(closeRequested);
            using (var db = new ParkContext())
            {
                var shift = db.HandOver.Single(h => h.Id == shiftId);
                Assert.Equal((1, 2, 1, 15m), (shift.IsFinished, shift.InCar, shift.OutCar, shift.TotalFee));
            }
            Assert.False((await api.GetWorkDetailAsync()).Ok);

            api.SetSession("admin", WebTests.Login(server));
            var (ok, _, next) = await api.GetWorkDetailAsync();
            Assert.True(ok);
            Assert.NotEqual(shiftId, next!.Id);
        }

        [AvaloniaFact]
        public async Task Logout_leaves_the_shift_open_for_the_next_login()
        {
            using var server = new WebServer();
            var options = Options(server);
            var api = Api(options);
            await using var services = FeeClientTests.MainServices(options, api);
            var main = await StartMain(services, server);
            // Keeps the open shift's id so it can be compared after the next login.
            var (_, _, before) = await api.GetWorkDetailAsync();
            var loggedOut = false;
            main.LogoutRequested += (_, _) => loggedOut = true;

            main.LogoutCommand.Execute(null);
            Assert.True(loggedOut);

            // Uses the same client as the main window, so the work detail read below goes out
            // under the new login's session.
            var login = new LoginViewModel(api, options, new AppSettingsService(options), Loc) { Password = "123456" };
            await login.LoginCommand.ExecuteAsync(null);
            Assert.NotEqual(main.Token, login.SessionToken);
            var (ok, _, after) = await api.GetWorkDetailAsync();
            Assert.True(ok);
            // The new token gets the same shift id back, so logging out did not end the shift.
            Assert.Equal(before!.Id, after!.Id);
        }
    }
}
