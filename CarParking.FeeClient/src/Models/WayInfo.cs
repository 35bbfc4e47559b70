/*
 * Holds the state of one lane as observable fields and builds display texts from them through
 * LocalizationService. Each partial On…Changed hook raises change notifications for the computed
 * properties that read that field, because those computed properties are not notified
 * automatically. Apply overwrites every field from a server WayDto. ApplySignalR merges only the
 * fields a push message carries. SetPreviewJpeg swaps in a new preview bitmap. Localized texts are
 * re-read only when NotifyLocalizedPropertiesChanged is called, because no field hook covers a
 * change of resources.
 */
using System;
using Avalonia.Media.Imaging;
using CarParking.Comm.Helper;
using CarParking.FeeClient.Camera;
using CarParking.FeeClient.Localization;
using CommunityToolkit.Mvvm.ComponentModel;
using System.IO;

namespace CarParking.FeeClient.Models;

/// <summary>车道数据</summary>
public partial class WayInfo : ObservableObject
{
    [ObservableProperty] private int _id;
    [ObservableProperty] private string _name = "";
    [ObservableProperty] private int _wayType;
    [ObservableProperty] private string _wayTypeName = "";
    [ObservableProperty] private string _carNo = "";
    [ObservableProperty] private int _carTypeId;
    [ObservableProperty] private string _carType = "";
    [ObservableProperty] private decimal _amountWaitPay;
    [ObservableProperty] private decimal _amount;
    [ObservableProperty] private decimal _discount;
    [ObservableProperty] private decimal _paid;
    [ObservableProperty] private string _remark = "";
    [ObservableProperty] private int _carStatus;
    [ObservableProperty] private string _orderId = "";
    [ObservableProperty] private int _carInId;
    [ObservableProperty] private string _inImage = "";
    [ObservableProperty] private string _entryImage = "";
    [ObservableProperty] private string _entryWayName = "";
    [ObservableProperty] private long _entryTime;
    /// <summary>
    /// Read as Unix seconds by ParkingDurationText. A value of zero or less means unset and shows a
    /// dash.
    /// </summary>
    [ObservableProperty] private long _inTime;
    [ObservableProperty] private long _ocrTime;
    [ObservableProperty] private bool _isLock;
    /// <summary>
    /// Starts at 1, which counts as allowed. IsDisabled is true for any other value, such as 0 or
    /// 2.
    /// </summary>
    [ObservableProperty] private int _isAllowEnter = 1;
    [ObservableProperty] private bool _isSelected;
    [ObservableProperty] private int _hasCamera;
    [ObservableProperty] private string _cameraIp = "";
    [ObservableProperty] private int _cameraPort;
    [ObservableProperty] private int _cameraType;
    [ObservableProperty] private string _cameraTypeName = "";
    [ObservableProperty] private string _cameraKey = "";
    [ObservableProperty] private string _cameraSn = "";
    /// <summary>
    /// Starts at 1, and Apply falls back to 1 whenever the server sends zero or a negative value.
    /// </summary>
    [ObservableProperty] private int _ledType = 1;
    [ObservableProperty] private string _ledTypeName = "";
    [ObservableProperty] private int _parkId;
    [ObservableProperty] private string _cameraVendorLabel = "";

    // ===== 视频预览相关属性 =====
    [ObservableProperty] private string _previewStatus = "";
    [ObservableProperty] private string _previewMode = "";
    [ObservableProperty] private bool _hasPreviewImage;
    [ObservableProperty] private bool _useSdkVideoHost;
    /// <summary>
    /// This object owns the bitmap. SetPreviewJpeg disposes the bitmap it replaces.
    /// </summary>
    [ObservableProperty] private Bitmap? _previewImage;

    public string DisplayCarNo
    {
        get
        {
            // A null, empty or whitespace-only plate shows the dash text, and HasCarNo is false
            // for the same inputs.
            if (string.IsNullOrWhiteSpace(CarNo))
            {
                return LocalizationService.Instance["Common.Dash"];
            }

            if (PlateNoHelper.IsNoPlate(CarNo))
            {
                return LocalizationService.Instance["Way.NoPlate"];
            }

            return CarNo;
        }
    }

