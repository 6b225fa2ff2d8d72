/*
 * Represents one track in a device media library, with metadata properties that read and write the
 * wrapped MediaMetaInfo, or its property dictionary for text fields. Changes reach the device
 * through queued tasks. Put starts an upload task on the secondary source and marks the item
 * IsUploading. Save then either reuses that task, adding its callback, or creates an update or
 * remove task, and it enqueues only a new one. The inProgress flag is set when a save task is
 * handed out and cleared by that task on completion, which keeps a second save from starting.
 * Thumbnails come through a task on the primary source, and file reads go straight to the device
 * file manager.
 */
using System;

using ZALRELIN.Device;
using ZALRELIN.Device.IOS;

namespace App.Media
{
    internal partial class SyncMediaItem : DataItem<SyncMediaItem.MediaRecord>, IIOSMedia
    {
        /// <summary>
        /// Owning list; Host reads the library from it, so it must be set before any device
        /// operation or Host throws NullReferenceException.
        /// </summary>
        private PlayableMediaList owner;
        /// <summary>
        /// Upload task created by Put and reused by CreateSaveTask while IsUploading is set.
        /// </summary>
        private ItemSyncTask saveTask;
        /// <summary>
        /// Set by CreateSaveTask and cleared at the very end of ItemSyncTask.OnCompleting; while it
        /// is true, CreateSaveTask returns null.
        /// </summary>
        private bool inProgress;

        #region Constructor

        /// <summary>
        /// Builds a local item before upload. For "C:\music\song.mp3" the title is "song", the
        /// extension is "mp3" and FileName keeps the full path; a path such as "song" or "song."
        /// gives an empty extension and throws.
        /// </summary>
        public SyncMediaItem(String filePath, MediaCategoryType category)
        {
            String extension = System.IO.Path.GetExtension(filePath).TrimStart('.');

            if (String.IsNullOrEmpty(extension))
                throw new ArgumentException(Resources.English.wmmd_invalid_file_path, "filePath");

            // The record must exist before the setters below, since each of them writes through
            // Record.
            this.Record = new MediaRecord();

            this.Title = System.IO.Path.GetFileNameWithoutExtension(filePath);
            this.Extension = extension;
            this.FileName = filePath;
            this.Category = category;

            // Items created from a local file start as NewAdded; the save task clears this flag
            // again when it completes.
            this.attributes = MediaAttributes.NewAdded;
        }

        /// <summary>
        /// Wraps an entry that already exists on the device; no attributes are set, so neither the
        /// upload nor the new-item flag applies.
        /// </summary>
        public SyncMediaItem(MediaMetaInfo record)
        {
            InitializeRecord(record);
        }

        /// <summary>
        /// Replaces the whole record: the file name and extension are derived again from Location,
        /// and the MIME type and store medium return to their initial values.
        /// </summary>
        public void InitializeRecord(MediaMetaInfo record)
        {
            this.Record = new MediaRecord(record);
        }

        /// <summary>
        /// The persistent id is kept in the record's PersistentId; this PersistentId and the
        /// IObjectIdKeyDataItem id both read it back from there.
        /// </summary>
        public void SetPersistentId(Int64 trackId)
        {
            this.Record.innerRecord.PersistentId = trackId;
        }
        #endregion


        #region ZALRELIN.Device.IMobileItemSync Members

        /// <summary>
        /// Queues the save on the secondary source; when CreateSaveTask returns null because a save
        /// is running, nothing is queued and null is returned, and the upload task that Put already
        /// queued is not queued again.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            var task = CreateSaveTask(callback, userState);

            if (task != null && task != this.saveTask)
            {
                this.Host.SecondarySource.Enqueue((IRefreshable)task);
            }

            return task;
        }

