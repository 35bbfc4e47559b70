/*
 * Holds filter values for system log queries. LogType starts at LogTypeEnum.Unkown, text fields at
 * empty strings, and the time range spans MinValue to MaxValue.
 */
using CarParking.DAL.Enums;
using System;


namespace CarParking.DAL.Request
{
    public class SystemLogRequest:BaseRequest
    {
        public LogTypeEnum LogType { get; set; } = LogTypeEnum.Unkown;
        public string Source { get; set; } = "";

        public string LogTitle { get; set; } = "";
        public DateTime StartTime { get; set; } = DateTime.MinValue;
        public DateTime EndTime { get; set; } = DateTime.MaxValue;
        public String LogKey { get; set; } = "";

    }

    
}
