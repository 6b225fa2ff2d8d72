using System;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using ZALRELIN.Common;

namespace App.Sms
{
    /// <summary>
    /// Converts the agent's values: times since 1970 (the same conversions as App.Media.TimeConverter:
    /// 0 stands for no time both ways, milliseconds read as local time, seconds
    /// as UTC), paths on the phone ('/' between their parts), resolutions ("1280x720") and calendar durations
    /// (RFC 2445, as "P3600S").
    /// </summary>
    internal static class DataConverter
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime FromUnixMilliseconds(long milliseconds)
        {
            if (milliseconds == 0 || milliseconds == long.MinValue)
            {
                return DateTime.MinValue;
            }
            try
            {
                return UnixEpoch.AddMilliseconds(milliseconds).ToLocalTime();
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        public static long ToUnixMilliseconds(DateTime time)
        {
            return time == DateTime.MinValue ? 0 : (long)(time.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
        }

        /// <summary>
        /// The media's add and change times, in milliseconds as the nodes carry them back.
        /// </summary>
        public static DateTime FromUnixTimestamp(long milliseconds)
        {
            return FromUnixMilliseconds(milliseconds);
        }

        public static DateTime FromUnixSeconds(long seconds)
        {
            if (seconds == 0 || seconds == long.MinValue)
            {
                return DateTime.MinValue;
            }
            try
            {
                return UnixEpoch.AddSeconds(seconds);
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        public static long ToUnixSeconds(DateTime time)
        {
            return time == DateTime.MinValue ? 0 : (long)(time.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        public static string NormalizeSlashes(string path)
        {
            return path == null ? null : path.Replace('\\', '/');
        }

        public static string CombinePaths(string path1, string path2)
        {
            return PathUtils.UnixCombine(NormalizeSlashes(path1), NormalizeSlashes(path2));
        }

        /// <summary>
        /// The folder of a path on the phone: "/sdcard/DCIM" for "/sdcard/DCIM/a.jpg", "/" for "/a.jpg",
        /// empty for a bare name.
        /// </summary>
        public static string GetParentPath(string path)
        {
            path = NormalizeSlashes(path);
            int index = string.IsNullOrEmpty(path) ? -1 : path.TrimEnd('/').LastIndexOf('/');
            if (index < 0)
            {
                return string.Empty;
            }
            return index == 0 ? "/" : path.Substring(0, index);
        }

        public static string CapitalizeFirst(string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
        }

        public static Size ParseSize(string text)
        {
            string[] parts = (text ?? string.Empty).Split('x', 'X', '*');
            int width, height;
            if (parts.Length == 2 && int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out width)
                && int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out height))
            {
                return new Size(width, height);
            }
            return Size.Empty;
        }

        public static string FormatSize(Size size)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}x{1}", size.Width, size.Height);
        }

        private static readonly Regex Duration = new Regex(@"^([+-])?P(?:(\d+)W)?(?:(\d+)D)?(?:T(?:(\d+)H)?(?:(\d+)M)?(?:(\d+)S)?)?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Reads an RFC 2445 duration ("P3600S", "PT1H30M", "P1D"); anything else is zero.
        /// </summary>
        public static TimeSpan ParseTimeSpan(string text)
        {
            Match match = Duration.Match((text ?? string.Empty).Trim());
            if (!match.Success)
            {
                return TimeSpan.Zero;
            }
            Func<int, long> part = i => match.Groups[i].Success ? long.Parse(match.Groups[i].Value, CultureInfo.InvariantCulture) : 0;
            TimeSpan span = TimeSpan.FromSeconds(((part(2) * 7 + part(3)) * 24 + part(4)) * 3600 + part(5) * 60 + part(6));
            return match.Groups[1].Value == "-" ? span.Negate() : span;
        }

        public static string FormatTimeSpan(TimeSpan span)
        {
            return string.Format(CultureInfo.InvariantCulture, "P{0}S", (long)span.TotalSeconds);
        }
    }
}
