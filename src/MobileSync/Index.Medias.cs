/*
 * Adapts a Photo record to the device photo and media interfaces. PhotoMedia keeps its data in the
 * Record inherited from CategorizedMediaItem and exposes that data through IPhoto and related
 * interfaces. It is built either around an existing record or from bare file fields. It reaches
 * file storage through its owning PhotoFolder's manager connection. The explicit interface members
 * forward to the base class's file, thumbnail and sync operations, so interface callers and class
 * callers run the same code.
 */
using System;
using System.Drawing;
using System.IO;
using ZALRELIN.Device;

namespace MobileSync
{
    internal class PhotoMedia : CategorizedMediaItem<Photo>, IPhoto, IVisualMedia, IMedia, IFileMedia,
        IBaseMedia, IDataItem, IMobileItemSync, IObjectIdKeyDataItem
    {
        PhotoFolder m_folder;

        /// <summary>
        /// Wraps a record that has already been read; the folder is kept so Storage can reach the
        /// connection later.
        /// </summary>
        public PhotoMedia(PhotoFolder folder, Photo record)
        {
            m_folder = folder;
            Record = record;
        }

        /// <summary>
        /// Builds an item from file fields; the base constructor takes the file name, and the id
        /// goes into Record so that Id and the interface members read it from there.
        /// </summary>
        public PhotoMedia(PhotoFolder folder, long id, string fileName,
            MediaType mediaType, DateTime addedTime, DateTime modifiedTime) :
            base(fileName)
        {
            m_folder = folder;

            Record.Id = id;
            MediaType = mediaType;

            AddedTime = addedTime;
            ModifiedTime = modifiedTime;
        }

        /// <summary>
        /// Resolved through folder, manager and connection on every read, so a null folder passed
        /// to a constructor makes this getter throw.
        /// </summary>
        public override ArchiveFileManager Storage
        {
            get { return m_folder.Manager.Connection.FileManagerInternal; }
        }

        /// <summary>
        /// 赋值
        /// </summary>
        /// <param name="source"></param>
        public override void Assign(object source)
        {
            // The base class copies the common fields first; the photo-specific fields below are
            // copied only when source is an IPhoto, and otherwise they keep their current values.
            base.Assign(source);

            var src = source as IPhoto;
            if (src != null)
            {
                Record.Orientation = src.Orientation;
                Record.Latitude = src.Latitude;
                Record.Longitude = src.Longitude;
                Record.Resolution = ((IVisualMedia)src).Resolution;
            }
        }

        #region IPhoto
        public PhotoOrientation Orientation { get { return Record.Orientation; } }

        /// <summary>
        /// Returns the record's long id boxed as object, so Equals against a boxed int of the same
        /// value is false.
        /// </summary>
        public object Id { get { return Record.Id; } }

        public double Latitude
        {
            get { return Record.Latitude; }
            set { Record.Latitude = value; }
        }

        public double Longitude
        {
            get { return Record.Longitude; }
            set { Record.Longitude = value; }
        }

        public Size Resolution
        {
            get { return Record.Resolution; }
            set { Record.Resolution = value; }
        }
        #endregion

        #region IMedia

        /// <summary>
        /// Each explicit member in this region forwards to the inherited member of the same name,
        /// except StoreMedium, which maps to StoreMedium2.
        /// </summary>
        MediaCategoryType IMedia.Category { get { return Category; } }

        string IFileMedia.FileName { get { return FileName; } }

        string IFileMedia.Path { get { return Path; } }

        string IFileMedia.Extension { get { return Extension; } }

        string IFileMedia.MimeType { get { return MimeType; } }

        StoreMedium IFileMedia.StoreMedium { get { return StoreMedium2; } }

        MediaAttributes IFileMedia.Attributes { get { return Attributes; } }

        /// <summary>
        /// Open, Get and Put return whatever the base operations return; nothing is added here.
        /// </summary>
        Stream IFileMedia.Open(FileStreamAccess access, FileOptions options)
        {
            return OpenStream(access, options);
        }

        IAsyncTask IFileMedia.Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            return GetFileAsync(storage, completed, userState);
        }

        IAsyncTask IFileMedia.Put(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            return PutFileAsync(source, completed, userState);
        }

        /// <summary>
        /// GetThumbnail maps to SaveThumbnailAsync, and SetThumbnail maps to ImportThumbnailAsync.
        /// </summary>
        IAsyncTask IFileMedia.GetThumbnail(IStreamStorage storage, Size resolution,
            SyncCompletedHandler completed, object userState)
        {
            return SaveThumbnailAsync(storage, resolution, completed, userState);
        }

        IAsyncTask IFileMedia.SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            return ImportThumbnailAsync(source, completed, userState);
        }

        string IBaseMedia.Title { get { return Title; } set { Title = value; } }

        MediaType IBaseMedia.MediaType { get { return MediaType; } }

        long IBaseMedia.Size { get { return Size; } }

        DateTime IBaseMedia.AddedTime { get { return AddedTime; } }

        DateTime IBaseMedia.ModifiedTime { get { return ModifiedTime; } }
        #endregion

        #region IMobileItemSync
        /// <summary>
        /// Saving runs through the syncable base's BeginSync with the caller's handler and state.
        /// </summary>
        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
        {
            return BeginSync(completed, userState);
        }
        #endregion
    }
}
