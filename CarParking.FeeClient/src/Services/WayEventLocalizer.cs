/*
 * Translates lane event titles and descriptions into the current UI language. Known titles,
 * written in Chinese, pinyin, code names or English, map through TitleKeys to resource keys that
 * LocalizationService looks up; unknown titles pass through unchanged. For descriptions, field
 * labels at the start or after a "·" separator are replaced first. Then every segment between
 * separators that exactly matches a title key is replaced too.
 */
using CarParking.FeeClient.Localization;

namespace CarParking.FeeClient.Services;

/// <summary>将抓拍事件标题与描述中的中文业务文案按当前语言本地化（中文 / English）。</summary>
public static class WayEventLocalizer
{
    /// <summary>
    /// Lookups ignore case, so "open gate" matches "Open gate"; several spellings share one
    /// resource key.
    /// </summary>
    private static readonly Dictionary<string, string> TitleKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["DuQu"] = "Event.PlateRead",
        ["读取"] = "Event.PlateRead",
        ["车辆识别"] = "Event.PlateRead",
        ["识别处理"] = "Event.PlateRead",

        ["ZhuanHuan"] = "Event.PlateConvert",
        ["转换"] = "Event.PlateConvert",
        ["车牌转换"] = "Event.PlateConvert",

        ["ZhuanHuanWei"] = "Event.ConvertTo",
        ["转换为"] = "Event.ConvertTo",
        ["转为"] = "Event.ConvertTo",

        ["CarEnter"] = "Event.CarEnter",
        ["车辆入场"] = "Event.CarEnter",

        ["way.WayType"] = "Event.EntryLane",
        ["车道类型"] = "Event.EntryLane",
        ["入口车道处理"] = "Event.EntryLane",

        ["parkSet.UnsaveInAbnormal"] = "Event.InParkHandle",
        ["场内车辆处理"] = "Event.InParkHandle",
        ["场内异常处理"] = "Event.InParkHandle",

        ["wayManager.ClearWayInfomation"] = "Event.ClearSamePlate",
        ["清理其它车道同牌信息"] = "Event.ClearSamePlate",
        ["清理同牌信息"] = "Event.ClearSamePlate",

        ["通道处理"] = "Event.LaneProcess",
        ["开闸"] = "Event.OpenGate",
        ["关闸"] = "Event.CloseGate",
        ["免费放行"] = "Event.FreePass",
        ["MianFeiFangXing"] = "Event.FreePass",
        ["DengDaiKeFuChuLi"] = "Event.WaitCs",
        ["请等候客服处理"] = "Event.WaitCs",
        ["等待客服处理"] = "Event.WaitCs",

        ["车牌"] = "Event.Plate",
        ["车牌号码"] = "Event.Plate",
        ["类型"] = "Event.Type",
        ["单号"] = "Event.OrderNo",

        ["Plate recognition"] = "Event.PlateRead",
        ["Lane process"] = "Event.LaneProcess",
        ["Vehicle entry"] = "Event.CarEnter",
        ["Open gate"] = "Event.OpenGate",
        ["Close gate"] = "Event.CloseGate",
        ["Free pass"] = "Event.FreePass",
    };

    private static LocalizationService Loc => LocalizationService.Instance;

    public static string Title(string? raw)
    {
        var key = (raw ?? "").Trim();
        // An empty or whitespace title falls back to the generic lane-process text.
        if (string.IsNullOrEmpty(key)) return Loc["Event.LaneProcess"];

        if (TitleKeys.TryGetValue(key, out var resKey))
            return Loc[resKey];

        // 未知标题保留原文
        return key;
    }

    public static string Desc(string? raw)
    {
        var s = (raw ?? "").Trim();
        if (string.IsNullOrEmpty(s)) return "";

        // "车牌号码" is replaced before its prefix "车牌", because otherwise the plate label would be
        // followed by a leftover "号码".
        s = ReplacePrefix(s, "车牌号码", Loc["Event.Plate"]);
        s = ReplacePrefix(s, "车牌", Loc["Event.Plate"]);
        s = ReplacePrefix(s, "类型", Loc["Event.Type"]);
        s = ReplacePrefix(s, "转为", Loc["Event.ConvertTo"]);
        s = ReplacePrefix(s, "转换为", Loc["Event.ConvertTo"]);
        s = ReplacePrefix(s, "单号", Loc["Event.OrderNo"]);

        // English labels match case-insensitively and without a word boundary, so text such as
        // "Orders" at the start also gets its "Order" part replaced.
        s = ReplacePrefix(s, "License Plate", Loc["Event.Plate"]);
        s = ReplacePrefix(s, "Type", Loc["Event.Type"]);
        s = ReplacePrefix(s, "Convert to", Loc["Event.ConvertTo"]);
        s = ReplacePrefix(s, "Order", Loc["Event.OrderNo"]);

        // Splits on the middle dot, the pipe and both comma forms; segments are trimmed, so "a ·
        // 开闸" yields the segment "开闸".
        var parts = s.Split(new[] { '·', '|', ',', '，' },
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (var part in parts)
        {
            if (TitleKeys.TryGetValue(part, out var resKey))
                s = s.Replace(part, Loc[resKey], StringComparison.Ordinal);
        }

        return s;
    }

    private static string ReplacePrefix(string text, string oldPrefix, string newPrefix)
    {
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(oldPrefix))
            return text;
        // A match at the start returns at once, so the same label appearing later after a "·" is
        // left as it is.
        if (text.StartsWith(oldPrefix, StringComparison.OrdinalIgnoreCase))
            return newPrefix + text[oldPrefix.Length..];

        // When the label is not at the start, every occurrence after a spaced " · " is replaced,
        // and the tight "·" form is tried only if there is none.
        var sepSpaced = " · " + oldPrefix;
        if (text.Contains(sepSpaced, StringComparison.OrdinalIgnoreCase))
            return text.Replace(sepSpaced, " · " + newPrefix, StringComparison.OrdinalIgnoreCase);

        var sepTight = "·" + oldPrefix;
        if (text.Contains(sepTight, StringComparison.OrdinalIgnoreCase))
            return text.Replace(sepTight, "·" + newPrefix, StringComparison.OrdinalIgnoreCase);

        return text;
    }
}
