/*
 * Looks up translated strings in two resource sets from the web assembly. It tries the first set,
 * then the second, and finally returns the key itself. The culture can be chosen per call, from
 * the current thread's UI culture, or from a default. That default is global but can be overridden
 * for one async flow with PushDefaultCulture, whose returned scope must be disposed to restore the
 * earlier override. It also picks a RegionInfo for currency display from the UI culture, and
 * rewrites log text that carries [key:Name] markers, as built by LogPart and LogCombine, into the
 * current language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CarParking.Comm;

namespace CarParking.Comm.Helper
{
    /// <summary>
    /// 国际化帮助类
    /// </summary>
    public static class LocalizationHelper
    {
        /// <summary>
        /// Both managers are created when the class is first used, and both load the web assembly
        /// by name; GetString searches this set before the WebController set.
        /// </summary>
        private static ResourceManager _resourceManager = new ResourceManager("CarParking.Web.Resources.Comm.Comm", Assembly.Load("CarParking.Web"));
        private static ResourceManager _webResourceManager = new ResourceManager("CarParking.Web.Resources.Areas.ParkWeb.Controllers.WebController", Assembly.Load("CarParking.Web"));
        
        /// <summary>
        /// 默认语言（简体中文）
        /// </summary>
        public static CultureInfo DefaultCultureInfo = new CultureInfo("zh-CN");

        /// <summary>当前执行流上的「默认语言」覆盖（按执行流隔离，优先于 <see cref="DefaultCultureInfo"/>）</summary>
        private static readonly AsyncLocal<CultureInfo?> _defaultCultureOverride = new();

        /// <summary>
        /// Holds the override value captured before a push and puts it back on Dispose.
        /// </summary>
        private sealed class DefaultCultureScope : IDisposable
        {
            private readonly CultureInfo? _previous;
            private bool _disposed;

            public DefaultCultureScope(CultureInfo? previous) => _previous = previous;

            public void Dispose()
            {
                // A second Dispose is a no-op. Without this, a late double dispose could overwrite
                // the value of a newer push.
                if (_disposed)
                    return;
                _disposed = true;
                // Restores the earlier value instead of clearing it, so nested scopes unwind in
                // order: push A, push B, dispose B, and A is in effect again.
                LocalizationHelper._defaultCultureOverride.Value = _previous;
            }
        }

        /// <summary>
        /// 获取本地化字符串（当前 UI 语言，均查不到时返回 key）
        /// </summary>
        /// <param name="key">资源键</param>
        /// <returns>本地化后的字符串</returns>
        public static string GetString(string key)
        {
            // The key "Yuan" returns CurrencyHelper's label whenever that label is non-empty;
            // otherwise it falls through to the normal resource lookup.
            if (key == "Yuan")
            {
                string currency = CurrencyHelper.GetCurrencyDisplay();
                if (!string.IsNullOrEmpty(currency))
                    return currency;
            }
            // Within each resource set, ResourceManager falls back along the culture chain (en-GB
            // to en to neutral) before the next set is tried; a miss in both returns the key,
            // which callers use as the not-found signal.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            string? s = _resourceManager.GetString(key, culture);
            if (s != null)
                return s;
            s = _webResourceManager.GetString(key, culture);
            if (s != null)
                return s;
            return key;
        }
        
        /// <summary>
        /// 获取本地化字符串（指定语言）
        /// </summary>
        /// <param name="key">资源键</param>
        /// <param name="cultureName">语言名称（如 "en-US", "zh-CN"）</param>
        /// <returns>本地化后的字符串</returns>
        public static string GetString(string key, string cultureName)
        {
            // An unknown or null name throws an ArgumentException subclass
            // (CultureNotFoundException or ArgumentNullException), so the key comes back instead
            // of an exception.
            try
            {
                var culture = new CultureInfo(cultureName);
                string? s = _resourceManager.GetString(key, culture);
                if (s != null)
                    return s;
                s = _webResourceManager.GetString(key, culture);
                if (s != null)
                    return s;
                return key;
            }
            catch (ArgumentException)
            {
                return key;
            }
        }
        
        /// <summary>
        /// 获取本地化字符串（使用默认语言）
        /// </summary>
        /// <param name="key">资源键</param>
        /// <returns>本地化后的字符串</returns>
        public static string GetStringWithDefault(string key)
        {
            if (key == "Yuan")
            {
                string currency = CurrencyHelper.GetCurrencyDisplay();
                if (!string.IsNullOrEmpty(currency))
                    return currency;
            }
            // The async-flow override beats the global default. Unlike GetString, this consults
            // only the Comm set, so a key that exists only in the WebController set comes back
            // unchanged.
            CultureInfo culture = _defaultCultureOverride.Value ?? DefaultCultureInfo;
            return _resourceManager.GetString(key, culture) ?? key;
        }

        /// <summary>
        /// 在当前执行流上临时覆盖「默认语言」，优先于全局 <see cref="DefaultCultureInfo"/>，不修改全局默认。
        /// 语言名称非法时忽略覆盖；释放返回的 Scope 时恢复之前的覆盖值。
        /// </summary>
        public static IDisposable PushDefaultCulture(string? cultureName)
        {
            // pushed stays null for null, blank or unknown names. A scope is still returned so
            // that a using block stays paired, and disposing it writes back the unchanged current
            // value.
            CultureInfo? pushed = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(cultureName))
                    pushed = new CultureInfo(cultureName.Trim());
            }
            catch (CultureNotFoundException)
            {
                /* 忽略非法名称，仍保留 Scope 以便与 using 成对释放 */
            }
            // The earlier value is captured before any change, so the scope always restores what
            // was in effect at push time.
            var previous = _defaultCultureOverride.Value;
            if (pushed != null)
                _defaultCultureOverride.Value = pushed;
            return new DefaultCultureScope(previous);
        }
        
        /// <summary>
        /// 设置当前请求/线程的语言
        /// </summary>
        /// <param name="cultureName">语言名称</param>
        public static void SetCulture(string cultureName)
        {
            try
            {
                var culture = new CultureInfo(cultureName);
                // Sets both the UI culture (used for text) and the formatting culture (used for
                // numbers and dates); an invalid name leaves both as they were.
                CultureInfo.CurrentUICulture = culture;
                CultureInfo.CurrentCulture = culture;
            }
            catch (ArgumentException)
            {
                // 忽略无效的语言名称
            }
        }
        
        /// <summary>
        /// 设置默认语言（同时设置当前语言）
        /// </summary>
        /// <param name="cultureName">语言名称</param>
        public static void SetDefaultCulture(string cultureName)
        {
            try
            {
                // The assignment happens only after construction succeeds, so a bad name keeps the
                // previous DefaultCultureInfo. A good name affects every flow without its own
                // override, and also switches the caller's current cultures.
                DefaultCultureInfo = new CultureInfo(cultureName);
                CultureInfo.CurrentUICulture = DefaultCultureInfo;
                CultureInfo.CurrentCulture = DefaultCultureInfo;

                // 输出调试信息
                Console.WriteLine($"[LocalizationHelper] 默认语言已设置为: {cultureName}");
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine($"[LocalizationHelper] 设置默认语言失败: {ex.Message}");
                // 忽略无效的语言名称
            }
        }
        
        /// <summary>
        /// 获取当前地区的 RegionInfo（用于货币等区域相关显示）
        /// 基于当前 UI 语言，自动选择匹配的国家/地区，而非硬编码为 zh-CN
        /// </summary>
        public static RegionInfo GetCurrentRegionInfo()
        {
            try
            {
                // Decision order: a specific name such as pt-BR is used directly; a neutral name
                // such as "ja" goes through the map to ja-JP; anything else, and any exception,
                // ends at zh-CN.
                var cultureName = System.Globalization.CultureInfo.CurrentUICulture.Name;
                
                // 输出调试信息
                Console.WriteLine($"[LocalizationHelper] CurrentUICulture: Name={System.Globalization.CultureInfo.CurrentUICulture.Name}, TwoLetter={System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName}, HasDash={System.Globalization.CultureInfo.CurrentUICulture.Name.Contains('-')}");
                
                // 如果 culture name 本身已包含区域（如 en-US, pt-BR），直接使用
                if (cultureName.Contains('-'))
                {
                    try
                    {
                        // If the name cannot form a region, the exception is logged and swallowed,
                        // and the language-code map is tried next.
                        var directRegion = new RegionInfo(cultureName);
                        Console.WriteLine($"[LocalizationHelper] Step1 (direct {cultureName}): Region={directRegion.Name}, Currency={directRegion.CurrencySymbol}");
                        return directRegion;
                    }
                    catch
                    {
                        Console.WriteLine($"[LocalizationHelper] Step1 (direct) failed");
                    }
                }
                
                // 否则按语言代码映射到最常见的国家区域
                // UI 语言代码 → 国家区域 cultureName
                var languageToRegionMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "ko", "ko-KR" },       // 韩语 → 韩国
                    { "ja", "ja-JP" },       // 日语 → 日本
                    { "en", "en-US" },       // 英语 → 美国
                    { "ru", "ru-RU" },       // 俄语 → 俄罗斯
                    { "vi", "vi-VN" },       // 越南语
                    { "th", "th-TH" },       // 泰语
                    { "id", "id-ID" },       // 印尼语
                    { "ms", "ms-MY" },       // 马来语
                    { "ar", "ar-SA" },       // 阿拉伯语
                    { "de", "de-DE" },       // 德语 → 德国
                    { "fr", "fr-FR" },       // 法语
                    { "it", "it-IT" },       // 意大利语
                    { "nl", "nl-NL" },       // 荷兰语
                    { "pl", "pl-PL" },       // 波兰语
                    { "pt", "pt-PT" },       // 葡萄牙语 → 葡萄牙
                    { "da", "da-DK" },       // 丹麦语
                    { "no", "nb-NO" },       // 挪威语
                    { "sv", "sv-SE" },       // 瑞典语
                    { "fi", "fi-FI" },       // 芬兰语
                    { "hu", "hu-HU" },       // 匈牙利语
                    { "cs", "cs-CZ" },       // 捷克语
                    { "ro", "ro-RO" },       // 罗马尼亚语
                    { "tr", "tr-TR" },       // 土耳其语
                    { "he", "he-IL" },       // 希伯来语
                    { "hi", "hi-IN" },       // 印地语
                    { "bn", "bn-BD" },       // 孟加拉语
                    { "uz", "uz-UZ" },       // 乌兹别克语
                    { "mn", "mn-MN" },       // 蒙古语
                    { "km", "km-KH" },       // 高棉语
                    { "lo", "lo-LA" },       // 老挝语
                    { "my", "my-MM" },       // 缅甸语
                    { "es", "es-ES" },       // 西班牙语
                    { "fa", "fa-IR" },       // 波斯语
                    { "uk", "uk-UA" },       // 乌克兰语
                    { "bg", "bg-BG" },       // 保加利亚语
                    { "el", "el-GR" },       // 希腊语
                    { "lv", "lv-LV" },       // 拉脱维亚语
                    { "lt", "lt-LT" },       // 立陶宛语
                    { "et", "et-EE" },       // 爱沙尼亚语
                    { "sk", "sk-SK" },       // 斯洛伐克语
                    { "sl", "sl-SI" },       // 斯洛文尼亚语
                    { "hr", "hr-HR" },       // 克罗地亚语
                    { "sr", "sr-RS" },       // 塞尔维亚语
                    { "ka", "ka-GE" },       // 格鲁吉亚语
                    { "hy", "hy-AM" },       // 亚美尼亚语
                    { "az", "az-AZ" },       // 阿塞拜疆语
                    { "eu", "eu-ES" },       // 巴斯克语
                    { "gl", "gl-ES" },       // 加利西亚语
                    { "ca", "ca-ES" },       // 加泰罗尼亚语
                    { "is", "is-IS" },       // 冰岛语
                    { "mt", "mt-MT" },       // 马耳他语
                    { "cy", "cy-GB" },       // 威尔士语
                    { "ga", "ga-IE" },       // 爱尔兰语
                };
                
                // The lookup uses the two-letter language code and ignores case. Languages missing
                // from the map, "zh" among them, reach the zh-CN fallback below.
                if (languageToRegionMap.ContainsKey(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName))
                {
                    return new RegionInfo(languageToRegionMap[System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName]);
                }
            }
            catch
            {
                // 发生异常时回退到中国地区，避免因区域信息解析失败影响业务逻辑和语言显示
            }
            
            return new RegionInfo("zh-CN");
        }
        
        /// <summary>
        /// 替换日志内容中的 [key:资源键] 标记为当前语言文案，不含任何业务逻辑。
        /// 格式：[key:ErrorNoPlate] 或 [key:SomeKey] 发送成功 → 替换 [key:...] 为对应译文。
        /// 整行为资源键形式的日志也会被翻译；其余日志原样返回。
        /// </summary>
        /// <param name="content">可能包含 [key:资源键] 的日志文本</param>
        /// <returns>替换后的文本，无标记时原样返回</returns>
        public static string LocalizeLogContent(string content)
        {
            // Null or empty content is returned as is.
            if (string.IsNullOrEmpty(content))
                return content;

            // 1) 显式标记：[key:ResourceKey]
            if (Regex.IsMatch(content, @"\[key:([^\]]+)\]", RegexOptions.IgnoreCase))
            {
                return Regex.Replace(content, @"\[key:([^\]]+)\]", m =>
                {
                    var raw = m.Groups[1].Value.Trim();
                    if (string.IsNullOrEmpty(raw))
                        return "";
                    var resolved = ResolveResourceKey(raw);
                    if (!string.IsNullOrEmpty(resolved))
                        return resolved;
                    return raw;
                }, RegexOptions.IgnoreCase);
            }

            // 2) 单词键日志（无 [key:] 包裹）：整行与资源键匹配时翻译
            var trimmed = content.Trim();
            if (LooksLikeResourceKey(trimmed))
            {
                var resolved = ResolveResourceKey(trimmed);
                if (!string.Equals(resolved, trimmed, StringComparison.OrdinalIgnoreCase))
                    return resolved;
            }

            return content;
        }

        /// <summary>当前语言 → 英文 → 简体中文（均查不到时返回 key）</summary>
        private static string ResolveResourceKey(string key)
        {
            // For each candidate, the current UI culture is tried, then en-US, then zh-CN, and the
            // first result that differs from the candidate wins. Example: "errorNoPlate" misses in
            // all three, then "ErrorNoPlate" is tried the same way. The first lookup also gets the
            // "Yuan" currency special case.
            foreach (var candidate in ResourceKeyCandidates(key))
            {
                var s = GetString(candidate);
                if (!string.Equals(s, candidate, StringComparison.Ordinal))
                    return s;

                s = GetString(candidate, "en-US");
                if (!string.Equals(s, candidate, StringComparison.Ordinal))
                    return s;

                s = GetString(candidate, "zh-CN");
                if (!string.Equals(s, candidate, StringComparison.Ordinal))
                    return s;
            }

            return key;
        }

        /// <summary>
        /// Yields the key as given, then its first-letter-uppercase form if that differs: "saved"
        /// yields "saved", then "Saved"; "Saved" yields only itself.
        /// </summary>
        private static IEnumerable<string> ResourceKeyCandidates(string key)
        {
            yield return key;
            if (key.Length == 0)
                yield break;
            var pascal = char.ToUpperInvariant(key[0]) + key[1..];
            if (!string.Equals(pascal, key, StringComparison.Ordinal))
                yield return pascal;
        }

        private static bool LooksLikeResourceKey(string text)
        {
            // A token qualifies only if it has at most 80 characters, has no space or ASCII or
            // full-width comma, starts with a letter, and continues with letters, digits, '_', '-'
            // or '@'. "Saved OK" fails because of the space.
            if (string.IsNullOrEmpty(text) || text.Length > 80)
                return false;
            if (text.Contains(' ') || text.Contains('，') || text.Contains(','))
                return false;
            return System.Text.RegularExpressions.Regex.IsMatch(text, @"^[A-Za-z][A-Za-z0-9_\-@]*$");
        }

        /// <summary>构建带 [key:键] 标记的日志片段，展示时用 LocalizeLogContent 按当前语言替换。value 可为空。</summary>
        public static string LogPart(string key, string value = "")
        {
            // LogPart("Plate", "A1") gives "[key:Plate]:A1". The ':' sits outside the marker, so
            // the value survives translation untouched.
            if (string.IsNullOrEmpty(value))
                return "[key:" + key + "]";
            return "[key:" + key + "]:" + value;
        }

        /// <summary>多段日志拼接，各段建议用 LogPart(key, value) 或直接 "[key:xxx]" 以便按语言展示。</summary>
        public static string LogCombine(params string[] parts)
        {
            // Parts are joined with the full-width comma '，'. LooksLikeResourceKey rejects that
            // character, so combined text is translated only through its [key:] markers.
            return string.Join("，", parts);
        }
    }
}
