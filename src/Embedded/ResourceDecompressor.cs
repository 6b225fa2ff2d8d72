using System;
using System.IO;

namespace Embedded
{
	/// <summary>
	/// Expands the encoded resources that StringLookup (the part's hidden string table) and
	/// EmbeddedAssemblyLoader (its embedded assembly) read. Those resources and their decoding are not
	/// part of this source, so nothing can be expanded.
	/// </summary>
	internal static class ResourceDecompressor
	{
		internal static byte[] Decompress (long key, Stream stream)
		{
			throw new NotSupportedException ("The hidden string table and embedded assembly are not part of this source.");
		}
	}
}
