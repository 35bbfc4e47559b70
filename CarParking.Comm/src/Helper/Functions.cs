/*
 * General helpers. GetExceptionMessage flattens an exception and its inner exceptions into one
 * text (type, message, then the outer stack trace) for the log; it can be called as a static
 * method or as an extension on the exception.
 */
using System.Text;

namespace CarParking.Comm.Helper
{
    public static class Functions
    {
        /// <summary>
        /// 获取异常的完整信息（含内部异常与堆栈）
        /// </summary>
        public static string GetExceptionMessage(this Exception ex)
        {
            if (ex == null) return "";
            var sb = new StringBuilder();
            for (var e = ex; e != null; e = e.InnerException)
                sb.Append(e.GetType().Name).Append(": ").Append(e.Message).AppendLine();
            sb.Append(ex.StackTrace);
            return sb.ToString();
        }
    }
}
