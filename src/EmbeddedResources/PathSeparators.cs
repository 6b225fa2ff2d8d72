using System;

namespace EmbeddedResources
{
    /// <summary>
    /// The MTP part's hidden string table (MtpObject reads its path separator from it). Its encoded
    /// resource and decoder are not part of this source, so no entry can be read.
    /// </summary>
    internal static class PathSeparators
    {
        internal static string Get(int offset)
        {
            throw new NotSupportedException("The hidden string table is not part of this source (entry " + offset + ").");
        }
    }
}
