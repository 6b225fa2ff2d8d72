using System;
using System.Diagnostics;
using System.Globalization;

namespace ZALRELIN.Common
{
    /// <summary>
    /// The kinds of log lines. The values are flags, so that a logger level can hold several.
    /// </summary>
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Error = 0x1,
        ERROR = Error,
        Warning = 0x2,
        Warn = Warning,
        WARN = Warning,
        Message = 0x4,
        Winner = 0x8,
        Complexity = 0x10,
        Info = 0x20,
        Debug = 0x40,
        Detail = 0x80,
        Devices = 0x100,
        LowDebug = 0x200,
        All = 0xFFFF,
    }

    /// <summary>
    /// The program's log: each line that its level lets through goes to the trace listeners.
    /// </summary>
    public static class Loger
    {
        private static LogLevel level = LogLevel.Error | LogLevel.Warning | LogLevel.Info;

        public static LogLevel Level
        {
            get { return level; }
            set { level = value; }
        }

        public static bool Contain(LogLevel logLevel)
        {
            return (level & logLevel) != 0;
        }

        public static void WriteLine(string message, LogLevel logLevel)
        {
            if (Contain(logLevel))
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, logLevel, message));
        }

        public static void WriteLine(string message, Exception ex)
        {
            WriteLine(message + Environment.NewLine + ex, LogLevel.Error);
        }

        public static void Write(string message, Exception ex)
        {
            WriteLine(message, ex);
        }

        public static void Write(Exception ex)
        {
            WriteLine(Convert.ToString(ex), LogLevel.Error);
        }

        public static void WriteFormat(LogLevel logLevel, string format, params object[] args)
        {
            if (Contain(logLevel))
                WriteLine(string.Format(CultureInfo.InvariantCulture, format, args), logLevel);
        }
    }
}
