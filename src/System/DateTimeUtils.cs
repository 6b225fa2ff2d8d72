namespace System
{
    /// <summary>
    /// Conversions between dates and the seconds counted from the Unix (1970) and Apple (2001) epochs, in UTC.
    /// A stored 0 from 2001 is no date (DateTime.MinValue), and MinValue is stored as 0.
    /// </summary>
    public static class DateTimeUtils
    {
        private static readonly DateTime Epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime Epoch2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static double ToEpoch2001(this DateTime time)
        {
            return time == DateTime.MinValue ? 0 : (time.ToUniversalTime() - Epoch2001).TotalSeconds;
        }

        public static DateTime DateTimeFrom2001(this double seconds)
        {
            return seconds == 0 ? DateTime.MinValue : Epoch2001.AddSeconds(seconds).ToLocalTime();
        }

        public static DateTime DateTimeFrom1970(this double seconds)
        {
            return Epoch1970.AddSeconds(seconds).ToLocalTime();
        }

        public static DateTime DateTimeFrom1970M(long milliseconds)
        {
            return Epoch1970.AddMilliseconds(milliseconds).ToLocalTime();
        }
    }
}