        /// <summary>
        /// Both branches set inProgress, so a task handed out here blocks further saves until its
        /// completion clears the flag.
        /// </summary>
        internal IDeviceOperation CreateSaveTask(SyncItemCompletedHandler callback, object userState)
        {
            // Already in progress, do nothing.
            if (inProgress) return null;

            // A removed item is marked IsDeleteting so the flags show work is pending until the task
            // completes and clears them.
            if (this.ItemState == DataItemState.Deleted)
            {
                this.attributes |= MediaAttributes.IsDeleteting;
            }

            // During an upload, the existing task is returned with the new callback appended; no
            // second task is created, so this save finishes when the upload finishes.
            if ((this.attributes & MediaAttributes.IsUploading) == MediaAttributes.IsUploading)
            {
                inProgress = true;

                ItemSyncTask task = this.saveTask;

                task.CompletedCallback += callback;

                return this.saveTask;

            }
            else
            {
                inProgress = true;
                // Only tasks made here get the Progress and Completed handlers that start and stop
                // Host.Media; the upload task from Put does not.
                ItemSyncTask task = new ItemSyncTask(this, callback, userState);

                task.Progress += task_Progress;
                task.Completed += task_Completed;

                return task;
            }
        }

        /// <summary>
        /// Pairs with task_Progress: the media source is started on progress and stopped once the
        /// save task completes.
        /// </summary>
        void task_Completed(object sender, EventArgs e)
        {
            this.Host.Media.Stop();
        }

        void task_Progress(object sender, EventArgs e)
        {
            this.Host.Media.Start();
        }


        #endregion

        #region ZALRELIN.Device.IStreamStorage Members

