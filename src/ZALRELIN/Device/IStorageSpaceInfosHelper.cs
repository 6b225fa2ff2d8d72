using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Helper methods for <see cref="IStorageSpaceInfo"/>.
    /// </summary>
    public static class IStorageSpaceInfosHelper
    {
        /// <summary>
        /// Get maximal available storage.
        /// </summary>
        /// <returns>The storage with the most available space.</returns>
        public static IStorageSpaceInfo GetMaxAvailableStorage(this IStorageSpaceInfos This)
        {
            var ex = This.ExternalCard;
            var c = This.Card;
            var m = This.Memory;
            // External storage wins only when it is strictly larger than each of the others. On a
            // tie it gives way to the card, and then to memory.
            if (ex != null && (c == null || ex.Available > c.Available) && (m == null || ex.Available > m.Available))
                return ex;
            // The card beats memory only when it is strictly larger, so an equal amount returns
            // memory.
            if (c != null && (m == null || c.Available > m.Available))
                return c;
            // Memory may itself be null, so the result is null when no storage is present.
            return m;
        }

        /// <summary>
        /// Get root path of maximal available storage.
        /// </summary>
        /// <returns>The root path, or empty if no storage is found.</returns>
        public static string GetMaxAvailableStorageRootPath(this IStorageSpaceInfos This)
        {
            var sa = This.GetMaxAvailableStorage();
            if (sa != null)
                return sa.RootPath;
            // An empty string, not null, signals that no storage was found.
            return string.Empty;
        }
    }
}
