/*
 * Models one media item on a connected Android device, keeping its fields in a PhotoRecord and
 * syncing changes through the owning PhotoFolder's manager. The record is filled either from an
 * ImageNode or from explicit values, and the second path also sets the Thumbnail attribute, which
 * NeedsScan reports. Save calls StartSync, which builds a remove or update request from the item
 * state; OnRemoved and OnUpdated then adjust local state when the response arrives. Put uploads
 * content and marks the item NotExist until OnPutCompleted clears it and applies the media scan
 * result. Reads, thumbnails and streams go to the device file manager using the record's Path.
 */
using System;
using ZALRELIN.Device;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android;
using ZALRELIN.Common;

namespace App.Sms
{
    internal class Photo : DataItem<Photo.PhotoRecord>, IPhoto
    {
        /// <summary>
        /// Owning folder; its Manager supplies the session and the device file manager used by
        /// every transfer method.
        /// </summary>
        PhotoFolder folder;
        /// <summary>
        /// Flag set: the Thumbnail bit drives NeedsScan, and NotExist is set only while an upload
        /// from Put is in progress.
        /// </summary>
        MediaAttributes attributes;
        /// <summary>
        /// Fills the existing Record in place and leaves attributes empty, so NeedsScan is false
        /// for items loaded from a node.
        /// </summary>
        public Photo(PhotoFolder folder, ImageNode node)
        {
            this.folder = folder;
            Record.LoadFromImageNode(node);
        }

        public Photo(PhotoFolder folder, int id, string name, string filePath, MediaType mediaType, DateTime addedTime, DateTime modifiedTime)
        {
            // Setting Thumbnail makes NeedsScan true until ClearNeedsScan or OnPutCompleted clears
            // it.
            this.attributes = MediaAttributes.Thumbnail;

            this.folder = folder;
            Record = new PhotoRecord(id, name, filePath, mediaType, addedTime, modifiedTime);
        }


        /// <summary>
        /// Id, Size and both times are always overwritten, but name and path only when non-empty.
        /// Times are read as Unix milliseconds, unlike LoadFromImageNode, which uses
        /// FromUnixTimestamp.
        /// </summary>
        public void ApplyMediaNode(MediaScanResponse.MediaNode node)
        {

            Record.Id = node.id;
            if (!String.IsNullOrEmpty(node.name))
            {
                Record.Name = node.name;
            }
            if (!String.IsNullOrEmpty(node.path))
            {
                Record.Path = node.path;
                // The leading dot is trimmed, so "a/b.jpg" gives "jpg"; FileName is not refreshed
                // here and keeps its previous value.
                Record.Extension = System.IO.Path.GetExtension(node.path).TrimStart('.');
            }
            Record.Size = node.size;
            Record.AddedTime = DataConverter.FromUnixMilliseconds(node.addtime);
            Record.ModifiedTime = DataConverter.FromUnixMilliseconds(node.lastmodified);
        }


        /// <summary>
        /// StartSync can return null, either because nothing needs sending or because a local
        /// delete finished at once; then nothing is started and null is returned to the caller.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            PageReadTask task = StartSync(completed, userState);
            if (task != null)
            {
                task.Start(folder.Manager.Session);
            }
            return task;
        }

