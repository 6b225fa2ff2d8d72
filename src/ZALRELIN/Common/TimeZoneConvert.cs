/*
 * Converts a time in a named zone to UTC through a converter installed by InitializeConverter.
 */
using System;

namespace ZALRELIN.Common
{
	#region ITimeZoneConvert
	public static class TimeZoneConvert
    {
        static ITimeZoneConvert converter;

        static TimeZoneConvert()
        { 
        }
        
        public static void InitializeConverter(ITimeZoneConvert zonecon)
        {
            converter = zonecon;
        }

        public static bool ConvertTimeToUTC(DateTime time, string timezone, out DateTime utcTime)
        { 
            // The out value is preset to the current UTC time, so without a converter callers get
            // false and now.
            utcTime = DateTime.UtcNow;
            if (converter != null)
                return converter.ConvertTimeToUTC(time, timezone, out utcTime);

            return false;
        }
    }
    #endregion
}
