/*
 * Holds one lane's editable settings as observable properties, so bound views update when any of
 * them changes. RefreshSummary turns the raw integer codes for direction, camera flag, camera
 * vendor and LED type into localized or vendor labels. It writes those labels into the matching
 * name properties and builds Summary from them. Those labels are set only in RefreshSummary, so it
 * must be called again after the codes or the UI language change.
 */
using CarParking.FeeClient.Services;
using CommunityToolkit.Mvvm.Input;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.Service.Device.SDK;
using CarParking.FeeClient.Camera;
using CommunityToolkit.Mvvm.ComponentModel;
using CarParking.FeeClient.Localization;

namespace CarParking.FeeClient.ViewModels;

public partial class LaneConfigItem : ObservableObject
{
    [ObservableProperty] private string _name = "";
    [ObservableProperty] private string _wayNo = "";
    [ObservableProperty] private int _wayType;
    [ObservableProperty] private string _wayTypeName = "";
    [ObservableProperty] private int _hasCamera;
    [ObservableProperty] private string _enabledText = "";
    [ObservableProperty] private int _cameraType;
    [ObservableProperty] private string _cameraTypeName = "";
    [ObservableProperty] private string _cameraIp = "";
    [ObservableProperty] private int _cameraPort;
    [ObservableProperty] private string _cameraSn = "";
    [ObservableProperty] private string _cameraKey = "";
    [ObservableProperty] private int _camera485;
    [ObservableProperty] private int _cameraIo;
    [ObservableProperty] private int _cameraRecomeFilter;
    [ObservableProperty] private int _allowCloseGate = 1;
    [ObservableProperty] private int _hasOffline;
    [ObservableProperty] private int _twoGate;
    /// <summary>
    /// Device.LedType 原始数值(1=YB, 2=DT, 3=FK).
    /// </summary>
    [ObservableProperty] private int _ledType = 1;
    [ObservableProperty] private string _ledTypeName = "";
    [ObservableProperty] private string _ledIp = "";
    [ObservableProperty] private int _ledLines;
    [ObservableProperty] private string _ledDisplay = "";
    [ObservableProperty] private int _qrCode;
    [ObservableProperty] private int _setVoice;
    [ObservableProperty] private string _note = "";
    [ObservableProperty] private string _summary = "";

    /// <summary>
    /// Init-only, so the lane id is fixed once the object is built, unlike the observable settings
    /// above.
    /// </summary>
    public int WayId { get; init; }
    /// <summary>
    /// 车道摘要文本: 按当前 UI 语言输出.
    /// </summary>
    public void RefreshSummary()
    {
        var loc = LocalizationService.Instance;
        // Only the value 1 counts as on; any other value, including 2, shows as off.
        var ena = HasCamera == 1 ? loc["LaneConfig.On"] : loc["LaneConfig.Off"];
        // Only 1 means exit; 0 and every other value show as entrance.
        var wt = WayType == 1 ? loc["Way.Exit"] : loc["Way.Entrance"];
        var ct = CameraVendorHelper.DisplayName(CameraVendorHelper.FromInt(CameraType));
        var ledName = ResolveLedTypeName(LedType, loc);
        WayTypeName = wt;
        EnabledText = ena;
        LedTypeName = ledName;
        CameraTypeName = ct;
        // With an empty CameraIp and CameraPort 0, the address part reads ":0".
        Summary = $"{ena} · {wt} · {ct} · {CameraIp}:{CameraPort} · {ledName}";
    }

    public static string ResolveLedTypeName(int ledType, ILocalizationService? loc = null)
    {
        _ = loc; // 厂商名通常为英文; 为后续扩展预留参数
        // The fallback uses the raw argument, not the normalized value, so an input that maps to
        // none of the three types shows as, for example, "LED#7" for 7.
        return DeviceFactory.NormalizeLedType(ledType) switch
        {
            LedTypeEnum.YB => "YB",
            LedTypeEnum.DT => "DT",
            LedTypeEnum.FK => "FK",
            _ => $"LED#{ledType}"
        };
    }
}
