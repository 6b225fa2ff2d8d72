namespace Syromex.iTunes.Properties
{
    /// <summary>
    /// The library reader's messages.
    /// </summary>
    internal static class Resources
    {
        internal const string ExceptionStreamIsNullOrCantRead = "The stream is null or can't be read.";
        internal const string ErrorReadLibraryPersistentId = "Can't read the library persistent ID: {0}";
        internal const string ExceptionCouldnIndexTrackAndPlaylist = "Couldn't index the tracks and playlists of the library.";
    }
}
