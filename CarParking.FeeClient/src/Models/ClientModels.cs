/*
 * Turns stored record remarks into the operator's language and defines the JSON reply shapes for
 * login, device handshake and lane status. Translate runs in stages: it first expands embedded key
 * tokens, then maps a remark that is wholly a known key, then replaces fixed phrases, and finally
 * replaces gate-action tags. Each stage reads from the shared LocalizationService instance.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CarParking.FeeClient.Models;

public static class RemarkTranslator
{
    /// <summary>
    /// Source phrases in several languages map to one resource key each. A longer phrase sits
    /// before any shorter phrase it contains, so that the shorter one cannot replace part of it
    /// first; for example, the manual-exit-vehicle phrase precedes the manual-exit phrase.
    /// </summary>
    private static readonly (string Phrase, string Key)[] Phrases =
    {
        ("场内车辆记录为异常车辆", "Records.OnSiteAsAbnormal"),
        ("This on-site vehicle record is an abnormal vehicle", "Records.OnSiteAsAbnormal"),
        ("手动出场车辆", "Records.ManualExitVehicle"),
        ("Manually Exited Vehicle", "Records.ManualExitVehicle"),
        ("手动放行车辆", "Records.ManualReleaseVehicle"),
        ("Manual Release Vehicle", "Records.ManualReleaseVehicle"),
        ("无入场记录", "Records.NoEntryRecord"),
        ("No Entry Record", "Records.NoEntryRecord"),
        ("无出场记录", "Records.NoExitRecord"),
        ("No Exit Record", "Records.NoExitRecord"),
        ("手动出场", "Records.ManualExit"),
        ("Manual Exit", "Records.ManualExit"),
        ("无牌车", "Way.NoPlate"),
        ("無牌車", "Way.NoPlate"),
        ("Unlicensed", "Way.NoPlate")
    };

    /// <summary>
    /// Maps key names to localization resource keys. The lookup ignores case, so "wupaiche" finds
    /// the same entry as "WuPaiChe". Two different names both map to Event.WaitCs.
    /// </summary>
    private static readonly Dictionary<string, string> ResourceKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["BuLvRuChang"] = "Records.ManualEntry",
        ["MianFeiFangXing"] = "Event.FreePass",
        ["DengDaiKeFuChuLi"] = "Event.WaitCs",
        ["MyRcjl"] = "Event.WaitCs",
        ["ChePaiHaoMa"] = "Records.Plate",
        ["LeiXingWei"] = "Records.TypeIs",
        ["WuPaiChe"] = "Way.NoPlate",
        ["ShouDongChuChangCheLiang"] = "Records.ManualExitVehicle",
        ["ShouDongChuChang"] = "Records.ManualExit",
        ["ShouDongFangXingCheLiang"] = "Records.ManualReleaseVehicle",
        ["ChangNeiCheLiangJiLuWeiYiChangCheLiang"] = "Records.OnSiteAsAbnormal",
        ["WuRuChangJiLu"] = "Records.NoEntryRecord",
        ["WuChuChangJiLu"] = "Records.NoExitRecord"
    };

    /// <summary>
    /// Returns an empty string for null, empty or whitespace input. Example: " [key:wupaiche] " has
    /// its token replaced with loc["Way.NoPlate"], and the phrase and tag stages then see only that
    /// localized text.
    /// </summary>
    public static string Translate(string? remark)
    {
        if (string.IsNullOrWhiteSpace(remark))
            return string.Empty;

        var loc = Localization.LocalizationService.Instance;
        // Matches each [key:...] token up to its first closing bracket, matching "key:" in any
        // case, and trims the captured name before resolving it.
        remark = System.Text.RegularExpressions.Regex.Replace(
            remark,
            @"\[key:([^\]]+)\]",
            m => TranslateResourceKey(m.Groups[1].Value.Trim(), loc),
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        var normalized = remark.Trim();
        // Applies only when the whole trimmed remark equals a key name. Because the token stage
        // runs first, a key produced there can also match here.
        if (ResourceKeys.TryGetValue(normalized, out var bareKey))
            remark = loc[bareKey];

        // Phrases are replaced one after another on the running result, ignoring case, in the
        // order the table gives.
        foreach (var (phrase, key) in Phrases)
        {
            if (remark.Contains(phrase, StringComparison.OrdinalIgnoreCase))
                remark = remark.Replace(phrase, loc[key], StringComparison.OrdinalIgnoreCase);
        }

        // These replacements are ordinal and case-sensitive. The bracketed tags are replaced
        // before the bare short forms because each bare form is a substring of its bracketed tag;
        // reversing the order would leave stray brackets around the short translation.
        return remark
            .Replace("[本机开闸失败]", loc["RemarkTag.LocalOpenFail"])
            .Replace("[本机开闸成功]", loc["RemarkTag.LocalOpenOk"])
            .Replace("[本机关闸失败]", loc["RemarkTag.LocalCloseFail"])
            .Replace("[本机LED/语音]", loc["RemarkTag.LocalLedVoice"])
            .Replace("本机开闸失败", loc["RemarkTag.LocalOpenFailShort"])
            .Replace("本机开闸成功", loc["RemarkTag.LocalOpenOkShort"]);
    }

    /// <summary>
    /// Resolution order: the local ResourceKeys table first, then the shared helper, and otherwise
    /// the bare key name itself, so an unknown token turns into its name rather than vanishing.
    /// </summary>
    private static string TranslateResourceKey(string key, Localization.LocalizationService loc)
    {
        if (string.IsNullOrEmpty(key))
            return string.Empty;

        if (ResourceKeys.TryGetValue(key, out var resKey))
            return loc[resKey];

        // The helper's answer is accepted only if it is non-empty, differs from the key, and
        // contains no "[key:" marker. Any other answer counts as unresolved.
        var fromComm = CarParking.Comm.Helper.LocalizationHelper.LocalizeLogContent("[key:" + key + "]");
        if (!string.IsNullOrEmpty(fromComm)
            && !string.Equals(fromComm, key, StringComparison.OrdinalIgnoreCase)
            && !fromComm.Contains("[key:", StringComparison.OrdinalIgnoreCase))
        {
            return fromComm;
        }

        return key;
    }
}

public class ApiResult
{
    public bool Status { get; set; }
    public string Message { get; set; } = "";
}

public sealed class LoginApiResult : ApiResult
{
    public string Token { get; set; } = "";
    public bool SkipCameraConnect { get; set; }
    public string DeviceOwnership { get; set; } = "";
    /// <summary>
    /// The initializer keeps this true when the reply omits the field, so a missing value requires
    /// the callback token.
    /// </summary>
    public bool CallbackTokenRequired { get; set; } = true;
    public string MinClientVersion { get; set; } = "";
    public string? CallbackTokenFingerprint { get; set; }
}

public sealed class DeviceHandshakeDto
{
    public string DeviceOwnership { get; set; } = "";
    public bool SkipCameraConnect { get; set; }
    public bool CallbackTokenRequired { get; set; } = true;
    public string MinClientVersion { get; set; } = "";
    public string? CallbackTokenFingerprint { get; set; }
    public bool RecommendedPath { get; set; }
    public string RecommendedPathDoc { get; set; } = "";
    public int ShowTodayIncome { get; set; }
    public int IsNeedReason { get; set; }
}

/// <summary>
/// Generic wrapper for replies that carry a payload next to Status and Message; Data stays null
/// when the reply has none.
/// </summary>
public sealed class FeeApiEnvelope<T> : ApiResult
{
    public T? Data { get; set; }
}

public sealed class WayDto
{
    [JsonPropertyName("id")] public int Id { get; set; }
    [JsonPropertyName("wayId")] public int WayId { get; set; }
    [JsonPropertyName("wayType")] public int WayType { get; set; }
    [JsonPropertyName("wayTypeName")] public string WayTypeName { get; set; } = "";
    [JsonPropertyName("carTypeId")] public int CarTypeId { get; set; }
    [JsonPropertyName("amountWaitPay")] public decimal AmountWaitPay { get; set; }
    [JsonPropertyName("amount")] public decimal Amount { get; set; }
    [JsonPropertyName("discount")] public decimal Discount { get; set; }
    [JsonPropertyName("paid")] public decimal Paid { get; set; }
    [JsonPropertyName("carStatus")] public int CarStatus { get; set; }
    [JsonPropertyName("name")] public string Name { get; set; } = "";
    [JsonPropertyName("wayNo")] public string WayNo { get; set; } = "";
    [JsonPropertyName("carNo")] public string CarNo { get; set; } = "";
    [JsonPropertyName("carInId")] public int CarInId { get; set; }
    [JsonPropertyName("carType")] public string CarType { get; set; } = "";
    [JsonPropertyName("remark")] public string Remark { get; set; } = "";
    [JsonPropertyName("entryTime")] public long EntryTime { get; set; }
    [JsonPropertyName("inTime")] public long InTime { get; set; }
    [JsonPropertyName("isLock")] public bool IsLock { get; set; }
    [JsonPropertyName("isAllowEnter")] public int IsAllowEnter { get; set; }
    /// <summary>
    /// Lane status shape with camelCase JSON names. When these fields are absent from the reply,
    /// AllowCloseGate keeps 1 and LedType keeps 2, while the other numbers default to 0 and the
    /// strings to empty.
    /// </summary>
    [JsonPropertyName("allowCloseGate")] public int AllowCloseGate { get; set; } = 1;
    [JsonPropertyName("ledType")] public int LedType { get; set; } = 2;
    [JsonPropertyName("ledTypeName")] public string LedTypeName { get; set; } = "";
    [JsonPropertyName("ledIp")] public string LedIp { get; set; } = "";
    [JsonPropertyName("ledDisplay")] public string LedDisplay { get; set; } = "";
    [JsonPropertyName("display")] public string Display { get; set; } = "";
    [JsonPropertyName("note")] public string Note { get; set; } = "";
    [JsonPropertyName("ocrTime")] public long OcrTime { get; set; }
    [JsonPropertyName("orderId")] public string OrderId { get; set; } = "";
    [JsonPropertyName("inImage")] public string InImage { get; set; } = "";
    [JsonPropertyName("entryImage")] public string EntryImage { get; set; } = "";
    [JsonPropertyName("entryWayName")] public string EntryWayName { get; set; } = "";
    [JsonPropertyName("hasCamera")] public int HasCamera { get; set; }
    [JsonPropertyName("cameraIp")] public string CameraIp { get; set; } = "";
    [JsonPropertyName("cameraPort")] public int CameraPort { get; set; }
    [JsonPropertyName("cameraType")] public int CameraType { get; set; }
    [JsonPropertyName("cameraTypeName")] public string CameraTypeName { get; set; } = "";
    [JsonPropertyName("cameraKey")] public string CameraKey { get; set; } = "";
    [JsonPropertyName("cameraSn")] public string CameraSn { get; set; } = "";
    [JsonPropertyName("camera485")] public int Camera485 { get; set; }
    [JsonPropertyName("cameraIo")] public int CameraIo { get; set; }
    [JsonPropertyName("cameraRecomeFilter")] public int CameraRecomeFilter { get; set; }
    [JsonPropertyName("hasOffline")] public int HasOffline { get; set; }
    [JsonPropertyName("twoGate")] public int TwoGate { get; set; }
    [JsonPropertyName("ledLines")] public int LedLines { get; set; }
    [JsonPropertyName("qrCode")] public int QrCode { get; set; }
    [JsonPropertyName("setVoice")] public int SetVoice { get; set; }
    [JsonPropertyName("parkId")] public int ParkId { get; set; }
}
