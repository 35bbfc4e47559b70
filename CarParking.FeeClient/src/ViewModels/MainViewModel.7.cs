/*
 * Drives the booth console: it pages through every lane the server lists, keeps only those the
 * device is granted, and picks a current lane. Changing that lane or opening the detail tabs
 * triggers a background reload of its extras. Picking a recognition record copies its image, plate
 * and metadata into the evidence preview. The free-pass, open-gate and recalculate commands each
 * check the current lane and show a toast for the server's answer, and recalculation sets CanPass,
 * which also gates the free-pass command.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.Notifications;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CarParking.Comm.Http;
using CarParking.Comm.Http.Response;
using CarParking.Comm.Pay;
using CarParking.Comm.WebSocket;
using CarParking.FeeClient.Services;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Views;
using CarParking.Service.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Semi.Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CarParking.FeeClient.ViewModels;

/// <summary>
/// 计费机主控台。
/// 加载自己的 Way → 免费 / 开闸 / 关闸 / 触发 / 组队 / 改牌 / 清 Way。
/// </summary>
public partial class MainViewModel : ViewModelBase
{
    /// <summary>
    /// Starts at four columns until ApplyWayGridColumns recomputes it from the board width after
    /// the lanes are loaded.
    /// </summary>
    [ObservableProperty] private int _wayGridColumns = 4;
    [ObservableProperty] private string _deviceModeHint = L("Nav.DeviceMode");
    [ObservableProperty] private string _connectionBadge = L("Conn.Checking");
    [ObservableProperty] private string _labelYuan = L("Nav.LabelYuan");
    [ObservableProperty] private string _offlineBadgeText = L("Nav.Offline");
    [ObservableProperty] private bool _isRealtimeConnected;
    /// <summary>
    /// Each change rebuilds the offline badge text through RefreshOfflineBadgeText.
    /// </summary>
    [ObservableProperty] private int _offlinePendingCount;

    /// <summary>
    /// Filled from the selected recognition record and disposed by the ClearEvidence command.
    /// </summary>
    [ObservableProperty] private Bitmap? _evidenceBitmap;
    [ObservableProperty] private string _evidencePlate = L("Evidence.Empty");
    [ObservableProperty] private string _evidenceMeta = "";
    [ObservableProperty] private bool _hasEvidencePreview;
    [ObservableProperty] private WayOcrRecordItem? _selectedOcrRecord;
    [ObservableProperty] private bool _hasStatusBar;
    [ObservableProperty] private bool _statusIsForbid;
    [ObservableProperty] private bool _statusIsLock;
    [ObservableProperty] private bool _statusIsAwaitPay;
    [ObservableProperty] private bool _statusIsConfirm;
    [ObservableProperty] private bool _hasLiveVideo;
    [ObservableProperty] private bool _moreInfoExpanded;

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
    /// Only tabs 1 and 2 reload the extras; tab 2 is the one ShowOcrTab opens. Nothing loads while
    /// no lane is selected.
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

    [RelayCommand]
    private void SelectOcrEvidence(WayOcrRecordItem? record)
    {
        if (record != null)
            SelectedOcrRecord = record;
    }

    [RelayCommand] private void ClearEvidence() => DisposeEvidenceBitmap();

    /// <summary>识别区「查看图像」：切换到识别记录页。</summary>
    [RelayCommand] private void ShowOcrTab() => DetailTabIndex = 2;

    [RelayCommand] private void PreviewEntryImage() => OpenCapturePreview(EntryBitmap, CarNo);
    [RelayCommand] private void PreviewCaptureImage() => OpenCapturePreview(CaptureBitmap, CarNo);

    [RelayCommand] private void PreviewEvidenceImage() =>
        OpenCapturePreview(EvidenceBitmap, EvidencePlate);

    [RelayCommand]
    private void SelectWay(WayInfo? way)
    {
        if (way != null)
            SelectedWay = way;
    }

    // ---------------- 数据加载 ----------------

    [RelayCommand]
    private async Task RefreshWaysAsync()
    {
        // The loop stops once the loaded count reaches TotalElements, or when a page comes back
        // empty, which guards against a total that never arrives. For example, a total of 120
        // takes three requests of 50, 50 and 20.
        const int batchSize = 50;
        var skip = 0;
        var loaded = 0;
        var total = 0;
        var list = new List<WayDto>();

        do
        {
            var resp = await Http.ListWaysAsync(skip, batchSize);
            if (resp.Code != HttpConstants.Success)
            {
                // On any failed page the whole refresh stops, and the lanes already shown stay
                // unchanged.
                Toast.ShowError(resp.Msg);
                return;
            }

            var page = resp.Data;
            total = page.TotalElements;
            if (page.Content.Count == 0)
                break;

            list.AddRange(page.Content);
            loaded += page.Content.Count;
            // The skip value counts pages requested so far, not items, and goes up by one per
            // batch.
            skip++;
        }
        while (loaded < total);

        // When no granted list is present, every listed lane is allowed.
        var allowed = Iot.GrantedWays ?? list;
        var filtered = list.Where(c => allowed.Any(x => x.Id == c.Id)).ToList();
        ApplyWays(filtered);

        // True when a lane was current but is no longer among the allowed lanes, so the selection
        // must move.
        var idChanged = !string.IsNullOrEmpty(WayId) && filtered.All(c => c.Id != WayId);
        if (Ways.Count == 0)
        {
            // With no lanes, a placeholder lane with an empty Id is selected, and the lane
            // commands then reject it with the NoWayId warning.
            WayId = "";
            WayName = _loc.Format("Nav.Ongate", "?");
            SelectedWay = new WayInfo { Id = "", Name = WayName };
        }
        else if (string.IsNullOrEmpty(WayId) || idChanged)
        {
            SelectedWay = Ways.First();
        }

        // Posted at Loaded priority so the column count is worked out after the pending layout
        // pass, once the new lane tiles are in place.
        Dispatcher.UIThread.Post(() => ApplyWayGridColumns(GridBoardWidth),
            DispatcherPriority.Loaded);
    }

    // ---------------- Way 控制 ----------------

    [RelayCommand(CanExecute = nameof(CanPass))]
    private async Task FreePassAsync()
    {
        // Needs a lane with a non-blank Id and a loaded billing price before it contacts the
        // server.
        var way = GetCurrentOrSelectedWay();
        if (way == null || string.IsNullOrWhiteSpace(way.Id))
        {
            Toast.Show(_loc["Error.NoWayId"], NotificationType.Warning);
            return;
        }
        if (!HasBillingPrice)
        {
            Toast.Show(_loc["Error.PriceLoading"], NotificationType.Warning);
            return;
        }

        try
        {
            var resp = await Http.AreaControlAsync(way.Id);
            if (resp == null || resp.Code != HttpConstants.Success)
            {
                Toast.ShowError(resp?.Msg ?? _loc["Error.FreeOpen"]);
                return;
            }

            Toast.Show(resp.Msg ?? _loc["Info.FreeOpen"], NotificationType.Success);
            StopLiveVideo();
            IsLiveActive = false;
            // Clears the state first, then applies the status the server sent back, if there is
            // one.
            RefreshState(null);
            var statusInfo = resp.Data?.WayStatusInfo;
            if (statusInfo != null)
                ApplyState(statusInfo);
        }
        catch
        {
            // Http 已 Toast；logout 时窗口关闭会取消异步
        }
    }

    /// <summary>「开闸」：向闸机发开闸指令。</summary>
    [RelayCommand]
    private async Task RequestOpenGate(WayInfo? way)
    {
        // A command parameter takes priority; without one, the current or selected lane is used.
        // Unlike free pass, this does not check the billing price or CanPass.
        if (way == null)
            way = GetCurrentOrSelectedWay();
        if (way == null || string.IsNullOrEmpty(way.Id))
        {
            Toast.Show(_loc["Error.NoWayId"], NotificationType.Warning);
            return;
        }

        try
        {
            var resp = await Http.OpenGateAsync(way.Id);
            if (resp == null || resp.Code != HttpConstants.Success)
            {
                Toast.ShowError(resp?.Msg ?? _loc["Error.OpenGate"]);
                return;
            }

            Toast.Show(resp.Msg ?? _loc["Info.OpenGateSent"], NotificationType.Success);
        }
        catch
        {
            // Http 已 Toast；logout 时窗口关闭会取消异步
        }
    }

    /// <summary>
    /// Recalculation runs only when the lane has an unpaid-leave amount (HasNotHnr) and the
    /// operator confirms the dialog. The plate is trimmed before it is sent.
    /// </summary>
    [RelayCommand]
    private async Task RecalcAsync()
    {
        var way = GetCurrentOrSelectedWay();
        if (way == null || string.IsNullOrWhiteSpace(way.Id))
        {
            Toast.Show(_loc["Error.NoWayId"], NotificationType.Warning);
            return;
        }
        if (!HasBillingPrice)
        {
            Toast.Show(_loc["Error.PriceLoading"], NotificationType.Warning);
            return;
        }
        if (!way.HasNotHnr)
        {
            Toast.Show(_loc["Error.NoRecalcNeeded"] + " " + _loc["Way.LeftCount"] + $"={way.HasNot}", NotificationType.Warning);
            return;
        }
        var result = Dialog.Show(_loc["Dialog.RecalcMsg"], _loc["Dialog.RecalcTitle"]);
        if (result is not DialogResult.Yes)
            return;
        var carNo = CarNo.Trim();
        try
        {
            var resp = await Http.AreaControlCalcAsync(way.Id, carNo);
            if (resp?.Data?.WayInfo == null)
            {
                Toast.Show(_loc["Error.NoRecalcData"], NotificationType.Warning);
                return;
            }
            GateFee = resp.Data.WayInfo.NotHnrFee;
            GateMinFace = resp.Data.WayInfo.MinFace;
            // The car may leave when the returned minimum payment is zero or the car is a VIP. For
            // example, MinFace 5 for a non-VIP leaves CanPass false.
            CanPass = GateMinFace == 0 || resp.Data.IsVip;
            Toast.Show(
                CanPass ? _loc["Info.RecalcPass"] : _loc["Info.RecalcNoPass"],
                CanPass ? NotificationType.Success : NotificationType.Warning);
        }
        catch
        {
            // Http 已 Toast
        }
    }
}
