/*
 * Backs the lane settings window: it loads the lanes from the fee API, shows them as a list, and
 * copies the selected lane into a set of Edit properties that the form binds to. Saving validates
 * those fields, sends them as one SaveLaneRequest, and on success writes the same values back into
 * the selected list item, so the list updates without a reload. All labels and drop-down options
 * come from the localization service and are rebuilt whenever the culture changes, after which the
 * current selection is applied again. Found devices can be copied into the form and optionally
 * saved through the same save path. Closing and searching are handed to the view through events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CarParking.DAL.Enums;
using CarParking.FeeClient.Camera;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Services;
using CarParking.Service.Device.SDK;

namespace CarParking.FeeClient.ViewModels;

/// <summary>车道配置（入口 / 出口）</summary>
public partial class LaneConfigViewModel : ViewModelBase
{
    private readonly IFeeApiClient _api;
    private readonly ILocalizationService _loc;

    /// <summary>
    /// Vendor options are built once from short codes, which don't depend on the culture. Every
    /// localized label and option list is filled by RefreshLocalizedChrome, both here and again on
    /// each CultureChanged event.
    /// </summary>
    public LaneConfigViewModel(IFeeApiClient api, ILocalizationService loc)
    {
        _api = api;
        _loc = loc;
        _loc.CultureChanged += (_, _) => RefreshLocalizedChrome();
        CameraVendors = new List<CameraVendorOption>
        {
            new() { Value = (int)CameraVendor.ZS, Name = CameraVendorHelper.ShortCode(CameraVendor.ZS) },
            new() { Value = (int)CameraVendor.HX, Name = CameraVendorHelper.ShortCode(CameraVendor.HX) },
            new() { Value = (int)CameraVendor.QY, Name = CameraVendorHelper.ShortCode(CameraVendor.QY) },
            new() { Value = (int)CameraVendor.XLT, Name = CameraVendorHelper.ShortCode(CameraVendor.XLT) },
        };
        RefreshLocalizedChrome();
    }

    /// <summary>
    /// Filled by LoadAsync in Id order; each item is a view copy that SaveAsync updates in place
    /// after a successful save.
    /// </summary>
    public ObservableCollection<LaneConfigItem> Lanes { get; } = new();
    public ObservableCollection<IntNamedOption> LedTypes { get; } = new();

    /// <summary>
    /// Fixed for the window's lifetime; ApplySelection and ApplyFoundDeviceAsync fall back to its
    /// first entry when a vendor value matches none of them.
    /// </summary>
    public IReadOnlyList<CameraVendorOption> CameraVendors { get; }
    public ObservableCollection<WayTypeOption> WayTypes { get; } = new();
    public ObservableCollection<IntNamedOption> CameraIoOptions { get; } = new();
    public ObservableCollection<IntNamedOption> Camera485Options { get; } = new();
    public ObservableCollection<IntNamedOption> RecomeOptions { get; } = new();
    public ObservableCollection<IntNamedOption> TwoGateOptions { get; } = new();

    /// <summary>
    /// Localized texts for the view, set only by RefreshLocalizedChrome.
    /// </summary>
    [ObservableProperty] private string _windowTitle = "";
    [ObservableProperty] private string _heading = "";
    [ObservableProperty] private string _listTitle = "";
    [ObservableProperty] private string _editTitle = "";
    [ObservableProperty] private string _sectionLane = "";
    [ObservableProperty] private string _sectionCamera = "";
    [ObservableProperty] private string _sectionLed = "";
    [ObservableProperty] private string _sectionExtra = "";
    [ObservableProperty] private string _wayNameLabel = "";
    [ObservableProperty] private string _wayNoLabel = "";
    [ObservableProperty] private string _wayTypeLabel = "";
    [ObservableProperty] private string _enabledLabel = "";
    [ObservableProperty] private string _cameraVendorLabel = "";
    [ObservableProperty] private string _cameraIpLabel = "";
    [ObservableProperty] private string _cameraPortLabel = "";
    [ObservableProperty] private string _cameraSnLabel = "";
    [ObservableProperty] private string _cameraKeyLabel = "";
    [ObservableProperty] private string _cameraIoLabel = "";
    [ObservableProperty] private string _camera485Label = "";
    [ObservableProperty] private string _recomeLabel = "";
    [ObservableProperty] private string _allowCloseGateLabel = "";
    [ObservableProperty] private string _hasOfflineLabel = "";
    [ObservableProperty] private string _twoGateLabel = "";
    [ObservableProperty] private string _ledTypeLabel = "";
    [ObservableProperty] private string _ledIpLabel = "";
    [ObservableProperty] private string _ledIpWatermark = "";
    [ObservableProperty] private string _ledLinesLabel = "";
    [ObservableProperty] private string _ledDisplayLabel = "";
    [ObservableProperty] private string _qrCodeLabel = "";
    [ObservableProperty] private string _setVoiceLabel = "";
    [ObservableProperty] private string _noteLabel = "";
    [ObservableProperty] private string _saveButtonText = "";
    [ObservableProperty] private string _closeButtonText = "";
    [ObservableProperty] private string _reloadButtonText = "";
    [ObservableProperty] private string _searchButtonText = "";
    [ObservableProperty] private string _statusText = "";
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _hasSelection;
    /// <summary>
    /// Setting this through the generated property runs OnSelectedLaneChanged, which loads the lane
    /// into the Edit fields below.
    /// </summary>
    [ObservableProperty] private LaneConfigItem? _selectedLane;

    /// <summary>
    /// Form state for the selected lane; the port and the LED line count are kept as text and are
    /// only parsed in SaveAsync.
    /// </summary>
    [ObservableProperty] private string _editName = "";
    [ObservableProperty] private string _editWayNo = "";
    [ObservableProperty] private WayTypeOption? _editWayType;
    [ObservableProperty] private bool _editEnabled;
    [ObservableProperty] private CameraVendorOption? _editVendor;
    [ObservableProperty] private string _editCameraIp = "";
    /// <summary>
    /// Shows "80" whenever the stored port is not positive.
    /// </summary>
    [ObservableProperty] private string _editCameraPort = "80";
    [ObservableProperty] private string _editCameraSn = "";
    /// <summary>
    /// Holds eight asterisks instead of the real key when one is stored; SaveAsync checks for that
    /// placeholder before updating the list item.
    /// </summary>
    [ObservableProperty] private string _editCameraKey = "";
    [ObservableProperty] private IntNamedOption? _editCameraIo;
    [ObservableProperty] private IntNamedOption? _editCamera485;
    [ObservableProperty] private IntNamedOption? _editRecome;
    [ObservableProperty] private bool _editAllowCloseGate = true;
    [ObservableProperty] private bool _editHasOffline;
    [ObservableProperty] private IntNamedOption? _editTwoGate;
    [ObservableProperty] private IntNamedOption? _editLedType;
    [ObservableProperty] private string _editLedIp = "";
    [ObservableProperty] private string _editLedLines = "0";
    [ObservableProperty] private string _editLedDisplay = "";
    [ObservableProperty] private bool _editQrCode;
    [ObservableProperty] private bool _editSetVoice;
    [ObservableProperty] private string _editNote = "";

    /// <summary>
    /// Becomes true after the first successful SaveAsync and is never reset here, so the window's
    /// owner can tell that something was saved.
    /// </summary>
    public bool Saved { get; private set; }
    private int _saveCount;
    /// <summary>
    /// Raised by the Close and SearchDevices commands; the view decides what to do with them.
    /// </summary>
    public event EventHandler? CloseRequested;
    public event EventHandler? SearchDevicesRequested;

    /// <summary>
    /// Re-reads every label and rebuilds the option lists for the current culture. Rebuilding
    /// creates new option objects, so each selected Edit option is looked up again by its Value and
    /// then points at an item in the current list.
    /// </summary>
    private void RefreshLocalizedChrome()
    {
        WindowTitle = _loc["LaneConfig.Title"];
        Heading = _loc["LaneConfig.Heading"];
        ListTitle = _loc["LaneConfig.ListTitle"];
        EditTitle = _loc["LaneConfig.EditTitle"];
        SectionLane = _loc["LaneConfig.SectionLane"];
        SectionCamera = _loc["LaneConfig.SectionCamera"];
        SectionLed = _loc["LaneConfig.SectionLed"];
        SectionExtra = _loc["LaneConfig.SectionExtra"];
        WayNameLabel = _loc["LaneConfig.WayName"];
        WayNoLabel = _loc["LaneConfig.WayNo"];
        WayTypeLabel = _loc["LaneConfig.WayType"];
        EnabledLabel = _loc["LaneConfig.Enabled"];
        CameraVendorLabel = _loc["LaneConfig.CameraVendor"];
        CameraIpLabel = _loc["LaneConfig.CameraIp"];
        CameraPortLabel = _loc["LaneConfig.CameraPort"];
        CameraSnLabel = _loc["LaneConfig.CameraSn"];
        CameraKeyLabel = _loc["LaneConfig.CameraKey"];
        CameraIoLabel = _loc["LaneConfig.CameraIo"];
        Camera485Label = _loc["LaneConfig.Camera485"];
        RecomeLabel = _loc["LaneConfig.Recome"];
        AllowCloseGateLabel = _loc["LaneConfig.AllowCloseGate"];
        HasOfflineLabel = _loc["LaneConfig.HasOffline"];
        TwoGateLabel = _loc["LaneConfig.TwoGate"];
        LedTypeLabel = _loc["LaneConfig.LedType"];
        LedIpLabel = _loc["LaneConfig.LedIp"];
        LedIpWatermark = _loc["LaneConfig.LedIpOptional"];
        LedLinesLabel = _loc["LaneConfig.LedLines"];
        LedDisplayLabel = _loc["LaneConfig.LedDisplay"];
        QrCodeLabel = _loc["LaneConfig.QrCode"];
        SetVoiceLabel = _loc["LaneConfig.SetVoice"];
        NoteLabel = _loc["LaneConfig.Note"];
        SaveButtonText = _loc["LaneConfig.Save"];
        CloseButtonText = _loc["LaneConfig.Close"];
        ReloadButtonText = _loc["LaneConfig.Reload"];
        SearchButtonText = _loc["LaneConfig.Search"];

        WayTypes.Clear();
        WayTypes.Add(new WayTypeOption { Value = 0, Name = _loc["Way.Entrance"] });
        WayTypes.Add(new WayTypeOption { Value = 1, Name = _loc["Way.Exit"] });
        // The LED type is read before the list is cleared. A value of 0 means nothing was chosen
        // yet, and EditLedType is then left as it is. LED names are fixed codes and are not
        // localized.
        var prevLed = EditLedType?.Value ?? 0;
        LedTypes.Clear();
        LedTypes.Add(new IntNamedOption { Value = 1, Name = "YB" });
        LedTypes.Add(new IntNamedOption { Value = 2, Name = "DT" });
        LedTypes.Add(new IntNamedOption { Value = 3, Name = "FK" });
        if (prevLed > 0)
            EditLedType = LedTypes.FirstOrDefault(x => x.Value == prevLed) ?? LedTypes.FirstOrDefault();
        ReloadNamedOptions(CameraIoOptions, (0, "LaneConfig.IoNone"), (1, "LaneConfig.IoLoop"), (2, "LaneConfig.IoRemote"));
        ReloadNamedOptions(Camera485Options, (0, "LaneConfig.RsNone"), (1, "LaneConfig.RsReader"), (2, "LaneConfig.RsScanner"), (3, "LaneConfig.RsGate"));
        ReloadNamedOptions(RecomeOptions, (0, "LaneConfig.RecomeAuto"), (1, "LaneConfig.RecomeForbid"));
        ReloadNamedOptions(TwoGateOptions, (0, "LaneConfig.TwoGateOff"), (1, "LaneConfig.TwoGateCar"), (2, "LaneConfig.TwoGateMotor"));

        // Lane summaries contain localized text. Applying the selection again refreshes the form
        // from the stored lane, which replaces any edits that have not been saved.
        foreach (var lane in Lanes)
            lane.RefreshSummary();
        if (SelectedLane != null)
            ApplySelection(SelectedLane);
    }

    /// <summary>
    /// Rebuilds one option list from (value, resource key) pairs and restores its matching Edit
    /// property. The list is recognized by reference, so only the four known lists get a selection
    /// restored. Example: if EditCamera485 has Value 3, after the rebuild it points to the new
    /// option with Value 3. If nothing was selected, previous stays 0 and the option with Value 0,
    /// or else the first one, is chosen.
    /// </summary>
    private void ReloadNamedOptions(ObservableCollection<IntNamedOption> target,
        params (int Value, string Key)[] items)
    {
        int previous = 0;
        if (target == CameraIoOptions && EditCameraIo != null) previous = EditCameraIo.Value;
        else if (target == Camera485Options && EditCamera485 != null) previous = EditCamera485.Value;
        else if (target == RecomeOptions && EditRecome != null) previous = EditRecome.Value;
        else if (target == TwoGateOptions && EditTwoGate != null) previous = EditTwoGate.Value;
        target.Clear();
        foreach (var (value, key) in items)
            target.Add(new IntNamedOption { Value = value, Name = _loc[key] });
        if (target == CameraIoOptions)
            EditCameraIo = target.FirstOrDefault(x => x.Value == previous) ?? target.FirstOrDefault();
        else if (target == Camera485Options)
            EditCamera485 = target.FirstOrDefault(x => x.Value == previous) ?? target.FirstOrDefault();
        else if (target == RecomeOptions)
            EditRecome = target.FirstOrDefault(x => x.Value == previous) ?? target.FirstOrDefault();
        else if (target == TwoGateOptions)
            EditTwoGate = target.FirstOrDefault(x => x.Value == previous) ?? target.FirstOrDefault();
    }

    /// <summary>
    /// Replaces the lane list with the server's ways. The list is cleared before the result is
    /// checked, so a failed call leaves it empty with the error as the status. IsBusy is reset in
    /// finally even if the call throws, and the exception still reaches the caller.
    /// </summary>
    public async Task LoadAsync()
    {
        IsBusy = true;
        StatusText = _loc["LaneConfig.Loading"];
        try
        {
            var (ok, err, list) = await _api.GetWaysAsync();
            Lanes.Clear();
            if (!ok)
            {
                StatusText = err;
                return;
            }

            foreach (var dto in list.OrderBy(w => w.Id))
            {
                var item = FromDto(dto);
                item.RefreshSummary();
                Lanes.Add(item);
            }

            // Selecting the first lane fills the form through OnSelectedLaneChanged; with three
            // lanes, for example, the count 3 is formatted into the loaded message.
            SelectedLane = Lanes.FirstOrDefault();
            StatusText = Lanes.Count == 0 ? _loc["LaneConfig.Empty"] : _loc.Format("LaneConfig.Loaded", Lanes.Count);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Generated hook for SelectedLane. HasSelection follows whether a lane is selected, and a null
    /// selection leaves the Edit fields holding their previous values.
    /// </summary>
    partial void OnSelectedLaneChanged(LaneConfigItem? value)
    {
        HasSelection = value != null;
        if (value == null)
            return;
        ApplySelection(value);
    }

    /// <summary>
    /// Copies a lane into the Edit fields, mapping stored integers to option objects by Value and
    /// falling back to the first option when a value is unknown. Example: a lane with CameraIo 5
    /// shows the first IO option, and saving without a change would send that option's value.
    /// </summary>
    private void ApplySelection(LaneConfigItem value)
    {
        EditName = value.Name;
        EditWayNo = value.WayNo;
        EditWayType = WayTypes.FirstOrDefault(x => x.Value == value.WayType) ?? WayTypes.FirstOrDefault();
        EditEnabled = value.HasCamera == 1;
        var selectable = CameraVendorHelper.NormalizeForConfig(value.CameraType);
        // The stored type goes through NormalizeForConfig before the lookup; a result with no
        // match selects the first vendor.
        EditVendor = CameraVendors.FirstOrDefault(x => x.Value == (int)selectable) ?? CameraVendors[0];
        EditCameraIp = value.CameraIp;
        EditCameraPort = value.CameraPort > 0 ? value.CameraPort.ToString() : "80";
        EditCameraSn = value.CameraSn;
        EditCameraKey = string.IsNullOrEmpty(value.CameraKey) ? "" : "********";
        EditCameraIo = CameraIoOptions.FirstOrDefault(x => x.Value == value.CameraIo) ?? CameraIoOptions.FirstOrDefault();
        EditCamera485 = Camera485Options.FirstOrDefault(x => x.Value == value.Camera485) ?? Camera485Options.FirstOrDefault();
        EditRecome = RecomeOptions.FirstOrDefault(x => x.Value == value.CameraRecomeFilter) ?? RecomeOptions.FirstOrDefault();
        EditAllowCloseGate = value.AllowCloseGate != 0;
        EditHasOffline = value.HasOffline != 0;
        EditTwoGate = TwoGateOptions.FirstOrDefault(x => x.Value == value.TwoGate) ?? TwoGateOptions.FirstOrDefault();
        // The lookup tries the normalized stored type, then DT, then the first entry.
        EditLedType = LedTypes.FirstOrDefault(x => x.Value == (int)DeviceFactory.NormalizeLedType(value.LedType))
            ?? LedTypes.FirstOrDefault(x => x.Value == (int)LedTypeEnum.DT)
            ?? LedTypes[0];
        EditLedIp = value.LedIp;
        EditLedLines = value.LedLines.ToString();
        EditLedDisplay = value.LedDisplay;
        EditQrCode = value.QrCode != 0;
        EditSetVoice = value.SetVoice != 0;
        EditNote = value.Note;
    }

    /// <summary>
    /// Generated as ReloadCommand; it runs LoadAsync again, which selects the first lane and
    /// replaces the form contents.
    /// </summary>
    [RelayCommand]
    private async Task ReloadAsync() => await LoadAsync();

    /// <summary>
    /// Generated as SaveCommand. The checks run in order and stop at the first failure with a
    /// status message: a lane must be selected, the name must not be blank, the trimmed port must
    /// parse as 0 to 65535 (" 8080 " becomes 8080, "70000" is rejected), and the LED line count
    /// must parse as 0 or more.
    /// </summary>
    [RelayCommand]
    private async Task SaveAsync()
    {
        if (SelectedLane == null)
        {
            StatusText = _loc["LaneConfig.SelectFirst"];
            return;
        }

        if (string.IsNullOrWhiteSpace(EditName))
        {
            StatusText = _loc["LaneConfig.NameRequired"];
            return;
        }

        if (!int.TryParse(EditCameraPort?.Trim(), out var port) || port < 0 || port > 65535)
        {
            StatusText = _loc["LaneConfig.InvalidPort"];
            return;
        }

        if (!int.TryParse(EditLedLines?.Trim(), out var ledLines) || ledLines < 0)
        {
            StatusText = _loc["LaneConfig.InvalidLedLines"];
            return;
        }

        IsBusy = true;
        try
        {
            // Text fields are trimmed, and options left unset fall back to 0, except the LED type,
            // which falls back to YB.
            var key = EditCameraKey?.Trim() ?? "";
            var req = new SaveLaneRequest
            {
                WayId = SelectedLane.WayId,
                WayName = EditName.Trim(),
                WayNo = EditWayNo?.Trim() ?? "",
                WayType = EditWayType?.Value ?? 0,
                Note = EditNote?.Trim() ?? "",
                HasCamera = EditEnabled ? 1 : 0,
                CameraType = EditVendor?.Value ?? 0,
                CameraIp = EditCameraIp?.Trim() ?? "",
                CameraPort = port,
                CameraSn = EditCameraSn?.Trim() ?? "",
                CameraKey = key,
                Camera485 = EditCamera485?.Value ?? 0,
                CameraIo = EditCameraIo?.Value ?? 0,
                CameraRecomeFilter = EditRecome?.Value ?? 0,
                AllowCloseGate = EditAllowCloseGate ? 1 : 0,
                HasOffline = EditHasOffline ? 1 : 0,
                TwoGate = EditTwoGate?.Value ?? 0,
                LedType = EditLedType?.Value ?? (int)LedTypeEnum.YB,
                LedIp = EditLedIp?.Trim() ?? "",
                LedLines = ledLines,
                LedDisplay = EditLedDisplay?.Trim() ?? "",
                QrCode = EditQrCode ? 1 : 0,
                SetVoice = EditSetVoice ? 1 : 0
            };
            var api = await _api.SaveLaneAsync(req);
            StatusText = api.Message;
            // On failure the server's message stays in the status and the list item is left
            // unchanged.
            if (!api.Status)
                return;
            Saved = true;
            _saveCount++;
            // Mirrors the request into the list item so the list shows the saved values without a
            // reload; way type 1 is shown as exit and any other value as entrance.
            SelectedLane.Name = req.WayName;
            SelectedLane.WayNo = req.WayNo;
            SelectedLane.WayType = req.WayType;
            SelectedLane.WayTypeName = req.WayType == 1 ? _loc["Way.Exit"] : _loc["Way.Entrance"];
            SelectedLane.HasCamera = req.HasCamera;
            SelectedLane.EnabledText = req.HasCamera == 1 ? _loc["LaneConfig.On"] : _loc["LaneConfig.Off"];
            SelectedLane.CameraType = req.CameraType;
            SelectedLane.CameraTypeName = EditVendor?.Name ?? req.CameraType.ToString();
            SelectedLane.CameraIp = req.CameraIp;
            SelectedLane.CameraPort = req.CameraPort;
            SelectedLane.CameraSn = req.CameraSn;
            // The local key changes only when the box held a non-empty value other than the
            // eight-asterisk placeholder, and the box is masked again afterwards.
            if (!string.IsNullOrEmpty(key) && key != "********")
                SelectedLane.CameraKey = key;
            SelectedLane.Camera485 = req.Camera485;
            SelectedLane.CameraIo = req.CameraIo;
            SelectedLane.CameraRecomeFilter = req.CameraRecomeFilter;
            SelectedLane.AllowCloseGate = req.AllowCloseGate;
            SelectedLane.HasOffline = req.HasOffline;
            SelectedLane.TwoGate = req.TwoGate;
            SelectedLane.LedType = req.LedType;
            SelectedLane.LedTypeName = LaneConfigItem.ResolveLedTypeName(req.LedType, _loc);
            SelectedLane.LedIp = req.LedIp;
            SelectedLane.LedLines = req.LedLines;
            SelectedLane.LedDisplay = req.LedDisplay;
            SelectedLane.QrCode = req.QrCode;
            SelectedLane.SetVoice = req.SetVoice;
            SelectedLane.Note = req.Note;
            SelectedLane.RefreshSummary();
            EditCameraKey = string.IsNullOrEmpty(SelectedLane.CameraKey) ? "" : "********";
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// The view runs the search and then calls ApplyFoundDeviceAsync with the device that was
    /// picked.
    /// </summary>
    [RelayCommand]
    private void SearchDevices() => SearchDevicesRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>搜索到的设备填入当前通道；save 为 true 时随即保存。</summary>
    public async Task<bool> ApplyFoundDeviceAsync(DeviceSearchItem item, bool save)
    {
        // A device is rejected when no lane is selected or when another lane already uses it; the
        // status then gives the reason and false is returned.
        if (SelectedLane == null)
        {
            StatusText = _loc["DeviceSearch.NeedLane"];
            return false;
        }

        if (item.IsOccupied)
        {
            StatusText = _loc.Format("DeviceSearch.Occupied", item.OccupiedLaneName);
            return false;
        }

        // An Android card sets only the LED type and LED IP; the camera fields keep their form
        // values.
        if (item.IsAndroidCard)
        {
            EditLedType = LedTypes.FirstOrDefault(x => x.Value == (int)LedTypeEnum.YB)
                ?? LedTypes.FirstOrDefault();
            EditLedIp = item.Ip?.Trim() ?? "";
            StatusText = _loc.Format(save ? "DeviceSearch.SavedCard" : "DeviceSearch.FilledCard", item.Ip);
        }
        else
        {
            // The type string is matched without regard to case, so "hx" selects HX; any other
            // type, including an empty one, becomes ZS. Only camera fields are written, and the
            // LED settings keep their form values.
            var vendor = item.Type.ToUpperInvariant() switch
            {
                "HX" => CameraVendor.HX,
                "QY" => CameraVendor.QY,
                "XLT" => CameraVendor.XLT,
                _ => CameraVendor.ZS
            };
            EditEnabled = true;
            EditVendor = CameraVendors.FirstOrDefault(x => x.Value == (int)vendor) ?? CameraVendors[0];
            EditCameraIp = item.Ip?.Trim() ?? "";
            // A port of 0 or less is shown as "80", the same as in ApplySelection.
            EditCameraPort = item.Port > 0 ? item.Port.ToString() : "80";
            EditCameraSn = item.SerialNo?.Trim() ?? "";
            StatusText = _loc.Format(save ? "DeviceSearch.SavedCamera" : "DeviceSearch.FilledCamera", item.Ip);
        }

        // Without save, the device is only placed in the form. With save, SaveAsync runs its usual
        // checks on the whole form, and whether this save succeeded is returned as the result.
        if (!save)
            return true;
        var savesBefore = _saveCount;
        await SaveAsync();
        return _saveCount != savesBefore;
    }

    [RelayCommand]
    private void Close() => CloseRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Builds a list item from a server record and resolves its display names. Example: a record
    /// with LedType 0 is treated as DT before it is normalized. A record with WayId 0 and Id 7 gets
    /// WayId 7, and if its name is blank it gets the default name formatted with 7.
    /// </summary>
    private LaneConfigItem FromDto(WayDto dto)
    {
        // The note takes Note, then Display, then an empty string, skipping blank values.
        var note = !string.IsNullOrWhiteSpace(dto.Note) ? dto.Note : !string.IsNullOrWhiteSpace(dto.Display) ? dto.Display : "";
        var vendorName = CameraVendorHelper.DisplayName(CameraVendorHelper.FromInt(dto.CameraType));
        var normalizedLed = (int)DeviceFactory.NormalizeLedType(dto.LedType > 0 ? dto.LedType : (int)LedTypeEnum.DT);
        var ledName = LaneConfigItem.ResolveLedTypeName(normalizedLed, _loc);
        return new LaneConfigItem
        {
            WayId = dto.WayId > 0 ? dto.WayId : dto.Id,
            Name = string.IsNullOrWhiteSpace(dto.Name) ? _loc.Format("Way.DefaultName", dto.Id) : dto.Name,
            WayNo = dto.WayNo ?? "",
            WayType = dto.WayType,
            WayTypeName = dto.WayType == 1 ? _loc["Way.Exit"] : _loc["Way.Entrance"],
            HasCamera = dto.HasCamera,
            EnabledText = dto.HasCamera == 1 ? _loc["LaneConfig.On"] : _loc["LaneConfig.Off"],
            CameraType = dto.CameraType,
            CameraTypeName = vendorName,
            CameraIp = dto.CameraIp ?? "",
            CameraPort = dto.CameraPort,
            CameraSn = dto.CameraSn ?? "",
            CameraKey = dto.CameraKey ?? "",
            Camera485 = dto.Camera485,
            CameraIo = dto.CameraIo,
            CameraRecomeFilter = dto.CameraRecomeFilter,
            AllowCloseGate = dto.AllowCloseGate,
            HasOffline = dto.HasOffline,
            TwoGate = dto.TwoGate,
            LedType = normalizedLed,
            LedTypeName = ledName,
            LedIp = dto.LedIp ?? "",
            LedLines = dto.LedLines,
            LedDisplay = dto.LedDisplay ?? "",
            QrCode = dto.QrCode,
            SetVoice = dto.SetVoice,
            Note = note
        };
    }
}
