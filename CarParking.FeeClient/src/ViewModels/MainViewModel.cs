/*
 * Holds the state behind the cashier's main screen and wires it to live inputs. The constructor
 * keeps the injected services and subscribes handlers to events from the message broker client,
 * the realtime client, the lane cameras, the device sessions and the local plate pipeline. Each
 * `[ObservableProperty]` field becomes a public property with change notification through the
 * CommunityToolkit source generator, and the view binds to those properties. Label strings start
 * empty and are filled by `RefreshLocalizedChrome`, both at construction and after every culture
 * change. Gate, record, car and settings dialogs are requested through events, and confirmations
 * go through the `ConfirmAsync` delegate.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CarParking.FeeClient.Camera;
using CarParking.FeeClient.Device;
using CarParking.FeeClient.Localization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CarParking.FeeClient.Services;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Models;
using System.Threading;

namespace CarParking.FeeClient.ViewModels;

public partial class MainViewModel : ViewModelBase
{
    /// <summary>
    /// Injected services are kept for the object's lifetime and are never reassigned, since they
    /// are readonly.
    /// </summary>
    private readonly IFeeApiClient _api;
    private readonly IFeeMqttClient _mqtt;
    private readonly IFeeRealtimeClient _realtime;
    private readonly FeeClientOptions _options;
    private readonly ILaneCameraManager _cameras;
    private readonly IDeviceSessionManager _devices;
    private readonly LocalPlatePipeline _platePipeline;
    private readonly IDeviceCallbackClient _callback;
    private readonly IOfflineEventQueue _offlineQueue;
    private readonly ILocalizationService _loc;
    private readonly RemainLedTcpPusher _remainLedPusher;
    private readonly ParkUiSettings _parkUi;
    private bool _offlineQueueTagged;
    /// <summary>
    /// Each field below gets a generated PascalCase property, such as `ShowParkIncome`, which
    /// raises PropertyChanged only when the new value differs from the old one.
    /// </summary>
    [ObservableProperty] private bool _showParkIncome;
    [ObservableProperty] private WayInfo? _selectedWay;
    [ObservableProperty] private int _detailTabIndex;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _currentHasAmount;
    [ObservableProperty] private bool _currentIsExit;
    [ObservableProperty] private bool _hasEntryImage;
    [ObservableProperty] private bool _hasCaptureImage;
    [ObservableProperty] private Bitmap? _currentEntryBitmap;
    [ObservableProperty] private Bitmap? _currentCaptureBitmap;
    [ObservableProperty] private bool _isLocked;
    [ObservableProperty] private bool _hasSelectedWay;
    [ObservableProperty] private bool _isRealtimeConnected;
    [ObservableProperty] private int _offlinePendingCount;
    [ObservableProperty] private Bitmap? _evidenceBitmap;
    [ObservableProperty] private bool _hasEvidencePreview;
    [ObservableProperty] private WayOcrRecordItem? _selectedOcrRecord;
    [ObservableProperty] private bool _hasStatusBar;
    [ObservableProperty] private bool _statusIsForbid;
    [ObservableProperty] private bool _statusIsLock;
    [ObservableProperty] private bool _statusIsAwaitPay;
    [ObservableProperty] private bool _statusIsConfirm;
    [ObservableProperty] private bool _hasLiveVideo;
    [ObservableProperty] private bool _moreInfoExpanded;
    private CancellationTokenSource? _detailImageCts;
    private int _detailLoadSeq;
    private bool _realtimeConnectedEver;

    /// <summary>
    /// The services are stored first, then handlers are attached. Because each service's event
    /// holds a reference to this object, the object stays reachable as long as those services are.
    /// </summary>
    public MainViewModel(
        IFeeApiClient api,
        IFeeMqttClient mqtt,
        IFeeRealtimeClient realtime,
        FeeClientOptions options,
        ILaneCameraManager cameras,
        IDeviceSessionManager devices,
        LocalPlatePipeline platePipeline,
        IDeviceCallbackClient callback,
        IOfflineEventQueue offlineQueue,
        ILocalizationService loc,
        RemainLedTcpPusher remainLedPusher,
        ParkUiSettings parkUi)
    {
        _api = api;
        _mqtt = mqtt;
        _realtime = realtime;
        _options = options;
        _cameras = cameras;
        _devices = devices;
        _platePipeline = platePipeline;
        _callback = callback;
        _offlineQueue = offlineQueue;
        _loc = loc;
        _remainLedPusher = remainLedPusher;
        _parkUi = parkUi;
        // The localization service is exposed again as a public get-only property so bindings can
        // reach it. It is assigned only here.
        Loc = loc;
        _mqtt.WayMessageReceived += OnMqttWayMessage;
        // The lambda drops the sender and passes the broker client's status text straight to
        // `AppendStatus`.
        _mqtt.StatusChanged += (_, msg) => AppendStatus(msg);
        _realtime.WayMessageReceived += OnSignalRWay;
        _realtime.SpaceMessageReceived += OnSignalRSpace;
        _realtime.StatusChanged += OnRealtimeStatus;
        _realtime.Reconnected += OnRealtimeReconnected;
        _cameras.PreviewFrameReady += OnCameraPreview;
        _cameras.StatusChanged += OnCameraStatus;
        _cameras.PlateRecognized += OnLocalPlate;
        _devices.StatusChanged += OnDeviceStatus;
        _platePipeline.PlateHandled += OnPlateHandled;

        // Labels are filled once before any culture change happens. Otherwise every label would
        // show the empty string it was declared with.
        RefreshLocalizedChrome();
        // The order matters on a culture change. Screen labels are refreshed first, then each
        // lane's localized properties, then `SyncCurrent` re-applies the selected lane, which may
        // be null. Finally, detail extras are reloaded for a selected lane.
        _loc.CultureChanged += (_, _) =>
        {
            RefreshLocalizedChrome();
            // `Ways` is safe to enumerate here because property initializers run before the
            // constructor body, so the collection already exists, even if it is empty.
            foreach (var w in Ways)
            {
                w.NotifyLocalizedPropertiesChanged();
            }
            SyncCurrent(SelectedWay);
            if (SelectedWay != null)
            {
                // The task is discarded, so the handler returns without waiting, and any exception
                // from the load is not observed at this point.
                _ = LoadDetailExtrasAsync(SelectedWay);
            }
        };
    }

    /// <summary>
    /// True when either `Device.Mode` or `Camera.ControlMode` equals "Local", ignoring case. A
    /// missing section yields null through `?.`, and comparing null with "Local" is false. For
    /// example, Mode "local" with no Camera section gives true.
    /// </summary>
    private bool IsLocalDeviceMode =>
        string.Equals(_options.Device?.Mode, "Local", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(_options.Camera?.ControlMode, "Local", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Recomputed from the options on every read. It raises no change notification, so a binding
    /// sees only the value at the time it reads.
    /// </summary>
    public bool UseSdkVideo => IsLocalDeviceMode;

    public IDeviceSessionManager DeviceSessions => _devices;

    /// <summary>
    /// Defaults to true when the Device section is absent, because `?.` yields null and `?? true`
    /// replaces it.
    /// </summary>
    private bool FallbackToApi => _options.Device?.FallbackToApi ?? true;

    public ILocalizationService Loc { get; }

    /// <summary>
    /// The collections are get-only and created once. Code changes their contents, and the view
    /// follows through CollectionChanged rather than through property replacement.
    /// </summary>
    public ObservableCollection<WayInfo> Ways { get; } = new();
    public ObservableCollection<WayOcrRecordItem> OcrRecords { get; } = new();
    public ObservableCollection<WayEventItem> WayEvents { get; } = new();
    public ObservableCollection<WayOcrRecordItem> OcrPreview { get; } = new();

    [ObservableProperty] private string _evidencePlate = "";
    [ObservableProperty] private string _evidenceMeta = "";

    /// <summary>
    /// These flags are plain getters over `Count`. They raise no PropertyChanged of their own, so a
    /// bound view refreshes them only when something raises a notification for these names.
    /// </summary>
    public bool HasOcrRecords => OcrRecords.Count > 0;
    public bool HasWayEvents => WayEvents.Count > 0;
    public bool HasOcrPreview => OcrPreview.Count > 0;

    /// <summary>摄像机实时流时抓拍图缩小为右上角缩略。</summary>
    public bool CaptureThumbCompact => HasLiveVideo;

    /// <summary>实时流且无抓拍时，隐藏无图占位（抓拍到后显示缩略图）。</summary>
    public bool ShowCaptureSlot => !HasLiveVideo || HasCaptureImage;

    /// <summary>
    /// `ShowDualImageGrid` repeats `ShowCaptureSlot`, and `ShowEntryOnlyImage` is its negation, so
    /// exactly one layout is shown. With live video and no capture, `ShowCaptureSlot` is false, so
    /// only the entry image is shown. Once a capture arrives, both images are shown.
    /// </summary>
    public bool ShowDualImageGrid => ShowCaptureSlot;

    public bool ShowEntryOnlyImage => !ShowCaptureSlot;

    /// <summary>
    /// Localized label texts start empty and are set by `RefreshLocalizedChrome`.
    /// </summary>
    [ObservableProperty] private string _windowTitle = "";
    [ObservableProperty] private string _brandTitle = "";
    [ObservableProperty] private string _navLaneManage = "";
    [ObservableProperty] private string _navLaneConfig = "";
    [ObservableProperty] private string _navRecords = "";
    [ObservableProperty] private string _navCars = "";
    [ObservableProperty] private string _navWorkInfo = "";
    [ObservableProperty] private string _navSettings = "";
    [ObservableProperty] private string _navRefresh = "";
    [ObservableProperty] private string _navLock = "";
    [ObservableProperty] private string _navLogout = "";
    [ObservableProperty] private string _operatorText = "";
    [ObservableProperty] private string _labelPlate = "";
    [ObservableProperty] private string _labelCarType = "";
    [ObservableProperty] private string _labelRemark = "";
    [ObservableProperty] private string _btnOpenGate = "";
    [ObservableProperty] private string _btnCloseGate = "";
    [ObservableProperty] private string _btnRecognize = "";
    [ObservableProperty] private string _btnAddCar = "";
    [ObservableProperty] private string _btnModifyPlate = "";
    [ObservableProperty] private string _btnClearCar = "";
    [ObservableProperty] private string _btnMore = "";
    [ObservableProperty] private string _badgeForbid = "";
    [ObservableProperty] private string _badgeLongOpen = "";
    [ObservableProperty] private string _parkInfo = "";
    [ObservableProperty] private string _parkTotalLots = "";
    [ObservableProperty] private string _parkRemainLots = "";
    [ObservableProperty] private string _parkUsedLots = "";
    [ObservableProperty] private string _parkCurrentPay = "";
    /// <summary>
    /// Money texts start as "0.00", and the current-vehicle fields start at "—" until a lane's data
    /// is applied.
    /// </summary>
    [ObservableProperty] private string _todayIncomeText = "0.00";
    [ObservableProperty] private string _tabDetail = "";
    [ObservableProperty] private string _tabVehicle = "";
    [ObservableProperty] private string _tabOcr = "";
    [ObservableProperty] private string _tabEvents = "";
    [ObservableProperty] private string _labelWayName = "";
    [ObservableProperty] private string _labelDirection = "";
    [ObservableProperty] private string _labelInTime = "";
    [ObservableProperty] private string _labelEntryWay = "";
    [ObservableProperty] private string _labelEntryImage = "";
    [ObservableProperty] private string _labelCaptureImage = "";
    [ObservableProperty] private string _labelDuration = "";
    [ObservableProperty] private string _labelAmountDue = "";
    [ObservableProperty] private string _labelPaid = "";
    [ObservableProperty] private string _labelDiscount = "";
    [ObservableProperty] private string _labelWaitPay = "";
    [ObservableProperty] private string _labelCamera = "";
    [ObservableProperty] private string _labelDetailRemark = "";
    [ObservableProperty] private string _btnOpenPass = "";
    [ObservableProperty] private string _btnFreePass = "";
    [ObservableProperty] private string _btnRecalc = "";
    [ObservableProperty] private string _ocrEmptyText = "";
    [ObservableProperty] private string _eventsEmptyText = "";
    [ObservableProperty] private string _labelRecentOcr = "";
    [ObservableProperty] private string _btnViewAll = "";
    [ObservableProperty] private string _labelEvidence = "";
    [ObservableProperty] private string _btnClearEvidence = "";
    [ObservableProperty] private string _labelNoImage = "";
    [ObservableProperty] private string _labelStatusForbid = "";
    [ObservableProperty] private string _labelStatusLock = "";
    [ObservableProperty] private string _labelStatusPay = "";
    [ObservableProperty] private string _labelStatusConfirm = "";
    [ObservableProperty] private string _labelMoreInfo = "";
    [ObservableProperty] private string _tabAddCar = "";
    [ObservableProperty] private string _addCarHint = "";
    [ObservableProperty] private string _btnOpenAddCar = "";
    [ObservableProperty] private string _tabLog = "";
    [ObservableProperty] private string _logHint = "";
    [ObservableProperty] private string _btnOpenRecords = "";
    [ObservableProperty] private string _tabReg = "";
    [ObservableProperty] private string _regHint = "";
    [ObservableProperty] private string _btnOpenCars = "";
    [ObservableProperty] private string _statusText = "";
    [ObservableProperty] private string _userName = "";
    [ObservableProperty] private string _token = "";
    [ObservableProperty] private string _currentCarNo = "—";
    [ObservableProperty] private string _currentCarType = "—";
    [ObservableProperty] private string _currentAmount = "0.00";
    [ObservableProperty] private string _currentAmountTotal = "0.00";
    [ObservableProperty] private string _currentPaid = "0.00";
    [ObservableProperty] private string _currentDiscount = "0.00";
    [ObservableProperty] private string _currentRemark = "";
    [ObservableProperty] private string _currentWayName = "—";
    [ObservableProperty] private string _currentWayType = "—";
    [ObservableProperty] private string _currentInTime = "—";
    [ObservableProperty] private string _currentEntryWay = "—";
    [ObservableProperty] private string _currentParkingDuration = "—";
    [ObservableProperty] private string _currentCameraInfo = "—";
    [ObservableProperty] private string _spaceText = "";
    [ObservableProperty] private string _totalLotsText = "—";
    [ObservableProperty] private string _usedLotsText = "—";
    [ObservableProperty] private string _remainLotsText = "—";
    [ObservableProperty] private string _detailHint = "";
    /// <summary>
    /// The lane grid starts with two columns.
    /// </summary>
    [ObservableProperty] private int _wayGridColumns = 2;

    [ObservableProperty] private string _deviceModeHint = "";
    [ObservableProperty] private string _connectionBadge = "";
    [ObservableProperty] private string _labelYuan = "";
    [ObservableProperty] private string _offlineBadgeText = "";

    /// <summary>
    /// The view opens dialogs and previews by handling these events. The preview event carries the
    /// bitmap together with a title string.
    /// </summary>
    public event EventHandler<(Bitmap Bitmap, string Title)>? ImagePreviewRequested;
    public event EventHandler? OpenSettingsRequested;
    public event EventHandler? LogoutRequested;
    public event EventHandler? OpenGateDialogRequested;
    public event EventHandler? ModifyPlateRequested;
    public event EventHandler? AddCarRequested;
    public event EventHandler? RecordsRequested;
    public event EventHandler? CarsRequested;
    public event EventHandler? WorkInfoRequested;
    public event EventHandler? LockScreenRequested;
    public event EventHandler? LaneConfigRequested;

    /// <summary>
    /// This stays null until a subscriber sets it, so callers must check it before awaiting. It
    /// takes two strings and returns a task that yields true or false.
    /// </summary>
    public Func<string, string, Task<bool>>? ConfirmAsync { get; set; }

    /// <summary>
    /// True only when a lane is selected and that lane reports a car number. A null `SelectedWay`
    /// short-circuits to false before `HasCarNo` is read. Recalculation uses the same condition.
    /// </summary>
    public bool CanPass => SelectedWay is not null && SelectedWay.HasCarNo;
    public bool CanRecalc => CanPass;

    /// <summary>
    /// Marks only the lane whose Id matches as selected, so a different WayInfo instance with the
    /// same Id still highlights the right tile. The extras load is not awaited, so the setter
    /// returns at once.
    /// </summary>
    partial void OnSelectedWayChanged(WayInfo? value)
    {
        foreach (var w in Ways)
            w.IsSelected = value != null && w.Id == value.Id;
        SyncCurrent(value);
        _ = LoadDetailExtrasAsync(value);
        NotifyPassAvailability();
    }

    /// <summary>
    /// Only tabs 1 (OCR history, the one ShowOcrTab opens) and 2 (events) reload the extras.
    /// Nothing loads while no lane is selected.
    /// </summary>
    partial void OnDetailTabIndexChanged(int value)
    {
        if (SelectedWay == null)
            return;
        if (value is 1 or 2)
            _ = LoadDetailExtrasAsync(SelectedWay);
    }

    partial void OnUserNameChanged(string value) =>
        OperatorText = _loc.Format("Nav.Operator", value);

    partial void OnHasCaptureImageChanged(bool value) => NotifyCaptureLayoutChanged();

    partial void OnOfflinePendingCountChanged(int value) => RefreshOfflineBadgeText();

    /// <summary>
    /// A null selection is ignored, so the last evidence stays on screen. Metadata joins only the
    /// non-blank parts: card "A1" and time "10:00" give "A1 · 10:00", and a blank card gives just
    /// "10:00".
    /// </summary>
    partial void OnSelectedOcrRecordChanged(WayOcrRecordItem? value)
    {
        if (value == null)
            return;
        // Uses reference equality, so only this exact record instance is highlighted, even if
        // another record holds the same data.
        foreach (var r in OcrRecords)
            r.IsSelected = ReferenceEquals(r, value);
        EvidenceBitmap = value.Image;
        EvidencePlate = value.CarNo;
        EvidenceMeta = string.Join(" · ", new[] { value.Card, value.Time }.Where(s => !string.IsNullOrWhiteSpace(s)));
        HasEvidencePreview = true;
    }

    partial void OnHasLiveVideoChanged(bool value) => NotifyCaptureLayoutChanged();
}
