/*
 * The booth client on Avalonia's headless platform, against its own MockFeeApiClient: a login
 * through the login view model, the main view model's start-up filling the lanes, and every
 * window of the client built with its view model, shown and closed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using CarParking.FeeClient;
using CarParking.FeeClient.Camera;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Device;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Services;
using CarParking.FeeClient.ViewModels;
using CarParking.FeeClient.Views;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(CarParking.Tests.FeeClientTestApp))]

namespace CarParking.Tests
{
    public static class FeeClientTestApp
    {
        /// <summary>
        /// The headless xUnit runner finds this static method through the assembly attribute above
        /// and uses it to build the client's own App, so the client's application resources are
        /// loaded before any window is created. UseHeadlessDrawing set to false sends rendering
        /// through Skia rather than the headless stub drawing.
        /// </summary>
        public static AppBuilder BuildAvaloniaApp() =>
            AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
    }

    public class FeeClientTests
    {
        /// <summary>
        /// One shared localization instance, declared as ILocalizationService, so MainServices
        /// registers it under that interface.
        /// </summary>
        private static readonly ILocalizationService Loc = LocalizationService.Instance;

        /// <summary>The main view model's services, registered the way App registers them, with the given API client.</summary>
        internal static ServiceProvider MainServices(FeeClientOptions options, IFeeApiClient api)
        {
            // Each call builds a separate container, so singletons are shared within one test's
            // provider but never across tests.
            var services = new ServiceCollection();
            services.AddSingleton(options);
            services.AddSingleton(Loc);
            // Registers IHttpClientFactory for any registered service whose constructor asks for
            // it.
            services.AddHttpClient();
            // The parameter's static type IFeeApiClient is the registered service type, so the
            // mock resolves as IFeeApiClient, as the window test does when it asks for it.
            services.AddSingleton(api);
            services.AddSingleton<IFeeMqttClient, FeeMqttClient>();
            services.AddSingleton<IFeeRealtimeClient, FeeSignalRClient>();
            services.AddSingleton<ILaneCameraFactory, LaneCameraFactory>();
            services.AddSingleton<ILaneCameraManager, LaneCameraManager>();
            services.AddSingleton<IDeviceCameraFactory, ServiceBridgeDeviceCameraFactory>();
            services.AddSingleton<IOfflineEventQueue, OfflineEventQueue>();
            services.AddSingleton<IDeviceCallbackClient, DeviceCallbackClient>();
            services.AddSingleton<IDeviceSessionManager, DeviceSessionManager>();
            services.AddSingleton<LocalPlatePipeline>();
            services.AddSingleton<RemainLedTcpPusher>();
            services.AddSingleton<ParkUiSettings>();
            // Transient, so every resolve builds a new main view model over the same singleton
            // services.
            services.AddTransient<MainViewModel>();
            // ServiceProvider is IAsyncDisposable; callers use await using so the singletons it
            // created are disposed when the test ends.
            return services.BuildServiceProvider();
        }

        [AvaloniaFact]
        public async Task Login_through_the_mock_raises_LoginSucceeded()
        {
            var options = new FeeClientOptions { UseMock = true };
            // The test expects the mock to accept any password for this user name.
            var vm = new LoginViewModel(new MockFeeApiClient(), options, new AppSettingsService(options), Loc)
            {
                UserName = "operator",
                Password = "any"
            };
            var succeeded = false;
            // The handler only sets a flag; the assertion below checks that the command raised the
            // event during ExecuteAsync.
            vm.LoginSucceeded += (_, _) => succeeded = true;

            await vm.LoginCommand.ExecuteAsync(null);

            // StatusText is the failure message, so a refused login reports the view model's own
            // status.
            Assert.True(succeeded, vm.StatusText);
            Assert.Equal("operator", vm.SessionUserName);
            Assert.False(string.IsNullOrEmpty(vm.SessionToken));
        }

        [AvaloniaFact]
        public async Task Main_view_model_start_up_fills_the_lanes()
        {
            await using var services = MainServices(new FeeClientOptions { UseMock = true }, new MockFeeApiClient());
            var vm = services.GetRequiredService<MainViewModel>();
            vm.UserName = "operator";

            // Start-up loads the lanes from the mock; nothing is listed before this await.
            await vm.InitializeAsync();

            // Assert.Equal compares the sequences element by element, so both the mock's four lane
            // names and their order must match.
            Assert.Equal(new[] { "东门入口", "东门出口", "南门入口", "南门出口" }, vm.Ways.Select(w => w.Name));
            // The null-conditional gives null when no lane is selected, and null is not equal to
            // 1, so that case fails too.
            Assert.Equal(1, vm.SelectedWay?.Id);
        }

        [AvaloniaFact]
        public async Task Each_window_opens_with_its_view_model()
        {
            await using var services = MainServices(new FeeClientOptions { UseMock = true }, new MockFeeApiClient());
            // These resolve the same singleton instances the main view model was built with.
            var api = services.GetRequiredService<IFeeApiClient>();
            var options = services.GetRequiredService<FeeClientOptions>();
            var main = services.GetRequiredService<MainViewModel>();
            // Initialized first because AddCarViewModel below receives main.Ways, which is empty
            // until start-up runs.
            await main.InitializeAsync();
            var lanes = new LaneConfigViewModel(api, Loc);
            // Loaded before the list is built, since DeviceSearchViewModel takes a ToList copy of
            // lanes.Lanes at construction.
            await lanes.LoadAsync();
            // Only the car list is kept; cars[0] requires the mock to return at least one car in
            // its first page of 10.
            var (_, _, cars, _) = await api.GetCarsAsync(null, 0, 10);

            var windows = new (Window Window, object ViewModel)[]
            {
                (new LoginWindow(), new LoginViewModel(api, options, new AppSettingsService(options), Loc)),
                (new MainWindow(), main),
                (new OpenGateWindow(), new OpenGateViewModel(api, Loc, new ParkUiSettings(), 2, "东门出口", "粤B67890", 12m)),
                (new ModifyPlateWindow(), new ModifyPlateViewModel(api, Loc, 2)),
                (new AddCarWindow(), new AddCarViewModel(api, Loc, main.Ways)),
                (new RecordsWindow(), new RecordsViewModel(api, Loc)),
                (new RecordDetailWindow(), new RecordDetailViewModel(api, Loc, options)),
                (new CarsWindow(), new CarsViewModel(api, Loc)),
                (new CarCardWindow(), new CarCardViewModel(Loc, cars[0])),
                (new WorkInfoWindow(), new WorkInfoViewModel(api, Loc, new ParkUiSettings())),
                (new LockScreenWindow(), new LockScreenViewModel(api, Loc, "operator", "token")),
                (new LaneConfigWindow(), lanes),
                (new DeviceSearchWindow(), new DeviceSearchViewModel(Loc, lanes.Lanes.ToList(), 1)),
                (new SettingsWindow(), new SettingsViewModel(new AppSettingsService(options), options, Loc)),
                (new ConfirmWindow("title", "message"), new object()),
                (new ImagePreviewWindow(), new object()),
            };

            // DataContext is set before Show so bindings resolve on first display; the two windows
            // paired with a plain object simply get that object as their context.
            foreach (var (window, viewModel) in windows)
            {
                window.DataContext = viewModel;
                window.Show();
                // The window's type name is the failure message, naming which window did not show.
                Assert.True(window.IsVisible, window.GetType().Name);
                window.Close();
            }
        }
    }
}
