using System;
using System.IO;

namespace DeviceSync
{
    /// <summary>
    /// Decodes the part's hidden string table for ResourceStrings. That resource and its decoding are not
    /// part of this source, so no entry can be read.
    /// </summary>
    internal static class PayloadDecoder
    {
        internal static byte[] DecodeStream(long key, Stream stream)
        {
            throw new NotSupportedException("The hidden string table is not part of this source.");
        }
    }
}
