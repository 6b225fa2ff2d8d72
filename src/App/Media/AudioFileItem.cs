/*
 * Wraps one audio track as a data item whose record mirrors a device-side MediaMetaInfo, and
 * pushes changes back through queued sync tasks. Reads go from MediaMetaInfo into AudioRecord
 * fields, and writes go back through ToFileInfo into that same MediaMetaInfo object. Put starts an
 * upload on the secondary source and marks the item IsUploading; while that flag is set, Save
 * reuses the pending SaveOperation instead of queueing another. SaveOperation chooses import,
 * remove or update from the item's ItemState, and on completion clears the upload flags, refreshes
 * the record after an import and accepts changes. Context must be set first, because Session and
 * every device call reach the provider through it.
 */
namespace App.Media
{
    using System;
    using System.IO;
    using System.Drawing;

    using ZALRELIN.Device;

    /// <summary>
    /// Public state lives in Record, and most properties are thin accessors over its suffixed
    /// fields. Attributes is kept on the item itself, outside the record.
    /// </summary>
    internal class AudioFileItem : DataItem<AudioFileItem.AudioRecord>, IAudio, IPlayableMedia, IMedia, IFileMedia, IBaseMedia, IDataItem, IMobileItemSync, IBaseMetaInfo, IObjectIdKeyDataItem
    {
        /// <summary>
        /// Flat field copy of one track. Only AudioRecord(MediaMetaInfo) fills m_track, so
        /// ToFileInfo can write back only on records built from a MediaMetaInfo.
        /// </summary>
        public class AudioRecord : DataRecord
        {
            public long ObjectId;
            public string Title2;
            public string FileName2;
            public string Extension2;
            public string Path2;
            public double Duration3;
            public long Size2;
            public DateTime AddedTime2;
            public DateTime ModifiedTime2;
            public string Album2;
            public string Artist2;
            public string Genre2;
            public int Year2;
            /// <summary>
            /// These defaults apply to every record. The MediaMetaInfo constructor overwrites only
            /// Category2 among them.
            /// </summary>
            public string MimeType2 = string.Empty;
            public StoreMedium StoreMedium2 = StoreMedium.Memory;
            public MediaType MediaType2 = MediaType.Audio;
            public MediaCategoryType Category2 = MediaCategoryType.Music;

            /// <summary>
            /// Holds the very MediaMetaInfo the record was read from; ToFileInfo mutates and
            /// returns this object rather than building a new one.
            /// </summary>
            private MediaMetaInfo m_track;

            #region ctors

            public AudioRecord()
            {
            }

            public AudioRecord(MediaMetaInfo track)
            {
                // ObjectId is filled from track.PersistentId and Duration3 from track.Gain;
                // ToFileInfo writes Duration3 back into Gain, so the two mappings must change
                // together.
                ObjectId           = track.PersistentId;
                Title2             = track.Name;
                Path2              = track.FilePath;
                // For a path such as "Music/song.mp3" this gives "song.mp3".
                FileName2          = System.IO.Path.GetFileName(Path2);
                // GetExtension returns ".mp3" and TrimStart drops the dot, so Extension2 becomes
                // "mp3".
                Extension2         = System.IO.Path.GetExtension(Path2).TrimStart(new char[] { '.' });
                // Dividing by 1000.0 forces floating-point division: a Gain of 215500 gives 215.5.
                Duration3          = track.Gain / 1000.0;
                Size2              = track.FileSize2;
                AddedTime2         = track.DateAdded;
                ModifiedTime2      = track.DateModified;
                Album2             = track.Album;
                Artist2            = track.Artist;
                Genre2             = track.Genre;
                Year2              = track.Year;
                m_track            = track;
                Category2          = MediaLibrarySync.ToMediaCategoryType(track.Format);
            }

            #endregion

            /// <summary>
            /// Copies the editable record fields back into m_track and returns it. Duration is
            /// multiplied by 1000 and truncated by the int cast, so 215.5 becomes 215500, and
            /// 1.2349 becomes 1234. The itemState argument is not read.
            /// </summary>
            public MediaMetaInfo ToFileInfo(DataItemState itemState)
            {
                m_track.Name         = Title2;
                m_track.FilePath     = Path2;
                m_track.Gain         = (int)(Duration3 * 1000.0);
                m_track.FileSize2    = (int)Size2;
                m_track.DateAdded    = AddedTime2;
                m_track.Name         = Title2;
                // A null Album, Artist or Genre leaves the track's existing value in place rather
                // than clearing it.
                if (Album2 != null)
                {
                    m_track.Album    = Album2;
                }
                if (Artist2 != null)
                {
                    m_track.Artist   = Artist2;
                }
                if (Genre2 != null)
                {
                    m_track.Genre    = Genre2;
                }
                m_track.Year         = Year2;

                return m_track;
            }
        }

