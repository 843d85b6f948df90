// Stand-in for the maker's logging library (PRIRONOR.Framework.LogManager), which no registry serves.
// It only appends one line per call to GarsaVik.log beside the assembly.
using System;
using System.IO;

namespace PRIRONOR.Framework.LogManager
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Fail
    }

    public static class MTLogger
    {
        private static readonly object _lock = new object();

        private static readonly string _logFile = Path.Combine(
            Path.GetDirectoryName(typeof(MTLogger).Assembly.Location), "GarsaVik.log");

        public static void WriteLog(string message)
        {
            WriteLog(message, null, LogLevel.Info);
        }

        public static void WriteLog(string message, LogLevel level)
        {
            WriteLog(message, null, level);
        }

        public static void WriteLog(string message, Exception ex, LogLevel level)
        {
            try
            {
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message
                    + (ex == null ? "" : " : " + ex.Message) + Environment.NewLine;
                lock (_lock)
                {
                    File.AppendAllText(_logFile, line);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