        /// <summary>
        /// Only one stream upload is allowed per item; while IsUploading is set a second Put
        /// returns null and queues nothing.
        /// </summary>
        public IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            if ((this.attributes & MediaAttributes.IsUploading) == MediaAttributes.IsUploading) return null;
            else
            {
                // Size comes from the stream before upload. The flag set here makes the next Save
                // reuse this task and lets OnExecute take the import path for an Added item.
                this.Size = source.Length;
                this.attributes |= MediaAttributes.IsUploading;

                // The task carries the stream and the caller's handler, and it is queued at once,
                // before any Save call.
                this.saveTask = new ItemSyncTask(this, source, completed, userState);

                this.Host.SecondarySource.Enqueue(this.saveTask);

                return this.saveTask;
            }
        }

        #endregion

        #region ZALRELIN.Device.IThumbnailStorage Members

        public IAsyncTask GetThumbnail(IStreamStorage storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            // Thumbnail requests go to the primary source queue, while saves and uploads use the
            // secondary one.
            ThumbnailTask task = new ThumbnailTask(this, storage, completed, userState);

            this.Host.PrimarySource.Enqueue(task);

            return task;
        }

        public IAsyncTask SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region ZALRELIN.Device.IFileStorage Members

        public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            // Downloads the device file at Path, which is the entry's Location, through the active
            // session's file session; FileName plays no part here.
            return DeviceFileManager.StartDownloadTask(this.Host.Device.ActiveSession.FileSession, this.Path, storage, completed, userState);
        }

        public System.IO.Stream Open(FileStreamAccess access, System.IO.FileOptions options)
        {
            // Opens the same device Path directly, without queuing a task.
            return this.Host.Device.FileManager.Open(this.Path, access, options);
        }

        #endregion

        #region Indexer

        protected string GetPropertyValue(MediaPropertyKind index)
        {
            string result;

            // A missing key reads as String.Empty, so the text getters never return null for a
            // field that was never set.
            if (!this.Properties.TryGetValue(index, out result)) result = String.Empty;

            return result;
        }

        protected void SetPropertyValue(MediaPropertyKind index, string str)
        {
            this.Properties[index] = str;
        }

        #endregion

        #region Properties

        #region Internal Properties

        /// <summary>
        /// ItemSyncTask treats 0 specially: a Modified or Deleted item with id 0 succeeds without
        /// any device call.
        /// </summary>
        public Int64 PersistentId
        {
            get { return this.Record.innerRecord.PersistentId; }
        }

        #endregion

        #region ZALRELIN.Device.IMobileItemSync Members

        /// <summary>
        /// The same value as PersistentId, boxed as Object for the keyed-item interface.
        /// </summary>
        Object IObjectIdKeyDataItem.Id
        {
            get { return this.Record.innerRecord.PersistentId; }
        }

        #endregion

        #region ZALRELIN.Device.IMediaMetaInfo Members

        public Int32 Year
        {
            get { return this.Record.innerRecord.Year; }
            set { this.Record.innerRecord.Year = value; }
        }

        public Int32 Season
        {
            get { return this.Record.innerRecord.Season; }
            set { this.Record.innerRecord.Season = value; }
        }

        public DateTime ReleasedDate
        {
            get { return this.Record.innerRecord.ReleasedDate; }
            set { this.Record.innerRecord.ReleasedDate = value; }
        }

        public Int32 MediaKind
        {
            get { return this.Record.innerRecord.MediaKind; }
            set { this.Record.innerRecord.MediaKind = value; }
        }

        public Int32 AlbumRating
        {
            get { return this.Record.innerRecord.AlbumRating; }
            set { this.Record.innerRecord.AlbumRating = value; }
        }

        public Double Duration
        {
            // Derived as Gain divided by 1000.0, so a Gain of 245000 gives 245.0; there is no
            // setter.
            get { return (double)this.Record.innerRecord.Gain / 1000.0; }
        }

        public Int32 Rating
        {
            get { return this.Record.innerRecord.Rating; }
            set { this.Record.innerRecord.Rating = value; }
        }

        public Int64 Size
        {
            get { return this.Record.innerRecord.FileSize2; }
            set { this.Record.innerRecord.FileSize2 = value; }
        }

        public DateTime AddedTime
        {
            get { return this.Record.innerRecord.DateAdded; }
            set { this.Record.innerRecord.DateAdded = value; }
        }

        public DateTime ModifiedTime
        {
            get { return this.Record.innerRecord.DateModified; }
            set { this.Record.innerRecord.DateModified = value; }
        }

        /// <summary>
        /// Reads and writes DateAdded, the same field as AddedTime, so setting one changes the
        /// other.
        /// </summary>
        public DateTime CreateTime
        {
            get { return this.Record.innerRecord.DateAdded; }
            set { this.Record.innerRecord.DateAdded = value; }
        }

        public Int32 PlayCountUser
        {
            get { return this.Record.innerRecord.PlayCountUser; }
            set { this.Record.innerRecord.PlayCountUser = value; }
        }

        public Int32 SampleRate
        {
            get { return this.Record.innerRecord.SampleRate; }
            set { this.Record.innerRecord.SampleRate = value; }
        }

        public Int32 BPM
        {
            get { return this.Record.innerRecord.BPM; }
            set { this.Record.innerRecord.BPM = value; }
        }

        public Int32 Bitrate
        {
            get { return this.Record.innerRecord.Bitrate; }
            set { this.Record.innerRecord.Bitrate = value; }
        }

        public Int32 TrackNumber
        {
            get { return this.Record.innerRecord.TrackNumber; }
            set { this.Record.innerRecord.TrackNumber = value; }
        }

        public Int32 TrackCount
        {
            get { return this.Record.innerRecord.TrackCount; }
            set { this.Record.innerRecord.TrackCount = value; }
        }

        public DateTime PurchasedDate
        {
            get { return this.Record.innerRecord.PurchasedDate; }
            set { this.Record.innerRecord.PurchasedDate = value; }
        }

        public String MimeType
        {
            get { return this.Record.mimeType; }
        }

        public String Title
        {
            get { return this.GetPropertyValue(MediaPropertyKind.Title); }
            // Writes the dictionary directly, which has the same effect as SetPropertyValue.
            set { this.Properties[MediaPropertyKind.Title] = value; }
        }

        public String Artist
        {
            get { return this.GetPropertyValue(MediaPropertyKind.Artist); }
            set { this.SetPropertyValue(MediaPropertyKind.Artist, value); }
        }

        public String Album
        {
            get { return this.GetPropertyValue(MediaPropertyKind.Album); }
            set { this.SetPropertyValue(MediaPropertyKind.Album, value); }
        }

        public String AlbumArtist
        {
            get { return this.GetPropertyValue(MediaPropertyKind.AlbumArtist); }
            set { this.SetPropertyValue(MediaPropertyKind.AlbumArtist, value); }
        }

        public String Genre
        {
            get { return this.GetPropertyValue(MediaPropertyKind.Genre); }
            set { this.SetPropertyValue(MediaPropertyKind.Genre, value); }
        }

        public String Description
        {
            get { return this.GetPropertyValue(MediaPropertyKind.Description); }
            set { this.SetPropertyValue(MediaPropertyKind.Description, value); }
        }

        public String Composer
        {
            get { return this.GetPropertyValue(MediaPropertyKind.Composer); }
            set { this.SetPropertyValue(MediaPropertyKind.Composer, value); }
        }

        public String FileName
        {
            get { return this.Record.fileName; }
            // Set only by the file-path constructor; for a device entry the value comes from
            // MediaRecord's constructor instead.
            private set { this.Record.fileName = value; }
        }

        public String Path
        {
            get { return this.Record.innerRecord.Location; }
        }

        public String Extension
        {
            get { return this.Record.extension; }
            set { this.Record.extension = value; }
        }

        public StoreMedium StoreMedium
        {
            get { return this.Record.storeMedium; }
        }

        public MediaType MediaType
        {
            get { return MediaLibrarySync.ToMediaType(this.Record.innerRecord.MediaType); }
        }

        /// <summary>
        /// NewAdded, IsUploading and IsDeleteting mark pending work, and all three are cleared
        /// together in ItemSyncTask.OnCompleting.
        /// </summary>
        MediaAttributes attributes;

        public MediaAttributes Attributes
        {
            get { return this.attributes; }
        }

        public MediaCategoryType Category
        {
            // Stored through MediaLibrarySync conversions: the getter maps Format back to a
            // MediaCategoryType, and the setter maps the value to the internal format.
            get { return MediaLibrarySync.ToMediaCategoryType(this.Record.innerRecord.Format); }
            set { this.Record.innerRecord.Format = MediaLibrarySync.ToInternalCategory(value); }
        }

        public MediaLibrarySync Host
        {
            get { return this.owner.Library; }
        }

        public PlayableMediaList Owner
        {
            get { return this.owner; }
            internal set { this.owner = value; }
        }

        public Boolean Compilation
        {
            get { return this.Record.innerRecord.Compilation; }
            set { this.Record.innerRecord.Compilation = value; }
        }

        public Int32 DiscNumber
        {
            get { return this.Record.innerRecord.DiscNumber; }
            set { this.Record.innerRecord.DiscNumber = value; }
        }

        public Int32 DiscCount
        {
            get { return this.Record.innerRecord.DiscCount; }
            set { this.Record.innerRecord.DiscCount = value; }
        }

        public Int32 EpisodeNumber
        {
            get { return this.Record.innerRecord.EpisodeNumber; }
            set { this.Record.innerRecord.EpisodeNumber = value; }
        }

        public Int32 SkipCountUser
        {
            get { return this.Record.innerRecord.SkipCountUser; }
            set { this.Record.innerRecord.SkipCountUser = value; }
        }

        public Int32 SkipCountRecent
        {
            get { return this.Record.innerRecord.SkipCountRecent; }
            set { this.Record.innerRecord.SkipCountRecent = value; }
        }

        public Int32 Volume
        {
            get { return this.Record.innerRecord.Volume; }
            set { this.Record.innerRecord.Volume = value; }
        }

        public DateTime LastPlayDate
        {
            get { return this.Record.innerRecord.LastPlayDate; }
            set { this.Record.innerRecord.LastPlayDate = value; }
        }

        public DateTime LastSkipDate
        {
            get { return this.Record.innerRecord.LastSkipDate; }
            set { this.Record.innerRecord.LastSkipDate = value; }
        }

        public Int32 PlayCountRecent
        {
            get { return this.Record.innerRecord.PlayCountRecent; }
            set { this.Record.innerRecord.PlayCountRecent = value; }
        }

        public Int32 SkipWhenShuffling
        {
            get { return this.Record.innerRecord.SkipWhenShuffling; }
            set { this.Record.innerRecord.SkipWhenShuffling = value; }
        }

        public Int32 RememberPlaybackPosition
        {
            get { return this.Record.innerRecord.RememberPlaybackPosition; }
            set { this.Record.innerRecord.RememberPlaybackPosition = value; }
        }

        public MediaMetaInfo Source
        {
            get { return this.Record.innerRecord.Source; }
        }

        public Boolean IsSynced
        {
            // Reports the entry's IsProtected flag.
            get { return this.Record.innerRecord.IsProtected; }
        }

        public IMediaPropertyDictionary Properties
        {
            get { return this.Record.innerRecord.Properties; }
        }

        #endregion

        #region ZALRELIN.Device.IMediaImageStorage Members

        public Boolean HasArtwork
        {
            // Always false, whatever GetThumbnail can fetch.
            get { return false; }
        }

        #endregion
        #endregion
    }
}
