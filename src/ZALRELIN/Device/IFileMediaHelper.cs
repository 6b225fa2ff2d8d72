using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device
{
    #region IFileMediaHelper

    /// <summary>
    /// Helper methods for <see cref="IFileMedia"/>.
    /// </summary>
    public static class IFileMediaHelper
    {
        /// <summary>
        /// Get media started from the beginning of file.
        /// </summary>
        /// <param name="destPath">Local path of a file to save the media to.</param>
        /// <param name="completed">Completed callback.</param>
        /// <param name="userState">User state object.</param>
        /// <returns>The instance of <see cref="IAsyncTask"/> indicate a asyn operation.</returns>
        /// <seealso cref="IFileMedia.Get(IStreamStorage,SyncCompletedHandler,object)"/>
        public static IAsyncTask Read(this IFileMedia This, string destPath, SyncCompletedHandler completed, object userState)
        {
            // The media is saved to a local file through a file storage wrapper.
            return This.Get(new FileStorage(destPath), completed, userState);
        }

        /// <summary>
        /// Get media started from the beginning of file.
        /// </summary>
        /// <param name="stream">Stream to save the media to.</param>
        /// <param name="completed">Completed callback.</param>
        /// <param name="userState">User state object.</param>
        /// <returns>The instance of <see cref="IAsyncTask"/> indicate a asyn operation.</returns>
        /// <seealso cref="IFileMedia.Get(IStreamStorage,SyncCompletedHandler,object)"/>
        [Obsolete("Use Get instead.")]
        public static IAsyncTask Read(this IFileMedia This, Stream stream, SyncCompletedHandler completed, object userState)
        {
            // The caller's stream must stay open until the task completes.
            return This.Get(new StreamStorage(stream), completed, userState);
        }

        /// <summary>
        /// Put media started from the beginning of file.
        /// </summary>
        /// <param name="sourcePath">Local path of the source file.</param>
        /// <param name="completed">Completed callback.</param>
        /// <param name="userState">User state object.</param>
        /// <returns>The instance of <see cref="IAsyncTask"/> indicate a asyn operation.</returns>
        /// <seealso cref="IFileMedia.Put(IStreamSource,SyncCompletedHandler,object)"/>
        public static IAsyncTask Write(this IFileMedia This, string sourcePath, SyncCompletedHandler completed, object userState)
        {
            // The whole local file replaces the media content.
            return This.Put(new FileSource(sourcePath), completed, userState);
        }

        /// <summary>
        /// Put media started from the beginning of file.
        /// </summary>
        /// <param name="stream">Stream to save the media to.</param>
        /// <param name="completed">Completed callback.</param>
        /// <param name="userState">User state object.</param>
        /// <returns>The instance of <see cref="IAsyncTask"/> indicate a asyn operation.</returns>
        /// <seealso cref="IFileMedia.Put(IStreamSource,SyncCompletedHandler,object)"/>
        [Obsolete("Use Put instead.")]
        public static IAsyncTask Write(this IFileMedia This, Stream stream, SyncCompletedHandler completed, object userState)
        {
            // The stream is read as the source, so it must stay open and readable until
            // completion.
            return This.Put(new StreamSource(stream), completed, userState);
        }

        /// <summary>
        /// Get thumbnail from the beginning of file to dest stream.
        /// </summary>
        /// <param name="destStream">Stream to save the thumbnail to.</param>
        /// <param name="resolution">Preferred resolution of the thumbnail to acquire.</param>
        /// <param name="completed">Completed callback.</param>
        /// <param name="userState">User state object.</param>
        /// <returns>The instance of <see cref="IAsyncTask"/> indicate a asyn operation.</returns>
        /// <seealso cref="IFileMedia.GetThumbnail(IStreamStorage,Size,SyncCompletedHandler,object)"/>
        [Obsolete("Use IStreamStorage instead.")]
        public static IAsyncTask GetThumbnail(this IFileMedia This, Stream destStream, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // The thumbnail is written into the caller's stream, which stays with the caller.
            return This.GetThumbnail(new StreamStorage(destStream), resolution, completed, userState);
        }

        /// <summary>
        /// Set the thumbnail to the media on the device.
        /// </summary>
        /// <param name="sourceStream">Source stream to save the thumbnail to device.</param>
        /// <param name="completed">Completed callback.</param>
        /// <param name="userState">User state object.</param>
        /// <returns>The instance of <see cref="IAsyncTask"/> indicate a asyn operation.</returns>
        /// <seealso cref="IFileMedia.SetThumbnail(IStreamSource,SyncCompletedHandler,object)"/>
        public static IAsyncTask SetThumbnail(this IFileMedia This, Stream sourceStream, SyncCompletedHandler completed, object userState)
        {
            // The caller's stream is read as the new thumbnail and must stay open until the task
            // ends.
            return This.SetThumbnail(new StreamSource(sourceStream), completed, userState);
        }
    }

    #endregion

}
