namespace Syromex.iTunes
{
    /// <summary>
    /// Record signatures, number formats and the names of LibraryHelper's XML dump.
    /// </summary>
    public static class iTunesString
    {
        public const string ALBUMNODE = "iila";
        public const string ARTISTNODE = "iama";
        public const string PLAYLISTNODE = "iphp";
        public const string PLAYLISTITEMNODE = "hipc";

        public const string FORMAT_DECIMEL = "D";
        public const string FORMAT_HEXADECIMEL = "X16";

        public const string OFFSET = "offset";
        public const string DOT_LENGTH = "length";
        public const string UNKNOWN = "unknown";
    }
}
