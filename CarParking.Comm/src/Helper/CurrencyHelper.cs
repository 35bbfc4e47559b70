/*
 * Chooses a currency for display and formats fee rule texts with it. GetCurrencyDisplay() first
 * looks up the static CountryCode in a country table that is built once from the .NET region data.
 * If that finds nothing, it falls back to matching the current UI culture against a fixed language
 * table, and then to CNY. CurrencyDisplayType and CountryCode are process-wide static settings
 * read on every call, so set them before formatting. GetFeeRuleText replaces everything before the
 * first separator in a localized text with the chosen display string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CarParking.Comm.Helper
{
    /// <summary>
    /// 货币工具类 - 根据语言区域返回货币显示
    /// </summary>
    public static class CurrencyHelper
    {
        /// <summary>
        /// 货币信息
        /// </summary>
        public class CurrencyInfo
        {
            /// <summary>
            /// Display name: from the fixed language table, or from the region's native currency
            /// name (falling back to its English name) in the country table.
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// Symbol as written in the table, or the culture's NumberFormat currency symbol in the
            /// country table; can be empty for country entries.
            /// </summary>
            public string Symbol { get; set; }
            /// <summary>
            /// ISO 4217 code such as CNY or EUR; the country table fills it from
            /// RegionInfo.ISOCurrencySymbol.
            /// </summary>
            public string Code { get; set; }
        }

        /// <summary>
        /// 语言-货币映射
        /// </summary>
        private static readonly Dictionary<string, CurrencyInfo> CurrencyMap =
            new Dictionary<string, CurrencyInfo>(StringComparer.OrdinalIgnoreCase)
        {
            // 中文
            { "zh", new CurrencyInfo { Name = "元", Symbol = "¥", Code = "CNY" } },
            { "zh-CN", new CurrencyInfo { Name = "元", Symbol = "¥", Code = "CNY" } },
            { "zh-TW", new CurrencyInfo { Name = "新台幣", Symbol = "NT$", Code = "TWD" } },

            // 英语
            { "en", new CurrencyInfo { Name = "Dollar", Symbol = "$", Code = "USD" } },
            { "en-US", new CurrencyInfo { Name = "Dollar", Symbol = "$", Code = "USD" } },

            // 日语
            { "ja", new CurrencyInfo { Name = "円", Symbol = "¥", Code = "JPY" } },

            // 韩语
            { "ko", new CurrencyInfo { Name = "원", Symbol = "₩", Code = "KRW" } },

            // 欧元区（法语、德语、西班牙语、葡萄牙语、希腊语、芬兰语、爱尔兰语、马耳他语、斯洛伐克语、斯洛文尼亚语、拉脱维亚语、立陶宛语、爱沙尼亚语、克罗地亚语、巴斯克语、加泰罗尼亚语、加利西亚语等）
            { "es", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "fr", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "de", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "it", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "pt", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "nl", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "el", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "fi", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "ga", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "mt", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "sk", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "sl", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "lv", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "lt", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "et", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "hr", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "eu", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "ca", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },
            { "gl", new CurrencyInfo { Name = "Euro", Symbol = "€", Code = "EUR" } },

            // 英镑
            { "cy", new CurrencyInfo { Name = "Pound", Symbol = "£", Code = "GBP" } },

            // 冰岛克朗
            { "is", new CurrencyInfo { Name = "Króna", Symbol = "kr", Code = "ISK" } },

            // 俄语
            { "ru", new CurrencyInfo { Name = "рубль", Symbol = "₽", Code = "RUB" } },

            // 乌克兰语
            { "uk", new CurrencyInfo { Name = "гривня", Symbol = "₴", Code = "UAH" } },

            // 保加利亚语
            { "bg", new CurrencyInfo { Name = "лев", Symbol = "лв", Code = "BGN" } },

            // 波兰语
            { "pl", new CurrencyInfo { Name = "złoty", Symbol = "zł", Code = "PLN" } },

            // 捷克语
            { "cs", new CurrencyInfo { Name = "koruna", Symbol = "Kč", Code = "CZK" } },

            // 罗马尼亚语
            { "ro", new CurrencyInfo { Name = "leu", Symbol = "lei", Code = "RON" } },

            // 匈牙利语
            { "hu", new CurrencyInfo { Name = "forint", Symbol = "Ft", Code = "HUF" } },

            // 丹麦语
            { "da", new CurrencyInfo { Name = "krone", Symbol = "kr", Code = "DKK" } },

            // 挪威语
            { "no", new CurrencyInfo { Name = "krone", Symbol = "kr", Code = "NOK" } },
            { "nb", new CurrencyInfo { Name = "krone", Symbol = "kr", Code = "NOK" } },
            { "nn", new CurrencyInfo { Name = "krone", Symbol = "kr", Code = "NOK" } },

            // 瑞典语
            { "sv", new CurrencyInfo { Name = "krona", Symbol = "kr", Code = "SEK" } },

            // 塞尔维亚语
            { "sr", new CurrencyInfo { Name = "динар", Symbol = "дин", Code = "RSD" } },

            // 阿拉伯语
            { "ar", new CurrencyInfo { Name = "ريال", Symbol = "ر.س", Code = "SAR" } },

            // 波斯语
            { "fa", new CurrencyInfo { Name = "ریال", Symbol = "﷼", Code = "IRR" } },

            // 希伯来语
            { "he", new CurrencyInfo { Name = "שקל", Symbol = "₪", Code = "ILS" } },

            // 土耳其语
            { "tr", new CurrencyInfo { Name = "Lira", Symbol = "₺", Code = "TRY" } },

            // 泰语
            { "th", new CurrencyInfo { Name = "บาท", Symbol = "฿", Code = "THB" } },

            // 越南语
            { "vi", new CurrencyInfo { Name = "đồng", Symbol = "₫", Code = "VND" } },

            // 印尼语
            { "id", new CurrencyInfo { Name = "Rupiah", Symbol = "Rp", Code = "IDR" } },

            // 马来语
            { "ms", new CurrencyInfo { Name = "Ringgit", Symbol = "RM", Code = "MYR" } },

            // 印地语
            { "hi", new CurrencyInfo { Name = "रुपया", Symbol = "₹", Code = "INR" } },

            // 孟加拉语
            { "bn", new CurrencyInfo { Name = "টাকা", Symbol = "৳", Code = "BDT" } },

            // 蒙古语
            { "mn", new CurrencyInfo { Name = "төгрөг", Symbol = "₮", Code = "MNT" } },

            // 乌兹别克语
            { "uz", new CurrencyInfo { Name = "so'm", Symbol = "so'm", Code = "UZS" } },

            // 柬埔寨语
            { "km", new CurrencyInfo { Name = "រៀល", Symbol = "៛", Code = "KHR" } },

            // 老挝语
            { "lo", new CurrencyInfo { Name = "ກີບ", Symbol = "₭", Code = "LAK" } },

            // 缅甸语
            { "my", new CurrencyInfo { Name = "ကျပ်", Symbol = "K", Code = "MMK" } },

            // 格鲁吉亚语
            { "ka", new CurrencyInfo { Name = "ლარი", Symbol = "₾", Code = "GEL" } },

            // 亚美尼亚语
            { "hy", new CurrencyInfo { Name = "դրամ", Symbol = "֏", Code = "AMD" } },

            // 阿塞拜疆语
            { "az", new CurrencyInfo { Name = "manat", Symbol = "₼", Code = "AZN" } },
        };

        /// <summary>
        /// 默认货币（人民币）
        /// </summary>
        private static readonly CurrencyInfo DefaultCurrency =
            new CurrencyInfo { Name = "元", Symbol = "¥", Code = "CNY" };

        /// <summary>
        /// 获取当前货币（基于CultureInfo.CurrentUICulture）
        /// </summary>
        private static CurrencyInfo GetCurrentCurrency()
        {
            // Any exception during culture lookup is swallowed, so the method always returns a
            // value and falls back to DefaultCurrency.
            try
            {
                // The order is exact culture name, then two-letter language, then parent chain;
                // all lookups ignore case. Example: "zh-TW" hits its own entry (TWD), while
                // "fr-CA" has no entry and resolves through "fr" to EUR.
                var culture = CultureInfo.CurrentUICulture;
                // 精确匹配（如 zh-CN）
                if (CurrencyMap.ContainsKey(culture.Name))
                    return CurrencyMap[culture.Name];

                // 语言码匹配（如 zh）
                var language = culture.TwoLetterISOLanguageName;
                // For "en-GB" the exact name is absent, so this language match returns the "en"
                // entry (USD).
                if (CurrencyMap.ContainsKey(language))
                    return CurrencyMap[language];

                // 尝试父级 Culture
                var parent = culture.Parent;
                // Climbs the parent chain until it reaches the invariant culture, the top of the
                // chain.
                while (parent != null && parent != CultureInfo.InvariantCulture)
                {
                    // Parent names are tried as map keys just like the original culture name.
                    if (CurrencyMap.ContainsKey(parent.Name))
                        return CurrencyMap[parent.Name];
                    // Moving up one level at a time means the nearest mapped ancestor wins.
                    parent = parent.Parent;
                }
            }
            catch
            {
                // ignore
            }

            // 默认中文
            return DefaultCurrency;
        }

        /// <summary>
        /// 获取当前语言对应的货币显示（名字）
        /// </summary>
        public static string GetCurrencyName()
        {
            // The name, symbol and code getters each repeat the full culture lookup and ignore
            // CountryCode.
            return GetCurrentCurrency().Name;
        }

        /// <summary>
        /// 获取当前语言对应的货币符号
        /// </summary>
        public static string GetCurrencySymbol()
        {
            // Returns the symbol from the same lookup order, without consulting CountryCode.
            return GetCurrentCurrency().Symbol;
        }

        /// <summary>
        /// 获取当前语言对应的货币代码
        /// </summary>
        public static string GetCurrencyCode()
        {
            // Returns the code from the same lookup order, without consulting CountryCode.
            return GetCurrentCurrency().Code;
        }

        /// <summary>
        /// 获取当前语言对应的货币显示
        /// </summary>
        /// <param name="displayType">0=名字，1=符号，2=代码</param>
        /// <returns>货币显示</returns>
        public static string GetCurrencyDisplay(int displayType)
        {
            // Only 1 and 2 are special; 0 and every other value, including negatives, return the
            // name.
            switch (displayType)
            {
                case 1:
                    return GetCurrencySymbol();
                case 2:
                    return GetCurrencyCode();
                default:
                    return GetCurrencyName();
            }
        }

        /// <summary>
        /// 显示类型：0=名字，1=符号，2=代码
        /// </summary>
        public static int CurrencyDisplayType { get; set; }

        /// <summary>
        /// 国家代码
        /// 优先使用国家代码获取正确货币（CountryCode → RegionInfo → ISOCurrencySymbol），
        /// 回退到 CurrentUICulture 映射
        /// </summary>
        public static string CountryCode { get; set; }

        /// <summary>
        /// 根据当前语言获取货币显示（根据 CurrencyDisplayType，兼容旧调用）
        /// 优先使用国家代码获取正确货币，回退到UI语言映射
        /// </summary>
        /// <returns>货币显示</returns>
        public static string GetCurrencyDisplay()
        {
            // 优先使用国家代码（避免 zh-CN → CNY 的错误映射）
            var info = GetCurrencyByCountry(CountryCode);
            // A null result means CountryCode is blank or not in the country table, which sends
            // control to the UI culture path.
            if (info != null)
            {
                // Uses the same 1/2/other mapping as GetCurrencyDisplay(int), but applied to the
                // country entry.
                switch (CurrencyDisplayType)
                {
                    case 1: return info.Symbol;
                    case 2: return info.Code;
                    // Country entries can hold empty strings, and these are returned as they are
                    // rather than treated as a miss.
                    default: return info.Name;
                }
            }
            // Fallback when no country entry is found: the UI culture table decides, with the same
            // display type.
            return GetCurrencyDisplay(CurrencyDisplayType);
        }

        /// <summary>
        /// 国家代码→货币映射（从 .NET RegionInfo 动态生成，线程安全缓存）
        /// </summary>
        private static readonly Lazy<Dictionary<string, CurrencyInfo>> CountryCurrencyMap =
            new Lazy<Dictionary<string, CurrencyInfo>>(() =>
            {
                // Lookups by country code ignore case, so "us" and "US" find the same entry.
                // Lazy's default mode builds this map once, on the first Value access, even if
                // several threads ask at the same time.
                var map = new Dictionary<string, CurrencyInfo>(StringComparer.OrdinalIgnoreCase);
                // 遍历所有 CultureInfo 的 RegionInfo 获取 ISO 3166-1 alpha-2 国家代码和货币
                foreach (var ci in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                {
                    // A culture whose RegionInfo or currency data fails is skipped, and the loop
                    // goes on.
                    try
                    {
                        // The map is keyed by region, but the currency symbol comes from the
                        // culture that reached the region first.
                        var ri = new RegionInfo(ci.Name);
                        // Codes that are not exactly two letters are dropped, so only two-letter
                        // region codes become keys.
                        var code = ri.TwoLetterISORegionName;
                        // 跳过无效代码和已存在的（以首个为准）
                        if (string.IsNullOrEmpty(code) || code.Length != 2 || !code.All(char.IsLetter))
                            continue;
                        // When several specific cultures share a region, the first one enumerated
                        // fixes that region's Name and Symbol; later ones are ignored.
                        if (map.ContainsKey(code))
                            continue;
                        // Starts empty so that a failing property read leaves a string rather than
                        // null.
                        var nativeName = "";
                        // Each property read is wrapped on its own, so a failure here still lets
                        // the English name be tried.
                        try { nativeName = ri.CurrencyNativeName; } catch { }
                        // Falls back to the English currency name when the native name is missing
                        // or only whitespace.
                        if (string.IsNullOrWhiteSpace(nativeName))
                        {
                            // If this read also fails, nativeName stays empty or whitespace and is
                            // stored that way.
                            try { nativeName = ri.CurrencyEnglishName; } catch { }
                        }
                        // Null parts are stored as empty strings, so callers never get null fields
                        // from this map.
                        map[code] = new CurrencyInfo
                        {
                            Name = nativeName ?? "",
                            Symbol = ci.NumberFormat?.CurrencySymbol ?? "",
                            Code = ri.ISOCurrencySymbol ?? ""
                        };
                    }
                    catch
                    {
                        // ignore invalid locales
                    }
                }
                // 缺失时补充人民币（中国）
                if (!map.ContainsKey("CN"))
                    map["CN"] = new CurrencyInfo { Name = "人民币", Symbol = "¥", Code = "CNY" };
                // Entries are shared instances; a caller that changes a returned CurrencyInfo
                // changes what every later lookup sees. The CN entry is filled in when the
                // enumerated region data lacks it.
                return map;
            });

        /// <summary>
        /// 根据国家代码获取货币信息（如 CN→¥，JP→¥，KR→₩，RU→₽，US→$，FR→€ 等）
        /// 动态从 .NET RegionInfo 获取
        /// </summary>
        public static CurrencyInfo GetCurrencyByCountry(string countryCode)
        {
            // A null, empty or whitespace code returns null at once, without building the map.
            if (string.IsNullOrWhiteSpace(countryCode))
                return null;
            CurrencyInfo info;
            // TryGetValue leaves info null when the code is absent, which is the signal for the
            // caller's fallback.
            CountryCurrencyMap.Value.TryGetValue(countryCode, out info);
            return info;
        }

        /// <summary>
        /// 获取格式化后的费率规则文案，以当前货币显示作为前缀。
        /// 若文本中存在分隔符（'，'/','/'('/'、'）且不在开头，则替换该分隔符之前的整个前缀文本；
        /// 否则直接在文本前加上当前货币显示。
        /// </summary>
        /// <param name="compoundKey">费率规则键名</param>
        /// <returns>格式化后的费率规则文案</returns>
        public static string GetFeeRuleText(string compoundKey)
        {
            // Null or empty texts are returned as they are, without currency handling.
            var text = LocalizationHelper.GetString(compoundKey);
            if (string.IsNullOrEmpty(text)) return text;
            // Despite the variable name, this is whatever CurrencyDisplayType selects: a name, a
            // symbol or a code.
            var symbol = GetCurrencyDisplay();
            // Example: "5 per hour, max 20" has its comma at index 10, so the result is the
            // display string followed by ", max 20", and the "5 per hour" part is dropped. A
            // separator at index 0 fails the > 0 test, so the whole text is kept and the display
            // string is put in front of it.
            var delimIdx = FindDelimiterIndex(text);
            // 有分隔符：替换分隔符之前的前缀
            if (delimIdx > 0) return symbol + text.Substring(delimIdx);
            // 无分隔符：直接加前缀
            return symbol + text;
        }

        /// <summary>
        /// 金额文本：两位小数加当前货币显示，如 12.50元
        /// </summary>
        /// <param name="amount">金额</param>
        /// <returns>格式化后的金额</returns>
        public static string FormatAmount(decimal amount)
        {
            return amount.ToString("0.00", CultureInfo.InvariantCulture) + GetCurrencyDisplay();
        }

        /// <summary>
        /// 查找文本中第一个分隔符（'，'/','/'('/'、'）的索引，用于替换该分隔符之前整个前缀。
        /// 若无分隔符，返回 -1。
        /// </summary>
        /// <param name="text">费率规则文本</param>
        /// <returns>第一个分隔符的索引，未找到返回 -1</returns>
        private static int FindDelimiterIndex(string text)
        {
            // Finds each candidate separator on its own: full-width comma, ASCII comma, opening
            // parenthesis and enumeration comma. The following steps keep the smallest index
            // found.
            int imm = text.IndexOf('，');
            int half = text.IndexOf(',');
            int paren = text.IndexOf('(');
            int slash = text.IndexOf('、');
            // Stays -1 when none of the four characters occurs.
            int result = -1;
            if (imm >= 0) result = imm;
            // Each step keeps the earlier position. Example: in "a(b，c" the full-width comma is at
            // 3 and the parenthesis at 1, so the result becomes 1.
            if (half >= 0 && (result < 0 || half < result)) result = half;
            if (paren >= 0 && (result < 0 || paren < result)) result = paren;
            if (slash >= 0 && (result < 0 || slash < result)) result = slash;
            // Returns the index of the earliest separator, or -1 if there is none.
            return result;
        }
    }
}
