using System;
using System.IO;

namespace Support
{
    /// <summary>
    /// Decodes the encoded resource that StringTable (Support's hidden string table) reads. That resource and
    /// its decoding are not part of this source, so nothing can be decoded.
    /// </summary>
    internal static class StringTableDecoder
    {
        internal static byte[] Decode(long key, Stream stream)
        {
            throw new NotSupportedException("The hidden string table is not part of this source (StringTable).");
        }
    }
}
