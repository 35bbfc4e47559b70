/*
 * Builds a list of countries and regions from the cultures built into .NET, localized to the
 * current UI language, with currency details and China always present and listed first. GetAll
 * caches the list per UI culture name under a lock and rebuilds it when that name changes;
 * GetByCode searches the same list. For each two-letter region code, IsPreferredCulture picks one
 * culture and BuildCountryInfo turns it into a CountryInfo. EnsureChina then overwrites China's
 * name and currency.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CarParking.Service.Helper
{
    /// <summary>
    /// 国家/地区信息（随当前 UI 语言本地化）。
    /// Code 使用 ISO 3166-1 alpha-2（RegionInfo.TwoLetterISORegionName），大写。
    /// Name 跟随当前界面语言（中国 = 中国 / China）。
    /// </summary>
    public class CountryInfo
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string CurrencyName { get; set; }
        /// <summary>
        /// Taken from the number format of the culture chosen for the region, so it depends on
        /// which culture won.
        /// </summary>
        public string CurrencySymbol { get; set; }
        /// <summary>
        /// ISO 4217 货币代码（如 USD、EUR），用于系统消费金额显示与币种解析。
        /// </summary>
        public string CurrencyCode { get; set; }
    }

    /// <summary>
    /// 国家信息工具：枚举 .NET 内置的国家/地区，与当前界面语言一致；
    /// 缓存区分 UI 语言，切换语言后重新构建列表。中国置顶。
    /// </summary>
    public static class CountryHelper
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// The same list instance is handed to every caller, so changes made to it or its items are
        /// seen by later callers until the UI culture changes.
        /// </summary>
        private static List<CountryInfo> _countries;
        private static string _cacheUiCulture;

        public static List<CountryInfo> GetAll()
        {
            string uiName = CultureInfo.CurrentUICulture?.Name ?? "";
            // This check runs without the lock; names are compared case-insensitively, so a list
            // built under "en-US" is reused for "EN-us".
            if (_countries != null && string.Equals(_cacheUiCulture, uiName, System.StringComparison.OrdinalIgnoreCase))
            {
                return _countries;
            }

            lock (_lock)
            {
                // Re-checked inside the lock, so a thread that waited while another built the list
                // returns that list instead of building it again.
                uiName = CultureInfo.CurrentUICulture?.Name ?? "";
                if (_countries != null && string.Equals(_cacheUiCulture, uiName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return _countries;
                }

                var chosenByRegion = new Dictionary<string, CultureInfo>(System.StringComparer.OrdinalIgnoreCase);
                foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                {
                    RegionInfo region;
                    try
                    {
                        region = new RegionInfo(culture.Name);
                    }
                    catch
                    {
                        continue;
                    }

                    string code = region.TwoLetterISORegionName;
                    // Keeps only codes of exactly two characters; the next check also drops any
                    // code that contains a non-letter such as a digit.
                    if (string.IsNullOrEmpty(code) || code.Length != 2)
                    {
                        continue;
                    }

                    if (!code.All(char.IsLetter))
                    {
                        continue;
                    }

                    // A region keeps the first culture seen for it unless a later culture is
                    // preferred and the kept one is not; among equally preferred cultures, the one
                    // enumerated first stays.
                    if (!chosenByRegion.TryGetValue(code, out var existing) ||
                        (IsPreferredCulture(culture, code, uiName) && !IsPreferredCulture(existing, code, uiName)))
                    {
                        chosenByRegion[code] = culture;
                    }
                }

                // Guarantees a CN entry even when no specific culture maps to it, using zh-CN or,
                // if that cannot be loaded, the invariant culture.
                if (!chosenByRegion.ContainsKey("CN"))
                {
                    try { chosenByRegion["CN"] = CultureInfo.GetCultureInfo("zh-CN"); }
                    catch { chosenByRegion["CN"] = CultureInfo.InvariantCulture; }
                }

                var list = new List<CountryInfo>(chosenByRegion.Count);
                foreach (var kv in chosenByRegion)
                {
                    list.Add(BuildCountryInfo(kv.Key, kv.Value));
                }

                // Runs after every entry is built, so China's name and currency always come from
                // EnsureChina, whatever culture was chosen for it.
                EnsureChina(list);

                try
                {
                    // China sorts first because true orders before false when descending; the rest
                    // follow by Name under the current culture's comparer. If sorting throws, the
                    // unsorted list is cached as it is.
                    _countries = list
                        .OrderByDescending(c => string.Equals(c.Code, "CN", System.StringComparison.OrdinalIgnoreCase))
                        .ThenBy(c => c.Name, System.StringComparer.CurrentCulture)
                        .ToList();
                }
                catch
                {
                    _countries = list;
                }

                _cacheUiCulture = uiName;
                return _countries;
            }
        }

        /// <summary>
        /// 根据国家代码查询（忽略大小写）。
        /// </summary>
        public static CountryInfo GetByCode(string code)
        {
            // Null, empty or whitespace codes return null without building the list; an unknown
            // code also returns null.
            if (string.IsNullOrWhiteSpace(code))
            {
                return null;
            }
            return GetAll().FirstOrDefault(c => string.Equals(c.Code, code, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Checked in order: an exact match with the UI culture, then a culture with the same
        /// language for this region, then CN accepts only zh-CN or zh-Hans-CN. Any other region
        /// accepts a name that ends with the region and has exactly one hyphen, so "fr-FR"
        /// qualifies and "sr-Latn-RS" does not.
        /// </summary>
        private static bool IsPreferredCulture(CultureInfo culture, string regionCode, string uiCultureName)
        {
            if (culture == null)
            {
                return false;
            }
            string name = culture.Name ?? "";

            if (!string.IsNullOrEmpty(uiCultureName))
            {
                if (string.Equals(name, uiCultureName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                // For UI "en-US", this needs a name that starts with "en-" and ends with the
                // region, so "en-GB" qualifies for region GB.
                if (name.StartsWith(uiCultureName.Split('-')[0] + "-", System.StringComparison.OrdinalIgnoreCase) &&
                    name.EndsWith("-" + regionCode, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            if (string.Equals(regionCode, "CN", System.StringComparison.OrdinalIgnoreCase))
            {
                return string.Equals(name, "zh-CN", System.StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(name, "zh-Hans-CN", System.StringComparison.OrdinalIgnoreCase);
            }

            if (name.EndsWith("-" + regionCode, System.StringComparison.OrdinalIgnoreCase))
            {
                return name.Count(c => c == '-') == 1;
            }

            return false;
        }

        private static CountryInfo BuildCountryInfo(string code, CultureInfo cultureForSymbol)
        {
            RegionInfo region = null;
            // Tries the code first and then the culture's name; if both fail, every field except
            // the symbol stays empty and Name falls back to the code.
            try { region = new RegionInfo(code); }
            catch
            {
                try { region = new RegionInfo(cultureForSymbol.Name); }
                catch { }
            }

            string name = "";
            string currencyName = "";
            string currencyCode = "";
            string symbol = "";

            if (region != null)
            {
                // Each read is guarded on its own so that one failure blanks only that value;
                // blank names fall back to the English ones.
                try { name = region.DisplayName; } catch { }
                if (string.IsNullOrWhiteSpace(name))
                {
                    try { name = region.EnglishName; } catch { }
                }

                try { currencyName = region.CurrencyNativeName; } catch { }
                if (string.IsNullOrWhiteSpace(currencyName))
                {
                    try { currencyName = region.CurrencyEnglishName; } catch { }
                }

                try { currencyCode = region.ISOCurrencySymbol; } catch { }
            }

            try
            {
                symbol = cultureForSymbol?.NumberFormat?.CurrencySymbol ?? "";
            }
            catch { }

            if (string.IsNullOrWhiteSpace(name))
            {
                name = code;
            }

            return new CountryInfo
            {
                Code = code,
                Name = name,
                CurrencyName = currencyName ?? "",
                CurrencySymbol = symbol ?? "",
                CurrencyCode = currencyCode ?? ""
            };
        }

        private static void EnsureChina(List<CountryInfo> list)
        {
            string chineseName = GetChinaDisplayName();
            string chineseCurrency = GetChinaCurrencyName();

            var existing = list.FirstOrDefault(c => string.Equals(c.Code, "CN", System.StringComparison.OrdinalIgnoreCase));
            if (existing == null)
            {
                list.Add(new CountryInfo
                {
                    Code = "CN",
                    Name = chineseName,
                    CurrencyName = chineseCurrency,
                    CurrencySymbol = "¥",
                    CurrencyCode = "CNY"
                });
            }
            else
            {
                // Name and CurrencyName are always replaced and CurrencyCode is set to CNY; the
                // symbol from the culture is kept unless it is blank.
                existing.Name = chineseName;
                existing.CurrencyCode = "CNY";
                existing.CurrencySymbol = string.IsNullOrWhiteSpace(existing.CurrencySymbol) ? "¥" : existing.CurrencySymbol;
                existing.CurrencyName = chineseCurrency;
            }
        }

        private static string GetChinaDisplayName()
        {
            try
            {
                string name = Comm.Helper.LocalizationHelper.GetString("Country_CN");
                // A lookup that returns the key itself counts as missing. A found value is used in
                // a Chinese UI, and in any other UI only if it has no CJK characters.
                if (!string.IsNullOrWhiteSpace(name) && !string.Equals(name, "Country_CN", System.StringComparison.Ordinal))
                {
                    if (IsChineseUi() || !ContainsCjk(name))
                    {
                        return name;
                    }
                }
            }
            catch { }

            // Without a usable resource, a Chinese UI gets the Chinese name. Other UIs get the
            // region's DisplayName if it has no CJK characters, otherwise its EnglishName, and
            // finally the literal "China".
            if (IsChineseUi())
            {
                return "中国";
            }

            try
            {
                var region = new RegionInfo("CN");
                string display = region.DisplayName;
                if (!string.IsNullOrWhiteSpace(display) && !ContainsCjk(display))
                {
                    return display;
                }
                if (!string.IsNullOrWhiteSpace(region.EnglishName))
                {
                    return region.EnglishName;
                }
            }
            catch { }

            return "China";
        }

        private static string GetChinaCurrencyName()
        {
            try
            {
                string name = Comm.Helper.LocalizationHelper.GetString("Country_CN_Currency");
                if (!string.IsNullOrWhiteSpace(name) && !string.Equals(name, "Country_CN_Currency", System.StringComparison.Ordinal))
                {
                    if (IsChineseUi() || !ContainsCjk(name))
                    {
                        return name;
                    }
                }
            }
            catch { }

            // Same resource rules as the display name; without a usable value, non-Chinese UIs get
            // the English name and Chinese UIs get the escaped literal below.
            if (!IsChineseUi())
            {
                return "Chinese Yuan";
            }

            return "\u4eba\u6c11\u5e01";
        }

        private static bool IsChineseUi()
        {
            // Compares only the two-letter language code, so any Chinese UI culture such as zh-CN
            // or zh-TW counts.
            return string.Equals(
                CultureInfo.CurrentUICulture?.TwoLetterISOLanguageName ?? "",
                "zh",
                System.StringComparison.OrdinalIgnoreCase);
        }

        private static bool ContainsCjk(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            foreach (char c in text)
            {
                // Counts only the CJK Unified Ideographs block, U+4E00 to U+9FFF; ideographs
                // outside it, and kana or hangul, do not count.
                if (c >= '\u4e00' && c <= '\u9fff')
                {
                    return true;
                }
            }
            return false;
        }

    }
}
