using System;

namespace Welnemex.K3000UninstallCleanUpUtility
{
    public class Log
    {
        public LogWriter.LogEventType EventType { get; set; }
        public string Message { get; set; }
        public string LogTime { get; set; }
        public string LogDate { get; set; }

        /// <summary>
        /// Creates a Log object by immediately converting the log type string into a LogEventType object,
        /// the string into a message, and the date and time strings into strings that 
        /// only contain the date or time information, respectively.
        /// </summary>
        /// <param name="eventType">Log event type</param>
        /// <param name="format">Message format string</param>
        /// <param name="list">Message parameters</param>        
        public Log(LogWriter.LogEventType eventType, string format, params object[] list)
        {
            if (string.IsNullOrEmpty(format))
            {
                throw new ArgumentException("The log message format cannot be null or empty.", "format");
            }
            // With no arguments the format is used as it stands, so a message that contains
            // braces, e.g. "{x}", is written literally instead of failing in string.Format.
            Message = list.Length == 0 ? format : string.Format(format, list); 

            EventType = eventType;
            // LogDate in yyyyMMdd form becomes part of the daily file name that FlushLog chooses
            // for this entry.
            LogDate = DateTime.Now.ToString("yyyyMMdd");
            LogTime = DateTime.Now.ToString("HH:mm:ss");
        }
    }
}
