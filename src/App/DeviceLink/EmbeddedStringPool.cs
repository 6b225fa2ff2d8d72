namespace App.DeviceLink
{
    /// <summary>
    /// The part's string table, read by offset from an encoded resource that is not part of this
    /// source: every lookup stops here.
    /// </summary>
    internal static class EmbeddedStringPool
    {
        internal static string ReadPrefixedString(int offset)
        {
            throw new System.NotSupportedException("The hidden string table is not part of this source (entry " + offset + ").");
        }
    }
}
