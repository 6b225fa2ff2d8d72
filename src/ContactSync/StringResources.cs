using System;

namespace ContactSync
{
	/// <summary>
	/// The part's hidden string table: length-prefixed strings read from an encoded embedded resource.
	/// Its resource and decoder are not part of this source, so no entry can be read.
	/// </summary>
	internal static class StringResources
	{
		internal static string GetString(int index)
		{
			throw new NotSupportedException("The hidden string table is not part of this source (entry " + index + ").");
		}

		internal static string Get(int index)
		{
			return GetString(index);
		}
	}
}
