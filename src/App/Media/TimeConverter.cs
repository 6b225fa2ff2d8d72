/*
 * Converts between DateTime and numeric counts measured from four epochs: Unix milliseconds, Unix
 * seconds, seconds since 1904 in local time, and seconds since 2001 UTC. It also builds random
 * letters, numbers and tags. In every converter, zero and long.MinValue mean "no time" and map to
 * DateTime.MinValue, and DateTime.MinValue maps back to 0. Failures outside the range of DateTime
 * are caught. Every converter except the Unix-millisecond pair logs the error through a
 * StringTable format string. Each random helper seeds its own Random from a GUID hash.
 */
using System;
using System.Text;
using System.Data.SQLite;
using System.Runtime.InteropServices;
using System.Diagnostics;

using ZALRELIN.Common;

namespace App.Media
{
    //---------------------------------------------------------------------------
    /// <summary>
    /// 时间转换辅助类
    /// </summary>
    internal static class TimeConverter
    {
        // 以随机数方式生成4个大写字母组成串
        #region Strings
        private static char[] Letters = new char[]
        { 
            'A', 'B','C','D','E','F','G','H','I', 'J','K','L','M','N','O','P','Q','R','S', 'T','U','V','W','X','Y','Z' 
        };
        #endregion // Strings

        #region Constants
        /// <summary>
        /// 标准时间结构体(UTC时区, 格林尼翁, 1970年1月1日, 0时0分0秒0毫秒)
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0, 
                                    System.Globalization.CultureInfo.InvariantCulture.Calendar, DateTimeKind.Utc);
        #endregion // Constants

