using System;
using System.IO;

namespace Embedded.Assemblies
{
	/// <summary>
	/// Decodes the embedded assembly that AssemblyLoader loads. That resource and its decoding are not
	/// part of this source, so nothing can be decoded.
	/// </summary>
	internal static class StreamDecoder
	{
		internal static byte[] Decode (int key, Stream stream)
		{
			throw new NotSupportedException ("The hidden embedded assembly is not part of this source.");
		}
	}

	/// <summary>
	/// The part's hidden string table, which RegisterCtl reads its selector and class names and messages
	/// from. Its encoded resource and decoder are not part of this source, so no entry can be read.
	/// </summary>
	internal static class LocalizedStrings
	{
		internal static string GetString (int index)
		{
			throw new NotSupportedException ("The hidden string table is not part of this source (entry " + index + ").");
		}
	}
}
