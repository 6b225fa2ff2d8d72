using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device
{
    #region IBaseFolderHelper

    /// <summary>
    /// Helper methods for <see cref="IBaseFolder"/>.
    /// </summary>
    public static class IBaseFolderHelper
    {
        /// <summary>
        /// Get thumbnail from the folder object.
        /// </summary>
        /// <param name="destStream">The dest stream to write.</param>
        /// <param name="resolution">The folder item resolution.</param>
        /// <param name="completed">The completed callback handler.</param>
        /// <param name="userState">The user state.</param>
        /// <returns>The async task object.</returns>
        /// <seealso cref="IBaseFolder.GetThumbnail"/>
        public static IAsyncTask GetThumbnail(this IBaseFolder This, Stream destStream, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // The caller's stream is wrapped as storage. The thumbnail is written into it, and the
            // stream stays with the caller.
            return This.GetThumbnail(new StreamStorage(destStream), resolution, completed, userState);
        }
    }

    #endregion // IBaseFolderHelper
}
