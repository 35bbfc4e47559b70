/*
 * The booth's lane console against the fee server started for the test: the main view model (and
 * its open-gate, plate-edit and add-car dialogs) over a real FeeApiClient, with cars put on the
 * lanes through the server's device callback as a camera would. Each test is one console job: the
 * lane detail with its passages, log and images; opening the gate; the lane commands; recalculating
 * the fee; correcting a plate; adding a car by hand.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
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
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CarParking.Tests
{
    /// <summary>
    /// The db collection makes xUnit run these tests one at a time with the other tests in that
    /// collection, since they all work on the same database.
    /// </summary>
    [Collection("db")]
    public class BoothLanesTests
    {
        private static readonly ILocalizationService Loc = LocalizationService.Instance;

        /// <summary>A 1×1 PNG, the capture a camera would save.</summary>
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        /// <summary>The server with its lanes open, and the main view model logged in and started on it.</summary>
        private sealed class Booth : IAsyncDisposable
        {
            public readonly WebServer Server = new();
            public ServiceProvider Services = null!;
            public MainViewModel Vm = null!;
            public IFeeApiClient Api => Services.GetRequiredService<IFeeApiClient>();

            /// <summary>
            /// Order matters: lanes are opened and a token obtained before the client exists, the
            /// API client gets the session before the view model is resolved, and the view model
            /// gets its user and token before InitializeAsync.
            /// </summary>
            public static async Task<Booth> StartAsync()
            {
                var booth = new Booth();
                WebTests.OpenLanes(booth.Server);
                var token = WebTests.Login(booth.Server);
                var options = new FeeClientOptions { ApiBaseUrl = booth.Server.BaseUrl };
                // The client gets the same callback token the plate reports post to the server.
                options.Device.CallbackToken = WebServer.CallbackToken;
                // The services wrap a real FeeApiClient over HttpClient, so every view model call
                // goes over HTTP to the test server.
                booth.Services = FeeClientTests.MainServices(options, new FeeApiClient(new HttpClient(), options));
                booth.Api.SetSession("admin", token);
                booth.Vm = booth.Services.GetRequiredService<MainViewModel>();
                booth.Vm.UserName = "admin";
                booth.Vm.Token = token;
                await booth.Vm.InitializeAsync();
                return booth;
            }

            /// <summary>A plate report at a lane, as the lane camera sends it.</summary>
            public void Plate(int wayId, string plateNo, string imagePath = "") =>
                Server.Post("/api/Device/Callback", new { token = WebServer.CallbackToken, wayId, plateNo, imagePath, resultId = Guid.NewGuid().ToString("N") });

            /// <summary>A car that entered at lane 1 the given hours ago and now waits at exit lane 2.</summary>
            public void CarWaitingAtExit(string plateNo, double hours)
            {
                // The entry report at lane 1, then InTime moved back in the database, then the
                // exit report at lane 2, so the exit is priced on the backdated stay; the tests
                // below see 9 due for 3 hours.
                Plate(1, plateNo);
                using (var db = new ParkContext())
                {
                    // Single fails the test if the plate has no entry record or more than one.
                    db.ParkingInRecord.Single(r => r.CarNo == plateNo).InTime = DateTime.Now.AddHours(-hours).ToUnixTimeStamp();
                    db.SaveChanges();
                }
                Plate(2, plateNo);
            }

            /// <summary>
            /// Reads from the view model's lanes, not the server, so it shows only what the client
            /// has loaded or been pushed.
            /// </summary>
            public WayInfo Lane(int id) => Vm.Ways.Single(w => w.Id == id);

            public async ValueTask DisposeAsync()
            {
                // The client services are disposed before the server they talk to is stopped.
                await Services.DisposeAsync();
                Server.Dispose();
            }
        }

        /// <summary>
        /// Pumps queued UI-thread jobs and waits 50 ms, up to 100 rounds or about five seconds,
        /// then asserts, so a condition still false fails the test.
        /// </summary>
        private static async Task Until(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(50);
            }
            Assert.True(done());
        }

        [AvaloniaFact]
        public async Task Selected_lane_shows_the_car_its_passages_log_and_images()
        {
            await using var booth = await Booth.StartAsync();
            // The same capture is uploaded twice, once as the entry image and once as the exit
            // image, and the first upload must come back byte for byte from the returned path.
            var file = Path.Combine(booth.Server.Dir, "capture.png");
            File.WriteAllBytes(file, Png);
            var (ok, _, entryImage) = await booth.Api.UploadPlateImageAsync(file);
            Assert.True(ok);
            Assert.StartsWith("/car/", entryImage);
            Assert.Equal(Png, await booth.Server.Http.GetByteArrayAsync(booth.Server.BaseUrl + entryImage));
            var (_, _, exitImage) = await booth.Api.UploadPlateImageAsync(file);
            booth.Plate(1, "粤B12345", entryImage!);
            using (var db = new ParkContext())
            {
                // Single works because only one car has entered here.
                db.ParkingInRecord.Single().InTime = DateTime.Now.AddHours(-3).ToUnixTimeStamp();
                db.SaveChanges();
            }
            booth.Plate(2, "粤B12345", exitImage!);

            // A full refresh returns the four lanes in their order.
            await booth.Vm.RefreshWaysCommand.ExecuteAsync(null);
            Assert.Equal(new[] { "第一车道", "第二车道", "第三车道", "第四车道" }, booth.Vm.Ways.Select(w => w.Name));
            booth.Vm.SelectWayCommand.Execute(booth.Lane(2));
            Assert.Equal("粤B12345", booth.Vm.CurrentCarNo);
            Assert.Equal("临时车", booth.Vm.CurrentCarType);
            // Three hours backdated gives 9 due, shown with two decimals, and a duration of 3
            // hours 0 minutes.
            Assert.Equal("9.00", booth.Vm.CurrentAmount);
            Assert.Equal("第一车道", booth.Vm.CurrentEntryWay);
            Assert.NotEqual(Loc["Common.Dash"], booth.Vm.CurrentInTime);
            Assert.Equal(Loc.Format("Way.Duration", 3, 0), booth.Vm.CurrentParkingDuration);
            Assert.True(booth.Vm.StatusIsAwaitPay);
            // The two images load in the background, so the test waits for both bitmaps.
            await Until(() => booth.Vm.CurrentEntryBitmap != null && booth.Vm.CurrentCaptureBitmap != null);
            var zoomed = new List<string>();
            booth.Vm.ImagePreviewRequested += (_, e) => zoomed.Add(e.Title);
            booth.Vm.PreviewEntryImageCommand.Execute(null);
            booth.Vm.PreviewCaptureImageCommand.Execute(null);
            // Each preview raises ImagePreviewRequested with its label as title, in the order the
            // commands ran.
            Assert.Equal(new[] { booth.Vm.LabelEntryImage, booth.Vm.LabelCaptureImage }, zoomed);

            booth.Vm.DetailTabIndex = 1;
            // Tab 1 loads the lane's recognition records: one record, the exit report at lane 2,
            // with the exit image.
            await Until(() => booth.Vm.OcrRecords.Count == 1 && booth.Vm.OcrRecords[0].Image != null);
            Assert.Equal(("粤B12345", "临时车", exitImage), (booth.Vm.OcrRecords[0].CarNo, booth.Vm.OcrRecords[0].Card, booth.Vm.OcrRecords[0].ImagePath));
            booth.Vm.DetailTabIndex = 2;
            // Tab 2 loads the lane's log, which must mention the plate.
            await Until(() => booth.Vm.WayEvents.Count > 0);
            Assert.Contains(booth.Vm.WayEvents, e => e.Desc.Contains("粤B12345"));
        }

        [AvaloniaFact]
        public async Task Open_gate_dialog_takes_a_required_reason_and_settles_cash()
        {
            await using var booth = await Booth.StartAsync();
            using (var db = new ParkContext())
            {
                // With IsNeedReason set, opening needs a reason; of the three reasons only the
                // exit one for a lane with a car should reach the dialog.
                db.ParkSetting.Single().IsNeedReason = 1;
                db.OpenGateReason.AddRange(
                    new OpenGateReason { IsOut = 1, OpenGateType = OpenGateTypeEnum.HasCar, Reason = "现金补缴" },
                    new OpenGateReason { IsOut = 1, OpenGateType = OpenGateTypeEnum.NoCar, Reason = "无车抬杆" },
                    new OpenGateReason { IsOut = 0, OpenGateType = OpenGateTypeEnum.HasCar, Reason = "访客入场" });
                db.SaveChanges();
            }
            booth.CarWaitingAtExit("粤B12345", 3);
            await booth.Vm.SoftRefreshWaysAsync();
            booth.Vm.SelectWayCommand.Execute(booth.Lane(2));
            // Opening with type 0 and no reason is refused and the status text shows the
            // reason-required tip.
            Assert.False(await booth.Vm.ExecuteOpenAsync(0, "", ""));
            Assert.Equal(Loc["OpenGate.ReasonRequiredTip"], booth.Vm.StatusText);

            var dialogs = 0;
            booth.Vm.OpenGateDialogRequested += (_, _) => dialogs++;
            // The command only raises OpenGateDialogRequested, counted here; the dialog view model
            // is then built by hand from the selected lane's values.
            await booth.Vm.RequestOpenGateCommand.ExecuteAsync(booth.Lane(2));
            Assert.Equal(1, dialogs);
            var way = booth.Vm.SelectedWay!;
            var dialog = new OpenGateViewModel(booth.Api, Loc, booth.Services.GetRequiredService<ParkUiSettings>(), way.Id, way.Name, way.CarNo, way.AmountWaitPay);
            await dialog.LoadAsync();
            Assert.Equal(new[] { "现金补缴" }, dialog.Reasons);
            Assert.True(dialog.ShowChargeActions);
            // Cash without a chosen reason leaves SelectedType unset; after a reason and remark it
            // sets the type used to open.
            dialog.CashCommand.Execute(null);
            Assert.Null(dialog.SelectedType);
            dialog.SelectedReason = "现金补缴";
            dialog.Remark = "司机现付";
            dialog.CashCommand.Execute(null);
            Assert.True(await booth.Vm.ExecuteOpenAsync(dialog.SelectedType!.Value, dialog.SelectedReason, dialog.Remark));

            // Opening settles the stay: lane 2 is empty, the entry record is gone, and the exit
            // record, fee and open-gate record carry admin, 9 paid and the reason and remark
            // joined by a comma.
            Assert.Equal("", booth.Lane(2).CarNo);
            using (var db = new ParkContext())
            {
                Assert.Empty(db.ParkingInRecord);
                var carOut = db.ParkingOutRecord.Single();
                Assert.Equal(("粤B12345", 9m, "admin"), (carOut.CarNo, carOut.PaidMoney, carOut.OutOperatorId));
                Assert.Equal("admin", db.ParkingFees.Single().UpdateUser);
                var open = db.OpenGateRecord.Single();
                Assert.Equal((2, "admin", "现金补缴,司机现付"), (open.WayId, open.Username, open.Reason));
                Assert.Equal("", db.ParkWay.Single(w => w.Id == 2).CarNo);
            }
        }

        [AvaloniaFact]
        public async Task Quick_open_arrears_and_free_pass_clear_their_lanes()
        {
            await using var booth = await Booth.StartAsync();
            // Opening the empty lane 1 adds the first of three open-gate records.
            await booth.Vm.RequestOpenGateCommand.ExecuteAsync(booth.Lane(1));
            booth.CarWaitingAtExit("粤B11111", 3);
            await booth.Vm.SoftRefreshWaysAsync();
            var way = booth.Lane(2);
            booth.Vm.SelectWayCommand.Execute(way);
            var dialog = new OpenGateViewModel(booth.Api, Loc, booth.Services.GetRequiredService<ParkUiSettings>(), way.Id, way.Name, way.CarNo, way.AmountWaitPay);
            await dialog.LoadAsync();
            // Arrears sets type 1; opening with it records 9 as arrears for the first car.
            dialog.ArrearCommand.Execute(null);
            Assert.Equal(1, dialog.SelectedType);
            Assert.True(await booth.Vm.ExecuteOpenAsync(1, dialog.SelectedReason ?? "", dialog.Remark));
            // A second car enters at lane 3, is backdated 3 hours and reported at lane 4, where
            // free pass must be allowed.
            booth.Plate(3, "粤B22222");
            using (var db = new ParkContext())
            {
                db.ParkingInRecord.Single(r => r.CarNo == "粤B22222").InTime = DateTime.Now.AddHours(-3).ToUnixTimeStamp();
                db.SaveChanges();
            }
            booth.Plate(4, "粤B22222");
            await booth.Vm.SoftRefreshWaysAsync();
            booth.Vm.SelectWayCommand.Execute(booth.Lane(4));
            Assert.True(booth.Vm.CanPass);
            await booth.Vm.FreePassCommand.ExecuteAsync(null);

            // Lanes 2 and 4 are empty, open-gate records exist for lanes 1, 2 and 4, the lane 4
            // record carries the free-pass text, both cars have exit records and no entry record
            // is left.
            Assert.All(new[] { 2, 4 }, id => Assert.Equal("", booth.Lane(id).CarNo));
            using var db2 = new ParkContext();
            Assert.Equal(new[] { 1, 2, 4 }, db2.OpenGateRecord.Select(r => r.WayId).OrderBy(i => i));
            Assert.Equal(Loc["Status.FreePassReason"], db2.OpenGateRecord.Single(r => r.WayId == 4).Reason);
            Assert.Equal(9m, db2.ParkingArrears.Single(a => a.CarNo == "粤B11111").Fee);
            Assert.Equal(new[] { "粤B11111", "粤B22222" }, db2.ParkingOutRecord.Select(r => r.CarNo).OrderBy(c => c));
            Assert.Empty(db2.ParkingInRecord);
        }

        [AvaloniaFact]
        public async Task Lane_commands_change_the_lane_on_the_server()
        {
            await using var booth = await Booth.StartAsync();
            booth.Plate(1, "粤B12345");
            await booth.Vm.SoftRefreshWaysAsync();
            var lane = booth.Lane(1);

            // Each command changes the lane on the server: entry not allowed, locked for team
            // mode, a capture and a gate close recorded, then the car cleared.
            await booth.Vm.ToggleAllowEnterCommand.ExecuteAsync(lane);
            Assert.Equal(0, booth.Lane(1).IsAllowEnter);
            await booth.Vm.TeamModeCommand.ExecuteAsync(lane);
            Assert.True(booth.Lane(1).IsLock);
            await booth.Vm.TriggerCommand.ExecuteAsync(lane);
            Assert.Equal("抓拍指令已记录", booth.Vm.StatusText);
            await booth.Vm.CloseGateCommand.ExecuteAsync(lane);
            Assert.Equal("关闸指令已记录", booth.Vm.StatusText);
            await booth.Vm.ClearWayCommand.ExecuteAsync(lane);
            Assert.Equal("", booth.Lane(1).CarNo);

            using (var db = new ParkContext())
            {
                var way = db.ParkWay.Single(w => w.Id == 1);
                // The database row agrees: entry barred, locked, TriggerFlag 1, no car.
                Assert.Equal((0, true, 1, ""), (way.IsAllowEnter, way.IsLock, way.TriggerFlag, way.CarNo));
            }
            booth.Vm.DetailTabIndex = 2;
            await Until(() => booth.Vm.WayEvents.Any(e => e.Title == "清除车辆"));
            // xUnit's Subset takes the superset first, so all five titles must be among the lane's
            // events; others may appear too.
            Assert.Subset(booth.Vm.WayEvents.Select(e => e.Title).ToHashSet(),
                new HashSet<string> { "清除车辆", Loc["Event.CloseGate"], "抓拍", "车队模式开", "不允许进入" });
        }

        [AvaloniaFact]
        public async Task Recalculate_prices_the_waiting_car_again()
        {
            await using var booth = await Booth.StartAsync();
            booth.CarWaitingAtExit("粤B12345", 3);
            await booth.Vm.SoftRefreshWaysAsync();
            booth.Vm.SelectWayCommand.Execute(booth.Lane(2));
            Assert.Equal(9m, booth.Vm.SelectedWay!.AmountWaitPay);
            using (var db = new ParkContext())
            {
                // Moving the entry back to 5 hours and recalculating raises the due amount from 9
                // to 13, on the lane in the client and in its database row.
                db.ParkingInRecord.Single().InTime = DateTime.Now.AddHours(-5).ToUnixTimeStamp();
                db.SaveChanges();
            }

            await booth.Vm.RecalcCommand.ExecuteAsync(null);

            Assert.Equal(13m, booth.Vm.SelectedWay!.AmountWaitPay);
            Assert.Equal("13.00", booth.Vm.CurrentAmount);
            using var db2 = new ParkContext();
            Assert.Equal(13m, db2.ParkWay.Single(w => w.Id == 2).WaitPay);
        }

        [AvaloniaFact]
        public async Task Lane_detail_takes_the_entry_time_and_lane_from_the_push()
        {
            await using var booth = await Booth.StartAsync();
            booth.Vm.SelectWayCommand.Execute(booth.Lane(2));
            // Before any car, the selected empty lane shows dashes for time and duration.
            Assert.Equal((Loc["Common.Dash"], Loc["Common.Dash"]), (booth.Vm.CurrentInTime, booth.Vm.CurrentParkingDuration));

            booth.CarWaitingAtExit("粤B12345", 3);
            // No refresh is called here: the lane changes through the server's push, and the
            // detail takes the entry time and entry lane from it.
            await Until(() => booth.Lane(2).CarNo == "粤B12345");
            using var db = new ParkContext();
            Assert.Equal((CultureDateTime.FormatUnix(db.ParkingInRecord.Single().InTime), "第一车道"), (booth.Vm.CurrentInTime, booth.Vm.CurrentEntryWay));
        }

        [AvaloniaFact]
        public async Task Modify_plate_corrects_the_record_and_runs_the_lane_again()
        {
            await using var booth = await Booth.StartAsync();
            booth.Plate(1, "粤B12345");
            using (var db = new ParkContext())
            {
                db.ParkingInRecord.Single().InTime = DateTime.Now.AddHours(-3).ToUnixTimeStamp();
                db.SaveChanges();
            }
            // The exit report carries a plate differing from the entry's in one character.
            booth.Plate(2, "粤B12845");
            await booth.Vm.SoftRefreshWaysAsync();
            booth.Vm.RequestModifyPlateCommand.Execute(booth.Lane(2));

            var dialog = new ModifyPlateViewModel(booth.Api, Loc, 2);
            await dialog.LoadAsync();
            Assert.True(dialog.CanSave);
            // The dialog loads the lane's current plate.
            Assert.Equal("粤B12845", dialog.CarNo);
            dialog.CarNo = "粤B12345";
            dialog.SelectedCard = new IdNameDto { Id = 1, Name = "临时车" };
            await dialog.SaveCommand.ExecuteAsync(null);
            Assert.True(dialog.Saved, dialog.StatusText);
            await booth.Vm.SoftRefreshWaysAsync();

            // After correcting to the entry plate with card 1, the lane shows that plate at 9 due,
            // and the entry record is updated with IncpChanged 1 and linked from lane 2.
            Assert.Equal(("粤B12345", 9m), (booth.Lane(2).CarNo, booth.Lane(2).AmountWaitPay));
            using var db2 = new ParkContext();
            var carIn = db2.ParkingInRecord.Single();
            Assert.Equal(("粤B12345", 1, 1), (carIn.CarNo, carIn.CardNo, carIn.IncpChanged));
            Assert.Equal(carIn.Id, db2.ParkWay.Single(w => w.Id == 2).CarInId);
        }

        [AvaloniaFact]
        public async Task Car_added_by_hand_is_found_at_the_exit()
        {
            await using var booth = await Booth.StartAsync();
            booth.Vm.RequestAddCarCommand.Execute(booth.Lane(1));
            // The dialog gets the view model's lanes; the record below shows entry lane 1.
            var dialog = new AddCarViewModel(booth.Api, Loc, booth.Vm.Ways);
            await dialog.LoadAsync();
            dialog.CarNo = "粤C88888";
            dialog.SelectedCard = new IdNameDto { Id = 1, Name = "临时车" };
            dialog.InTimeText = CultureDateTime.FormatDateTime(DateTime.Now.AddHours(-2));
            await dialog.SaveCommand.ExecuteAsync(null);
            Assert.True(dialog.Saved, dialog.StatusText);

            using (var db = new ParkContext())
            {
                var carIn = db.ParkingInRecord.Single();
                // The hand-made entry is stored with card 1, entry lane 1 and the customer-service
                // entry type.
                Assert.Equal(("粤C88888", 1, 1, TranTypeEnum.CustomerService), (carIn.CarNo, carIn.CardNo, carIn.InWayId, carIn.InType));
            }
            booth.Plate(2, "粤C88888");
            await booth.Vm.SoftRefreshWaysAsync();
            // The exit camera then finds it at lane 2, priced at 7 for the 2 hours.
            Assert.Equal(("粤C88888", 7m), (booth.Lane(2).CarNo, booth.Lane(2).AmountWaitPay));
        }
    }
}
