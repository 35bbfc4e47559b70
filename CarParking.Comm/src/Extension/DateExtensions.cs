/*
 * Converts DateTime values to and from epoch counts, formats and parses date strings, and supplies
 * fixed fallback dates. Counts come in two units: ToTimestamp and GetTime give milliseconds, while
 * ToUnixTimeStamp, NowStamp and TodayStamp give seconds. FromUnixTimeStamp reads seconds but also
 * accepts millisecond values. Most members measure from the 1970 epoch converted to local time,
 * but GetTime converts its input to UTC instead, so the two families can disagree for the same
 * value. DefaultDate is the floor that DateNullToDefault clamps to.
 */
using System.Globalization;

namespace CarParking.Comm.Extension
{
    public static class DateExtensions
    {
        /// <summary>
        /// 获取日期是一年中的第几周
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static int GetWeekOfYear(this DateTime dateTime)
        {
            GregorianCalendar gc = new();
            // With FirstDay and Monday as week start, week 1 is whatever part of the week holds 1
            // January, so if 1 January is a Sunday, Monday 2 January is already week 2.
            return gc.GetWeekOfYear(dateTime, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
        }

        /// <summary>
        /// 获取日期 时间戳
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static long ToTimestamp(this DateTime dateTime)
        {
            DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
            // The tick difference is divided by 10000 ticks per millisecond with integer division,
            // so 15000 ticks gives 1 ms.
            var result = (dateTime.Ticks - start.Ticks) / 10000;
            return result;
        }

        /// <summary>
        ///  日期转时间戳
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static long GetTime(this DateTime dt)
        {
            var start = new DateTime(1970, 1, 1);
            // An Unspecified input is treated as local by ToUniversalTime; adding 0.5 before the
            // cast rounds non-negative results to the nearest millisecond, e.g. 1234.6 becomes
            // 1235.
            return (long)(((dt.ToUniversalTime() - start).TotalMilliseconds) + 0.5);
        }

        /// <summary>
        /// 自用 时间验证
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DateTime Default(this DateTime dt)
        {
            // The argument is ignored; the result has Kind Unspecified and is not shifted to local
            // time as DefaultDate is.
            return DateTime.Parse("1970-01-01", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 自用 时间验证
        /// </summary>
        public static DateTime DefaultDate
        {
            get
            {
                // ToLocalTime treats this Unspecified value as UTC, so in a UTC-5 zone the result
                // is 1969-12-31 19:00.
                return new DateTime(1970, 1, 1).ToLocalTime();
            }
        }

        /// <summary>
        /// 今天, 格式 如： 2018-07-22
        /// </summary>
        public static DateTime Today
        {
            get
            {
                DateTime dtNow = DateTime.Now;
                // Rebuilding from year, month and day drops the time of day from DateTime.Now.
                DateTime dt = new(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, DateTimeKind.Local);
                return dt.ToLocalTime();
            }
        }

        /// <summary>
        /// 今天的时间戳, 格式 如： 2017-05-12 
        /// </summary>
        public static long TodayStamp
        {
            get
            {
                return Today.ToUnixTimeStamp();
            }
        }

        /// <summary>
        /// 传入的时间早于默认时间时返回默认时间，否则原样返回
        /// </summary>
        /// <param name="dt">Sql Server 的时间</param>
        /// <returns></returns>
        public static DateTime DateNullToDefault(DateTime dt)
        {
            // Comparison ignores Kind, so DateTime.MinValue or any other earlier value comes back
            // as DefaultDate.
            if (dt < DefaultDate)
            {
                return DefaultDate;
            }
            return dt;
        }

        /// <summary>
        /// 获取日期
        /// </summary>
        /// <param name="dt"></param>
        /// <returns>2019-09-05 00:00:00</returns>
        public static DateTime ToDateZero(this DateTime dt)
        {
            // Round-tripping through a yyyy-MM-dd string drops the time, e.g. 2019-09-05 14:30
            // becomes 2019-09-05 00:00, and the result has Kind Unspecified.
            return Convert.ToDateTime(dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// 转换时间 当前语句会根据当前线程的操作系统语言格式来解析时间类型。如果当前系统语言日期类型是：yyyy-mm-dd 的格式，那么 Parse("2019/9/1") 这样是不行的
        /// </summary>
        /// <param name="dtStr">传入的时间字符串</param>
        /// <returns></returns>
        public static DateTime ToDateTime(this string dtStr)
        {
            // The current culture is tried first, then the invariant culture; a string that
            // neither accepts, or null, makes the last attempt throw to the caller.
            try
            {
                // 将时间字符串转换为 系统本地语言格式的 类型
                return DateTime.Parse(dtStr, CultureInfo.CurrentCulture);
            }
            catch
            {
                try
                {
                    // 将时间字符串转换为 英语格式的 类型
                    return DateTime.Parse(dtStr, CultureInfo.InvariantCulture);
                }
                catch
                {
                    // 再次按英语格式转换
                    return DateTime.Parse(dtStr, CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// 从Date 类型时间数据 转为 DateString 时间字符串类型。如果传入时间为 DateTime.MinValue 则返回空字符串。
        /// 从DateTime 转为 DateString 使用方法 DateTime.ToString("d")
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string ToDateString(this DateTime time)
        {
            // Unset values render as an empty string; otherwise the short date pattern depends on
            // the machine culture, e.g. 7/22/2018 under en-US.
            if (time == DateTime.MinValue)
            {
                return "";
            }
            return time.ToString("d", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// 从Date 类型时间数据 转为 DateString 时间字符串类型。如果传入时间为 DateTime.MinValue 则返回空字符串。
        /// 从DateTime 转为 DateString 使用方法 DateTime.ToString("G")
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string ToDateTimeSecondString(this DateTime time)
        {
            // The general pattern also varies by culture and shows seconds but not milliseconds.
            if (time == DateTime.MinValue)
            {
                return "";
            }
            //否则使用默认系统的语言类型实现时间的格式化
            return time.ToString("G", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// 从Date 类型时间数据 转为 yyyy-MM-dd HH:mm:ss fff 格式的时间字符串
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string ToDateTimeMillisecondString(this DateTime time)
        {
            // Culture-independent, with a space before the milliseconds, e.g. 2019-09-05 14:30:05
            // 123.
            return time.ToString("yyyy-MM-dd HH:mm:ss fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 去掉分割符 yyyyMMddHHmmssfff 格式
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string WithoutSplitterString(this DateTime time)
        {
            // Always 17 digits, e.g. 20190905143005123.
            return time.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 日期转数据库的时间戳类型
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static long ToUnixTimeStamp(this DateTime time)
        {
            // 1970 年的时间
            var unix = new DateTime(1970, 1, 1).ToLocalTime();
            // 这里获取两个时间的时间间隔即可 获取时间差方式 TotalSeconds（总妙数）
            var timeStampSeconds = (long)(time - unix).TotalSeconds;
            // The cast truncates toward zero, so fractional seconds are dropped.
            return timeStampSeconds;
        }

        /// <summary>
        /// 现在
        /// </summary>
        public static long NowStamp
        {
            get
            {
                var unix = new DateTime(1970, 1, 1).ToLocalTime();
                // Same calculation as ToUnixTimeStamp applied to DateTime.Now.
                return (long)(DateTime.Now - unix).TotalSeconds;
            }
        }

        /// <summary>
        /// 数据中时间的最小值 -  》 默认计算方式 ；开始时间
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DateTime MinValue(this DateTime dt)
        {
            // The argument is ignored; always 2018-01-01.
            return Convert.ToDateTime("2018-01-01", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 将时间戳 转为 DateTime日期
        /// </summary>
        /// <returns>DateTime日期</returns>
        public static DateTime FromUnixTimeStamp(this long d)
        {
            DateTime retTimeStamp = new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
            DateTime dateTime = retTimeStamp;
            try
            {
                //主要适合13位的时间戳
                // Only a value past DateTime.MaxValue in seconds is taken as milliseconds, so
                // the "no end date" stamp DateTime.MaxValue.ToUnixTimeStamp() reads back as
                // DateTime.MaxValue; 1500000000000 becomes 1500000000 and the millisecond part
                // is lost.
                long maxStamp = DateTime.MaxValue.ToUnixTimeStamp();
                if (d >= maxStamp && d < maxStamp + 86400)
                {
                    return DateTime.MaxValue;
                }
                if (d > maxStamp)
                {
                    d /= 1000;
                }
                // AddSeconds throws when the result leaves the DateTime range; the catch then
                // returns the local epoch instead.
                dateTime = retTimeStamp.AddSeconds(d);
            }
            catch (Exception)
            {
                return retTimeStamp;
            }

            return dateTime;
        }
    }
}
