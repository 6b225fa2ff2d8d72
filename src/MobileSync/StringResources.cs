using System;

namespace MobileSync
{
    /// <summary>
    /// Entries of the part's hidden string table under the names some callers read them by (the
    /// connect step names and messages). The table's resource and decoding are not part of this
    /// source, so no entry can be read.
    /// </summary>
    internal static class StringResources
    {
        internal static string LABEL_1
        {
            get { return GetString(1); }
        }

        internal static string LABEL_3
        {
            get { return GetString(3); }
        }

        internal static string LABEL_4
        {
            get { return GetString(4); }
        }

        internal static string LABEL_14
        {
            get { return GetString(14); }
        }

        private static string GetString(int label)
        {
            throw new NotSupportedException("The hidden string table is not part of this source (label " + label + ").");
        }
    }
}
