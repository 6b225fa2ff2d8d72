using System;
using System.IO;

namespace DriverUpdate
{
    /// <summary>
    /// The driver-update part's hidden string table (the service's addresses, the request's
    /// parameter names, the answer's keys, the file names) and the decoder of its embedded
    /// resources. Those resources and their decoding are not part of this source, so no entry can be
    /// read.
    /// </summary>
    internal static class StringTable
    {
        internal static string GetString(int offset)
        {
            throw new NotSupportedException("The hidden string table is not part of this source (entry " + offset + ").");
        }
    }

    internal static class StreamHelper
    {
        internal static byte[] Decode(long key, Stream stream)
        {
            throw new NotSupportedException("The hidden string table and embedded assembly are not part of this source.");
        }
    }
}
