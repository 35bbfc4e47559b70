/*
 * Builds the booth client's service container from appsettings JSON, then drives its whole window
 * flow. Startup loads and reconciles options, applies theme, culture and native SDK setup, and
 * registers singletons before any window opens. It then shows the login window. A successful login
 * hands the session to the API and realtime clients and opens the main window. WireMain turns each
 * main view-model request into a modal dialog and acts on the dialog's result afterwards. On
 * shutdown the background services, device sessions, native SDK and server links are disposed one
 * by one before the container itself.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using CarParking.Comm.Logs;
using CarParking.FeeClient.Camera;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Device;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Services;
using CarParking.FeeClient.ViewModels;
using CarParking.FeeClient.Views;

namespace CarParking.FeeClient;

public class App : Application
{
    /// <summary>
    /// Set once by BuildServices during framework start-up and read by every handler below; the
    /// handlers use the null-forgiving operator because they can only run after it is assigned.
    /// </summary>
    private ServiceProvider? _services;

    public override void Initialize()
    {
        // Loads App.axaml, which holds the Default, Light and Dark brush dictionaries and the Semi
        // styles that the windows resolve by key.
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Hooked before the container is built, so exceptions thrown while services and options
        // load still reach the log.
        HookUnhandledExceptions();
        _services = BuildServices();

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Teardown order is pipeline, offline worker, device sessions, native SDK shutdown,
            // cameras, MQTT, realtime, then the container. Each GetService may return null when
            // that service was never registered, and the null checks skip it.
            desktop.ShutdownRequested += (_, _) => RunWhileDispatching(async () =>
            {
                if (_services != null)
                {
                    var pipeline = _services.GetService<Services.LocalPlatePipeline>();
                    if (pipeline != null)
                        await pipeline.DisposeAsync().ConfigureAwait(false);

                    var offlineWorker = _services.GetService<Services.OfflineQueueWorker>();
                    if (offlineWorker != null)
                        await offlineWorker.DisposeAsync().ConfigureAwait(false);

                    var deviceSession = _services.GetService<IDeviceSessionManager>();
                    if (deviceSession != null)
                        await deviceSession.DisposeAsync().ConfigureAwait(false);

                    // Runs between the device-session and camera disposals, keeping the SDK
                    // shutdown after device sessions close and before cameras are disposed.
                    NativeSdkBootstrap.Shutdown();
                    var cameras = _services.GetService<ILaneCameraManager>();
                    if (cameras != null)
                        await cameras.DisposeAsync().ConfigureAwait(false);

                    var mqtt = _services.GetService<IFeeMqttClient>();
                    if (mqtt != null)
                        await mqtt.DisposeAsync().ConfigureAwait(false);

                    var realtime = _services.GetService<IFeeRealtimeClient>();
                    if (realtime != null)
                        await realtime.DisposeAsync().ConfigureAwait(false);

                    // Disposing the provider last also disposes any remaining singletons it
                    // created, after the explicit disposals above.
                    await _services.DisposeAsync().ConfigureAwait(false);
                }
            });
            // Only the classic desktop lifetime gets a login window; under any other lifetime the
            // services are built but no window is shown.
            ShowLogin(desktop);
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Runs the work off the UI thread and keeps a dispatcher frame running until it ends, so the
    /// process cannot exit first and work that posts to the UI thread still completes.
    /// </summary>
    private static void RunWhileDispatching(Func<System.Threading.Tasks.Task> work)
    {
        var frame = new Avalonia.Threading.DispatcherFrame();
        System.Threading.Tasks.Task.Run(work)
            .ContinueWith(_ => Avalonia.Threading.Dispatcher.UIThread.Post(() => frame.Continue = false));
        Avalonia.Threading.Dispatcher.UIThread.PushFrame(frame);
    }

    private static ServiceProvider BuildServices()
    {
        // Files are layered: the environment file is added after appsettings.json, so its keys
        // override the base file. For example, DOTNET_ENVIRONMENT=Development loads
        // appsettings.Development.json. With neither variable set the name falls back to
        // Production. Both files are optional, so missing files leave the code defaults in place.
        var configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
            .AddJsonFile(
                $"appsettings.{Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT") ?? Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production"}.json",
                optional: true,
                reloadOnChange: true)
            .Build();

        var options = LoadOptions(configuration);
        // Theme, culture, DLL search path and SDK initialisation are applied here from the
        // options, before the provider exists. The search path is set up ahead of
        // NativeSdkBootstrap.Initialize.
        SettingsViewModel.ApplyThemeFromOptions(options);
        LocalizationService.Instance.SetCulture(options.Language);
        NativeSdkPathHelper.EnsureDllSearchPath(options);
        NativeSdkBootstrap.Initialize();

        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddSingleton(options);
        services.AddSingleton<ILocalizationService>(LocalizationService.Instance);
        services.AddSingleton<IAppSettingsService, AppSettingsService>();
        services.AddSingleton<IFeeMqttClient, FeeMqttClient>();
        services.AddSingleton<IFeeRealtimeClient, FeeSignalRClient>();
        // Named clients with fixed timeouts: 4 seconds for camera preview fetches and 10 seconds
        // for device callbacks. Consumers are expected to ask the factory for these names.
        services.AddHttpClient("CameraPreview", c => c.Timeout = TimeSpan.FromSeconds(4));
        services.AddHttpClient("DeviceCallback", c => c.Timeout = TimeSpan.FromSeconds(10));
        services.AddSingleton<ILaneCameraFactory, LaneCameraFactory>();
        services.AddSingleton<ILaneCameraManager, LaneCameraManager>();
        services.AddSingleton<IDeviceCameraFactory, ServiceBridgeDeviceCameraFactory>();
        services.AddSingleton<IOfflineEventQueue, OfflineEventQueue>();
        services.AddSingleton<IDeviceCallbackClient, DeviceCallbackClient>();
        services.AddSingleton<IDeviceSessionManager, DeviceSessionManager>();
        services.AddSingleton<Services.LocalPlatePipeline>();
        services.AddSingleton<Services.OfflineQueueWorker>();
        services.AddSingleton<Services.RemainLedTcpPusher>();
        services.AddSingleton<Configuration.ParkUiSettings>();
        // UseMock swaps the whole server API for MockFeeApiClient. Otherwise a factory builds
        // FeeApiClient on the named "FeeApi" HttpClient with a 12-second timeout.
        if (options.UseMock)
        {
            services.AddSingleton<IFeeApiClient, MockFeeApiClient>();
        }
        else
        {
            services.AddHttpClient("FeeApi", c => c.Timeout = TimeSpan.FromSeconds(12));
            services.AddSingleton<IFeeApiClient>(sp =>
            {
                var http = sp.GetRequiredService<IHttpClientFactory>().CreateClient("FeeApi");
                return new FeeApiClient(http, sp.GetRequiredService<FeeClientOptions>());
            });
        }

        // View models are transient, so each login, main window and settings dialog gets a fresh
        // instance with no state left from an earlier session.
        services.AddTransient<LoginViewModel>();
        services.AddTransient<MainViewModel>();
        services.AddTransient<SettingsViewModel>();

        var provider = services.BuildServiceProvider();
        // Resolving these two singletons here constructs them at startup instead of on first use.
        // They must exist for the shutdown handler to find and dispose them.
        provider.GetRequiredService<Services.OfflineQueueWorker>();
        provider.GetRequiredService<Services.LocalPlatePipeline>();
        return provider;
    }

    private static void HookUnhandledExceptions()
    {
        // One logger instance is captured by all three handlers below.
        ILogServices log = new LogServices();
        // Handles process-wide exceptions on any thread. A non-Exception payload is logged through
        // its ToString text, or "unknown" when it is null.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            try
            {
                if (e.ExceptionObject is Exception ex)
                    log.LogError("FeeClient UnhandledException", ex);
                else
                    log.LogError("FeeClient UnhandledException", e.ExceptionObject?.ToString() ?? "unknown");
            }
            catch { /* ignore log failure */ }
        };

        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            try
            {
                log.LogError("FeeClient UnobservedTaskException", e.Exception);
                // Marking the exception observed stops the runtime's unobserved-task escalation
                // once it has been logged.
                e.SetObserved();
            }
            catch { /* ignore */ }
        };

        Avalonia.Threading.Dispatcher.UIThread.UnhandledException += (_, e) =>
        {
            try
            {
                log.LogError("FeeClient UI UnhandledException", e.Exception);
                // Handled = true keeps the UI thread and the application running after an
                // exception raised on the dispatcher.
                e.Handled = true;
            }
            catch { /* ignore */ }
        };
    }

    /// <summary>
    /// Each key overrides the built-in default only when present. Numbers and booleans override
    /// only when they parse. For example, MqttPort "abc" leaves the default port in place, while
    /// MqttPort "1884" sets it to 1884.
    /// </summary>
    private static FeeClientOptions LoadOptions(IConfiguration configuration)
    {
        var options = new FeeClientOptions();
        var section = configuration.GetSection("FeeClient");
        options.ApiBaseUrl = section["ApiBaseUrl"] ?? options.ApiBaseUrl;
        options.MqttHost = section["MqttHost"] ?? options.MqttHost;
        if (int.TryParse(section["MqttPort"], out var port))
            options.MqttPort = port;
        options.MqttTopic = section["MqttTopic"] ?? options.MqttTopic;
        if (bool.TryParse(section["UseMock"], out var useMock))
            options.UseMock = useMock;
        if (bool.TryParse(section["UseSignalR"], out var useSignalR))
            options.UseSignalR = useSignalR;
        if (bool.TryParse(section["UseMqtt"], out var useMqtt))
            options.UseMqtt = useMqtt;
        options.Theme = section["Theme"] ?? options.Theme;
        // Language is passed through Normalize before it is stored, so the later SetCulture call
        // receives the normalized form.
        options.Language = LocalizationService.Normalize(section["Language"] ?? options.Language);

        var camera = section.GetSection("Camera");
        // The Camera and Device sub-objects are created here only when they are null and their
        // config section exists.
        if (camera.Exists())
        {
            options.Camera ??= new CameraOptions();
            if (bool.TryParse(camera["EnablePreview"], out var previewOn))
                options.Camera.EnablePreview = previewOn;
            options.Camera.ControlMode = camera["ControlMode"] ?? options.Camera.ControlMode;
            if (int.TryParse(camera["SnapshotIntervalMs"], out var interval))
                options.Camera.SnapshotIntervalMs = interval;
            options.Camera.DefaultUser = camera["DefaultUser"] ?? options.Camera.DefaultUser;
            options.Camera.DefaultPassword = camera["DefaultPassword"] ?? options.Camera.DefaultPassword;
            options.Camera.NativeSdkRoot = camera["NativeSdkRoot"] ?? options.Camera.NativeSdkRoot;
            if (bool.TryParse(camera["TryNativeSdk"], out var tryNative))
                options.Camera.TryNativeSdk = tryNative;
            BindVendor(camera.GetSection("Zs"), options.Camera.Zs);
            BindVendor(camera.GetSection("Hx"), options.Camera.Hx);
            BindVendor(camera.GetSection("Qy"), options.Camera.Qy);
            BindVendor(camera.GetSection("Xlt"), options.Camera.Xlt);
        }

        var device = section.GetSection("Device");
        if (device.Exists())
        {
            options.Device ??= new DeviceOptions();
            options.Device.Mode = device["Mode"] ?? options.Device.Mode;
            options.Device.BoxApiBaseUrl = device["BoxApiBaseUrl"] ?? options.Device.BoxApiBaseUrl;
            options.Device.CallbackPath = device["CallbackPath"] ?? options.Device.CallbackPath;
            options.Device.CallbackToken = device["CallbackToken"] ?? options.Device.CallbackToken;
            options.Device.CapturePath = device["CapturePath"] ?? options.Device.CapturePath;
            options.Device.OfflineQueuePath = device["OfflineQueuePath"] ?? options.Device.OfflineQueuePath;
            options.Device.NativeRoot = device["NativeRoot"] ?? options.Device.NativeRoot;
            if (int.TryParse(device["OfflineQueueMaxItems"], out var offlineMax))
                options.Device.OfflineQueueMaxItems = offlineMax;
            if (int.TryParse(device["RetryIntervalMs"], out var retry))
                options.Device.RetryIntervalMs = retry;
            if (bool.TryParse(device["FallbackToApi"], out var fallback))
                options.Device.FallbackToApi = fallback;
            BindSdk(device.GetSection("Sdk:Zs"), options.Device.Sdk.Zs);
            BindSdk(device.GetSection("Sdk:Hx"), options.Device.Sdk.Hx);
            BindSdk(device.GetSection("Sdk:Qy"), options.Device.Sdk.Qy);
            BindSdk(device.GetSection("Sdk:Xlt"), options.Device.Sdk.Xlt);
        }

        // Reconciles the two modes case-insensitively. Device.Mode "Local" forces
        // Camera.ControlMode to "Local". Otherwise a Camera.ControlMode of "Local" forces
        // Device.Mode to "Local". In every other case Device.Mode becomes "Remote", whatever it
        // was configured to. For example, Mode "Hybrid" with ControlMode "Remote" ends as
        // "Remote".
        if (string.Equals(options.Device.Mode, "Local", StringComparison.OrdinalIgnoreCase))
        {
            options.Camera.ControlMode = "Local";
        }
        else if (string.Equals(options.Camera.ControlMode, "Local", StringComparison.OrdinalIgnoreCase))
        {
            options.Device.Mode = "Local";
        }
        else
        {
            options.Device.Mode = "Remote";
        }

        return options;
    }

    /// <summary>
    /// Fills one vendor's SDK options. An absent section leaves the defaults untouched.
    /// </summary>
    private static void BindSdk(IConfigurationSection section, SdkVendorOptions target)
    {
        if (!section.Exists())
            return;
        if (bool.TryParse(section["Enabled"], out var enabled))
            target.Enabled = enabled;
        var np = section["NativePath"];
        // Blank values and the literal text "null" are both treated as unset and keep the existing
        // path.
        if (!string.IsNullOrWhiteSpace(np) && np != "null")
            target.NativePath = np;
    }

    /// <summary>
    /// Fills one vendor's camera options with the same rules as BindSdk: missing section ignored,
    /// unparsable ports skipped, and blank or "null" templates ignored.
    /// </summary>
    private static void BindVendor(IConfigurationSection section, VendorCameraOptions target)
    {
        if (!section.Exists())
            return;
        if (bool.TryParse(section["Enabled"], out var enabled))
            target.Enabled = enabled;
        if (int.TryParse(section["DefaultPort"], out var dp))
            target.DefaultPort = dp;
        if (int.TryParse(section["PreviewPort"], out var pp))
            target.PreviewPort = pp;
        var tpl = section["SnapshotUrlTemplate"];
        if (!string.IsNullOrWhiteSpace(tpl) && tpl != "null")
            target.SnapshotUrlTemplate = tpl;
    }

    private void ShowLogin(IClassicDesktopStyleApplicationLifetime desktop)
    {
        // Called at startup and again after logout or shift handover; every call builds a new
        // LoginViewModel and LoginWindow.
        var services = _services!;
        var vm = services.GetRequiredService<LoginViewModel>();
        var window = new LoginWindow
        {
            DataContext = vm
        };
        vm.LoginSucceeded += (_, _) =>
        {
            // The session user name and token are handed to the main view model and to both server
            // clients before the main window is built.
            var main = services.GetRequiredService<MainViewModel>();
            main.UserName = vm.SessionUserName;
            main.Token = vm.SessionToken;
            services.GetRequiredService<IFeeApiClient>().SetSession(vm.SessionUserName, vm.SessionToken);
            services.GetRequiredService<IFeeRealtimeClient>().SetSession(vm.SessionUserName, vm.SessionToken);
            var mainWindow = new MainWindow
            {
                DataContext = main
            };
            // Dialog handlers are wired before the window is shown, so no request is raised
            // unhandled.
            WireMain(desktop, mainWindow, main);
            SettingsViewModel.ApplyThemeFromOptions(services.GetRequiredService<FeeClientOptions>());
            // MainWindow is reassigned and the new window shown before the login window closes, so
            // an open window always exists during the switch.
            desktop.MainWindow = mainWindow;
            mainWindow.Show();
            window.Close();
            // Started after the window is visible. The returned task is not awaited here.
            main.InitializeAsync();
        };
        // From the login screen the settings dialog is owned by the login window.
        vm.OpenSettingsRequested += async (_, _) => await OpenSettingsAsync(window).ConfigureAwait(true);
        desktop.MainWindow = window;
        window.Show();
    }

    private void WireMain(IClassicDesktopStyleApplicationLifetime desktop, MainWindow main, MainViewModel mainVm)
    {
        // Confirmation prompts from the main view model open as dialogs owned by the main window.
        mainVm.ConfirmAsync = (title, message) =>
            ConfirmWindow.ShowAsync(main, title, message);
        mainVm.OpenSettingsRequested += async (_, _) => await OpenSettingsAsync(main).ConfigureAwait(true);
        // The lane configuration dialog is loaded before it is shown. A full RefreshWaysCommand
        // runs only when the dialog reports Saved.
        mainVm.LaneConfigRequested += async (_, _) =>
        {
            var dlgVm = new LaneConfigViewModel(_services!.GetRequiredService<IFeeApiClient>(), _services!.GetRequiredService<ILocalizationService>());
            var dlg = new LaneConfigWindow { DataContext = dlgVm };
            dlgVm.CloseRequested += (_, _) => dlg.Close();
            dlgVm.SearchDevicesRequested += async (_, _) =>
            {
                var loc = _services!.GetRequiredService<ILocalizationService>();
                // The search dialog gets a copy of the current lanes and the selected lane's
                // WayId, or 0 when no lane is selected.
                var searchVm = new DeviceSearchViewModel(loc, dlgVm.Lanes.ToList(),
                    dlgVm.SelectedLane?.WayId ?? 0);
                var searchWin = new DeviceSearchWindow { DataContext = searchVm };
                searchVm.CloseRequested += (_, _) => searchWin.Close();
                // Cleanup hangs off Closed rather than CloseRequested, so it also runs when the
                // window is closed from its title bar.
                searchWin.Closed += (_, _) => searchVm.Cleanup();
                await searchWin.ShowDialog(dlg).ConfigureAwait(true);
                // AppliedItem is null when the user closes the search without applying a device,
                // and then nothing is changed.
                var item = searchVm.AppliedItem;
                if (item != null)
                    await dlgVm.ApplyFoundDeviceAsync(item, searchVm.SaveAfterApply).ConfigureAwait(true);
            };
            await dlgVm.LoadAsync().ConfigureAwait(true);
            await dlg.ShowDialog(main).ConfigureAwait(true);
            if (dlgVm.Saved)
                await mainVm.RefreshWaysCommand.ExecuteAsync(null).ConfigureAwait(true);
        };
        mainVm.LogoutRequested += (_, _) =>
        {
            // The new login window is shown before the main window closes, for the same
            // always-one-window reason as in ShowLogin.
            ShowLogin(desktop);
            main.Close();
        };
        mainVm.OpenGateDialogRequested += async (_, _) =>
        {
            // The dialog opens only when a lane is selected. Its id, name, plate and unpaid amount
            // are copied from the lane at this moment.
            if (mainVm.SelectedWay == null)
                return;
            var way = mainVm.SelectedWay;
            var loc = _services!.GetRequiredService<ILocalizationService>();
            var dlgVm = new OpenGateViewModel(_services!.GetRequiredService<IFeeApiClient>(), loc,
                _services!.GetRequiredService<Configuration.ParkUiSettings>(),
                way.Id, way.Name, way.CarNo, way.AmountWaitPay);
            var dlg = new OpenGateWindow { DataContext = dlgVm };
            dlgVm.CloseRequested += (_, _) => dlg.Close();
            await dlgVm.LoadAsync().ConfigureAwait(true);
            await dlg.ShowDialog(main).ConfigureAwait(true);
            // SelectedType stays null when the dialog is dismissed without choosing an open type,
            // and then no gate command is sent.
            if (dlgVm.SelectedType is { } openType)
            {
                // Open type 1 needs a second confirmation that shows the plate and amount.
                // Declining it returns without opening the gate.
                if (openType == 1 &&
                    !await ConfirmWindow.ShowAsync(main,
                        loc["OpenGate.ArrearConfirmTitle"],
                        loc.Format("OpenGate.ArrearConfirmMessage", dlgVm.CarNo, dlgVm.AmountDisplayText),
                        loc["OpenGate.ArrearConfirmOk"])
                        .ConfigureAwait(true))
                    return;
                // A null reason is passed on as an empty string.
                await mainVm.ExecuteOpenAsync(openType, dlgVm.SelectedReason ?? "", dlgVm.Remark)
                    .ConfigureAwait(true);
            }
        };
        mainVm.ImagePreviewRequested += async (_, args) =>
            await ImagePreviewWindow.ShowAsync(main, args.Bitmap, args.Title).ConfigureAwait(true);
        // The edit is loaded for the selected lane. Only a saved edit triggers the soft refresh of
        // lanes.
        mainVm.ModifyPlateRequested += async (_, _) =>
        {
            if (mainVm.SelectedWay == null)
                return;
            var dlgVm = new ModifyPlateViewModel(_services!.GetRequiredService<IFeeApiClient>(),
                _services!.GetRequiredService<ILocalizationService>(), mainVm.SelectedWay.Id);
            var dlg = new ModifyPlateWindow { DataContext = dlgVm };
            dlgVm.CloseRequested += (_, _) => dlg.Close();
            await dlgVm.LoadAsync().ConfigureAwait(true);
            await dlg.ShowDialog(main).ConfigureAwait(true);
            if (dlgVm.Saved)
                await mainVm.SoftRefreshWaysAsync().ConfigureAwait(true);
            // SDK video is restarted whenever the dialog closes, whether or not anything was
            // saved.
            mainVm.RestartSdkVideo();
        };
        mainVm.AddCarRequested += async (_, _) =>
        {
            // The dialog receives the main view model's current lane collection.
            var dlgVm = new AddCarViewModel(_services!.GetRequiredService<IFeeApiClient>(),
                _services!.GetRequiredService<ILocalizationService>(), mainVm.Ways);
            var dlg = new AddCarWindow { DataContext = dlgVm };
            dlgVm.CloseRequested += (_, _) => dlg.Close();
            await dlgVm.LoadAsync().ConfigureAwait(true);
            await dlg.ShowDialog(main).ConfigureAwait(true);
        };
        mainVm.RecordsRequested += async (_, _) =>
        {
            var dlgVm = new RecordsViewModel(_services!.GetRequiredService<IFeeApiClient>(),
                _services!.GetRequiredService<ILocalizationService>());
            var dlg = new RecordsWindow { DataContext = dlgVm };
            dlgVm.CloseRequested += (_, _) => dlg.Close();
            // Record details open owned by the records dialog. They load using the records view's
            // current Kind and the clicked row's Id.
            dlgVm.DetailRequested += async (_, row) =>
            {
                var detailVm = new RecordDetailViewModel(_services!.GetRequiredService<IFeeApiClient>(),
                    _services!.GetRequiredService<ILocalizationService>(),
                    _services!.GetRequiredService<Configuration.FeeClientOptions>());
                var detailDlg = new RecordDetailWindow { DataContext = detailVm };
                detailVm.CloseRequested += (_, _) => detailDlg.Close();
                await detailVm.LoadAsync(dlgVm.Kind, row.Id).ConfigureAwait(true);
                await detailDlg.ShowDialog(dlg).ConfigureAwait(true);
            };
            // The first query runs before the dialog is shown, so it opens with results already
            // loaded.
            await dlgVm.QueryCommand.ExecuteAsync(null).ConfigureAwait(true);
            await dlg.ShowDialog(main).ConfigureAwait(true);
        };
        mainVm.CarsRequested += async (_, _) =>
        {
            var dlgVm = new CarsViewModel(_services!.GetRequiredService<IFeeApiClient>(),
                _services!.GetRequiredService<ILocalizationService>());
            var dlg = new CarsWindow { DataContext = dlgVm };
            dlgVm.CloseRequested += (_, _) => dlg.Close();
            dlgVm.CardRequested += async (_, row) =>
            {
                var cardVm = new CarCardViewModel(_services!.GetRequiredService<ILocalizationService>(), row);
                var cardDlg = new CarCardWindow { DataContext = cardVm };
                // Copies through the card window's own clipboard. When no top level or clipboard
                // is available the copy silently does nothing.
                cardVm.CopyTextAsync = async text =>
                {
                    var top = TopLevel.GetTopLevel(cardDlg);
                    var cb = top?.Clipboard;
                    if (cb == null)
                        return;
                    await cb.SetTextAsync(text).ConfigureAwait(true);
                };
                cardVm.CloseRequested += (_, _) => cardDlg.Close();
                await cardDlg.ShowDialog(dlg).ConfigureAwait(true);
            };
            // LoadAsync runs before the first query, and both finish before the dialog appears.
            await dlgVm.LoadAsync().ConfigureAwait(true);
            await dlgVm.QueryCommand.ExecuteAsync(null).ConfigureAwait(true);
            await dlg.ShowDialog(main).ConfigureAwait(true);
        };
        mainVm.WorkInfoRequested += async (_, _) =>
        {
            var loc = _services!.GetRequiredService<ILocalizationService>();
            // Print confirmations are not styled as dangerous and use the localized Ok label.
            var dlgVm = new WorkInfoViewModel(_services!.GetRequiredService<IFeeApiClient>(), loc,
                _services!.GetRequiredService<Configuration.ParkUiSettings>())
            {
                ConfirmPrintAsync = (title, message) =>
                    ConfirmWindow.ShowAsync(main, title, message, loc["Common.Ok"], danger: false)
            };
            var dlg = new WorkInfoWindow { DataContext = dlgVm };
            dlgVm.CloseRequested += (_, _) => dlg.Close();
            await dlgVm.LoadAsync().ConfigureAwait(true);
            await dlg.ShowDialog(main).ConfigureAwait(true);
            // When the shift was handed over, the client returns to a fresh login and closes the
            // main window.
            if (dlgVm.WorkedOff)
            {
                ShowLogin(desktop);
                main.Close();
            }
        };
        mainVm.LockScreenRequested += async (_, _) =>
        {
            var loc = _services!.GetRequiredService<ILocalizationService>();
            var dlgVm = new LockScreenViewModel(_services!.GetRequiredService<IFeeApiClient>(), loc, mainVm.UserName,
                mainVm.Token);
            var dlg = new LockScreenWindow { DataContext = dlgVm };
            // Close requests are honoured only once Unlocked is true.
            dlgVm.CloseRequested += (_, _) =>
            {
                if (dlgVm.Unlocked)
                    dlg.Close();
            };
            // Cancelling Closing blocks every other way of closing the window, including the title
            // bar, until the view model reports Unlocked.
            dlg.Closing += (_, e) =>
            {
                if (!dlgVm.Unlocked)
                    e.Cancel = true;
            };
            await dlg.ShowDialog(main).ConfigureAwait(true);
        };
    }

    /// <summary>
    /// Each call resolves a new transient SettingsViewModel. The owner is the login or main window,
    /// depending on which one raised the request.
    /// </summary>
    private async Task OpenSettingsAsync(Window owner)
    {
        var settingsVm = _services!.GetRequiredService<SettingsViewModel>();
        var dlg = new SettingsWindow { DataContext = settingsVm };
        settingsVm.CloseRequested += (_, _) => dlg.Close();
        await dlg.ShowDialog(owner).ConfigureAwait(true);
    }
}
