/*
 * Thin layer over CurrencyHelper's static settings. The Apply methods overwrite those settings
 * only when given a value. FormatWithUnit appends the helper's current currency label to a
 * two-decimal amount, so 12.5 becomes "12.50 " plus the unit, or just "12.50" when the label is
 * blank.
 */
using CarParking.Comm.Helper;

namespace CarParking.FeeClient.Localization;

public static class FeeCurrency
{
    public static void ApplyDisplayType(int? displayType)
    {
        if (displayType != null)
            CurrencyHelper.CurrencyDisplayType = displayType.Value;
    }

    public static void ApplyCountryCode(string countryCode)
    {
        if (!string.IsNullOrWhiteSpace(countryCode))
            CurrencyHelper.CountryCode = countryCode;
    }

    public static string Unit => CurrencyHelper.GetCurrencyDisplay();

    public static string FormatWithUnit(decimal amount)
    {
        return FormatWithUnit(MoneyFormat.Format(amount));
    }

    public static string FormatWithUnit(string amountText)
    {
        var unit = Unit;
        if (string.IsNullOrWhiteSpace(unit))
            return amountText;
        return amountText + " " + unit;
    }
}