        /// <summary>
        /// Flag set: Local is set by the file-name constructor, IsUploading by Put, and both are
        /// cleared by SaveOperation.OnCompleting whatever the outcome.
        /// </summary>
        private MediaAttributes m_mediaAttributes;
        private AudioItemList m_context;
        /// <summary>
        /// Holds the upload task Put created, so CreateSaveOperation can hand it back while
        /// IsUploading is set.
        /// </summary>
        private SaveOperation m_saveOperation;

        public AudioFileItem()
        {
            Record = new AudioRecord();
        }

        /// <summary>
        /// Builds an item for a local file before it is on the device. GetExtension keeps the
        /// leading dot here, so "song.mp3" stores ".mp3", and Path2 and ObjectId stay unset.
        /// </summary>
        public AudioFileItem(string fileName, MediaCategoryType category)
        {
            Record                           = new AudioRecord();
            Record.Title2                    = System.IO.Path.GetFileNameWithoutExtension(fileName);
            Record.FileName2                 = System.IO.Path.GetFileName(fileName);
            Record.Extension2                = System.IO.Path.GetExtension(fileName);
            Record.Category2                 = category;
            m_mediaAttributes        = MediaAttributes.Local;
        }

        public AudioFileItem(MediaMetaInfo track)
        {
            SetRecord(track);
        }

        /// <summary>
        /// Replaces the whole record, including ObjectId, with a fresh copy of the track's values.
        /// </summary>
        public void SetRecord(MediaMetaInfo track)
        {
            Record                       = new AudioRecord(track);
        }

        public void SetObjectId(long objectId)
        {
            Record.ObjectId              = objectId;
        }

        /// <summary>
        /// Enqueues on the secondary source, the same queue Put uses, so a metadata save is ordered
        /// behind a pending upload; the pending upload itself, already queued by Put, is not
        /// queued again.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            IDeviceOperation asyncTask = CreateSaveOperation(callback, userState);
            
            if (asyncTask != m_saveOperation)
                Session.SecondarySource.Enqueue((IRefreshable)asyncTask);

            return asyncTask;
        }

        /// <summary>
        /// While an upload is pending, the upload task is returned with its item callback replaced
        /// by p_completed, and userState is dropped. The caller then reports through the upload's
        /// completion instead of a separate save.
        /// </summary>
        internal IDeviceOperation CreateSaveOperation(SyncItemCompletedHandler p_completed, object userState)
        {
            if ((m_mediaAttributes & MediaAttributes.IsUploading) == MediaAttributes.IsUploading)
            {
                m_saveOperation.CompletedHandler = p_completed;
                return m_saveOperation;
            }

            SaveOperation asyncTask = new SaveOperation(this, p_completed, userState);
            return asyncTask;
        }

        /// <summary>
        /// Stops the provider's media source when the device goes away, and the reconnect handler
        /// below starts it again.
        /// </summary>
        private void DeviceContext_DeviceDisconnected(object sender, EventArgs e)
        {
            Session.Media.Stop();
        }

        private void DeviceContext_DeviceReconnected(object sender, EventArgs e)
        {
            Session.Media.Start();
        }
 
        public IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            // A second Put during an upload returns null and starts nothing.
            if ((m_mediaAttributes & MediaAttributes.IsUploading) == MediaAttributes.IsUploading)
            {
                return null;
            }

            // The source must implement IFileInfoLength, or this cast throws InvalidCastException
            // before any flag is set.
            Record.Size2 = ((IFileInfoLength)source).Length;
            m_mediaAttributes |= MediaAttributes.IsUploading;
            m_saveOperation = new SaveOperation(this, source, completed, userState);
            Session.SecondarySource.Enqueue((IRefreshable)m_saveOperation);

