/*
 * Turns the log's Unix-timestamp CreateDate into the current culture's general date-time text, or
 * blank when there is no date.
 */
using CarParking.DAL.Entity;
using CarParking.Comm;
using CarParking.Comm.Extension;

namespace CarParking.DAL.Model
{
    /// <summary>
	/// 操作日志表
	/// </summary>
	public class SystemLogModel : SystemLog
    {
        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreateDateName
        {
            get
            {
                var createDate = CreateDate.FromUnixTimeStamp();
                // A timestamp that converts to DateExtensions.DefaultDate is shown as an empty
                // string instead of a placeholder date.
                if (createDate == DateExtensions.DefaultDate) return "";
                return createDate.ToString("G", System.Globalization.CultureInfo.CurrentCulture);
            }
        }
    }
}
