/*
 * Holds the interface language, looks up translated strings in AppStrings.Tables and passes
 * culture changes on to bindings and to the process-wide CultureInfo. A lookup falls back from the
 * current culture to zh-CN and then to the key itself, so a missing translation shows the key
 * instead of failing. SetCulture normalises the requested code to one of SupportedCultureCodes and
 * updates the thread and default cultures. It then raises PropertyChanged for Culture and for the
 * indexer, and raises CultureChanged last. The shared Instance starts in zh-CN and leaves
 * CultureInfo untouched until SetCulture receives a different code.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace CarParking.FeeClient.Localization;

/// <summary>
/// 应用级多语言注册。
/// 索引器 ["Key"] 供 Avalonia x:Static / Binding 使用。
/// </summary>
public sealed class LocalizationService : ILocalizationService, INotifyPropertyChanged
{
    /// <summary>
    /// The order here is the order of the language picker. Normalize returns these exact spellings,
    /// so the entries serve both as canonical codes and as the culture keys TryGet looks up in
    /// AppStrings.Tables.
    /// </summary>
    public static readonly string[] SupportedCultureCodes =
    [
        "zh-CN", "zh-TW", "en-US",
        "th", "ja", "ru", "pt", "ar", "fr", "vi", "mn", "ko", "de", "hi",
        "es", "nl", "it", "id", "fa", "el", "ms", "tr", "ro", "da", "pl",
        "no", "lo", "km", "bn", "uz", "fi", "sv", "hu", "he"
    ];

    /// <summary>
    /// Picker labels, looked up ignoring case; codes missing here get the runtime's native culture
    /// name from ResolveDisplayName.
    /// </summary>
    private static readonly Dictionary<string, string> DisplayNames =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["zh-CN"] = "简体中文(zh-CN)",
            ["zh-TW"] = "繁體中文(zh-TW)",
            ["en-US"] = "English(en-US)",
            ["th"] = "แบบไทย(th)",
            ["ja"] = "日本語(ja)",
            ["ru"] = "Русский(ru)",
            ["pt"] = "Português(pt)",
            ["ar"] = "اللغة العربية(ar)",
            ["fr"] = "Français(fr)",
            ["vi"] = "Người Việt Nam(vi)",
            ["mn"] = "Монгол хэл(mn)",
            ["ko"] = "한국어(ko)",
            ["de"] = "Deutsch(de)",
            ["id"] = "Bahasa Indonesia(id)",
            ["es"] = "Español(es)",
            ["nl"] = "Nederlands(nl)",
            ["it"] = "Italiano(it)",
            ["hi"] = "हिन्दी भाषा(hi)",
            ["fa"] = "زبان فارسی(fa)",
            ["el"] = "Ελληνικά(el)",
            ["ms"] = "English(ms)",
            ["tr"] = "Türkiye(tr)",
            ["ro"] = "România(ro)",
            ["da"] = "Dansk(da)",
            ["pl"] = "Polski(pl)",
            ["no"] = "Norsk(no)",
            ["lo"] = "Muang Lao(lo)",
            ["km"] = "Khmer(km)",
            ["bn"] = "Bangla(bn)",
            ["uz"] = "Uzbek(uz)",
            ["fi"] = "Suomi kieli(fi)",
            ["sv"] = "Sverige(sv)",
            ["hu"] = "Magyarország(hu)",
            ["he"] = "עִבְרִית,Ivrit(he)"
        };

    public static LocalizationService Instance { get; } = new();

    /// <summary>
    /// Only ever holds a value returned by Normalize, or this initial zh-CN.
    /// </summary>
    private string _culture = "zh-CN";

    public LocalizationService()
    {
        // Built once in the constructor; the list never changes afterwards.
        Languages = BuildLanguages();
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? CultureChanged;

    public IReadOnlyList<LanguageOption> Languages { get; }

    public string Culture => _culture;

    /// <summary>
    /// Bindings such as ["Key"] read through this indexer; the "Item[]" notification in SetCulture
    /// makes them read again.
    /// </summary>
    public string this[string key] => Get(key);

    public string Get(string key)
    {
        if (string.IsNullOrWhiteSpace(key)) return "";
        // Example: with Culture "fr" and a key present only in the zh-CN table, the second lookup
        // returns the Chinese text. A key that is in neither table comes back as the key itself.
        if (TryGet(_culture, key, out var value)) return value;
        if (!string.Equals(_culture, "zh-CN", StringComparison.OrdinalIgnoreCase)
            && TryGet("zh-CN", key, out var zh))
            return zh;
        return key;
    }

    public string Format(string key, params object[] args)
    {
        // Placeholders are filled using current-culture number and date rules. Malformed braces or
        // an index beyond args raise FormatException, and the unformatted pattern is shown
        // instead.
        var pattern = Get(key);
        try
        {
            return string.Format(CultureInfo.CurrentCulture, pattern, args);
        }
        catch (FormatException)
        {
            return pattern;
        }
    }

    public void SetCulture(string culture)
    {
        var next = Normalize(culture);
        // The comparison happens after normalising, so "EN-gb" while en-US is already active
        // changes nothing and raises no events.
        if (string.Equals(_culture, next, StringComparison.OrdinalIgnoreCase))
            return;

        _culture = next;
        // If the runtime cannot resolve the code, CultureInfo keeps its old value, but _culture
        // and the string lookups still switch.
        try
        {
            var ci = CultureInfo.GetCultureInfo(next);
            CultureInfo.CurrentCulture = ci;
            CultureInfo.CurrentUICulture = ci;
            // Setting the defaults makes thread-pool and newly started threads format with the new
            // culture as well, not only the calling thread.
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
        }
        catch (CultureNotFoundException)
        {
        }

        OnPropertyChanged(nameof(Culture));
        // "Item[]" is the property name under which indexer bindings listen, so every ["Key"]
        // binding refreshes at once.
        OnPropertyChanged("Item[]");
        // Raised only after the culture fields and CultureInfo are already updated, so handlers
        // see the new values.
        CultureChanged?.Invoke(this, EventArgs.Empty);
    }

    public static string Normalize(string? culture)
    {
        if (string.IsNullOrWhiteSpace(culture))
            return "zh-CN";

        var text = culture.Trim();
        var supported = SupportedCultureCodes;
        if (supported == null || supported.Length == 0)
            return "zh-CN";

        // An exact match, ignoring case, returns the canonical spelling, e.g. "ZH-cn" becomes
        // "zh-CN".
        foreach (var code in supported)
        {
            if (code != null && string.Equals(code, text, StringComparison.OrdinalIgnoreCase))
                return code;
        }

        // Chinese variants are chosen by region or script: "zh-HK" and "zh-Hant-MO" map to zh-TW,
        // while "zh-SG" and plain "zh" map to zh-CN.
        if (text.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
        {
            var traditional = text.Contains("TW", StringComparison.OrdinalIgnoreCase)
                              || text.Contains("HK", StringComparison.OrdinalIgnoreCase)
                              || text.Contains("Hant", StringComparison.OrdinalIgnoreCase);
            return traditional ? "zh-TW" : "zh-CN";
        }

        // Any English tag, e.g. "en-GB", maps to en-US.
        if (text.StartsWith("en", StringComparison.OrdinalIgnoreCase))
            return "en-US";

        // Otherwise the region is dropped: "fr-CA" becomes "fr" and "pt-BR" becomes "pt". Text
        // without a dash, or starting with one, is compared whole, and anything still unmatched
        // falls back to zh-CN.
        var dash = text.IndexOf('-');
        var prefix = dash > 0 ? text[..dash] : text;
        foreach (var code in supported)
        {
            if (code != null && string.Equals(code, prefix, StringComparison.OrdinalIgnoreCase))
                return code;
        }

        return "zh-CN";
    }

    private static IReadOnlyList<LanguageOption> BuildLanguages()
    {
        var codes = SupportedCultureCodes;
        if (codes == null || codes.Length == 0)
            return [new LanguageOption("zh-CN", ResolveDisplayName("zh-CN"))];

        var list = new List<LanguageOption>(codes.Length);
        foreach (var code in codes)
        {
            // Blank codes are skipped; if none remain, a single zh-CN entry is returned.
            if (string.IsNullOrWhiteSpace(code))
                continue;
            list.Add(new LanguageOption(code, ResolveDisplayName(code)));
        }

        return list.Count > 0 ? list : [new LanguageOption("zh-CN", ResolveDisplayName("zh-CN"))];
    }

    /// <summary>
    /// Prefers the fixed label, then "NativeName(code)" from the runtime, then the bare code.
    /// </summary>
    private static string ResolveDisplayName(string code)
    {
        var names = DisplayNames;
        if (names != null && names.TryGetValue(code, out var name) && !string.IsNullOrWhiteSpace(name))
            return name;

        try
        {
            var ci = CultureInfo.GetCultureInfo(code);
            if (!string.IsNullOrWhiteSpace(ci.NativeName))
                return ci.NativeName + "(" + code + ")";
        }
        catch (CultureNotFoundException)
        {
        }

        return code;
    }

    private static bool TryGet(string culture, string key, out string value)
    {
        value = "";
        // Each missing or null level (culture, key, table set, culture table, value) returns
        // false, so Get can move on to its next fallback.
        if (string.IsNullOrEmpty(culture) || string.IsNullOrEmpty(key)) return false;
        var tables = AppStrings.Tables;
        if (tables == null) return false;
        if (!tables.TryGetValue(culture, out var table)) return false;
        if (table == null) return false;
        if (!table.TryGetValue(key, out var str)) return false;
        if (str == null) return false;
        value = str;
        return true;
    }

    private void OnPropertyChanged([CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
