using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device
{
    #region IFileManagerHelper

    /// <summary>
    /// Helper methods for <see cref="IFileManager"/>
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "IBaseFolder is parameter to actual operate the copying result")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "IBaseFolder is parameter to actual operate the copying result")]
    public static class IFileManagerHelper
    {
        #region IFileManager

        /// <summary>
        /// 	Send file from local to the filesystem.
        /// </summary>
        /// <param name="destPath">Full path of the file where it will be created.</param>
        /// <param name="sourcePath">Full path of the file which to be sent.</param>
        /// <param name="completed">The completed callback handler.</param>
        /// <param name="userState">User state.</param>
        /// <returns>This returns an object that implements <see cref="IAsyncTask"/>.</returns>
        public static IAsyncTask WriteFile(this IFileManager This, string destPath, string sourcePath, SyncCompletedHandler completed, object userState)
        {
            // This is the same call as the PutFile string overload. The local file is only read as
            // the task runs.
            return This.PutFile(destPath, new FileSource(sourcePath), completed, userState);
        }

        /// <summary>
        /// 	Send file from local to the filesystem.
        /// </summary>
        /// <param name="destPath">Full path of the file where it will be created.</param>
        /// <param name="sourcePath">Full path of the file which to be sent.</param>
        /// <param name="completed">The completed callback handler.</param>
        /// <param name="userState">User state.</param>
        /// <returns>This returns an object that implements <see cref="IAsyncTask"/>.</returns>
        /// <seealso cref="IFileManager.PutFile"/>
        public static IAsyncTask PutFile(this IFileManager This, string destPath, string sourcePath, SyncCompletedHandler completed, object userState)
        {
            // The source path is wrapped as a file source. If the path is bad, the error shows up
            // in the task, not at this call.
            return This.PutFile(destPath, new FileSource(sourcePath), completed, userState);
        }

        /// <summary>
        /// Send file from local to the filesystem.
        /// </summary>
        /// <param name="destPath">Full path of the file where it will be created.</param>
        /// <param name="sourceStream">The source stream of the file which to be sent.</param>
        /// <param name="completed">The completed callback handler.</param>
        /// <param name="userState">User state.</param>
        /// <returns>This returns an object that implements <see cref="IAsyncTask"/>.</returns>
        [Obsolete("Use PutFile instead.")]
        public static IAsyncTask WriteFile(this IFileManager This, string destPath, Stream sourceStream, SyncCompletedHandler completed, object userState)
        {
            // The caller keeps the stream and must leave it open until the task completes.
            return This.PutFile(destPath, new StreamSource(sourceStream), completed, userState);
        }

        /// <summary>
        ///     Recv file from the filesystem.
        /// </summary>
        /// <param name="deviceFile">Full path of the file on device.</param>
        /// <param name="destStream">The destination stream to write.</param>
        /// <param name="completed">The completed callback handler.</param>
        /// <param name="userState">User state.</param>
        /// <returns>This returns an object that implements <see cref="IAsyncTask"/>.</returns>
        /// <seealso cref="IFileManager.GetFile(string,ZALRELIN.Device.IStreamStorage,ZALRELIN.Device.SyncCompletedHandler,object)"/>
        [Obsolete("Use GetFile instead.")]
        public static IAsyncTask ReadFile(this IFileManager This, string deviceFile, Stream destStream, SyncCompletedHandler completed, object userState)
        {
            // The received data is written into the caller's stream, which must stay open until
            // completion.
            return This.GetFile(deviceFile, new StreamStorage(destStream), completed, userState);
        }

        /// <summary>
        ///     Recv file from the filesystem.
        /// </summary>
        /// <param name="deviceFile">Full path of the file on device.</param>
        /// <param name="destPath">The destination file path.</param>
        /// <param name="completed">The completed callback handler.</param>
        /// <param name="userState">User state.</param>
        /// <returns>This returns an object that implements <see cref="IAsyncTask"/>.</returns>
        public static IAsyncTask ReadFile(this IFileManager This, string deviceFile, string destPath, SyncCompletedHandler completed, object userState)
        {
            // This is the same call as GetFile with a path. The local file is created as the task
            // runs.
            return This.GetFile(deviceFile, new FileStorage(destPath), completed, userState);
        }

        /// <summary>
        ///     Recv file from the filesystem.
        /// </summary>
        /// <param name="deviceFile">Full path of the file on device.</param>
        /// <param name="destPath">The destination file path.</param>
        /// <param name="completed">The completed callback handler.</param>
        /// <param name="userState">User state.</param>
        /// <returns>This returns an object that implements <see cref="IAsyncTask"/>.</returns>
        /// <seealso cref="IFileManager.GetFile(string,ZALRELIN.Device.IStreamStorage,ZALRELIN.Device.SyncCompletedHandler,object)"/>
        public static IAsyncTask GetFile(this IFileManager This, string deviceFile, string destPath, SyncCompletedHandler completed, object userState)
        {
            // The destination path is wrapped as file storage for the interface's GetFile.
            return This.GetFile(deviceFile, new FileStorage(destPath), completed, userState);
        }

        /// <summary>
        ///     Get thumbnail from the filesystem media.
        /// </summary>
        /// <param name="destStream">The destination stream to write.</param>
        /// <param name="deviceFile">The device file path of the media.</param>
        /// <param name="resolution">The media resolution would requested.</param>
        /// <param name="completed">The completed callback handler.</param>
        /// <param name="userState">The user state.</param>
        /// <returns>Asynchronous task.</returns>
        /// <seealso cref="IFileManager.GetThumbnail(IStreamStorage,string,Size,SyncCompletedHandler,object)"/>
        public static IAsyncTask GetThumbnail(this IFileManager This, Stream destStream, string deviceFile, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // The caller's stream receives the thumbnail. The resolution is a request, not a
            // guarantee.
            return This.GetThumbnail(new StreamStorage(destStream), deviceFile, resolution, completed, userState);
        }

        #endregion // IFileManager
    }

    #endregion // IFileManagerHelper
}
