/*
 * Declares a media item backed by a device file, with file identity and storage details, stream
 * access and asynchronous transfer members.
 */
using System.Drawing;
using System.IO;


namespace ZALRELIN.Device
{
    public interface IFileMedia : IBaseMedia, IDataItem, IMobileItemSync
    {
        string FileName { get; }
        string Path { get; }
        string Extension { get; }
        string MimeType { get; }
        StoreMedium StoreMedium { get; }
        MediaAttributes Attributes { get; }
        /// <summary>
        /// Open returns a Stream directly, while Get, Put and the thumbnail calls each return an
        /// IAsyncTask and take a completed handler.
        /// </summary>
        Stream Open(FileStreamAccess mode, FileOptions options);
        IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState);
        IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState);
        IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState);
        IAsyncTask SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState);
    }
}
