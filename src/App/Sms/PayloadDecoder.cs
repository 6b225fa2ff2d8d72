using System;
using System.IO;

namespace App.Sms
{
    /// <summary>
    /// Expands the encoded resource that EmbeddedStrings (App.Sms's hidden string table) reads. That resource
    /// and its decoding are not part of this source, so nothing can be expanded.
    /// </summary>
    internal static class PayloadDecoder
    {
        internal static byte[] DecodeWithFallback(long key, Stream stream)
        {
            throw new NotSupportedException("The hidden string table is not part of this source (EmbeddedStrings).");
        }
    }
}
