using System;

namespace ZALRELIN.Conversion
{
    /// <summary>
    /// The conversion settings' hidden string table (their XML attribute names). Its encoded
    /// resource and decoder are not part of this source, so no entry can be read.
    /// </summary>
    internal static class StringResources
    {
        internal static string GetString(int index)
        {
            throw new NotSupportedException("The hidden string table is not part of this source (entry " + index + ").");
        }
    }
}