    public bool HasCarNo => !string.IsNullOrWhiteSpace(CarNo);

    public string DisplayCarType
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(CarType))
            {
                return CarType;
            }

            return "";
        }
    }

    public string DisplayRemark
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(Remark))
            {
                return RemarkTranslator.Translate(Remark);
            }

            return "";
        }
    }

    public string AmountText => AmountWaitPay.ToString("0.00");

    public string AmountDisplayText => FeeCurrency.FormatWithUnit(AmountText);

    public bool HasAmount => AmountWaitPay > 0;

    /// <summary>
    /// The negation of the IsAllowEnter == 1 test used by both pass texts below, so the three stay
    /// consistent.
    /// </summary>
    public bool IsDisabled => IsAllowEnter != 1;

    /// <summary>
    /// Names the action that would change the current state: when passing is allowed (1) it offers
    /// forbid, and otherwise it offers allow. AllowEnterToggleText names the current state instead.
    /// </summary>
    public string AllowEnterLinkText =>
        LocalizationService.Instance[IsAllowEnter == 1 ? "Way.ForbidPass" : "Way.AllowPass"];

    public string AllowEnterToggleText =>
        LocalizationService.Instance[IsAllowEnter == 1 ? "Way.AllowPass" : "Way.ForbidPass"];

    /// <summary>
    /// Only WayType 1 is an exit. Every other value, including 0, is an entrance, so IsEntrance and
    /// IsExit are always opposite.
    /// </summary>
    public string WayTypeLabel => LocalizationService.Instance[WayType == 1 ? "Way.Exit" : "Way.Entrance"];

    public string CameraVideoHint => string.IsNullOrWhiteSpace(CameraVendorLabel)
        ? ""
        : LocalizationService.Instance.Format("Way.VideoHint", CameraVendorLabel);

    public bool IsEntrance => WayType != 1;

    public string LongOpenButtonText =>
        LocalizationService.Instance[IsLock ? "Way.Close" : "Way.LongOpen"];

    // ===== 进出场明细字段 =====

    public string InTimeText => InTime <= 0
        ? LocalizationService.Instance["Common.Dash"]
        : CultureDateTime.FormatUnix(InTime);

    /// <summary>
    /// Falls back to InTimeText when EntryTime is unset, so the dash appears only if both times are
    /// zero or less.
    /// </summary>
    public string EntryTimeText => EntryTime <= 0 ? InTimeText : CultureDateTime.FormatUnix(EntryTime);

    public bool IsExit => WayType == 1;

    public bool HasEntryImage => !string.IsNullOrWhiteSpace(EntryImage);

    public string OcrTimeText => OcrTime <= 0
        ? LocalizationService.Instance["Common.Dash"]
        : CultureDateTime.FormatUnix(OcrTime);

    public string ParkingDurationText
    {
        get
        {
            if (InTime <= 0)
            {
                return LocalizationService.Instance["Common.Dash"];
            }

            // Computed on every read and never stored. For example, an InTime 51 h 5 min ago gives
            // TotalHours 51 and Minutes 5. An InTime in the future gives a negative span and shows
            // the dash.
            var elapsed = DateTimeOffset.Now - DateTimeOffset.FromUnixTimeSeconds(InTime);
            if (elapsed.TotalSeconds < 0)
            {
                return LocalizationService.Instance["Common.Dash"];
            }

            return LocalizationService.Instance.Format("Way.Duration", (int)elapsed.TotalHours, elapsed.Minutes);
        }
    }

    /// <summary>
    /// Raises notifications for every computed text that reads localized resources or culture
    /// formatting. Add any new text of that kind here, or it keeps the old language until its
    /// source field changes.
    /// </summary>
    public void NotifyLocalizedPropertiesChanged()
    {
        OnPropertyChanged(nameof(DisplayCarNo));
        OnPropertyChanged(nameof(DisplayRemark));
        OnPropertyChanged(nameof(AmountDisplayText));
        OnPropertyChanged(nameof(AllowEnterLinkText));
        OnPropertyChanged(nameof(AllowEnterToggleText));
        OnPropertyChanged(nameof(WayTypeLabel));
        OnPropertyChanged(nameof(CameraVideoHint));
        OnPropertyChanged(nameof(LongOpenButtonText));
        OnPropertyChanged(nameof(InTimeText));
        OnPropertyChanged(nameof(EntryTimeText));
        OnPropertyChanged(nameof(IsExit));
        OnPropertyChanged(nameof(HasEntryImage));
        OnPropertyChanged(nameof(OcrTimeText));
        OnPropertyChanged(nameof(ParkingDurationText));
    }

    /// <summary>
    /// Any new computed property that reads WayType must also be notified here, or bound views keep
    /// the stale value.
    /// </summary>
    partial void OnWayTypeChanged(int value)
    {
        OnPropertyChanged(nameof(WayTypeLabel));
        OnPropertyChanged(nameof(IsEntrance));
        OnPropertyChanged(nameof(IsExit));
    }

    partial void OnCarNoChanged(string value)
    {
        OnPropertyChanged(nameof(DisplayCarNo));
        OnPropertyChanged(nameof(HasCarNo));
    }

    partial void OnCarTypeChanged(string value) => OnPropertyChanged(nameof(DisplayCarType));

    partial void OnAmountWaitPayChanged(decimal value)
    {
        OnPropertyChanged(nameof(AmountText));
        OnPropertyChanged(nameof(AmountDisplayText));
        OnPropertyChanged(nameof(HasAmount));
    }

    partial void OnRemarkChanged(string value) => OnPropertyChanged(nameof(DisplayRemark));

    partial void OnEntryImageChanged(string value) => OnPropertyChanged(nameof(HasEntryImage));

    partial void OnEntryTimeChanged(long value) => OnPropertyChanged(nameof(EntryTimeText));

    partial void OnInTimeChanged(long value)
    {
        OnPropertyChanged(nameof(InTimeText));
        OnPropertyChanged(nameof(EntryTimeText));
        OnPropertyChanged(nameof(ParkingDurationText));
    }

    partial void OnOcrTimeChanged(long value) => OnPropertyChanged(nameof(OcrTimeText));

    partial void OnIsLockChanged(bool value) => OnPropertyChanged(nameof(LongOpenButtonText));

    partial void OnIsAllowEnterChanged(int value)
    {
        OnPropertyChanged(nameof(AllowEnterLinkText));
        OnPropertyChanged(nameof(AllowEnterToggleText));
        OnPropertyChanged(nameof(IsDisabled));
    }

    /// <summary>
    /// Recomputes the label only while HasCamera is 1. Apply sets the label itself after both
    /// fields are assigned, so the result does not depend on the order of assignment.
    /// </summary>
    partial void OnCameraTypeChanged(int value)
    {
        if (HasCamera == 1)
        {
            CameraVendorLabel = CameraVendorHelper.ShortCode(CameraVendorHelper.FromInt(value));
        }
    }

    partial void OnCameraVendorLabelChanged(string value) => OnPropertyChanged(nameof(CameraVideoHint));

    public void Apply(WayDto dto)
    {
        // Prefers dto.Id and uses WayId when Id is zero or negative. Id must be set before Name,
        // because the default name is formatted from the resolved Id.
        Id = dto.Id > 0 ? dto.Id : dto.WayId;
        Name = string.IsNullOrWhiteSpace(dto.Name) ? LocalizationService.Instance.Format("Way.DefaultName", Id) : dto.Name;
        WayType = dto.WayType;
        WayTypeName = dto.WayTypeName;
        CarNo = dto.CarNo ?? "";
        CarTypeId = dto.CarTypeId;
        CarType = dto.CarType ?? "";
        AmountWaitPay = dto.AmountWaitPay;
        Amount = dto.Amount;
        Discount = dto.Discount;
        Paid = dto.Paid;
        Remark = dto.Remark ?? "";
        CarStatus = dto.CarStatus;
        OrderId = dto.OrderId ?? "";
        CarInId = dto.CarInId;
        InImage = dto.InImage ?? "";
        EntryImage = dto.EntryImage ?? "";
        EntryWayName = dto.EntryWayName ?? "";
        // EntryTime and InTime fill in for each other. For example, EntryTime 0 and InTime 500
        // give 500 for both. InTime reads the EntryTime already assigned on the previous line, so
        // these two lines must keep their order. If both are zero, both stay zero and show dashes.
        EntryTime = dto.EntryTime > 0 ? dto.EntryTime : dto.InTime;
        InTime = dto.InTime > 0 ? dto.InTime : EntryTime;
        OcrTime = dto.OcrTime;
        IsLock = dto.IsLock;
        IsAllowEnter = dto.IsAllowEnter;
        HasCamera = dto.HasCamera;
        CameraIp = dto.CameraIp ?? "";
        CameraPort = dto.CameraPort;
        CameraType = dto.CameraType;
        CameraTypeName = dto.CameraTypeName ?? "";
        // Set explicitly because OnCameraTypeChanged runs only when CameraType actually changes.
        // This line also clears the label whenever HasCamera is not 1.
        CameraVendorLabel = HasCamera == 1
            ? CameraVendorHelper.ShortCode(CameraVendorHelper.FromInt(dto.CameraType))
            : "";
        CameraKey = dto.CameraKey ?? "";
        CameraSn = dto.CameraSn ?? "";
        // Any LED type of zero or less is treated as 1, matching the field default.
        LedType = dto.LedType > 0 ? dto.LedType : 1;
        LedTypeName = dto.LedTypeName ?? "";
        ParkId = dto.ParkId;
    }

    /// <summary>应用 SignalR wayChange 推送</summary>
    public void ApplySignalR(WayRealtimeMessage msg)
    {
        // A message with a positive Id for another lane is ignored. An Id of zero or less is
        // applied to this lane.
        if (msg.Id > 0 && msg.Id != Id)
        {
            return;
        }

        // Null fields keep their current values, so a push can never clear a field to null. An
        // empty string does overwrite, though. Assigning through the properties still fires each
        // field's change hook.
        if (msg.CarNo != null) CarNo = msg.CarNo;
        if (msg.CardName != null) CarType = msg.CardName;
        if (msg.WaitPay.HasValue) AmountWaitPay = msg.WaitPay.Value;
        if (msg.Amount.HasValue) Amount = msg.Amount.Value;
        if (msg.Discount.HasValue) Discount = msg.Discount.Value;
        if (msg.Paid.HasValue) Paid = msg.Paid.Value;
        if (msg.Remark != null) Remark = msg.Remark;
        if (msg.CarStatus.HasValue) CarStatus = msg.CarStatus.Value;
        if (msg.OrderId != null) OrderId = msg.OrderId;
        if (msg.CarInId.HasValue) CarInId = msg.CarInId.Value;
        if (msg.CarTypeId.HasValue) CarTypeId = msg.CarTypeId.Value;
        if (msg.IsLock.HasValue) IsLock = msg.IsLock.Value;
        if (msg.IsAllowEnter.HasValue) IsAllowEnter = msg.IsAllowEnter.Value;
        if (msg.InTime.HasValue) InTime = msg.InTime.Value;
        if (msg.InTime.HasValue) EntryTime = msg.InTime.Value;
        if (msg.EntryWayName != null) EntryWayName = msg.EntryWayName;
        if (msg.InImage != null) InImage = msg.InImage;
        // A whitespace-only name is ignored, so the lane keeps its existing or default name.
        if (msg.WayName != null && !string.IsNullOrWhiteSpace(msg.WayName))
        {
            Name = msg.WayName;
        }

        // Raised on every accepted message, so the duration text refreshes even when InTime did
        // not change.
        OnPropertyChanged(nameof(ParkingDurationText));
    }

    /// <summary>将 JPEG 字节流转换为 Avalonia Bitmap 并通知界面</summary>
    public void SetPreviewJpeg(byte[] jpeg)
    {
        try
        {
            // Null or undecodable bytes throw inside the try block and are swallowed, leaving
            // PreviewImage and HasPreviewImage unchanged.
            using var stream = new MemoryStream(jpeg);
            var bmp = new Bitmap(stream);
            var old = PreviewImage;
            PreviewImage = bmp;
            HasPreviewImage = true;
            // The old frame is disposed only after the property points to the new one, so
            // PreviewImage never holds a disposed bitmap.
            old?.Dispose();
        }
        catch
        {
            // 非法帧数据忽略，保留上一帧
        }
    }
}