        public PageReadTask StartSync(SyncItemCompletedHandler completed, object userState)
        {
            PageReadTask task = null;
            // Only Deleted and Modified produce a request; Added and any other state return null
            // and send nothing.
            switch (ItemState)
            {
                case DataItemState.Deleted:
                    // An id of 0 means the device holds no record, so the delete is only accepted
                    // locally and reported as Success at once, without a task.
                    if (MediaId != 0)
                    {
                        task = GetSaveTask(MediaAction.remove, OnRemoved, completed, userState);
                    }
                    else
                    {
                        AcceptChanges();
                        if (completed != null)
                        {
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, String.Empty, SyncItemAction.Delete));
                        }
                    }
                    break;
                case DataItemState.Modified:
                    // A modified item with id 0 returns null and calls no completion handler.
                    if (MediaId != 0)
                    {
                        task = GetSaveTask(MediaAction.update, OnUpdated, completed, userState);
                    }
                    break;
            }
            return task;
        }

        PageReadTask GetSaveTask(MediaAction action, IQResponseEventHandler responseCompleted, SyncItemCompletedHandler completed, object userState)
        {
            // The node content depends on ItemState: for Modified it holds the id and name, for
            // Deleted only the id.
            IQPacket packet = new IQPacket(IQPacketType.set, new ImageQuery(action, Record.ToImageNode(ItemState)));
            return new DataItemSyncTask(this, packet, responseCompleted, completed, userState);
        }


        void OnRemoved(object sender, IQResponseEventArgs e)
        {
            // An error whose text starts with "TITLE|" (any case) and ends with "already exist" is
            // rewritten to a response and the local delete is accepted; other errors are left as
            // they are.
            if (e.State == IQResponseType.error)
            {
                string errorText = e.ErrorText;
                if (!String.IsNullOrEmpty(errorText))
                {
                    if (String.Compare(errorText, 0, "TITLE|", 0, 6, StringComparison.InvariantCultureIgnoreCase) == 0
                        && errorText.EndsWith("already exist"))
                    {
                        e.State = IQResponseType.response;
                        AcceptChanges();
                    }
                }
            }

        }

        /// <summary>
        /// After a successful rename, the local path is rebuilt from the new name and the old
        /// extension. For example, Path "/dcim/a.jpg" with Name "b" becomes "/dcim/b.jpg". The
        /// path is changed inside an edit and then accepted, so the item is not marked modified
        /// again.
        /// </summary>
        void OnUpdated(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                // The extension keeps its dot and replaces any extension in Name: Path
                // "/dcim/a.jpg" with Name "b.png" gives "/dcim/b.jpg".
                string ext = System.IO.Path.GetExtension(Record.Path);
                string newpath = DataConverter.CombinePaths(DataConverter.GetParentPath(Record.Path), System.IO.Path.ChangeExtension(Record.Name, ext));
                if (newpath != Record.Path)
                {
                    BeginEdit();
                    Record.Path = newpath;
                    EndEdit();
                    AcceptChanges();
                }
            }
        }


        public IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            // The source must also implement IFileInfoLength, or this cast throws
            // InvalidCastException before any upload starts.
            Record.Size = ((IFileInfoLength)source).Length;
            attributes |= MediaAttributes.NotExist;
            // OnPutCompleted is combined first, so it runs before the caller's handler and state
            // is updated by the time the caller is notified; a null completed leaves only
            // OnPutCompleted.
            return folder.Manager.Device.FileManager.PutFile(Path, source, (SyncCompletedHandler)Delegate.Combine(new SyncCompletedHandler(OnPutCompleted), completed), userState);
        }

        private void OnPutCompleted(object sender, SyncCompletedEventArgs e)
        {
            // The sender is expected to be a MediaScanTask; any other task type makes this cast
            // throw.
            MediaScanTask task = (MediaScanTask)sender;
            // Both flags are cleared whatever the result, so a failed upload also stops NeedsScan
            // from reporting true.
            attributes &= ~MediaAttributes.NotExist;
            attributes &= ~MediaAttributes.Thumbnail;
            // Detached items are skipped, so a photo removed from its list during the upload is
            // not updated or accepted.
            if (e.Result == SyncResult.Success && ItemState != DataItemState.Detached)
            {
                if (task.ScanResponse != null)
                {
                    if (task.ScanResponse.mediascanner != null)
                    {
                        this.ApplyMediaNode(task.ScanResponse.mediascanner);
                    }
                }
                AcceptChanges();
            }
        }

        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return folder.Manager.Device.FileManager.CreateThumbnail(MediaId, resolution, Path, storage, MediaType, completed, userState);
        }

        public IAsyncTask SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            // Always throws; thumbnails can only be read through GetThumbnail.
            throw new NotSupportedException();
        }

        public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            return folder.Manager.Device.FileManager.GetFile(Path, storage, completed, userState);
        }

        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            return folder.Manager.Device.FileManager.Open(this.Path, mode, options);
        }

        /// <summary>
        /// Makes no device call here; the remove request is built later by StartSync when ItemState
        /// is Deleted.
        /// </summary>
        public void DeleteFile()
        {
            base.Delete();
        }


        /// <summary>
        /// Clears the bit that NeedsScan tests; the other flags stay as they are.
        /// </summary>
        internal void ClearNeedsScan()
        {
            attributes &= ~MediaAttributes.Thumbnail;
        }


        public PhotoFolder Folder
        {
            get { return this.folder; }
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return Record.Id; }
        }

        /// <summary>
        /// Gets the id
        /// </summary>
        public int MediaId
        {
            get { return Record.Id; }
        }

        /// <summary>
        /// Gets whether the photo has no id yet
        /// </summary>
        public bool IsNew
        {
            // Uses the same id-0 test that StartSync applies when deciding whether a request is
            // sent.
            get { return Record.Id == 0; }
        }

        /// <summary>
        /// Title is the record Name, which OnUpdated uses to rebuild Path after a successful
        /// update.
        /// </summary>
        public string Title
        {
            get { return Record.Name; }
            set { Record.Name = value; }
        }

        /// <summary>
        /// Gets the extension
        /// </summary>
        public string Extension
        {
            get { return Record.Extension; }
        }

        /// <summary>
        /// Gets the file name
        /// </summary>
        public string FileName
        {
            get { return Record.FileName; }
        }

        /// <summary>
        /// Gets the file path
        /// </summary>
        public string Path
        {
            get { return Record.Path; }
        }

        /// <summary>
        /// Gets the file size
        /// </summary>
        public long Size
        {
            get { return Record.Size; }
        }


        /// <summary>
        /// Gets the add time
        /// </summary>
        public DateTime AddedTime
        {
            get { return Record.AddedTime; }
        }

        /// <summary>
        /// Gets the last modified time
        /// </summary>
        public DateTime ModifiedTime
        {
            get { return Record.ModifiedTime; }
            set { Record.ModifiedTime = value; }
        }

        /// <summary>
        /// Alias for AddedTime; setting CreateTime also changes AddedTime.
        /// </summary>
        public DateTime CreateTime
        {
            get { return Record.AddedTime; }
            set { Record.AddedTime = value; }
        }

        /// <summary>
        /// Gets the photo orientation
        /// </summary>
        public PhotoOrientation Orientation
        {
            get { return Record.Orientation; }
        }

        /// <summary>
        /// Gets the store medium
        /// </summary>
        public StoreMedium StoreMedium
        {
            get { return Record.StoreMedium; }
        }


        /// <summary>
        /// Gets the media type
        /// </summary>
        public MediaType MediaType
        {
            get { return Record.MediaType; }
        }

        /// <summary>
        /// Gets the mime type
        /// </summary>
        public string MimeType
        {
            get { return Record.MimeType; }
        }

        public bool NeedsScan
        {
            get
            {
                // True only while the Thumbnail bit is set; see the constructors, ClearNeedsScan
                // and OnPutCompleted.
                return (attributes & MediaAttributes.Thumbnail) == MediaAttributes.Thumbnail;
            }
        }

        /// <summary>
        /// Gets the media attributes
        /// </summary>
        public MediaAttributes Attributes
        {
            get
            {
                return attributes;
            }
        }

        /// <summary>
        /// Gets the media category
        /// </summary>
        public MediaCategoryType Category
        {
            get
            {
                // Returns Photo for every item, whatever MediaType holds.
                return MediaCategoryType.Photo;
            }
        }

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
        }

        /// <summary>
        /// Plain field container for one item; StoreMedium defaults to Memory and MediaType to
        /// Photo unless a constructor sets otherwise.
        /// </summary>
        public class PhotoRecord : DataRecord
        {
            public int Id;
            public string Name;
            public string Extension;
            public string FileName;
            public string Path;

            public long Size;
            public DateTime AddedTime;
            public DateTime ModifiedTime;
            public PhotoOrientation Orientation;
            public string MimeType;

            public double Longitude;
            public double Latitude;

            public Size Resolution;
            public StoreMedium StoreMedium = StoreMedium.Memory;
            public MediaType MediaType = MediaType.Photo;

            public PhotoRecord()
            {

            }

            public PhotoRecord(int id, string name, string filePath, MediaType mediaType, DateTime addedTime, DateTime modifiedTime)
            {
                this.Id = id;
                this.Name = name;
                this.Path = filePath;
                this.MediaType = mediaType;
                // FileName and Extension are derived from the path: "/dcim/a.jpg" gives "a.jpg"
                // and "jpg".
                this.FileName = System.IO.Path.GetFileName(filePath);
                this.Extension = System.IO.Path.GetExtension(filePath).TrimStart('.');
                this.AddedTime = addedTime;
                this.ModifiedTime = modifiedTime;
            }

            /// <summary>
            /// Exceptions are only logged, so the record can end up partly filled. With a null
            /// node.path, GetExtension returns null and TrimStart throws, so Id, Name, Path and
            /// FileName are set while Size, Orientation, the times and MimeType keep their old
            /// values.
            /// </summary>
            public void LoadFromImageNode(ImageNode node)
            {
                try
                {
                    this.Id = node.id;
                    this.Name = node.name;
                    this.Path = node.path;
                    this.FileName = System.IO.Path.GetFileName(node.path);
                    this.Extension = System.IO.Path.GetExtension(node.path).TrimStart('.');
                    this.Size = node.size;
                    this.Orientation = (PhotoOrientation)node.orientation;
                    this.AddedTime = DataConverter.FromUnixTimestamp(node.addtime);
                    this.ModifiedTime = DataConverter.FromUnixTimestamp(node.lastmodified);
                    this.MimeType = node.mimetype;
                }
                catch (Exception e)
                {
                    Loger.WriteLine("PhotoRecord.Update", e);
                }
            }

            /// <summary>
            /// Added sends the full field set with times in Unix milliseconds; Deleted sends only
            /// the id; every other state sends the id and the name.
            /// </summary>
            public ImageNode ToImageNode(DataItemState state)
            {
                ImageNode node = new ImageNode();
                node.id = this.Id;
                if (state == DataItemState.Added)
                {
                    node.path = this.Path;
                    node.size = this.Size;
                    node.orientation = (ImageOrientation)this.Orientation;
                    node.addtime = DataConverter.ToUnixMilliseconds(this.AddedTime);
                    node.lastmodified = DataConverter.ToUnixMilliseconds(this.ModifiedTime);
                    node.mimetype = this.MimeType;
                }
                if (state != DataItemState.Deleted)
                {
                    node.name = this.Name;
                }
                return node;
            }
        }
    }
}
