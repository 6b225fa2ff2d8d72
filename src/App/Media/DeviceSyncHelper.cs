namespace App.Media
{
    /// <summary>
    /// The part of the engine's helper that is the program's own: the engine's media type of a
    /// track as the library's kind flag. It is the reverse of IPodSyncSession.GetDbMediaTypes.
    /// The engine's calls are a stand-in (stubs/MediaDatabaseEngine).
    /// </summary>
    internal static partial class DeviceSyncHelper
    {
        internal static AccessFlags ToMediaCategory(int mediaType)
        {
            switch (mediaType)
            {
                case 1:
                    return AccessFlags.Read;
                case 2:
                    return AccessFlags.Write;
                case 4:
                case 6:
                    return AccessFlags.Execute;
                case 8:
                    return AccessFlags.Delete;
                case 16:
                case 2097154:
                    return AccessFlags.Create;
                case 32:
                case 35:
                    return AccessFlags.Modify;
                case 64:
                case 66:
                    return AccessFlags.Share;
                default:
                    return AccessFlags.None;
            }
        }
    }
}
