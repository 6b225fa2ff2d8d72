namespace ZALRELIN.Conversion
{
    /// <summary>
    /// The conversion task's argument messages.
    /// </summary>
    internal static class Message
    {
        internal const string ARG_ERROR = "Merged output needs the constructor that takes a list of sources and a storage.";
    }
}
