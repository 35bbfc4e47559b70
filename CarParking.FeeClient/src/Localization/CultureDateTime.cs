/*
 * Turns DateTime values and Unix-second timestamps into display strings for the current culture.
 * Unset or unreadable input yields an empty string instead of an exception. FormatUnix and
 * FormatUnixTime convert seconds to local time and then call FormatDateTime or FormatTime.
 * FormatUnixOrText tries the timestamp first. It then parses a fallback string with the current
 * culture, the invariant culture and a fixed list of exact patterns, and finally shows the trimmed
 * text unchanged. Output follows CultureInfo.CurrentCulture at the moment of the call, so the same
 * value reads differently after the interface language switches.
 */
using System.Globalization;

namespace CarParking.FeeClient.Localization;

public static class CultureDateTime
{
    /// <summary>
    /// Exact patterns tried only after both culture-aware parses fail; TryParseExact accepts the
    /// text if any one of them matches.
    /// </summary>
    private static readonly string[] CommonDateTimeFormats =
    {
        "yyyy-MM-dd HH:mm:ss",
        "yyyy/MM/dd HH:mm:ss",
        "dd/MM/yyyy HH:mm:ss",
        "MM/dd/yyyy HH:mm:ss",
        "yyyy-MM-ddTHH:mm:ss",
        "yyyy-MM-dd"
    };

    /// <summary>当前 UI 文化下的 本地化显示串（可含 `G`）。</summary>
    public static string FormatDateTime(DateTime value)
    {
        // DateTime.MinValue, which is also default(DateTime), stands for "no value" and is shown
        // as an empty string.
        if (value == DateTime.MinValue)
            return "";
        // "G" is the culture's general pattern: short date followed by long time.
        return value.ToString("G", CultureInfo.CurrentCulture);
    }

    public static string FormatDate(DateTime value)
    {
        if (value == DateTime.MinValue)
            return "";
        return value.ToString("d", CultureInfo.CurrentCulture);
    }

    public static string FormatTime(DateTime value)
    {
        if (value == DateTime.MinValue)
            return "";
        return value.ToString("T", CultureInfo.CurrentCulture);
    }

    /// <summary>Unix 秒 → 本地化日期时间；无效值返回空串。</summary>
    public static string FormatUnix(long unixSeconds)
    {
        // Zero and negative seconds count as unset. Values outside the range FromUnixTimeSeconds
        // accepts throw ArgumentOutOfRangeException, which the catch turns into an empty string.
        if (unixSeconds <= 0)
            return "";
        try
        {
            // LocalDateTime converts with the machine's time zone, so the shown clock time depends
            // on where the client runs.
            var value = DateTimeOffset.FromUnixTimeSeconds(unixSeconds).LocalDateTime;
            return FormatDateTime(value);
        }
        catch
        {
            return "";
        }
    }

    /// <summary>Unix 秒 → 本地化时间部分；无效值返回空串。</summary>
    public static string FormatUnixTime(long unixSeconds)
    {
        if (unixSeconds <= 0)
            return "";
        try
        {
            var value = DateTimeOffset.FromUnixTimeSeconds(unixSeconds).LocalDateTime;
            return FormatTime(value);
        }
        catch
        {
            return "";
        }
    }

    /// <summary>Unix 秒优先；否则尝试解析 返回的串。</summary>
    public static string FormatUnixOrText(long unixSeconds, string fallbackText)
    {
        // Example: FormatUnixOrText(0, " 2024-01-05 08:30:00 ") skips the timestamp, parses the
        // text and re-formats it for the current culture. Text that no attempt can parse, such as
        // "pending", comes back trimmed but otherwise unchanged.
        var unix = FormatUnix(unixSeconds);
        if (!string.IsNullOrWhiteSpace(unix))
            return unix;
        if (string.IsNullOrWhiteSpace(fallbackText))
            return "";
        if (TryParseDateTime(fallbackText, out var value))
            return FormatDateTime(value);
        return fallbackText.Trim();
    }

    /// <summary>当前本地时间的本地化显示串。</summary>
    public static string NowDateTime()
    {
        return FormatDateTime(DateTime.Now);
    }

    private static bool TryParseDateTime(string text, out DateTime value)
    {
        var s = text.Trim();
        // The current culture is tried first so that strings formatted for this locale read back
        // correctly; AssumeLocal marks text without a zone as local time.
        if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out value))
            return true;
        if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out value))
            return true;
        return DateTime.TryParseExact(
            s,
            CommonDateTimeFormats,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeLocal | DateTimeStyles.AllowWhiteSpaces,
            out value);
    }
}
