using System;

namespace ZALRELIN.Localization
{
	/// <summary>
	/// The text of a language resource of the program. The language resource tables are not part of
	/// this source, so no text can be read.
	/// </summary>
	public static class Locale
	{
		public static string GetLangResourceText(string key)
		{
			throw new NotSupportedException("The language resource table is not part of this source (resource " + key + ").");
		}
	}
}
