/*
 * Converts loosely typed values into numbers, dates, booleans and display text, and swallows most
 * conversion failures by returning a zero, empty or default result. Every date helper reads its
 * format from one culture-resolution path, so display, parsing and date-picker settings follow the
 * same culture. GetCurrentCultureName feeds ResolveDateOnlyFormat for date formats and
 * GetWdateLang for the picker language. The number converters route their input through
 * ToConvertible first. ToCarNo chains ToString, ConvertToHalfWidth and ContainsChineseChars to
 * normalise plate text. No state is shared between calls, and the culture is read again on every
 * call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CarParking.Comm.Extension;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CarParking.Comm.Helper
{
    /// <summary>
    /// All members are static and keep no fields, so results depend only on the arguments and the
    /// thread's current culture settings at call time.
    /// </summary>
    public class Formatter
    {
        /// <summary>
        /// 全角转半角
        /// </summary>
        /// <param name="fullWidthStr"></param>
        /// <returns></returns>
        public static string ConvertToHalfWidth(string fullWidthStr)
        {
            // Each full-width character in U+FF01..U+FF5E is shifted down by 0xFEE0 into
            // U+0021..U+007E, so full-width 'Ａ' (U+FF21) becomes 'A' (U+0041). Characters outside
            // that range are kept as they are. A null argument makes Regex.Replace throw.
            string halfWidthStr= Regex.Replace(fullWidthStr, @"[\uFF01-\uFF5E]", (match) => ((char)(match.Value[0] - 0xFEE0)).ToString());
            return halfWidthStr;
        }

        /// <summary>
        /// 加载是否存在字母
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool IsHaveChar(string text)
        {
            // Only ASCII letters count, so accented or full-width letters return false.
            return Regex.Matches(text, "[a-zA-Z]").Count > 0;
        }
        /// <summary>
        /// 获取当前页码
        /// </summary>
        /// <param name="Count"></param>
        /// <param name="pageSize"></param>
        /// <param name="CurPage"></param>
        /// <returns></returns>
        public static int GetCurPage(int Count, int pageSize, int CurPage)
        {
            // Integer division plus one for a remainder gives the page count. Count 25 with
            // pageSize 10 gives 3 pages, so a requested page 5 is pulled back to 3. A pageSize of
            // 0 throws DivideByZeroException.
            int mTmp = Count / pageSize;
            //余数
            if (Count % pageSize != 0)
            {
                mTmp++;
            }

            if (CurPage > mTmp)
                CurPage = mTmp;
            // With Count 0 the page count is 0, so the cap above sets CurPage to 0, and this line
            // turns it back into page 1.
            if (CurPage == 0)
                CurPage = 1;
            return CurPage;
        }

        /// <summary>
        /// 把秒数转为 日期。
        /// </summary>
        /// <param name="sec">秒数，如：90527</param>
        /// <returns></returns>
        public static string SecToDateStr(double sec)
        {
            string strCalTime = "";
            try
            {
                //是负数
                bool isNav = false;
                // A negative input is made positive for the arithmetic and gets a leading "-" at
                // the end. Zero returns an empty string rather than a zero unit.
                if (sec < 0)
                {
                    sec = 0 - sec;
                    isNav = true;
                }
                else if (sec == 0)
                    return "";

                int day = 0;
                int t = 0;
                int fen = 0;
                if (sec > 60)
                {
                    // Worked example for 90527: minutes = 1508 and seconds = 47. Then hours = 25
                    // and minutes = 8. Then days = 1 and hours = 1. The result is 1, "Tian", 1,
                    // "XiaoShi", 8, "Fen", 47, "Miao", with the unit text taken from
                    // LocalizationHelper. Larger units are prepended, so the string grows from
                    // right to left.
                    fen = Convert.ToInt32(Math.Floor(sec / 60));
                    sec = Convert.ToInt32(sec % 60);
                    // Units are only added once the value passes the threshold. Under 60 seconds
                    // only seconds appear, and minutes are written without hours until they exceed
                    // 60.
                    strCalTime = strCalTime + ToInt(sec) + LocalizationHelper.GetStringWithDefault("Miao");
                    if (fen > 60)
                    {
                        t = Convert.ToInt32(Math.Floor(fen / 60.00));
                        fen = Convert.ToInt32(fen % 60);

                        strCalTime = fen + LocalizationHelper.GetStringWithDefault("Fen") + strCalTime;
                        if (t > 24)
                        {
                            day = Convert.ToInt32(Math.Floor(t / 24.00));
                            t = Convert.ToInt32(t % 24);
                            strCalTime = day + LocalizationHelper.GetStringWithDefault("Tian") + t + LocalizationHelper.GetStringWithDefault("XiaoShi") + strCalTime;
                        }
                        else
                        {
                            strCalTime = t + LocalizationHelper.GetStringWithDefault("XiaoShi") + strCalTime;
                        }
                    }
                    else
                    {
                        strCalTime = fen + LocalizationHelper.GetStringWithDefault("Fen") + strCalTime;
                    }
                }
                else
                {
                    strCalTime = strCalTime + ToInt(sec) + LocalizationHelper.GetStringWithDefault("Miao");
                }
                if (isNav)
                {
                    strCalTime = "-" + strCalTime;
                }
            }
            catch (Exception ex)
            {
                // Any exception is swallowed, and the text built so far is returned.
                var msg = ex.Message;
            }
            return strCalTime;
        }

        /// <summary>
        /// 把秒数转为 时分秒
        /// </summary>
        /// <param name="sec">秒数，如：90527</param>
        /// <returns></returns>
        public static string SecToStr(double sec)
        {
            bool isNav = false;
            if (sec < 0)
            {
                sec = 0 - sec;
                isNav = true;
            }

            string strCalTime = "";
            int hour = 0;
            int fen = 0;
            if (sec > 60)
            {
                // Unlike SecToDateStr, hours are not folded into days, so 90527 gives "25:08:47".
                // Each part is zero-padded to two digits.
                fen = ToInt(Math.Floor(sec / 60));
                sec = Convert.ToInt32(sec % 60);
                strCalTime = strCalTime + sec.ToString().PadLeft(2, '0');
                if (fen > 60)
                {
                    hour = Convert.ToInt32(Math.Floor(fen / 60.00));
                    fen = Convert.ToInt32(fen % 60);
                    strCalTime = fen.ToString().PadLeft(2, '0') + ":" + strCalTime;
                    strCalTime = hour.ToString().PadLeft(2, '0') + ":" + strCalTime;
                }
                else
                {
                    strCalTime = fen.ToString().PadLeft(2, '0') + ":" + strCalTime;
                }
            }
            else
            {
                // At 60 seconds or less the raw double is printed, so 45 gives "45". A fractional
                // input keeps its fraction, because this branch does no integer conversion.
                strCalTime = strCalTime + sec.ToString().PadLeft(2, '0');
            }
            if (isNav)
            {
                strCalTime = "-" + strCalTime;
            }
            return strCalTime;
        }

        /// <summary>
        /// IConvertible values, which include strings and numbers, pass through unchanged for
        /// Convert to handle. Any other object is reduced to its ToString text so that Convert
        /// parses that text instead of throwing InvalidCastException.
        /// </summary>
        private static object ToConvertible(object value)
        {
            if (value == null)
                return null;
            if (value is IConvertible)
                return value;
            return value.ToString();
        }

        /// <summary>
        /// 把object 转换为 float
        /// </summary>
        /// <param name="strNum"></param>
        /// <returns></returns>
        public static float ToSingle(object strNum)
        {
            if (strNum == null)
            {
                return 0;
            }
            try
            {
                // Strings are parsed with the current culture, so the decimal separator expected
                // depends on that culture. Unparseable text returns 0.
                return Convert.ToSingle(ToConvertible(strNum));
            }
            catch
            {
                return 0;
            }

        }

        public static decimal ToDecimal(object strNum)
        {
            if (strNum == null)
            {
                return 0;
            }
            decimal num;
            try
            {
                num = Convert.ToDecimal(ToConvertible(strNum));
                // The value is rounded to two decimals by formatting it as "0.00" and parsing it
                // back, both in the current culture. For example, 3.14159 becomes 3.14.
                num = Convert.ToDecimal(num.ToString("0.00"));

            }
            catch
            {
                num = 0;
            }
            return num;
        }

        public static double ToDouble(object strNum)
        {
            if (strNum == null)
            {
                return 0;
            }
            try
            {
                return Convert.ToDouble(ToConvertible(strNum));
            }
            catch
            {
                return 0;
            }
        }


        /// <summary>
        /// A computed property, so ToDateTime parses the fixed text on every access with the
        /// culture chain described there. The result is not the DefaultDate sentinel.
        /// </summary>
        public static DateTime ToDefaultDate => ToDateTime("2000-1-1");

        /// <summary>
        /// 把object 转换为 Int16 (short)
        /// </summary>
        /// <param name="strNum"></param>
        /// <returns></returns>
        public static short ToInt16(object strNum)
        {
            if (strNum == null)
                return 0;

            try
            {
                return Convert.ToInt16(ToConvertible(strNum));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 把object 转换为 int
        /// </summary>
        /// <param name="strNum"></param>
        /// <returns></returns>
        public static int ToInt(object strNum)
        {
            if (strNum == null)
            {
                return 0;
            }
            try
            {
                // DBNull from a data reader is mapped to 0 before conversion is attempted.
                if (strNum == DBNull.Value)
                {
                    return 0;
                }
                // Floating values are rounded to even by Convert, so 12.5 gives 12 and 13.5 gives
                // 14. A string such as "12.5" does not parse as an integer and yields 0.
                return Convert.ToInt32(ToConvertible(strNum));
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// 把object 转换为 Int64 (long)
        /// </summary>
        /// <param name="strNum"></param>
        /// <returns></returns>
        public static long ToInt64(object strNum)
        {
            if (strNum == null)
            {
                return 0;
            }

            try
            {
                // The value goes straight to Convert without ToConvertible, so a non-IConvertible
                // object yields 0 instead of having its text parsed. The same holds for the three
                // unsigned converters below.
                return Convert.ToInt64(strNum);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 把object 转换为 UInt64 (ulong)
        /// </summary>
        /// <param name="strNum"></param>
        /// <returns></returns>
        public static ulong ToUInt64(object strNum)
        {
            if (strNum == null)
            {
                return 0;
            }

            try
            {
                // Negative or out-of-range values raise OverflowException, which is caught, so -1
                // gives 0.
                return Convert.ToUInt64(strNum);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 把object 转换为 UInt32 (uint)
        /// </summary>
        /// <param name="strNum"></param>
        /// <returns></returns>
        public static uint ToUInt(object strNum)
        {
            if (strNum == null)
            {
                return 0;
            }

            try
            {
                return Convert.ToUInt32(strNum);
            }
            catch
            {
                return 0;
            }
        }

        public static UInt16 ToUInt16(object strNum)
        {
            if (strNum == null)
                return 0;

            try
            {
                return Convert.ToUInt16(strNum);
            }
            catch
            {
                return 0;
            }
        }

        private static string GetCurrentCultureName()
        {
            // The UI culture wins. The invariant culture has an empty Name, which skips to
            // CurrentCulture. If that name is also empty, the empty string is returned, and
            // ResolveDateOnlyFormat maps it to yyyy-MM-dd.
            string uiCultureName = CultureInfo.CurrentUICulture?.Name;
            if (!string.IsNullOrWhiteSpace(uiCultureName))
            {
                return uiCultureName;
            }

            return CultureInfo.CurrentCulture?.Name ?? "zh-CN";
        }

        private static string ResolveDateOnlyFormat(string cultureName)
        {
            if (string.IsNullOrWhiteSpace(cultureName))
            {
                return "yyyy-MM-dd";
            }

            // The full lower-cased name is matched first, then just its language prefix. "en-AU"
            // misses the full-name cases and falls to "en", giving MM/dd/yyyy. "de-CH" gives
            // dd.MM.yyyy, and an unlisted language such as "cs" gets yyyy-MM-dd.
            var normalized = cultureName.Trim().ToLowerInvariant();
            var language = normalized.Split('-')[0];

            return normalized switch
            {
                "en-us" => "MM/dd/yyyy",
                "en-gb" => "dd/MM/yyyy",
                "zh-cn" or "zh" => "yyyy-MM-dd",
                "zh-tw" or "zh-hk" => "yyyy/MM/dd",
                _ => language switch
                {
                    "en" => "MM/dd/yyyy",
                    "ar" or "bn" or "el" or "es" or "fr" or "he" or "hi" or "id" or "it" or "km" or "lo" or "ms" or "pt" or "th" or "uz" or "vi"
                        => "dd/MM/yyyy",
                    "da" or "nl" => "dd-MM-yyyy",
                    "de" or "fi" or "pl" or "ro" or "ru" or "tr" or "no"
                        => "dd.MM.yyyy",
                    "ja" or "fa" or "mn" => "yyyy/MM/dd",
                    "hu" => "yyyy.MM.dd",
                    "ko" or "sv" or "zh" => "yyyy-MM-dd",
                    _ => "yyyy-MM-dd"
                }
            };
        }

        public static string GetDateDisplayFormat()
        {
            // A 24-hour time is appended to the culture's date order. When DateTime.ToString uses
            // this, '/' and ':' are replaced by the current culture's date and time separators.
            return ResolveDateOnlyFormat(GetCurrentCultureName()) + " HH:mm:ss";
        }

        public static string GetDateOnlyFormat()
        {
            return ResolveDateOnlyFormat(GetCurrentCultureName());
        }

        public static string GetWdatePickerDateFormat()
        {
            // Returns the same pattern as the display format, so picker input and server-side
            // display match.
            return GetDateDisplayFormat();
        }

        public static string GetWdatePickerDateOnlyFormat()
        {
            return GetDateOnlyFormat();
        }

        /// <summary>
        /// 把日期 转换为字符串 yyyy-MM-dd HH:mm:ss
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string DateToString(DateTime dt)
        {
            // The DefaultDate sentinel is rendered as an empty string, so unset dates show blank
            // instead of a real-looking date.
            if (dt == DateExtensions.DefaultDate)
            {
                return "";
            }
            else
            {
                return dt.ToString(GetDateDisplayFormat());
            }
        }


        public static string DateToDateString(DateTime dt)
        {
            if (dt == DateExtensions.DefaultDate)
            {
                return "";
            }
            else
            {
                return dt.ToString(GetDateOnlyFormat());
            }
        }

        /// <summary>
        /// 把object 转换为日期时间 格式1900-01-01 00:00:00.0000
        /// </summary>
        /// <param name="strNum"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(object strNum)
        {
            if (strNum == null)
            {
                return DateExtensions.DefaultDate;
            }

            // The emptiness check uses the untrimmed text. Whitespace-only input passes it,
            // becomes empty after Trim, fails every parse below and ends as DefaultDate.
            if (strNum.ToString() == "")
            {
                return DateExtensions.DefaultDate;
            }

            string strValue = strNum.ToString().Trim();
            // The first two entries follow the current culture. Because ParseExact below uses the
            // invariant culture, '/' and '.' in these patterns are literal characters.
            string[] exactDateFormats =
            {
                GetDateDisplayFormat(),
                GetDateOnlyFormat(),
                "yyyy-MM-dd HH:mm:ss",
                "yyyy-MM-dd",
                "yyyy/MM/dd HH:mm:ss",
                "yyyy/MM/dd",
                "dd/MM/yyyy HH:mm:ss",
                "dd/MM/yyyy",
                "MM/dd/yyyy HH:mm:ss",
                "MM/dd/yyyy",
                "dd-MM-yyyy HH:mm:ss",
                "dd-MM-yyyy",
                "dd.MM.yyyy HH:mm:ss",
                "dd.MM.yyyy",
                "yyyy.MM.dd HH:mm:ss",
                "yyyy.MM.dd"
            };

            try
            {
                // General parsing is tried first with the UI culture, then the current culture,
                // then the invariant culture, so an ambiguous text like 03/04 is read in the UI
                // culture's day-month order. The exact list is used only when all three general
                // parses fail.
                return DateTime.Parse(strValue, CultureInfo.CurrentUICulture);
            }
            catch
            {
            }

            try
            {
                return DateTime.Parse(strValue, CultureInfo.CurrentCulture);
            }
            catch
            {
            }

            try
            {
                return DateTime.Parse(strValue, CultureInfo.InvariantCulture);
            }
            catch
            {
            }

            try
            {
                return DateTime.ParseExact(strValue, exactDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
            }
            catch
            {
                // Text that no parser accepts becomes DefaultDate instead of throwing.
                return DateExtensions.DefaultDate;
            }
        }

        /// <summary>
        /// 把字符串转换为时间类型
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime GetDateTime(string date)
        {
            // A compact yyyyMMdd string of 8 characters is rewritten as yyyy-MM-dd. From 14
            // characters, yyyyMMddHHmmss is rewritten with a time part, and characters past the
            // 14th are ignored. Any other length returns DefaultDate. A null argument throws on
            // Length.
            if (date.Length == 8)
            {
                return ToDateTime(date.Substring(0, 4) + "-" + date.Substring(4, 2) + "-" + date.Substring(6, 2));
            }
            else
            {
                if (date.Length >= 14)
                {
                    return ToDateTime(date.Substring(0, 4) + "-" + date.Substring(4, 2) + "-" + date.Substring(6, 2) + " " + date.Substring(8, 2) + ":" + date.Substring(10, 2) + ":" + date.Substring(12, 2));
                }
            }

            return DateExtensions.DefaultDate;
        }

        /// <summary>
        /// 把时间戳转换为 本地时间 yyyy-MM-dd HH:mm:ss
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static DateTime TimestampToDateTime(long timestamp)
        {
            DateTime dateTime = DateExtensions.DefaultDate;

            try
            {
                // The argument is taken as Unix time in seconds and converted to local time. Values
                // outside the supported range throw ArgumentOutOfRangeException, which is
                // swallowed, leaving DefaultDate.
                dateTime = DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;

            }
            catch
            {

            }
            return dateTime;
        }

        /// <summary>
        /// 把 object转换为 string ，等价于 ToString(strNum, false)
        /// </summary>
        /// <param name="strNum"></param>
        /// <returns></returns>
        public static string ToString(object strNum)
        {
            return ToString(strNum, false);
        }

        /// <summary>
        /// 把 object转换为 string
        /// </summary>
        /// <param name="strNum"></param>
        /// <param name="isReplace">是否替换掉 \s .\t,\r,\n</param>
        /// <returns></returns>
        public static string ToString(object strNum, bool isReplace)
        {
            if (strNum == null)
            {
                return "";
            }

            try
            {
                // Convert.ToString formats numbers and dates with the current culture before
                // trimming.
                string strText = Convert.ToString(strNum).Trim();
                if (isReplace)
                {
                    // Removes every whitespace character, including those inside the text, so "A
                    // 1\t2" becomes "A12".
                    strText = Regex.Replace(strText, "\\s", "");
                }

                return strText;
            }
            catch
            {
                return "";
            }
        }

        public static string ToCarNo(object carNo)
        {

            // Null input becomes "" here, so the rest of the method never sees null.
            string _carNo = ToString(carNo, true);
            if (!String.IsNullOrEmpty(_carNo) && !String.IsNullOrWhiteSpace(_carNo))
            { 
                // Full-width letters and digits from input methods become ASCII. For example,
                // "粵ｂ１２３４５" becomes "粵b12345".
                _carNo = ConvertToHalfWidth(_carNo);
            }
     
            if (ContainsChineseChars(_carNo))
            {
                // The traditional form of the province character is mapped to the simplified one,
                // and letters are upper-cased, giving "粤B12345" for the example above. Plates with
                // no character in the checked range keep their original letter case.
                return _carNo.Replace("粵", "粤").ToUpper();
            }
            else
            {
                return _carNo;
            }
        }

        public static bool ContainsChineseChars(string input)
        {
            // Only the basic CJK range U+4E00..U+9FA5 is checked. A null string throws in the
            // foreach.
            foreach (char c in input)
            {
                // 汉字的Unicode范围
                if (c >= '\u4e00' && c <= '\u9fa5')
                {
                    return true; // 只要有一个字符是汉字，就返回true
                }
            }
            return false; // 没有任何汉字字符
        }

        public static bool ToBoolean(object strNum)
        {
            if (strNum == null)
            {
                return false;
            }

            try
            {
                // The value goes through ToInt, so only values converting to exactly 1 are true. A
                // double of 1.4 rounds to 1 and is true, while a boxed string "true" fails integer
                // parsing and is false. A string-typed argument binds at compile time to the
                // string overload instead.
                return ToBoolean(ToInt(strNum));

            }
            catch
            {
                return false;
            }
        }
        public static bool ToBoolean(int strNum)
        {
            return (strNum == 1);
        }

        /// <summary>
        /// 格式化html
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string FromaterHtml(string str)
        {
            // Newlines become <br>, and four entity forms are decoded back to their characters.
            // Other entities such as &amp; are kept. A null argument throws on Trim.
            str = str.Trim();
            str = str.Replace("\n", "<br>");
            str = str.Replace("&lt;", "<");
            str = str.Replace("&gt;", ">");
            str = str.Replace("&quot;", "\"");
            str = str.Replace("&#39;", "'");

            return str;
        }

        public static bool ToBoolean(string strNum)
        {
            if (string.IsNullOrWhiteSpace(strNum))
            {
                return false;
            }

            // "true" matches in any case, but "1" must match exactly, because the text is not
            // trimmed, so "1 " is false.
            return strNum.ToLower() == "true" || strNum.ToString() == "1";
        }

        /// <summary>
        /// 格式化float 小数点后两
        /// </summary>
        /// <param name="single"></param>
        /// <returns></returns>
        public static string FromaterFloat(float single)
        {
            if (single == 0)
            {
                return "0.00";
            }
            // The '#' placeholders drop leading zeros and trailing decimal zeros, and the group
            // separator comes from the current culture. For example, 1234.567 gives "1,234.57",
            // 1234.5 gives "1,234.5" and 0.5 gives ".5". Exact zero is handled above, because this
            // pattern would print nothing for it.
            return single.ToString("###,###.##");
        }

        public static string Size(long size)
        {
            if (size < 1024)
            {
                return size + "Byte";
            }

            // Each step divides by 1024 with integer truncation, so 1536 bytes gives "1KB" and
            // 1048575 gives "1023KB". Anything at or above 1024 TB stays in TB.
            size /= 1024;
            if (size < 1024)
            {
                return size + "KB";
            }

            size /= 1024;
            if (size < 1024)
            {
                return size + "MB";
            }

            size /= 1024;
            if (size < 1024)
            {
                return size + "GB";
            }

            size /= 1024;
            return size + "TB";
        }

        public static string StringToDate(string date)
        {
            // Works like GetDateTime's 14-character branch but returns text without parsing it, so
            // the digits are not checked for a valid date.
            if (date == null || date.Length < 14)
            {
                return "";
            }
            string year = (date).Substring(0, 4);
            string month = (date).Substring(4, 2);
            string day = (date).Substring(6, 2);
            string hour = (date).Substring(8, 2);
            string Minute = (date).Substring(10, 2);
            string second = (date).Substring(12, 2);

            return year + "-" + month + "-" + day + " " + hour + ":" + Minute + ":" + second;
        }

        public static string ToBase64(string text)
        {
            string encodedText = text;
            try
            {
                // Text is encoded as UTF-8 before Base64. Any failure, such as null input, is
                // rethrown as a plain Exception whose message carries the input and only the
                // original message.
                var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(text);
                encodedText = Convert.ToBase64String(plainTextBytes);
            }
            catch (Exception ex)
            {

                throw new Exception("CarParking.Comm.Helper.Formatter.ToBase64String(" + text + ")错误：" + ex.Message);

            }

            return encodedText;
        }
        public static string FromBase64(string text)
        {
            string encodedText = text;
            try
            {
                // Null or empty input returns "" without decoding. Text that is not valid Base64
                // raises FormatException, which is rewrapped below. Decoded bytes are read as
                // UTF-8, with invalid sequences becoming replacement characters.
                if (string.IsNullOrEmpty(text))
                {
                    return "";
                }
                encodedText = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(text));
            }
            catch (Exception ex)
            {

                throw new Exception("CarParking.Comm.Helper.Formatter.FromBase64(" + text + ")错误：" + ex.Message);

            }

            return encodedText;
        }


        public static string RemoveHtml(string strhtml)
        {
            // Removes every span from '<' to the next '>', so "a < b > c" also loses " b ". The
            // second alternative is already covered by the first. A null argument throws.
            System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(@"<[^>]+>|</[^>]+>");

            string s = strhtml;

            s = rg.Replace(s, "");

            return s;
        }

        public static string UrlEncode(string url)
        {
            // Uses UTF-8 and encodes spaces as '+'.
            return System.Web.HttpUtility.UrlEncode(url);
        }

        public static string StringToHexString(string _str)
        {
            _str = _str.Replace(" ", "");
            byte[] _strBuffer = System.Text.Encoding.UTF8.GetBytes(_str);
            string _hexStr = string.Empty;
            for (int i = 0; i < _strBuffer.Length; i++)
            {
                // Spaces are stripped before encoding. Each UTF-8 byte is written as lowercase hex
                // without zero padding, so "A" (65) gives "41", but a byte below 16, such as a
                // newline (10), gives the single digit "a".
                _hexStr = _hexStr + Convert.ToString(_strBuffer[i], 16);
            }
            return _hexStr;
        }

        /// <summary>
        /// 将16进制字符转换为utf-8的字符串
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static string HexStringToString(string hex)
        {
            // Reads two hex digits per byte, so "4142" decodes to "AB". An odd final character is
            // ignored, and a non-hex pair throws FormatException from Convert.ToByte.
            byte[] _hexBuffer = new byte[hex.Length / 2];
            string _hex = String.Empty;
            for (int i = 0; i < hex.Length / 2; i++)
            {
                _hex = hex.Substring(i * 2, 2);
                _hexBuffer[i] = Convert.ToByte(_hex, 16);
            }
            return System.Text.Encoding.UTF8.GetString(_hexBuffer);
        }

        /// <summary>
        /// 将车牌的数字改为中文
        /// </summary>
        /// <param name="carno"></param>
        /// <returns></returns>
        public static string CarNoToZhongWen(string carno)
        {
            if (string.IsNullOrEmpty(carno))
            {
                return "";
            }

            try
            {
               // Each ASCII digit is replaced by its Chinese numeral, and all other characters are
               // kept, so "A105" becomes "A一零五".
               return  carno.Replace("1", "一").Replace("2", "二").Replace("3", "三").Replace("4", "四").Replace("5", "五").Replace("6", "六").Replace("7", "七").Replace("8", "八").Replace("9", "九").Replace("0", "零");
            }
            catch
            {
                return carno;
            }
        }

        public static decimal CanNotLessZero(decimal value1, decimal value2)
        {
            // A zero subtrahend returns value1 unchanged, even when value1 is already negative.
            // Otherwise the difference is clamped at zero, so 5 minus 8 gives 0.
            if (value2 == 0)
            {
                return value1;
            }
            decimal result = value1 - value2;
            if (result < 0)
            {
                result = 0; // 不可以小于0
            }

            return result;
        }


        public static double CanNotLessZero(double value1, double value2)
        {
            if (value2 == 0)
            {
                return value1;
            }
            double result = value1 - value2;
            if (result < 0)
            {
                result = 0; // 不可以小于0
            }

            return result;
        }

        public static string GetWdateLang(string cultureName)
        {
            if (string.IsNullOrEmpty(cultureName))
            {
                // An empty name gives en-US, unlike GetCurrentCultureName's empty result, which
                // picks a yyyy-MM-dd date format.
                return "en-US";
            }
            var wdateLangByCulture = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["zh-CN"] = "zh-CN",
                ["zh-TW"] = "zh-TW",
                ["en-US"] = "en-US",
                ["ja"] = "ja",
                ["ar"] = "ar",
                ["ru"] = "ru",
                ["pt"] = "pt",
                ["fr"] = "fr",
                ["th"] = "th",
                ["vi"] = "vi",
                ["ko"] = "ko",
                ["de"] = "de",
                ["hi"] = "hi",
                ["es"] = "es",
                ["nl"] = "nl",
                ["it"] = "it",
                ["id"] = "id",
                ["fa"] = "fa",
                ["el"] = "el",
                ["ms"] = "ms",
                ["tr"] = "tr",
                ["ro"] = "ro",
                ["da"] = "da",
                ["pl"] = "pl",
                ["no"] = "no",
                ["km"] = "km",
                ["bn"] = "bn",
                ["uz"] = "uz",
                ["fi"] = "fi",
                ["sv"] = "sv",
                ["hu"] = "hu",
                ["he"] = "he",
                ["mn"] = "mn",
                ["lo"] = "lo"
            };

            // The lookup ignores case. A full name is tried first, then its language prefix, so
            // "pt-BR" resolves to "pt". "en-GB" finds neither "en-GB" nor "en" and falls through
            // to en-US.
            if (wdateLangByCulture.TryGetValue(cultureName, out var wdateLang))
            {
                return wdateLang;
            }

            var parentLanguage = cultureName.Split('-')[0];
            if (wdateLangByCulture.TryGetValue(parentLanguage, out var fallbackLang))
            {
                return fallbackLang;
            }

            // Chinese variants missing from the table, such as "zh-HK" or "zh-SG", fall back to
            // zh-CN, because the bare "zh" is not a key.
            if (cultureName.StartsWith("zh-", StringComparison.OrdinalIgnoreCase))
            {
                return cultureName.Equals("zh-tw", StringComparison.OrdinalIgnoreCase) ? "zh-TW" : "zh-CN";
            }

            return "en-US";
        }

        public static string GetCurrentWdateLang()
        {
            // Uses the same culture name as the date format helpers, so the picker language and
            // the date pattern follow one culture.
            return GetWdateLang(GetCurrentCultureName());
        }
        public static int CanNotLessZero(int value1, int value2)
        {
            if (value2 == 0)
            {
                return value1;
            }
            // Same clamping rule as the other overloads. For example, 3 minus 7 gives 0, and -3
            // minus 0 stays -3.
            int result = value1 - value2;
            if (result < 0)
            {
                result = 0; // 不可以小于0
            }

            return result;
        }
    }
}
