namespace Syromex.iTunes
{
    internal static class Constants
    {
        /// <summary>
        /// The signature of a track record, the item that TrackCollection lists.
        /// </summary>
        internal const string HohmSignatureString = "iltm";

        /// <summary>
        /// The signature of an artwork file's image block.
        /// </summary>
        internal const string DataSignatureString = "data";

        internal const string ErrMsg_UnknownChildNodeForLoadingPolicy = "Unknown child node in track {0} ({1})";
    }
}
