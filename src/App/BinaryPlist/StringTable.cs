using System;

namespace App.BinaryPlist
{
    /// <summary>
    /// The property-list code's hidden string table. Its encoded resource and decoder are not part
    /// of this source, so no entry can be read.
    /// </summary>
    internal static class StringTable
    {
        internal static string ReadString(int index)
        {
            throw new NotSupportedException("The hidden string table is not part of this source (entry " + index + ").");
        }
    }
}
