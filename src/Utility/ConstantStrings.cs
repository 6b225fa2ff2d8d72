namespace Utility
{
    /// <summary>
    /// Fixed names inside the program's backup archive.
    /// </summary>
    internal static class ConstantStrings
    {
        /// <summary>
        /// The folder of the list files within the archive: its root, where DeviceInfo.list and
        /// Photos.list are kept as well.
        /// </summary>
        internal const string BACKUP_RELATIVE_PATH = "";
    }
}
