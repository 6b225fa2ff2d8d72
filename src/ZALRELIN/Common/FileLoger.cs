using System;
using System.Globalization;
using System.IO;

namespace ZALRELIN.Common
{
    /// <summary>
    /// A log of its own file: each line whose level the logger's level holds is appended to the
    /// file at LogPath, with the time and the level in front.
    /// </summary>
    public class FileLoger
    {
        private readonly object syncRoot = new object();

        public FileLoger(LogLevel level, string path)
        {
            Level = level;
            LogPath = path;
        }

        public LogLevel Level { get; private set; }

        public string LogPath { get; private set; }

        public void WriteLine(LogLevel logLevel, string line)
        {
            WriteLine(logLevel, new string[] { line });
        }

        public void WriteLine(LogLevel logLevel, string[] lines)
        {
            if ((Level & logLevel) == 0)
                return;
            string prefix = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] ", DateTime.Now, logLevel);
            lock (syncRoot)
            {
                using (StreamWriter writer = File.AppendText(LogPath))
                {
                    foreach (string line in lines)
                        writer.WriteLine(prefix + line);
                }
            }
        }
    }
}
