using System;

namespace App.Backup.Internal
{
    /// <summary>
    /// The part's hidden string table: length-prefixed strings read by offset from an encoded
    /// resource. The resource and its decoder are not part of this source, so no entry can be read.
    /// </summary>
    internal static class EmbeddedStringTable
    {
        internal static string ReadLengthPrefixedString(int offset)
        {
            throw new NotSupportedException("The hidden string table is not part of this source (entry " + offset + ").");
        }
    }
}