            return m_saveOperation;
        }

        /// <summary>
        /// Thumbnail reads go on the primary source, separate from the secondary queue used by
        /// uploads and saves.
        /// </summary>
        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            ThumbnailOperation task = new ThumbnailOperation(this, storage, completed, userState);
            Session.PrimarySource.Enqueue((IRefreshable)task);
            return task;
        }

        /// <summary>
        /// Setting artwork is not supported for audio items and always throws.
        /// </summary>
        public IAsyncTask SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            return DeviceFileManager.StartDownloadTask(Session.Device.ActiveSession.FileSession, Path, storage, completed, userState);
        }

        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            return Session.Device.FileManager.Open(Path, access, options);
        }

        public double Duration
        {
            get { return Record.Duration3; }
        }

        public string MimeType
        {
            get { return Record.MimeType2; }
        }

        #region IAudio Members

        public string Artist
        {
            get { return Record.Artist2; }
            set { Record.Artist2 = value; }
        }

        public string Album
        {
            get { return Record.Album2; }
            set { Record.Album2 = value; }
        }

        public string Genre
        {
            get { return Record.Genre2; }
            set { Record.Genre2 = value; }
        }

        public int Year
        {
            get { return Record.Year2; }
            set { Record.Year2 = value; }
        }

        #endregion

        #region IBaseMedia Members

        public string Title
        {
            get { return Record.Title2; }
            set { Record.Title2 = value; }
        }

        public string FileName
        {
            get { return Record.FileName2; }
        }

        public string Path
        {
            get { return Record.Path2; }
        }

        public string Extension
        {
            get { return Record.Extension2; }
        }

        public long Size
        {
            get { return Record.Size2; }
        }

        public DateTime AddedTime
        {
            get { return Record.AddedTime2; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.ModifiedTime2; }
            set { Record.ModifiedTime2 = value; }
        }

        /// <summary>
        /// CreateTime and AddedTime share AddedTime2, so setting one changes the other.
        /// </summary>
        public DateTime CreateTime
        {
            get { return Record.AddedTime2; }
            set { Record.AddedTime2 = value; }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.StoreMedium2; }
        }

        public MediaType MediaType
        {
            get { return Record.MediaType2; }
        }

        public MediaAttributes Attributes
        {
            get { return m_mediaAttributes; }
        }

        public MediaCategoryType Category
        {
            get { return Record.Category2; }
        }

        #endregion

        #region IObjectIdKeyDataItem Members

        public long ObjectId
        {
            get { return Record.ObjectId; }
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return Record.ObjectId; }
        }

        #endregion

        /// <summary>
        /// Reads through m_context, so it throws NullReferenceException until Context has been
        /// assigned.
        /// </summary>
        public MobileMusicSyncProvider Session
        {
            get { return m_context.Owner; }
        }

        public AudioItemList Context
        {
            get { return m_context; }
            internal set { m_context = value; }
        }

        /// <summary>
        /// One task type covers both uploads, where m_source is set, and metadata saves, where
        /// m_completed is set. m_action records which item-level action is reported to m_completed.
        /// </summary>
        private class SaveOperation : SingleSyncTask
        {
            private AudioFileItem m_item;
            private IStreamSource m_source;
            private SyncItemCompletedHandler m_completed;
            private SyncItemAction m_action;

            public SaveOperation(AudioFileItem item, IStreamSource source, SyncCompletedHandler completed, object userState)
                : base(item, userState, completed)
            {
                m_item = item;
                m_source = source;
            }

            /// <summary>
            /// The base receives a null SyncCompletedHandler, so this form reports only through
            /// m_completed in OnCompleting.
            /// </summary>
            public SaveOperation(AudioFileItem item, SyncItemCompletedHandler completed, object userState)
                : base(item, userState, (SyncCompletedHandler)null)
            {
                if (item == null)
                {
                    throw new ArgumentNullException(StringTable.ReadString(2434));
                }
                m_item = item;
                m_completed = completed;
            }

            protected override void OnExecute()
            {
                IMediaSource source = GetSource();
                DataItemState state = m_item.ItemState;

                // A new item is imported with its stream source and mapped category, with the task
                // itself passed along. When ImportTrack returns true, completion is left to happen
                // later rather than here.
                if (state == DataItemState.Added)
                {
                    if (!source.ImportTrack(m_item.ObjectId, m_item.Title, m_item.FileName, m_source, MediaLibrarySync.ToInternalCategory(m_item.Category), this))
                    {
                        Outcome = SyncResult.Failure;
                        NotifyComplete();
                    }
                    return;
                }

                switch (state)
                {
                    case DataItemState.Deleted:
                        // An ObjectId of 0 means the track was never on the device, so the delete
                        // is only recorded locally and completes at once.
                        if (m_item.ObjectId != 0)
                        {
                            if (!source.RemoveTrack(m_item.ObjectId, this))
                            {
                                ErrorMessage = StringTable.ReadString(68995);
                                Outcome = SyncResult.Failure;
                                NotifyComplete();
                            }
                        }
                        // An ObjectId of 0 completes at once with the Delete action. A nonzero id
                        // sets the action after RemoveTrack is started, so it is in place before
                        // any later completion.
                        m_action = SyncItemAction.Delete;
                        if (m_item.ObjectId == 0)
                        {
                            NotifyComplete();
                        }
                        break;

                    // With a device id, the record is written back through ToFileInfo and the
                    // action stays at its default. Without one, only the local change is recorded
                    // and the task completes immediately as Modify.
                    case DataItemState.Modified:
                        if (m_item.ObjectId != 0)
                        {
                            if (!source.UpdateTrack(m_item.Record.ToFileInfo(m_item.ItemState), this))
                            {
                                ErrorMessage = StringTable.ReadString(68995);
                                Outcome = SyncResult.Failure;
                                NotifyComplete();
                            }
                            return;
                        }
                        m_action = SyncItemAction.Modify;
                        NotifyComplete();
                        break;

                    // Unchanged or other states finish with nothing sent to the device.
                    default:
                        NotifyComplete();
                        break;
                }
            }

            private IMediaSource GetSource()
            {
                IMediaSource source = m_item.Session.Media;
                return source;
            }

            /// <summary>
            /// Flags are cleared first so that even a failed upload lets Put and Save start fresh.
            /// Only a successful outcome refreshes the record and accepts changes.
            /// </summary>
            protected override void OnCompleting(EventArgs e)
            {
                m_item.m_mediaAttributes &= ~(MediaAttributes.Local | MediaAttributes.IsUploading);
                if (base.SyncResult == SyncResult.Success)
                {
                    // After an import, the item's ObjectId is mapped to a track id and the stored
                    // entry is read back. SetRecord then replaces ObjectId and the other fields
                    // with device values, and a missing entry keeps the local record.
                    if (m_item.ItemState == DataItemState.Added)
                    {
                        IMediaSource source = GetSource();
                        long trackId;
                        source.TryMapTrackId(m_item.ObjectId, AccessFlags.Read, out trackId);
                        MediaMetaInfo info = source.FindTrackEntry(trackId);
                        if (info != null)
                        {
                            m_item.SetRecord(info);
                        }
                    }
                    m_item.AcceptChanges();
                }
                if (m_completed != null)
                {
                    // Reports the outcome, error text and recorded action to the item-level
                    // callback, which for a reused upload is the one set by CreateSaveOperation.
                    m_completed(this, new SyncItemCompletedEventArgs(AsyncState, this, Outcome, 0, ErrorMessage, m_action));
                }
                base.OnCompleting(e);
            }

            /// <summary>
            /// Settable so CreateSaveOperation can redirect a running upload's item callback.
            /// </summary>
            public SyncItemCompletedHandler CompletedHandler
            {
                get { return m_completed; }
                set { m_completed = value; }
            }
        }

        /// <summary>
        /// Requires both item and storage; either being null throws ArgumentNullException.
        /// </summary>
        private class ThumbnailOperation : SingleSyncTask
        {
            private AudioFileItem m_item;
            private IStreamStorage m_storage;

            public ThumbnailOperation(AudioFileItem item, IStreamStorage storage, SyncCompletedHandler completed, object userState)
                : base(item, userState, completed)
            {
                if (item == null || storage == null)
                {
                    throw new ArgumentNullException();
                }
                m_item = item;
                m_storage = storage;
            }

            protected override void OnExecute()
            {
                // Passes int.MaxValue for both size limits, and the requested resolution from
                // GetThumbnail is not forwarded.
                m_item.Session.Media.SendArtwork(m_item.ObjectId, m_storage, int.MaxValue, int.MaxValue, this);
            }
        }
    }
}
