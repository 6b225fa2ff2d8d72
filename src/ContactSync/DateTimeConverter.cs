using System;

namespace ContactSync
{
    /// <summary>
    /// Maps the times of the contact records, which are kept in universal time, to and from the
    /// local times that the contact's properties show.
    /// </summary>
    internal static class DateTimeConverter
    {
        public static DateTime Unify(DateTime recordTime)
        {
            return recordTime.ToLocalTime();
        }

        public static DateTime UnifyFromDateTime(DateTime value)
        {
            return value.ToUniversalTime();
        }
    }
}
