/*
 * Drives the toll-booth main window's state. InitializeAsync runs a server handshake, then checks
 * client version and device ownership. Only when all of them pass does it apply the park UI flags,
 * load lanes and connect realtime. RefreshWaysAsync rebuilds Ways, reselects a lane, and starts
 * the space, income, realtime-group and camera syncs without awaiting them. Selecting a lane flows
 * through SyncCurrent into the detail fields, status flags and image loads, while
 * LoadDetailExtrasAsync fills the OCR or events tab. Late image and detail results are dropped
 * through a cancellation token, a load sequence number and a check of the selected lane's Id.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Services;
using CarParking.FeeClient.Views;

namespace CarParking.FeeClient.ViewModels;

public partial class MainViewModel : ViewModelBase
{
    /// <summary>
    /// The pipeline and realtime service get the user name and token before any network call. Each
    /// failed check returns early with its message in StatusText, so lanes are never loaded and
    /// realtime never connects unless handshake, version and ownership all pass.
    /// </summary>
    public async Task InitializeAsync()
    {
        _platePipeline.SetUserName(UserName);
        _realtime.SetSession(UserName, Token);

        var (ok, msg, handshake) = await _api.HandshakeAsync().ConfigureAwait(true);
        if (!ok || handshake == null)
        {
            // A blank or whitespace server message falls back to the generic handshake-failure
            // text; otherwise the message is embedded in the formatted one.
            StatusText = string.IsNullOrWhiteSpace(msg)
                ? _loc["Status.HandshakeFail"]
                : _loc.Format("Status.HandshakeFailWithMsg", msg);
            return;
        }

        if (!ClientVersionGuard.TryValidate(handshake.MinClientVersion, ClientVersionInfo.Current, out var versionError))
        {
            StatusText = versionError;
            return;
        }

        if (!DeviceOwnershipGuard.TryValidate(handshake.DeviceOwnership, _options, handshake.CallbackTokenRequired,
                out var ownershipError, handshake.CallbackTokenFingerprint))
        {
            StatusText = ownershipError;
            return;
        }

        // The handshake flags go into _parkUi first and ShowParkIncome is read back from it. When
        // income is hidden, the text is reset to a formatted zero so no earlier amount stays on
        // screen.
        _parkUi.Apply(handshake.ShowTodayIncome, handshake.IsNeedReason);
        ShowParkIncome = _parkUi.ShowIncome;
        if (!ShowParkIncome)
            TodayIncomeText = MoneyFormat.Format(0m);

        RefreshDeviceModeHint();
        // A non-recommended path only appends a note to the status; startup still continues.
        if (!handshake.RecommendedPath)
            AppendStatus(_loc.Format("Status.NotRecommendedPath", handshake.RecommendedPathDoc));

        // A previous session's connection is dropped first, so the lane load joins no groups on
        // it. Lanes are loaded and awaited before realtime connects.
        await _realtime.DisconnectAsync().ConfigureAwait(true);
        await RefreshWaysAsync().ConfigureAwait(true);
        await ConnectRealtimeAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Reassigns every label from the current _loc values. It also recomputes the device-mode hint,
    /// connection badge and offline badge, since they hold localized text too.
    /// </summary>
    private void RefreshLocalizedChrome()
    {
        WindowTitle = _loc["App.MainTitle"];
        BrandTitle = _loc["App.Title"];
        NavLaneManage = _loc["Nav.LaneManage"];
        NavLaneConfig = _loc["Nav.LaneConfig"];
        NavRecords = _loc["Nav.Records"];
        NavCars = _loc["Nav.Cars"];
        NavWorkInfo = _loc["Nav.WorkInfo"];
        NavSettings = _loc["Nav.Settings"];
        NavRefresh = _loc["Nav.Refresh"];
        NavLock = _loc["Nav.Lock"];
        NavLogout = _loc["Nav.Logout"];
        OperatorText = _loc.Format("Nav.Operator", UserName);
        LabelPlate = _loc["Way.Plate"];
        LabelCarType = _loc["Way.CarType"];
        LabelRemark = _loc["Way.Remark"];
        BtnOpenGate = _loc["Way.OpenGate"];
        BtnCloseGate = _loc["Way.CloseGate"];
        BtnRecognize = _loc["Way.Recognize"];
        BtnAddCar = _loc["Way.AddCar"];
        BtnModifyPlate = _loc["Way.ModifyPlate"];
        BtnClearCar = _loc["Way.ClearCar"];
        BtnMore = _loc["Way.More"];
        BadgeForbid = _loc["Way.ForbidPass"];
        BadgeLongOpen = _loc["Way.LongOpen"];
        ParkInfo = _loc["Park.Info"];
        ParkTotalLots = _loc["Park.TotalLots"];
        ParkRemainLots = _loc["Park.RemainLots"];
        ParkUsedLots = _loc["Park.UsedLots"];
        ParkCurrentPay = _loc["Park.CurrentPay"];
        TabDetail = _loc["Detail.Tab"];
        TabVehicle = _loc["Detail.TabVehicle"];
        TabOcr = _loc["Detail.TabOcr"];
        TabEvents = _loc["Detail.TabEvents"];
        DetailHint = _loc["Detail.Hint"];
        LabelWayName = _loc["Detail.WayName"];
        LabelDirection = _loc["Detail.Direction"];
        LabelInTime = _loc["Detail.InTime"];
        LabelEntryWay = _loc["Detail.EntryWay"];
        LabelEntryImage = _loc["Detail.EntryImage"];
        LabelCaptureImage = _loc["Detail.CaptureImage"];
        LabelDuration = _loc["Detail.Duration"];
        LabelAmountDue = _loc["Detail.AmountDue"];
        LabelPaid = _loc["Detail.Paid"];
        LabelDiscount = _loc["Detail.Discount"];
        LabelWaitPay = _loc["Detail.WaitPay"];
        LabelCamera = _loc["Detail.Camera"];
        LabelDetailRemark = _loc["Detail.Remark"];
        BtnOpenPass = _loc["Detail.OpenPass"];
        BtnFreePass = _loc["Detail.FreePass"];
        BtnRecalc = _loc["Detail.Recalc"];
        OcrEmptyText = _loc["Detail.OcrEmpty"];
        EventsEmptyText = _loc["Detail.EventsEmpty"];
        LabelRecentOcr = _loc["Detail.RecentOcr"];
        BtnViewAll = _loc["Detail.ViewAll"];
        LabelEvidence = _loc["Detail.Evidence"];
        BtnClearEvidence = _loc["Detail.ClearEvidence"];
        LabelNoImage = _loc["Detail.NoImage"];
        LabelStatusForbid = _loc["Detail.StatusForbid"];
        LabelStatusLock = _loc["Detail.StatusLock"];
        LabelStatusPay = _loc["Detail.StatusPay"];
        LabelStatusConfirm = _loc["Detail.StatusConfirm"];
        LabelMoreInfo = _loc["Detail.MoreInfo"];
        TabAddCar = _loc["Detail.AddCarTab"];
        AddCarHint = _loc["Detail.AddCarHint"];
        BtnOpenAddCar = _loc["Detail.OpenAddCar"];
        TabLog = _loc["Detail.LogTab"];
        LogHint = _loc["Detail.LogHint"];
        BtnOpenRecords = _loc["Detail.OpenRecords"];
        TabReg = _loc["Detail.RegTab"];
        RegHint = _loc["Detail.RegHint"];
        BtnOpenCars = _loc["Detail.OpenCars"];
        // LabelYuan comes from FeeCurrency.Unit rather than _loc, so it follows the currency
        // settings that RefreshSpaceAsync applies.
        LabelYuan = FeeCurrency.Unit;
        RefreshDeviceModeHint();
        RefreshConnectionBadge();
        RefreshOfflineBadgeText();
        // StatusText is only replaced when it is blank or is a ready text (either fixed literal or
        // the current localized value). Any other message, such as an error, survives a relabel.
        if (string.IsNullOrWhiteSpace(StatusText) ||
            StatusText is "就绪" or "Ready" ||
            StatusText == _loc["Common.Ready"])
            StatusText = _loc["Common.Ready"];
    }

    private void RefreshDeviceModeHint()
    {
        DeviceModeHint = IsLocalDeviceMode
            ? _loc["Status.DeviceModeLocal"]
            : _loc["Status.DeviceModeRemote"];
    }

    /// <summary>
    /// _realtimeConnectedEver latches true the first time a connection is seen. Example: connected
    /// then dropped shows RealtimeReconnecting, while never having connected shows NotConnected.
    /// </summary>
    private void RefreshConnectionBadge()
    {
        if (_realtime.IsConnected)
        {
            _realtimeConnectedEver = true;
            ConnectionBadge = _loc["Status.RealtimeConnected"];
        }
        else if (_realtimeConnectedEver)
            ConnectionBadge = _loc["Status.RealtimeReconnecting"];
        else
            ConnectionBadge = _loc["Status.NotConnected"];
    }

    private void RefreshOfflineBadgeText() =>
        OfflineBadgeText = _loc.Format("Status.OfflineBadge", OfflinePendingCount);

    /// <summary>
    /// Negative remaining counts are clamped to zero for both display and the LED push; total and
    /// used pass through unchanged. Example: total 100, used 103, remain -3 displays 100, 103, 0.
    /// </summary>
    private void ApplySpace(int total, int used, int remain)
    {
        if (remain < 0) remain = 0;
        TotalLotsText = total.ToString();
        UsedLotsText = used.ToString();
        RemainLotsText = remain.ToString();
        SpaceText = _loc.Format("Park.Space", total, used, remain);

        _remainLedPusher.PushFireAndForget(total, used, remain);
    }

    /// <summary>
    /// Failures are appended to the status rather than replacing it, so the lane-load message stays
    /// visible. Display type and country code are applied before LabelYuan is read and before
    /// income is formatted, so both use the new unit.
    /// </summary>
    private async Task RefreshSpaceAsync()
    {
        try
        {
            var (ok, msg, space) = await _api.GetSpaceAsync().ConfigureAwait(true);
            if (!ok || space == null)
            {
                AppendStatus(string.IsNullOrWhiteSpace(msg) ? _loc["Status.SpaceFail"] : msg);
                return;
            }

            FeeCurrency.ApplyDisplayType(space.CurrencyDisplayType);
            FeeCurrency.ApplyCountryCode(space.CountryCode);
            LabelYuan = FeeCurrency.Unit;
            ApplySpace(space.Total, space.Used, space.Remain);
            ApplyTodayIncome(space.ShowTodayIncome, space.TodayIncome);
        }
        catch (Exception ex)
        {
            AppendStatus(_loc.Format("Status.SpaceError", ex.Message));
        }
    }

    /// <summary>
    /// Makes the same GetSpaceAsync request as RefreshSpaceAsync but only updates currency and
    /// income. RefreshWaysAsync starts both, so the space endpoint is called twice per lane
    /// refresh.
    /// </summary>
    private async Task RefreshTodayIncomeAsync()
    {
        try
        {
            var (ok, _, space) = await _api.GetSpaceAsync().ConfigureAwait(true);
            if (!ok || space == null)
                return;
            FeeCurrency.ApplyDisplayType(space.CurrencyDisplayType);
            FeeCurrency.ApplyCountryCode(space.CountryCode);
            LabelYuan = FeeCurrency.Unit;
            ApplyTodayIncome(space.ShowTodayIncome, space.TodayIncome);
        }
        catch
        {
            // 非关键刷新，忽略
        }
    }

    /// <summary>
    /// A null showTodayIncome keeps the current _parkUi setting; a value re-applies it and keeps
    /// IsNeedReason unchanged. Hidden income forces a formatted zero. When income is shown, a null
    /// amount leaves the previous text in place.
    /// </summary>
    private void ApplyTodayIncome(int? showTodayIncome, decimal? amount)
    {
        if (showTodayIncome is not null)
            _parkUi.Apply(showTodayIncome.Value, _parkUi.IsNeedReason);

        ShowParkIncome = _parkUi.ShowIncome;
        if (!ShowParkIncome)
        {
            TodayIncomeText = MoneyFormat.Format(0m);
            return;
        }

        if (amount is not null)
            TodayIncomeText = FeeCurrency.FormatWithUnit(amount.Value);
    }

    /// <summary>
    /// With no lane, every detail field goes back to the localized dash or "0.00", and the OCR,
    /// event, preview and evidence state is cleared. The computed layout and Has* properties depend
    /// on these fields, so they are raised by hand.
    /// </summary>
    private void SyncCurrent(WayInfo? value)
    {
        HasSelectedWay = value is not null;
        var dash = _loc["Common.Dash"];
        if (value is null)
        {
            CurrentCarNo = dash;
            CurrentCarType = dash;
            CurrentAmount = "0.00";
            CurrentAmountTotal = "0.00";
            CurrentPaid = "0.00";
            CurrentDiscount = "0.00";
            CurrentHasAmount = false;
            CurrentRemark = "";
            CurrentWayName = dash;
            CurrentWayType = dash;
            CurrentInTime = dash;
            CurrentEntryWay = dash;
            CurrentParkingDuration = dash;
            CurrentCameraInfo = dash;
            CurrentIsExit = false;
            HasEntryImage = false;
            HasCaptureImage = false;
            HasLiveVideo = false;
            MoreInfoExpanded = false;
            CurrentEntryBitmap = null;
            CurrentCaptureBitmap = null;
            OcrRecords.Clear();
            WayEvents.Clear();
            OcrPreview.Clear();
            ClearEvidencePreview();
            SyncStatusBar(null);
            OnPropertyChanged(nameof(HasOcrRecords));
            OnPropertyChanged(nameof(HasWayEvents));
            OnPropertyChanged(nameof(HasOcrPreview));
            OnPropertyChanged(nameof(ShowCaptureSlot));
            OnPropertyChanged(nameof(CaptureThumbCompact));
            OnPropertyChanged(nameof(ShowDualImageGrid));
            OnPropertyChanged(nameof(ShowEntryOnlyImage));
            NotifyPassAvailability();
            DetailHint = _loc["Detail.Hint"];
            return;
        }

        // A blank plate, car type, remark or entry lane shows the dash; otherwise the display
        // variants from WayInfo are used.
        CurrentCarNo = string.IsNullOrWhiteSpace(value.CarNo) ? dash : value.DisplayCarNo;
        CurrentCarType = string.IsNullOrWhiteSpace(value.CarType) ? dash : value.CarType;
        CurrentAmount = value.AmountText;
        CurrentAmountTotal = value.Amount.ToString("0.00");
        CurrentPaid = value.Paid.ToString("0.00");
        CurrentDiscount = value.Discount.ToString("0.00");
        CurrentHasAmount = value.HasAmount;
        CurrentRemark = string.IsNullOrWhiteSpace(value.DisplayRemark) ? dash : value.DisplayRemark;
        CurrentWayName = value.Name;
        CurrentWayType = value.WayTypeLabel;
        CurrentInTime = value.EntryTimeText;
        CurrentEntryWay = string.IsNullOrWhiteSpace(value.EntryWayName) ? dash : value.EntryWayName;
        CurrentParkingDuration = value.ParkingDurationText;
        // Camera text is built only when HasCamera is exactly 1: the vendor label, a space, the
        // IP, then ":port" only if the port is positive. Port 0 therefore shows the IP alone.
        CurrentCameraInfo = value.HasCamera == 1
            ? value.CameraVendorLabel + " " + value.CameraIp + (value.CameraPort > 0 ? $":{value.CameraPort}" : "")
            : dash;
        CurrentIsExit = value.IsExit;
        HasEntryImage = value.HasEntryImage;
        // This first sets the flag from InImage being non-blank; the loader callback later sets it
        // to whether a bitmap actually arrived.
        HasCaptureImage = !string.IsNullOrWhiteSpace(value.InImage);
        HasLiveVideo = value.UseSdkVideoHost || value.HasPreviewImage;
        DetailHint = "";

        SyncStatusBar(value);
        OnPropertyChanged(nameof(ShowCaptureSlot));
        OnPropertyChanged(nameof(CaptureThumbCompact));
        OnPropertyChanged(nameof(ShowDualImageGrid));
        OnPropertyChanged(nameof(ShowEntryOnlyImage));
        NotifyPassAvailability();

        // Runs after the text fields, status bar and notifications are set, so the image loads
        // start from a fully updated detail view.
        LoadDetailImages(value);
    }

    /// <summary>
    /// CanPass and CanRecalc are computed properties, so they are raised here whenever selection
    /// data changes, and FreePassCommand re-queries CanPass.
    /// </summary>
    private void NotifyPassAvailability()
    {
        OnPropertyChanged(nameof(CanPass));
        OnPropertyChanged(nameof(CanRecalc));
        FreePassCommand.NotifyCanExecuteChanged();
    }

    private void NotifyCaptureLayoutChanged()
    {
        OnPropertyChanged(nameof(ShowCaptureSlot));
        OnPropertyChanged(nameof(CaptureThumbCompact));
        OnPropertyChanged(nameof(ShowDualImageGrid));
        OnPropertyChanged(nameof(ShowEntryOnlyImage));
    }

    /// <summary>
    /// Await-pay is set either by the CarStatus code through WayUiStatus or by the lane having an
    /// amount, so a lane with HasAmount shows the pay flag even if its code does not. A null lane
    /// clears all four flags and hides the bar.
    /// </summary>
    private void SyncStatusBar(WayInfo? value)
    {
        StatusIsForbid = value?.IsDisabled == true;
        StatusIsLock = value?.IsLock == true;
        var st = value?.CarStatus ?? 0;
        StatusIsAwaitPay = WayUiStatus.IsAwaitPay(st) || (value?.HasAmount == true);
        StatusIsConfirm = WayUiStatus.IsAwaitConfirm(st);
        HasStatusBar = StatusIsForbid || StatusIsLock || StatusIsAwaitPay || StatusIsConfirm;
    }

    /// <summary>
    /// Cancelling the previous token source makes callbacks from an earlier selection dispose their
    /// bitmaps instead of showing them. Both bitmaps are nulled first so the previous lane's photos
    /// do not linger while the new ones load.
    /// </summary>
    private void LoadDetailImages(WayInfo value)
    {
        _detailImageCts?.Cancel();
        _detailImageCts = new CancellationTokenSource();
        var ct = _detailImageCts.Token;
        var baseUrl = _options.ApiBaseUrl ?? "";
        CurrentEntryBitmap = null;
        CurrentCaptureBitmap = null;
        if (!string.IsNullOrWhiteSpace(value.EntryImage))
        {
            RemoteImageLoader.LoadInto(value.EntryImage, baseUrl, bmp =>
            {
                if (ct.IsCancellationRequested)
                {
                    bmp?.Dispose();
                    return;
                }

                // A second guard: even with an uncancelled token, a bitmap for a lane that is no
                // longer selected is disposed rather than assigned.
                if (SelectedWay?.Id != value.Id)
                {
                    bmp?.Dispose();
                    return;
                }

                CurrentEntryBitmap = bmp;
                HasEntryImage = bmp is not null;
            }, ct, 640);
        }

        if (!string.IsNullOrWhiteSpace(value.InImage))
        {
            RemoteImageLoader.LoadInto(value.InImage, baseUrl, bmp =>
            {
                if (ct.IsCancellationRequested)
                {
                    bmp?.Dispose();
                    return;
                }

                // Same two guards as the entry image; an accepted null bitmap clears
                // HasCaptureImage.
                if (SelectedWay?.Id != value.Id)
                {
                    bmp?.Dispose();
                    return;
                }

                CurrentCaptureBitmap = bmp;
                HasCaptureImage = bmp is not null;
            }, ct, 640);
        }
    }

    /// <summary>
    /// Only the tab at DetailTabIndex is fetched: index 1 loads OCR records, 2 loads lane events,
    /// and any other index just rebuilds previews. Incrementing _detailLoadSeq makes every older
    /// call stale, and after each await both seq and the selected Id are rechecked before any
    /// collection is touched.
    /// </summary>
    private async Task LoadDetailExtrasAsync(WayInfo? way)
    {
        if (way is null)
            return;

        var seq = ++_detailLoadSeq;
        var wayId = way.Id;
        var baseUrl = _options.ApiBaseUrl ?? "";

        try
        {
            if (DetailTabIndex == 1)
            {
                var (ok, _, records) = await _api.GetWayOcrRecordsAsync(wayId).ConfigureAwait(true);
                if (seq != _detailLoadSeq || SelectedWay?.Id != wayId)
                    return;

                OcrRecords.Clear();
                SelectedOcrRecord = null;
                if (ok)
                {
                    // Keeps at most the first 20 records; a blank Time falls back to formatting
                    // Date.
                    foreach (var r in records.Take(20))
                    {
                        var item = new WayOcrRecordItem
                        {
                            CarNo = r.CarNo,
                            Card = r.Card,
                            Time = string.IsNullOrWhiteSpace(r.Time)
                                ? CultureDateTime.FormatTime(r.Date)
                                : r.Time,
                            ImagePath = r.Image ?? ""
                        };
                        OcrRecords.Add(item);
                        if (!string.IsNullOrWhiteSpace(item.ImagePath))
                        {
                            var captured = item;
                            // The callback gets a default token, so only the seq check drops stale
                            // bitmaps. The bitmap is stored on its item and also becomes
                            // EvidenceBitmap when that item is the selected evidence record.
                            RemoteImageLoader.LoadInto(captured.ImagePath, baseUrl, bmp =>
                            {
                                if (seq != _detailLoadSeq)
                                {
                                    bmp?.Dispose();
                                    return;
                                }

                                captured.Image = bmp;
                                if (ReferenceEquals(SelectedOcrRecord, captured) && bmp is not null)
                                    EvidenceBitmap = bmp;
                            }, default, 240);
                        }
                    }
                }

                OnPropertyChanged(nameof(HasOcrRecords));
            }

            if (DetailTabIndex == 2)
            {
                var (ok, _, events) = await _api.GetWayEventsAsync(wayId).ConfigureAwait(true);
                if (seq != _detailLoadSeq || SelectedWay?.Id != wayId)
                    return;

                WayEvents.Clear();
                if (ok)
                {
                    // Keeps up to 100 events. A positive CreateDate is formatted as Unix time by
                    // culture; otherwise CreateDateName is shortened by TruncateEventTime, and the
                    // full text is always kept in FullTime.
                    foreach (var e in events.Take(100))
                    {
                        var full = e.CreateDateName ?? "";
                        var display = e.CreateDate > 0
                            ? CultureDateTime.FormatUnixTime(e.CreateDate)
                            : TruncateEventTime(full);
                        WayEvents.Add(new WayEventItem
                        {
                            Time = display,
                            FullTime = full,
                            Title = WayEventLocalizer.Title(e.Title),
                            Desc = WayEventLocalizer.Desc(e.Desc),
                            OrderId = e.OrderId ?? ""
                        });
                    }
                }

                OnPropertyChanged(nameof(HasWayEvents));
            }

            // Runs for either tab and takes whatever OcrRecords currently holds.
            RefreshDetailPreviews();
        }
        catch (Exception ex)
        {
            AppendStatus(_loc.Format("Status.DetailLoadFail", ex.Message));
        }
    }

    /// <summary>
    /// The preview holds at most the first two OCR records. Example: 5 records give 2, 1 gives 1,
    /// and 0 leaves it empty; HasOcrPreview is raised in every case.
    /// </summary>
    private void RefreshDetailPreviews()
    {
        OcrPreview.Clear();
        for (var i = 0; i < Math.Min(2, OcrRecords.Count); i++)
            OcrPreview.Add(OcrRecords[i]);
        OnPropertyChanged(nameof(HasOcrPreview));
    }

    /// <summary>
    /// Text of at least 8 characters that contains a colon returns its last space-separated piece,
    /// so "day 12:30:00" becomes "12:30:00". Text with a colon but no space comes back whole,
    /// shorter or colon-free text is unchanged, and blank input returns empty.
    /// </summary>
    private static string TruncateEventTime(string full)
    {
        if (string.IsNullOrWhiteSpace(full))
            return "";
        if (full.Length >= 8 && full.Contains(':'))
        {
            var parts = full.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0)
                return parts[^1];
        }

        return full;
    }

    /// <summary>
    /// Every OCR item is unselected first so no row stays highlighted, then the evidence fields are
    /// emptied.
    /// </summary>
    private void ClearEvidencePreview()
    {
        foreach (var r in OcrRecords)
            r.IsSelected = false;
        SelectedOcrRecord = null;
        EvidenceBitmap = null;
        EvidencePlate = "";
        EvidenceMeta = "";
        HasEvidencePreview = false;
    }

    [RelayCommand]
    private void SelectOcrEvidence(WayOcrRecordItem? item)
    {
        // A null item is ignored; otherwise only SelectedOcrRecord is set.
        if (item is null)
            return;
        SelectedOcrRecord = item;
    }

    [RelayCommand]
    private void ClearEvidence() => ClearEvidencePreview();

    [RelayCommand]
    private void ShowOcrTab() => DetailTabIndex = 1;

    /// <summary>
    /// Each preview command does nothing without a bitmap. Otherwise it raises
    /// ImagePreviewRequested with the bitmap and its localized caption.
    /// </summary>
    [RelayCommand]
    private void PreviewEntryImage()
    {
        if (CurrentEntryBitmap is null)
            return;
        ImagePreviewRequested?.Invoke(this, (CurrentEntryBitmap, LabelEntryImage));
    }

    [RelayCommand]
    private void PreviewCaptureImage()
    {
        if (CurrentCaptureBitmap is null)
            return;
        ImagePreviewRequested?.Invoke(this, (CurrentCaptureBitmap, LabelCaptureImage));
    }

    [RelayCommand]
    private void PreviewEvidenceImage()
    {
        if (EvidenceBitmap is null)
            return;
        ImagePreviewRequested?.Invoke(this, (EvidenceBitmap, LabelEvidence));
    }

    /// <summary>
    /// Maps lane count to columns: 0–1 → 1, 2–4 → 2, 5–6 → 3, 7–12 → 4, more → 5. Example: 9 lanes
    /// use 4 columns.
    /// </summary>
    private static int CalcGridColumns(int count)
    {
        if (count <= 6)
            return count <= 1 ? 1 : count <= 4 ? 2 : 3;
        if (count <= 12)
            return 4;
        return 5;
    }

    [RelayCommand]
    private void SelectWay(WayInfo way)
    {
        // A null lane is ignored, so this command never clears SelectedWay.
        if (way is null)
            return;

        SelectedWay = way;
    }

    [RelayCommand]
    private async Task RefreshWaysAsync()
    {
        // IsBusy blocks overlapping refreshes; a second call while one runs returns at once, and
        // the finally block resets the flag on every path.
        if (IsBusy)
            return;

        IsBusy = true;
        StatusText = _loc["Status.LoadingWays"];

        try
        {
        var (ok, msg, ways) = await _api.GetWaysAsync().ConfigureAwait(true);
        // Ways is cleared before ok is checked, so a failed load leaves an empty list with the
        // server message shown as is.
        Ways.Clear();

        if (!ok)
        {
            StatusText = msg;
            return;
        }

        foreach (var w in ways)
        {
            var info = new WayInfo();
            info.Apply(w);
            Ways.Add(info);
        }

        WayGridColumns = CalcGridColumns(Ways.Count);

        // The old WayInfo objects were replaced, so the lane with the previous Id is looked up
        // again; otherwise the first lane is chosen, or null when the list is empty.
        SelectedWay = Ways.FirstOrDefault(w => w.Id == SelectedWay?.Id) ?? Ways.FirstOrDefault();
        if (Ways.Count == 0)
            StatusText = string.IsNullOrWhiteSpace(msg)
                ? _loc["Status.NoWays"]
                : _loc.Format("Status.NoWaysWithMsg", msg);
        else
            StatusText = string.IsNullOrWhiteSpace(msg)
                ? _loc.Format("Status.WaysLoaded", Ways.Count)
                : _loc.Format("Status.WaysLoadedWithMsg", msg, Ways.Count);

        RefreshOfflineBadge();

        // 空间与今日收入可并行，均非关键链路
        _ = RefreshSpaceAsync();
        _ = RefreshTodayIncomeAsync();

        // Started without awaiting; its result is dropped.
        _ = JoinRealtimeGroupsAsync();
        }
        finally
        {
            IsBusy = false;
        }

        // 摄像头预览与连接后台执行，不阻塞「加载通道」按钮
        _ = SyncCamerasInBackgroundAsync();
    }

    /// <summary>
    /// Counts lanes with HasCamera 1 and a non-blank IP. Preview sync and device sync are in
    /// separate try blocks, so a preview failure still lets device sync run. In local mode the
    /// connected count only requires HasCamera 1, not a non-blank IP.
    /// </summary>
    private async Task SyncCamerasInBackgroundAsync()
    {
        var camCount = Ways.Count(w => w.HasCamera == 1 && !string.IsNullOrWhiteSpace(w.CameraIp));
        if (camCount > 0)
            AppendStatus(_loc.Format("Status.ConnectingCameras", camCount));

        try
        {
            await _cameras.SyncWaysAsync(Ways).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            AppendStatus(_loc.Format("Status.CameraPreviewFail", ex.Message));
        }

        try
        {
            await _devices.SyncWaysAsync(Ways).ConfigureAwait(true);
            if (IsLocalDeviceMode && camCount > 0)
            {
                var connected = Ways.Count(w => w.HasCamera == 1 && _devices.GetCamera(w.Id)?.IsConnected == true);
                AppendStatus(_loc.Format("Status.LocalSdkSynced", connected, camCount));
            }
        }
        catch (Exception ex)
        {
            AppendStatus(_loc.Format("Status.LocalDeviceFail", ex.Message));
        }
    }

    [RelayCommand]
    private async Task RequestOpenGate(WayInfo? way)
    {
        // The quick path opens at once with an empty reason when no reason is required and
        // AmountWaitPay is zero or less. Every other case raises OpenGateDialogRequested for the
        // view to collect details.
        if (!EnsureWay(way))
            return;

        if (!_parkUi.RequireOpenReason && way is not null && way.AmountWaitPay <= 0m)
        {
            var okQuick = await ExecuteOpenAsync(0, "", "").ConfigureAwait(true);
            if (!okQuick && _parkUi.RequireOpenReason)
                OpenGateDialogRequested?.Invoke(this, EventArgs.Empty);
            return;
        }

        OpenGateDialogRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand(CanExecute = nameof(CanPass))]
    private async Task FreePassAsync()
    {
        // The method checks CanPass again even though CanExecute also uses it. With no lane it
        // shows SelectWayFirst; with a lane it shows PassNeedCar.
        if (!CanPass)
        {
            StatusText = SelectedWay is null ? _loc["Common.SelectWayFirst"] : _loc["Status.PassNeedCar"];
            return;
        }

        // When a reason is required the dialog collects it; otherwise the gate opens with the
        // localized free-pass reason.
        if (_parkUi.RequireOpenReason)
        {
            OpenGateDialogRequested?.Invoke(this, EventArgs.Empty);
            return;
        }

        await ExecuteOpenAsync(0, _loc["Status.FreePassReason"], "").ConfigureAwait(true);
    }
}
