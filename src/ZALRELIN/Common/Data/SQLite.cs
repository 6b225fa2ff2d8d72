namespace ZALRELIN.Common.Data
{
    /// <summary>
    /// Constants of the SQLite file format.
    /// </summary>
    internal static class SQLite
    {
        /// <summary>
        /// The header that starts every unencrypted SQLite database file.
        /// </summary>
        internal const string SQLITE_DB_FORMAT = "SQLite format 3\0";
    }
}