        #region Methods
        /// <summary>
        /// 从毫秒数转换为DateTime格式
        /// </summary>
        /// <param name="time_mils">毫秒数, 以Sync1970为基准的毫秒数</param>
        /// <returns>DateTime格式的时间</returns>
        public static DateTime FromUnixMilliseconds(long time_mils)
        {
            // Zero and long.MinValue are sentinels for an absent time. They return
            // DateTime.MinValue, which ToUnixMilliseconds turns back into 0.
            if (time_mils == 0 || time_mils == long.MinValue)
            {
                return DateTime.MinValue;
            }

            try
            {
                // The epoch is UTC and ToLocalTime shifts the result into the machine's zone. For
                // example, 86,400,000 ms is 1970-01-02 00:00 UTC, which is returned as 08:00 local
                // in a UTC+8 zone, with Kind Local.
                return UnixEpoch.AddMilliseconds((double)time_mils).ToLocalTime();
            }
            catch (System.ArgumentOutOfRangeException)
            {
                // AddMilliseconds throws when the sum lies outside the range of DateTime. Unlike
                // the other converters, this method returns MinValue without logging.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// 将DateTime时间转换为毫秒数
        /// </summary>
        /// <param name="datetime">DateTime格式的时间</param>
        /// <returns>离标准时间的毫秒数, 以Sync1970为基准的毫秒数</returns>
        public static long ToUnixMilliseconds(DateTime datetime)
        {
            if (datetime == DateTime.MinValue)
            {
                return 0;
            }

            if (datetime != DateTime.MinValue)
            {
                // ToUniversalTime treats an Unspecified Kind as local time. Converting before
                // Subtract matters because Subtract compares wall-clock ticks and ignores Kind.
                // The cast truncates fractional milliseconds toward zero.
                return (long)(datetime.ToUniversalTime().Subtract(UnixEpoch).TotalMilliseconds);
            }

            return 0;
        }

        /// <summary>
        /// 从秒数转换为DateTime格式
        /// </summary>
        /// <param name="time_mils">秒数, 以Sync1904Local(苹果操作系统文件时间格式, 当地时间)为基准</param>
        /// <returns>DateTime格式的时间</returns>
        public static DateTime FromAppleEpochLocal(long time_mils)
        {
            if (time_mils == 0 || time_mils == long.MinValue)
            {
                return DateTime.MinValue;
            }

            // This base is 08:00 local, not midnight. So 3600 yields 1904-01-01 09:00, and passing
            // that result to ToAppleEpochLocal gives 32,400, which is 28,800 more than the input.
            DateTime time_datetime = new DateTime(1904, 1, 1, 8, 0, 0, 0, System.Globalization.CultureInfo.InvariantCulture.Calendar,
                                                DateTimeKind.Local);
            try
            {
                // AddSeconds takes a double. A count that carries the result past year 9999 or
                // before year 1 throws, and the catch below handles it.
                return time_datetime.AddSeconds((double)time_mils);
            }
            catch (Exception e)
            {
                // Logs the stack trace and the raw count through a format string read from
                // StringTable, then falls back to MinValue.
                Loger.WriteLine(string.Format(StringTable.ReadString(70005), e.StackTrace, time_mils), LogLevel.Error);

                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// 从秒数转换为DateTime格式
        /// </summary>
        /// <param name="time_mils">秒数, 以Sync1904Local(苹果操作系统文件时间格式, 当地时间)为基准</param>
        /// <returns>DateTime格式的时间</returns>
        public static DateTime FromAppleEpochLocalNoOffset(long time_mils)
        {
            if (time_mils == 0 || time_mils == long.MinValue)
            {
                return DateTime.MinValue;
            }

            // The midnight base matches ToAppleEpochLocal, so whole-second counts round-trip
            // through the pair unchanged.
            DateTime time_datetime = new DateTime(1904, 1, 1, 0, 0, 0, 0, System.Globalization.CultureInfo.InvariantCulture.Calendar,
                                                DateTimeKind.Local);
            try
            {
                return time_datetime.AddSeconds((double)time_mils);
            }
            catch (Exception e)
            {
                Loger.WriteLine(string.Format(StringTable.ReadString(70005), e.StackTrace, time_mils), LogLevel.Error);

                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// 将DateTime时间转换为秒数
        /// </summary>
        /// <param name="datetime">DateTime格式的时间</param>
        /// <returns>离标准时间的秒数, 以Sync1904Local为基准</returns>
        public static long ToAppleEpochLocal(DateTime datetime)
        {
            if (datetime == DateTime.MinValue)
            {
                return 0;
            }

            DateTime time_datetime = new DateTime(1904, 1, 1, 0, 0, 0, 0, System.Globalization.CultureInfo.InvariantCulture.Calendar,
                                                DateTimeKind.Local);
            try
            {
                // Subtract compares wall-clock ticks and ignores Kind, so a UTC input is measured
                // as if it were local time.
                TimeSpan span = datetime.Subtract(time_datetime);
                // The cast truncates toward zero, so 1.9 seconds becomes 1. Dates before 1904 give
                // negative counts.
                return (long)span.TotalSeconds;
            }
            catch (Exception e)
            {
                Loger.WriteLine(string.Format(StringTable.ReadString(70110), e.StackTrace, datetime), LogLevel.Error);

                return 0;
            }
        }

        /// <summary>
        /// 从秒数转换为DateTime格式
        /// </summary>
        /// <param name="time_mils">秒数, 以1970-01-01 00:00:00 UTC为基准</param>
        /// <returns>DateTime格式的时间</returns>
        public static DateTime FromUnixSeconds(long time_mils)
        {
            if (time_mils == 0 || time_mils == long.MinValue)
            {
                return DateTime.MinValue;
            }

            // The result keeps Kind Utc, unlike FromUnixMilliseconds, which returns local time.
            DateTime time_datetime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.Globalization.CultureInfo.InvariantCulture.Calendar,
                                                DateTimeKind.Utc);
            try
            {
                return time_datetime.AddSeconds((double)time_mils);
            }
            catch (Exception e)
            {
                Loger.WriteLine(string.Format(StringTable.ReadString(70211), e.StackTrace, time_mils), LogLevel.Error);

                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// 将DateTime时间转换为秒数
        /// </summary>
        /// <param name="datetime">DateTime格式的时间</param>
        /// <returns>离标准时间的秒数, 以1970-01-01 00:00:00 UTC为基准</returns>
        public static long ToUnixSeconds(DateTime datetime)
        {
            if (datetime == DateTime.MinValue)
            {
                return 0;
            }

            DateTime time_datetime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.Globalization.CultureInfo.InvariantCulture.Calendar,
                                                DateTimeKind.Utc);
            try
            {
                // Kind is ignored here, and a Local input is not converted to UTC first. In a
                // UTC+8 zone, local 1970-01-01 08:00 gives 28,800, not 0.
                TimeSpan span = datetime.Subtract(time_datetime);
                return (long)span.TotalSeconds;
            }
            catch (Exception e)
            {
                Loger.WriteLine(string.Format(StringTable.ReadString(70314), e.StackTrace, datetime), LogLevel.Error);

                return 0;
            }
        }

        /// <summary>
        /// 从秒数转换为DateTime格式
        /// </summary>
        /// <param name="time_mils">秒数的时间, 以iso8601 2001-01-01 00:00:00 UTC为基准</param>
        /// <returns>DateTime格式的时间</returns>
        public static DateTime FromCoreDataSeconds(long time_mils)
        {
            if (time_mils == 0 || time_mils == long.MinValue)
            {
                return DateTime.MinValue;
            }

            try
            {
                DateTime time_datetime = new DateTime(2001, 1, 1, 0, 0, 0, 0, System.Globalization.CultureInfo.InvariantCulture.Calendar,
                                                    DateTimeKind.Utc);
                // Counts above 1,000,000,000 are reduced by exactly that amount before the
                // addition. For example, 1,000,000,500 becomes 500, which gives 2001-01-01
                // 00:08:20 UTC. Smaller counts are used as they are.
                if (time_mils > 1000000000)
                {
                    time_mils -= (long)(1000000000);
                }
                return time_datetime.AddSeconds((double)time_mils);
            }
            catch (Exception e)
            {
                Loger.WriteLine(string.Format(StringTable.ReadString(70413), e.StackTrace, time_mils), LogLevel.Error);

                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// 将DateTime时间转换为秒数
        /// </summary>
        /// <param name="datetime">DateTime格式的时间</param>
        /// <returns>离标准时间的秒数, 以iso8601 2001-01-01 00:00:00 UTC为基准</returns>
        public static long ToCoreDataSeconds(DateTime datetime)
        {
            try
            {
                if (datetime == DateTime.MinValue)
                {
                    return 0;
                }

                DateTime time_datetime = new DateTime(2001, 1, 1, 0, 0, 0, 0, System.Globalization.CultureInfo.InvariantCulture.Calendar,
                                                    DateTimeKind.Utc);
                // No 1,000,000,000 is added back and Kind is ignored, so FromCoreDataSeconds
                // returns the same DateTime for this output only when the count is at most
                // 1,000,000,000.
                TimeSpan span = datetime.Subtract(time_datetime);
                return (long)span.TotalSeconds;
            }
            catch (Exception e)
            {
                Loger.WriteLine(string.Format(StringTable.ReadString(70516), e.StackTrace, datetime), LogLevel.Error);

                return 0;
            }
        }
        #endregion // Methods
        // 扰乱算法
        #region Methods
        public static string RandomLetters()
        {
            StringBuilder builder = new StringBuilder(4);
            // Each call creates its own Random seeded from a new GUID's hash, so back-to-back
            // calls do not share a seed derived from the clock.
            Random random = new Random(Guid.NewGuid().GetHashCode());

            for (int i = 0; i < 4; i++)
            {
                int index = random.Next(0, 25);
                // GetValue returns an object. Insert at position i appends its string form,
                // because i always equals the builder's current length.
                builder.Insert(i, Letters.GetValue(index));
            }

            return builder.ToString();
        }

        public static long RandomLong()
        {
            long result = 0;
            Random random = new Random(Guid.NewGuid().GetHashCode());

            // Each pass shifts everything left by 8 bits and then adds the next byte, so all 8
            // bytes stay.
            for (int i = 0; i < 8; i++)
            {
                result <<= 8;
                // Next(int.MaxValue) % 256 yields one byte, 0 to 255. The first byte ends up in
                // bits 56–63, so the long can be negative.
                result += random.Next(int.MaxValue) % 256;
            }

            return result;
        }

        public static int RandomInt()
        {
            int result = 0;
            Random random = new Random(Guid.NewGuid().GetHashCode());

            for (int i = 0; i < 4; i++)
            {
                // Bit 31 can end up set, so the result can be negative.
                result <<= 8;
                result += random.Next(int.MaxValue) % 256;
            }

            return result;
        }

        public static string RandomTag(int ticks)
        {
            string result = null;
            Random random = new Random(Guid.NewGuid().GetHashCode());

            // The draw is 0 to 98. The remainder keeps it below ticks for positive ticks, for
            // example a draw of 47 with ticks 30 gives 17. A ticks of 0 throws
            // DivideByZeroException. A negative ticks still gives a non-negative value, because
            // the sign of the remainder follows the draw.
            int value = random.Next(0, 99);
            value = value % ticks;

            // Values 0 to 9 get one StringTable prefix and larger values get another. The number
            // is appended without padding, so 7 gives the first prefix plus "7".
            if (value < 10)
            {
                result = StringTable.ReadString(70615) + value.ToString();
            }
            else
            {
                result = StringTable.ReadString(11749) + value.ToString();
            }

            return result;
        }
        #endregion // Methods
    }
}
