using System;
using System.Collections;
using System.IO;
using System.Drawing;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace MobileSync
{
    /// <summary>
    /// Videos on one VideoFolder2. Adding, removing or clearing an item marks that folder as
    /// modified.
    /// </summary>
    class VideoList : FileMediaCollection<Video, IVideo>, IVideoList, ICollection, IEnumerable
    {
        VideoFolder2 folder;
        /// <summary>
        /// Last id handed out. The first id is 1, a new id follows the highest one already in the
        /// list, and ids are not reused within this list, even after a removal.
        /// </summary>
        long itemId;
        
        public VideoList(VideoFolder2 folder)
        {
            this.folder = folder;
        }

        public IVideo Add(string destFileName)
        {
            return Add(destFileName, MediaCategoryType.Unknown);
        }

        /// <summary>
        /// Invalid characters in destFileName are replaced before it is joined to the folder
        /// path, so the stored name may differ from the argument. The new video takes its storage
        /// medium from the folder.
        /// </summary>
        public IVideo Add(string destFileName, MediaCategoryType category)
        {
            string filePath = PathHelper.CombinePath(folder.Path, PathUtils.ReplaceFileNameInvalidChars(destFileName));
            foreach (Video item in this)
            {
                if (item.Record.Id > itemId)
                {
                    itemId = item.Record.Id;
                }
            }
            Video result = new Video(folder, ++itemId, filePath, category);

            result.StoreMedium2 = folder.Medium;
            base.Add(result);
            return result;
        }
        #region DataItemList Member

        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            // Base handling runs first, then the folder is flagged.
            base.OnItemChanged(e);

            // Only these actions change membership. Other item changes leave the folder state
            // alone.
            if ((e.Action == DataItemAction.Add) ||
                (e.Action == DataItemAction.Delete))
            {
                // Only a clean folder is switched to modified. Any other state is left unchanged.
                if (folder.ItemState == DataItemState.Unchanged)
                    folder.SetModified();
            }
        }
        #endregion

        #region IVideoList Member

        /// <summary>
        /// Explicit IVideoList members forward to the base collection.
        /// </summary>
        void IVideoList.Clear()
        {
            base.Clear();
        }

        bool IVideoList.Remove(IVideo video)
        {
            return base.Remove(video);
        }
        void IVideoList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }
        IVideo IVideoList.this[int index]
        {
            get { return this[index]; }
        }
        #endregion
    }

    /// <summary>
    /// Implements the IVideo interface
    /// </summary>
    class Video : PlayableMediaItem<Video2>, IVideo
    {
        VideoFolder2 folder;
        
        /// <summary>
        /// Wraps an existing record, so the media type is not set here.
        /// </summary>
        public Video(VideoFolder2 folder, Video2 record)
        {
            this.folder = folder;
            this.Record = record;
        }

        /// <summary>
        /// New video whose id comes from VideoList.Add. The media type is fixed to video, which the
        /// record constructor does not do.
        /// </summary>
        public Video(VideoFolder2 folder, long id, string path, MediaCategoryType category) : base(path, category)
        {
            this.folder = folder;
            this.Record.Id = id;
            this.MediaType = MediaType.Video;
        }

        /// <summary>
        /// Content is stored through the device's shared video database.
        /// </summary>
        public override ArchiveFileManager Storage
        {
            get { return folder.Manager.Host.FileManagerInternal; }
        }
        #region IBaseVideo Member
        /// <summary>
        /// Resolution is copied only when the source has one (an IVisualMedia). Other sources keep
        /// this item's current resolution.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);
            IVisualMedia video = source as IVisualMedia;
            if (video != null)
            {
                this.Record.Resolution = video.Resolution;
            }
        }
        public Size Resolution
        {
            get { return Record.Resolution; }
            // Writes straight into the record.
            set { Record.Resolution = value; }
        }
        /// <summary>
        /// The explicit interface members below forward to fields and members of the base item.
        /// </summary>
        double IPlayableMedia.Duration
        {
            get { return Duration; }
        }

        MediaCategoryType IMedia.Category
        {
            get { return Category; }
        }

        string IFileMedia.FileName
        {
            get { return FileName; }
        }

        string IFileMedia.Path
        {
            get { return Path; }
        }

        string IFileMedia.Extension
        {
            get { return Extension; }
        }

        string IFileMedia.MimeType
        {
            get { return MimeType; }
        }

        StoreMedium IFileMedia.StoreMedium
        {
            get { return StoreMedium2; }
        }

        MediaAttributes IFileMedia.Attributes
        {
            get { return Attributes; }
        }

        Stream IFileMedia.Open(FileStreamAccess fileStreamAccess, FileOptions fileOptions)
        {
            return OpenStream(fileStreamAccess, fileOptions);
        }

        IAsyncTask IFileMedia.Get(IStreamStorage destination, SyncCompletedHandler syncCompleted, object context)
        {
            return GetFileAsync(destination, syncCompleted, context);
        }

        IAsyncTask IFileMedia.Put(IStreamSource source, SyncCompletedHandler syncCompleted, object context)
        {
            return PutFileAsync(source, syncCompleted, context);
        }

        IAsyncTask IFileMedia.GetThumbnail(IStreamStorage destination, Size size, SyncCompletedHandler syncCompleted, object context)
        {
            return SaveThumbnailAsync(destination, size, syncCompleted, context);
        }

        IAsyncTask IFileMedia.SetThumbnail(IStreamSource source, SyncCompletedHandler syncCompleted, object context)
        {
            return ImportThumbnailAsync(source, syncCompleted, context);
        }

        #region IBaseMedia Member

        string IBaseMedia.Title
        {
            get { return Title; }
            set { Title = value; }
        }

        MediaType IBaseMedia.MediaType
        {
            get { return MediaType; }
        }

        long IBaseMedia.Size
        {
            get { return Size; }
        }

        DateTime IBaseMedia.AddedTime
        {
            get { return AddedTime; }
        }

        DateTime IBaseMedia.ModifiedTime
        {
            get { return ModifiedTime; }
        }

        #endregion

        #region IMobileItemSync Member

        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler syncCompleted, object context)
        {
            return BeginSync(syncCompleted, context);
        }

        #endregion

        #region IBaseMetaInfo Member

        string IBaseMetaInfo.Artist
        {
            get
            {
                return Artist;
            }
            set
            {
                Artist = value;
            }
        }

        string IBaseMetaInfo.Album
        {
            get
            {
                return Album;
            }
            set
            {
                Album = value;
            }
        }

        string IBaseMetaInfo.Genre
        {
            get
            {
                return Genre;
            }
            set
            {
                Genre = value;
            }
        }

        int IBaseMetaInfo.Year
        {
            get
            {
                return Year;
            }
            set
            {
                Year = value;
            }
        }

        #endregion

        #region IObjectIdKeyDataItem Member

        object IObjectIdKeyDataItem.Id
        {
            get { return Id; }
        }

        #endregion
    }
    #endregion
}
