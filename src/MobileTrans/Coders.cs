using System;
using MobileTrans.UI;
using ZALRELIN.Common;

namespace MobileTrans
{
	/// <summary>The URL coder CocoaBag is given at start: the native TransUtils' percent coding.</summary>
	class URLCoder : IURLCoder
	{
		public string AddingPercentEncoding (string txt)
		{
			return TransUtils.AddingPercentEncoding (txt);
		}

		public string RemovingPercentEncoding (string txt)
		{
			return TransUtils.RemovingPercentEncoding (txt);
		}
	}

	/// <summary>The time zone converter TimeZoneConvert is given at start: the system's time zone database.</summary>
	class TimeZoneConverter : ITimeZoneConvert
	{
		public bool ConvertTimeToUTC (DateTime time, string timezone, out DateTime utcTime)
		{
			utcTime = DateTime.UtcNow;
			try {
				TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById (timezone);
				utcTime = TimeZoneInfo.ConvertTimeToUtc (DateTime.SpecifyKind (time, DateTimeKind.Unspecified), zone);
				return true;
			} catch (TimeZoneNotFoundException) {
			} catch (InvalidTimeZoneException) {
			} catch (ArgumentException) {
				// A null name, or a local time that the zone skips.
			}
			return false;
		}
	}
}
