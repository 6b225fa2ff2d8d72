using System;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Converts a phone's local time in a named time zone to UTC, handed to TimeZoneConvert at start.
    /// </summary>
    public interface ITimeZoneConvert
    {
        /// <summary>False when the time zone is not known; utcTime is then unset.</summary>
        bool ConvertTimeToUTC(DateTime time, string timezone, out DateTime utcTime);
    }
}
