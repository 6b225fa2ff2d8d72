namespace App.Contacts
{
    /// <summary>
    /// The part's string table, read by offset from an encoded resource (decoded by StreamDecoder).
    /// The resource is not part of this source: every lookup stops here.
    /// </summary>
    internal static class StringDecoder
    {
        internal static string DecodeString(int index)
        {
            throw new System.NotSupportedException("The hidden string table is not part of this source (entry " + index + ").");
        }
    }
}
