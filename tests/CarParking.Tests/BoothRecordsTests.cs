/*
 * The booth's look-up and set-up windows against a fee server started in the test, through their
 * view models over a real FeeApiClient: traffic records of each kind with paging, search, time
 * range and the detail; the registered cars with their filters, validity, black list and card
 * window; lane configuration saved and checked; and the device search on this machine, with a
 * found camera filled into the lane form or bound and saved. Rows come from the lane processing
 * (plate reports on the device callback) or from the managers on the server's database file.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CarParking.Comm.Extension;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Services;
using CarParking.FeeClient.ViewModels;
using CarParking.FeeClient.Views;
using CarParking.Service.Manager;
using CarParking.Service.Service.Search;
using CarParking.Service.Service.Search.Model;
using Xunit;

namespace CarParking.Tests
{
    /// <summary>
    /// Runs one at a time with the other "db" collection classes, since rows are written through
    /// ParkContext and the managers on the server's database.
    /// </summary>
    [Collection("db")]
    public class BoothRecordsTests
    {
        /// <summary>
        /// Expected texts are built through the same localization instance as the view models, so
        /// assertions follow its language.
        /// </summary>
        private static readonly ILocalizationService Loc = LocalizationService.Instance;

        /// <summary>A 1×1 PNG, served by the server as a capture image.</summary>
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        /// <summary>The server with its lanes open, and a booth API client logged in as admin.</summary>
        private static (WebServer Server, FeeApiClient Api, FeeClientOptions Options) Start()
        {
            // The caller owns the returned server and disposes it, as each test does with "using
            // var running".
            var server = new WebServer();
            WebTests.OpenLanes(server);
            var options = new FeeClientOptions { ApiBaseUrl = server.BaseUrl };
            var api = new FeeApiClient(new HttpClient(), options);
            api.SetSession("admin", WebTests.Login(server));
            return (server, api, options);
        }

        /// <summary>
        /// Each report carries an explicit result id, and the image path defaults to "" for no
        /// capture.
        /// </summary>
        private static void Plate(WebServer server, int wayId, string plateNo, string resultId, string imagePath = "") =>
            server.Post("/api/Device/Callback", new { token = WebServer.CallbackToken, wayId, plateNo, resultId, imagePath });

        /// <summary>Runs the UI thread's queue until the condition holds (fire-and-forget commands, image loads).</summary>
        private static async Task Until(Func<bool> condition)
        {
            // Up to 200 polls of 25 ms (about five seconds plus job time), each running the UI
            // thread's queue; the condition is then asserted one last time.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(25);
            }
            Assert.True(condition());
        }

        [AvaloniaFact]
        public async Task Records_of_each_kind_page_search_and_open_their_detail()
        {
            var (server, api, options) = Start();
            using var running = server;
            // The capture files sit under the server's directory as car/in.png and car/out.png, so
            // the "/car/…" paths sent in the plate reports can be loaded by the detail view.
            Directory.CreateDirectory(Path.Combine(server.Dir, "car"));
            File.WriteAllBytes(Path.Combine(server.Dir, "car", "in.png"), Png);
            File.WriteAllBytes(Path.Combine(server.Dir, "car", "out.png"), Png);

            // In the park: one car; a car that left; a car read again at another entry (the first stay turns abnormal).
            Plate(server, 1, "粤A00001", "a1");
            Plate(server, 1, "粤A00002", "a2", "/car/in.png");
            using (var db = new ParkContext())
            {
                // The entry time is moved ten minutes back, so the exit read at lane 2 gives a
                // non-empty parking time in the detail.
                db.ParkingInRecord.Single(r => r.CarNo == "粤A00002").InTime = DateTime.Now.AddMinutes(-10).ToUnixTimeStamp();
                db.SaveChanges();
            }
            Plate(server, 2, "粤A00002", "a3", "/car/out.png");
            Plate(server, 1, "粤A00003", "a4");
            Plate(server, 3, "粤A00003", "a5");
            new ParkingArrearsManager().Add(new ParkingArrears
            {
                CarNo = "粤A00004", CardNo = 1, InWayId = 1, OutWayId = 2, InTime = DateTime.Now.AddHours(-5).ToUnixTimeStamp(),
                OutTime = DateTime.Now.ToUnixTimeStamp(), AmountMoney = 20m, PaidMoney = 2m, Fee = 18m,
                InOperatorId = "admin", OutOperatorId = "admin", OutRemark = "欠费放行",
            });
            var inManager = new ParkingInRecordManager();
            // Fifty more cars on site, entered three days ago a minute apart. With the two from
            // today that makes 52, more than one page.
            for (int i = 0; i < 50; i++)
                inManager.Add(new ParkingInRecord { CarNo = $"粤D{i:00000}", CardNo = 1, InWayId = 3, InTime = DateTime.Now.AddDays(-3).AddMinutes(i).ToUnixTimeStamp() });

            var vm = new RecordsViewModel(api, Loc);
            await vm.QueryCommand.ExecuteAsync(null);
            // The first page holds 50 of the 52 on-site rows, so more can be loaded.
            Assert.Equal(50, vm.Rows.Count);
            Assert.True(vm.CanLoadMore, vm.StatusText);
            // A search typed after the query does not change the next page.
            vm.Search = "粤D";
            await vm.LoadMoreCommand.ExecuteAsync(null);
            // The next page adds the remaining 2 (52 in all) even though "粤D" is now typed, so
            // paging uses the search of the query that started it.
            Assert.Equal(52, vm.Rows.Count);
            Assert.False(vm.CanLoadMore);
            vm.Search = "";
            Assert.All(vm.Rows, r => Assert.True(r.IsOnSite));

            vm.SetRangeTodayCommand.Execute(null);
            // SetRangeToday starts the query without awaiting it, so the test waits for IsBusy to
            // clear. The today range drops the 50 three-day-old rows, leaving 2.
            await Until(() => !vm.IsBusy && vm.Rows.Count == 2);
            Assert.Equal(new[] { "粤A00001", "粤A00003" }, vm.Rows.Select(r => r.CarNo).Order());
            // Surrounding spaces are trimmed and the part of the plate after the province
            // character still matches.
            vm.Search = " A00001 ";
            await vm.QueryCommand.ExecuteAsync(null);
            Assert.Equal("粤A00001", Assert.Single(vm.Rows).CarNo);
            vm.Search = "";

            vm.SetOutCommand.Execute(null);
            await Until(() => !vm.IsBusy && vm.IsKindOut);
            var exited = Assert.Single(vm.Rows);
            Assert.Equal("粤A00002", exited.CarNo);
            Assert.True(exited.IsExited);
            // An exited row shows a real exit time, not the dash shown for an empty value.
            Assert.NotEqual(vm.DashText, exited.OutTime);

            vm.SetArrearCommand.Execute(null);
            await Until(() => !vm.IsBusy && vm.IsKindArrear);
            var arrear = Assert.Single(vm.Rows);
            Assert.Equal(("粤A00004", MoneyFormat.Format(18m)), (arrear.CarNo, arrear.Amount));

            // A kind picked while a query runs is queried once that one ends.
            vm.SetOutCommand.Execute(null);
            vm.SetAbCommand.Execute(null);
            // SetOut and SetAb are issued back to back. After both settle the screen is on the
            // abnormal kind, listing A00003 and its abnormal first stay.
            await Until(() => !vm.IsBusy && vm.IsKindAb);
            Assert.Equal("粤A00003", Assert.Single(vm.Rows).CarNo);

            // A row opens its detail as App does: the screen's kind and the row's id.
            RecordRowDto? opened = null;
            vm.DetailRequested += (_, row) => opened = row;
            vm.SetOutCommand.Execute(null);
            await Until(() => !vm.IsBusy && vm.IsKindOut && vm.Rows.Count == 1);
            vm.OpenDetailCommand.Execute(vm.Rows[0]);
            var detail = new RecordDetailViewModel(api, Loc, options);
            // The detail is loaded with the list's current kind and the id of the row passed to
            // DetailRequested.
            await detail.LoadAsync(vm.Kind, opened!.Id);
            Assert.True(detail.HasData, detail.StatusText);
            Assert.Equal(("粤A00002", "第一车道", "第二车道"), (detail.ValuePlate, detail.ValueInWay, detail.ValueOutWay));
            Assert.False(string.IsNullOrEmpty(detail.ValueInType));
            Assert.False(string.IsNullOrEmpty(detail.ValueOutType));
            Assert.False(string.IsNullOrEmpty(detail.ValueParkingTime));
            Assert.True(detail.HasOutSection);
            // Both bitmaps load from the server's /car/ images in the background, so the test
            // waits for them.
            await Until(() => detail.InBitmap != null && detail.OutBitmap != null);

            vm.SetArrearCommand.Execute(null);
            await Until(() => !vm.IsBusy && vm.IsKindArrear && vm.Rows.Count == 1);
            var owed = new RecordDetailViewModel(api, Loc, options);
            // The kind can also be passed as the plain string "arrear".
            await owed.LoadAsync("arrear", vm.Rows[0].Id);
            Assert.Equal(("admin", "admin", MoneyFormat.Format(18m), MoneyFormat.Format(2m), "欠费放行"),
                (owed.ValueInOperator, owed.ValueOutOperator, owed.ValueFee, owed.ValuePaid, owed.ValueRemark));
            Assert.True(owed.ShowFee);
        }

        [AvaloniaFact]
        public async Task Registered_cars_filter_show_validity_black_list_and_copy_the_plate()
        {
            var (server, api, _) = Start();
            using var running = server;
            var cardTypes = new CardTypeManager();
            // Add returns the stored card type, whose Id the cars below refer to.
            var month = cardTypes.Add(new CardType { CardName = "月租车", Cardtype = CardTypeEnum.Month });
            var stored = cardTypes.Add(new CardType { CardName = "储值车", Cardtype = CardTypeEnum.Stored });
            var cars = new CarManager();
            Car MonthCar(string carNo, DateTime? end, string name = "", string tel = "") => new()
            {
                CarNo = carNo, CardId = month.Id, Cardtype = CardTypeEnum.Month, Username = name, UserTel = tel,
                ValidFrom = DateTime.Today.AddDays(-30).ToUnixTimeStamp(),
                ValidEnd = (end ?? DateTime.MaxValue).ToUnixTimeStamp(),
            };
            cars.Add(MonthCar("粤C00001", DateTime.Today.AddDays(60), "张三", "13800000001"));
            // Ending in 3 days makes the car "expiring", ending 2 days ago makes the next one
            // "expired", and ending in 60 days is "valid".
            cars.Add(MonthCar("粤C00002", DateTime.Today.AddDays(3)));
            cars.Add(MonthCar("粤C00003", DateTime.Today.AddDays(-2)));
            cars.Add(MonthCar("粤C00004", null, "李四", "13900000002"));
            cars.Add(new Car { CarNo = "粤C00005", CardId = stored.Id, Cardtype = CardTypeEnum.Stored, Balance = 50m });
            new BlackCarManager().Add(new BlackCar { CarNo = "粤C00009", Reason = "逃费" });

            var vm = new CarsViewModel(api, Loc);
            await vm.LoadAsync();
            Assert.Equal((-1, -2), (vm.CardTypes[0].Id, vm.CardTypes[^1].Id));
            // Between the two framing entries are the server's card types: the two seeded here
            // plus two it already has.
            Assert.Equal(new[] { "临时车", "储值车", "摩托车临时车", "月租车" }.Order(), vm.CardTypes.Skip(1).SkipLast(1).Select(t => t.Name).Order());
            await vm.QueryCommand.ExecuteAsync(null);
            Assert.Equal(
                new[] { ("粤C00001", "valid"), ("粤C00002", "expiring"), ("粤C00003", "expired"), ("粤C00004", "valid"), ("粤C00005", "valid") },
                vm.Rows.Select(r => (r.CarNo, r.ValidityKind)).Order());
            var noEnd = vm.Rows.Single(r => r.CarNo == "粤C00004");
            Assert.Equal(("", "月租车", "李四"), (noEnd.EndDate, noEnd.CardName, noEnd.TrueName));

            vm.SelectedCardType = vm.CardTypes.Single(t => t.Name == "储值车");
            await vm.QueryCommand.ExecuteAsync(null);
            Assert.Equal("粤C00005", Assert.Single(vm.Rows).CarNo);
            vm.SelectedCardType = vm.CardTypes[0];
            vm.TrueName = "张";
            await vm.QueryCommand.ExecuteAsync(null);
            Assert.Equal("粤C00001", Assert.Single(vm.Rows).CarNo);
            vm.TrueName = "";
            vm.Phone = "139";
            vm.Search = "C0000";
            await vm.QueryCommand.ExecuteAsync(null);
            // Filters combine: phone "139" and plate part "C0000" together leave only C00004.
            Assert.Equal("粤C00004", Assert.Single(vm.Rows).CarNo);

            vm.Phone = "";
            vm.Search = "";
            vm.SelectedCardType = vm.CardTypes.Single(t => t.Id == -2);
            await vm.QueryCommand.ExecuteAsync(null);
            var black = Assert.Single(vm.Rows);
            // A black-listed row gets the validity kind "blacklist", and the list reason shows as
            // its remark.
            Assert.Equal(("粤C00009", "blacklist", "逃费"), (black.CarNo, black.ValidityKind, black.Remark));

            // The card window, wired as App wires it, copies the plate to its clipboard.
            CarRowDto? chosen = null;
            vm.CardRequested += (_, row) => chosen = row;
            vm.OpenCardCommand.Execute(black);
            var card = new CarCardViewModel(Loc, chosen!);
            var window = new CarCardWindow { DataContext = card };
            // The copy delegate is pointed at the window's clipboard, so the test can read the
            // copied text back from the same clipboard.
            card.CopyTextAsync = text => TopLevel.GetTopLevel(window)!.Clipboard!.SetTextAsync(text);
            window.Show();
            Assert.True(card.IsBlacklist);
            await card.CopyPlateCommand.ExecuteAsync(null);
            Assert.Equal("粤C00009", await TopLevel.GetTopLevel(window)!.Clipboard!.GetTextAsync());
            window.Close();
        }

        [AvaloniaFact]
        public async Task Lane_config_saves_lane_and_device_checks_the_form_and_keeps_the_masked_key()
        {
            var (server, api, _) = Start();
            using var running = server;
            var vm = new LaneConfigViewModel(api, Loc);
            await vm.LoadAsync();
            // The four lanes opened by WebTests.OpenLanes, in their order.
            Assert.Equal(new[] { "第一车道", "第二车道", "第三车道", "第四车道" }, vm.Lanes.Select(l => l.Name));

            vm.EditName = "东门入口";
            vm.EditWayNo = "E1";
            vm.EditEnabled = true;
            vm.EditVendor = vm.CameraVendors.Single(v => v.Value == (int)CameraTypeEnum.QY);
            vm.EditCameraIp = "127.0.0.1";
            vm.EditCameraPort = "30000";
            vm.EditCameraSn = "QY-0001";
            vm.EditCameraKey = "secret";
            vm.EditCamera485 = vm.Camera485Options.Single(o => o.Value == 2);
            vm.EditLedType = vm.LedTypes.Single(o => o.Value == (int)LedTypeEnum.FK);
            vm.EditLedIp = "127.0.0.2";
            vm.EditLedLines = "4";
            vm.EditNote = "东门";
            await vm.SaveCommand.ExecuteAsync(null);
            Assert.True(vm.Saved, vm.StatusText);
            // After saving, the form shows the camera key masked as eight asterisks instead of the
            // value typed.
            Assert.Equal(("东门入口", "********"), (vm.Lanes[0].Name, vm.EditCameraKey));

            // The list read again shows the saved values; saving the masked key keeps the stored one.
            var again = new LaneConfigViewModel(api, Loc);
            await again.LoadAsync();
            var lane = again.Lanes[0];
            // The text fields come back as numbers: port "30000" as 30000, LED lines "4" as 4. The
            // key is still shown masked.
            Assert.Equal(("东门入口", "E1", 1, (int)CameraTypeEnum.QY, "127.0.0.1", 30000, "QY-0001", "********", 2, (int)LedTypeEnum.FK, "127.0.0.2", 4, "东门"),
                (lane.Name, lane.WayNo, lane.HasCamera, lane.CameraType, lane.CameraIp, lane.CameraPort, lane.CameraSn, lane.CameraKey,
                 lane.Camera485, lane.LedType, lane.LedIp, lane.LedLines, lane.Note));
            again.EditCameraSn = "QY-0002";
            await again.SaveCommand.ExecuteAsync(null);
            Assert.True(again.Saved, again.StatusText);
            using (var db = new ParkContext())
                Assert.Equal(("secret", "QY-0002"), db.ParkDevice.Where(d => d.WayId == 1).Select(d => ValueTuple.Create(d.CameraKey, d.CameraSn)).Single());

            // A name of only whitespace is refused as missing.
            again.EditName = " ";
            await again.SaveCommand.ExecuteAsync(null);
            Assert.Equal(Loc["LaneConfig.NameRequired"], again.StatusText);
            again.EditName = "东门入口";
            // 70000 is above the highest TCP port, 65535, so the save is refused.
            again.EditCameraPort = "70000";
            await again.SaveCommand.ExecuteAsync(null);
            Assert.Equal(Loc["LaneConfig.InvalidPort"], again.StatusText);
        }

        [AvaloniaFact]
        public async Task Device_search_reports_missing_sdks_and_a_found_camera_fills_or_binds_the_lane()
        {
            var (server, api, _) = Start();
            using var running = server;
            var lanes = new LaneConfigViewModel(api, Loc);
            await lanes.LoadAsync();
            // The second lane is chosen, so a found camera is applied to lane index 1.
            lanes.SelectedLane = lanes.Lanes[1];

            var search = new DeviceSearchViewModel(Loc, lanes.Lanes.ToList(), lanes.SelectedLane.WayId);
            search.StartSearchCommand.Execute(null);
            Assert.True(search.IsSearching);
            // The search service is a shared singleton. With no vendor SDK available here it
            // records four skips, one each for ZS, QY, HX and XLT, and the test waits for all of
            // them.
            await Until(() => SearchService.GetInstance().GetSearchSkips().Count == 4);
            search.StopSearchCommand.Execute(null);
            Assert.False(search.IsSearching);
            Assert.Empty(search.Items);
            // With no items found, the status starts with the empty-result text and then lists
            // each skipped vendor.
            Assert.StartsWith(Loc["DeviceSearch.Empty"], search.StatusText);
            Assert.Contains(Loc["DeviceSearch.SkipZs"], search.StatusText);
            Assert.Contains(Loc["DeviceSearch.SkipQy"], search.StatusText);
            Assert.Contains(Loc["DeviceSearch.SkipHx"], search.StatusText);
            Assert.Contains(Loc["DeviceSearch.SkipXlt"], search.StatusText);
            search.Cleanup();

            // A camera as the dialog lists it: "Fill" puts it in the form, "Bind and save" saves the lane.
            var camera = new CameraModel { Type = "XLT", Ip = "127.0.0.1", Port = 8080, SerialNo = "XLT-0001" };
            var item = new DeviceSearchItem
            {
                Source = camera, Type = camera.Type, KindKey = "camera", KindText = Loc["DeviceSearch.KindCamera"], Ip = camera.Ip,
                Port = camera.Port, SerialNo = camera.SerialNo, BoundText = Loc["DeviceSearch.Unbound"],
            };
            // Passing false only fills the form. Port 8080 appears as the text "8080", and nothing
            // is saved.
            Assert.True(await lanes.ApplyFoundDeviceAsync(item, false));
            Assert.Equal(((int)CameraTypeEnum.XLT, "127.0.0.1", "8080", "XLT-0001"),
                (lanes.EditVendor!.Value, lanes.EditCameraIp, lanes.EditCameraPort, lanes.EditCameraSn));
            Assert.False(lanes.Saved);
            // Passing true saves the lane as well, so the device row for lane index 1 now holds
            // the camera, with its camera flag set to 1.
            Assert.True(await lanes.ApplyFoundDeviceAsync(item, true), lanes.StatusText);
            using var db = new ParkContext();
            var dev = db.ParkDevice.Single(d => d.WayId == lanes.Lanes[1].WayId);
            Assert.Equal((CameraTypeEnum.XLT, "127.0.0.1", 8080, "XLT-0001", 1), (dev.CameraType, dev.CameraIp, dev.CameraPort, dev.CameraSn, dev.HasCarmera));
        }
    }
}
