/*
 * Renders amounts with exactly two decimals, both from decimal values and from amount text
 * received elsewhere.
 */
using System.Globalization;

namespace CarParking.FeeClient.Localization;

/// <summary>金额统一为两位小数。</summary>
public static class MoneyFormat
{
    /// <summary>
    /// Uses the current culture's decimal separator, e.g. 3.456 gives "3.46", or "3,46" under a
    /// comma-decimal culture.
    /// </summary>
    public static string Format(decimal value) => value.ToString("0.00");

    public static string Format(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return "";
        // Yen signs and commas are removed before parsing, so "￥1,234.5" gives "1234.50". Text
        // that parses under neither culture comes back trimmed but not formatted.
        var t = text.Trim().Replace("￥", "", StringComparison.Ordinal)
            .Replace("¥", "", StringComparison.Ordinal)
            .Replace(",", "", StringComparison.Ordinal);
        if (decimal.TryParse(t, NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ||
            decimal.TryParse(t, NumberStyles.Any, CultureInfo.CurrentCulture, out v))
            return Format(v);
        return text.Trim();
    }
}
