/*
 * Small helpers for file name checks, count ranges and lowercasing.
 */
using System;
using System.Text;

using MonoMac.AppKit;
using MonoMac.Foundation;

namespace MobileTrans
{
	public static class Utils
	{
		public static bool CheckFileNameHasRisk (string fileName)
		{
			// Round-trips the name through the default code page, where characters it cannot
			// encode become '?'. Any '?' in the result, including one already in the name, counts
			// as a risk.
			byte[] unicodeBytes = Encoding.Unicode.GetBytes (fileName);
			byte[] defaultBytes = Encoding.Convert (Encoding.Unicode, Encoding.Default, unicodeBytes);
			string converted = Encoding.Default.GetString (defaultBytes);
			return converted.IndexOf ('?') >= 0;
		}
		
		public static string FormatNumbersRegion(long count, long region)
		{
			string result = string.Empty;
			// Formats the range holding count: count 25 with region 10 gives bucket 2 and "20-29",
			// count 5 gives "1-9", and region 5 with count 3 gives "1-5". A region of 0 throws
			// DivideByZeroException.
			long bucket = count / region;
			if (bucket == 0)
			{
				if (count == 0)
				{
					result = "0";
				}
				else
				{
					if(region < 10)
						result = "1-" + region.ToString ();
					else 
						result = "1-" + (region-1).ToString ();
				}
			}
			else
			{
				result = (bucket * region).ToString() + "-" + ((bucket + 1) * region - 1).ToString();
			}
			return result;
		}

		public static string ProcessCBSData(string data)
		{
            return data.ToLower();
		}
	}
}
