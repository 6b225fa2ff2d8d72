/*
 * Wraps one photo or video object on an MTP device as a sync item. Each property reads the live
 * MtpObject when one is attached and otherwise falls back to the PhotoRecord. Put, Get and
 * GetThumbnail each hand a private worker to an AsyncTask, start it at once and return it. Save
 * runs DeleteFromDevice through a SyncItemAsyncTask and accepts changes again when the result is
 * Success. Put swaps in the newly written device object, so ObjectId, FileName, Path and Size come
 * from it afterwards. The parent folder supplies the session and device storage that the transfers
 * use.
 */
namespace ContactSync {
    using System;
    using System.Drawing;
    using System.IO;
    using ZALRELIN.Device;
    using ZALRELIN.Device.MtpPlatform;
    using ZALRELIN.Device.WinPhone.Serialization;

    internal class PhotoItem : DataItem<PhotoItem.PhotoRecord>, IPhoto, IObjectIdKeyDataItem
    {
        /// <summary>
        /// Holds the item's stored metadata, which the properties read only when no device object
        /// is attached. Put also takes its file name from here.
        /// </summary>
        public class PhotoRecord : DataRecord
        {
            public int Sequence;
            public string Title;
            public string FileName;
            public string Extension;
            public string Path;
            public long Size;
            public DateTime AddedTime;
            public PhotoType PhotoKind;
            public DateTime ModifiedTime = DateTime.MinValue;
            /// <summary>
            /// The Orientation property returns Up and never reads this default.
            /// </summary>
            public PhotoOrientation Orientation = PhotoOrientation.Left;
            public StoreMedium Medium = StoreMedium.Memory;
            public MediaType MediaKind = MediaType.Image;
            public string MimeType = String.Empty;
        }

        /// <summary>
        /// May be null. Storage checks for that, but ParentObjectId and ExecutePut expect it to be
        /// set.
        /// </summary>
        private PhotoFolder m_ParentFolder;

        /// <summary>
        /// If mtpObject is null, Record keeps its defaults and Record.PhotoKind stays unset; only
        /// the field m_PhotoKind gets the kind. Example: the name "IMG_01.jpg" gives Title
        /// "IMG_01".
        /// </summary>
        public PhotoItem(PhotoFolder parentFolder, MtpObject mtpObject, PhotoType photoKind) {
            m_PhotoKind = photoKind;
            m_MtpObject = mtpObject;
            m_ParentFolder = parentFolder;
            Record = new PhotoRecord();
            if (mtpObject != null) {
                Record.FileName = mtpObject.Name;
                Record.Title = System.IO.Path.GetFileNameWithoutExtension(mtpObject.Name);
                Record.Path = mtpObject.FullPath;
                Record.PhotoKind = m_PhotoKind;
                Record.MediaKind = MediaType.Image;
                // A Video kind makes MediaType return Video and Category return Movie; every other
                // kind stays Image.
                if (Record.PhotoKind == PhotoType.Video)
                    Record.MediaKind = MediaType.Video;
            }
        }

        public PhotoFolder ParentFolder {
            get {
                return m_ParentFolder;
            }
            internal set {
                m_ParentFolder = value;
            }
        }

        /// <summary>
        /// Starts with no flags set. ClearMediaAttribute is the only code here that changes it.
        /// </summary>
        MediaAttributes m_Attributes;

        MtpObject m_MtpObject;

        public MtpObject DeviceObject {
            get { return m_MtpObject; }
        }

        public PhotoSyncManager Storage {
            get {
                if (m_ParentFolder == null)
                    return null;
                return m_ParentFolder.Session;
            }
        }

        /// <summary>
        /// Returns null while no device object is attached.
        /// </summary>
        object IObjectIdKeyDataItem.Id {
            get {
                return ObjectId;
            }
        }

        public string ObjectId {
            get {
                if (m_MtpObject == null)
                    return null;
                return m_MtpObject.ObjectID;
            }
        }

        /// <summary>
        /// While a device object is attached, the getter rebuilds the title from the device name,
        /// so a value set here is only seen after the object is gone.
        /// </summary>
        public string Title {
            get {
                if (m_MtpObject == null)
                    return Record.Title;
                return System.IO.Path.GetFileNameWithoutExtension(m_MtpObject.Name);
            }
            set {
                Record.Title = value;
            }
        }

        public string FileName {
            get {
                if (m_MtpObject == null)
                    return Record.FileName;
                return m_MtpObject.Name;
            }
            // Also sets Extension and Title. Example: "photo.JPG" gives ".JPG" from GetExtension,
            // which becomes " JPG" after Replace and "JPG" after TrimStart; Title becomes "photo".
            // A name with no extension gives "", and a null value throws.
            set {
                Record.FileName = value;
                Record.Extension = System.IO.Path.GetExtension(Record.FileName).Replace('.', ' ').TrimStart();
                Record.Title = System.IO.Path.GetFileNameWithoutExtension(Record.FileName);
            }
        }

        public string Extension {
            get {
                // The device name is used only when it is non-empty; a null or empty name falls
                // back to Record.Extension.
                if (m_MtpObject != null && !String.IsNullOrEmpty(m_MtpObject.Name))
                    return System.IO.Path.GetExtension(m_MtpObject.Name).Replace('.', ' ').TrimStart();
                return Record.Extension;
            }
        }

        public string Path {
            get {
                if (m_MtpObject == null)
                    return Record.Path;
                return m_MtpObject.FullPath;
            }
            set {
                Record.Path = value;
            }
        }

        /// <summary>
        /// Without a device object the size is 0, even if Record.Size has a value.
        /// </summary>
        public long Size {
            get {
                if (m_MtpObject == null)
                    return 0;
                return m_MtpObject.FileSize;
            }
        }

        public DateTime AddedTime {
            get {
                return Record.AddedTime;
            }
        }

        public DateTime ModifiedTime {
            get {
                return Record.ModifiedTime;
            }
            set {
                Record.ModifiedTime = value;
            }
        }

        /// <summary>
        /// Uses the same Record.AddedTime as AddedTime, so setting CreateTime also changes
        /// AddedTime.
        /// </summary>
        public DateTime CreateTime {
            get {
                return Record.AddedTime;
            }
            set {
                Record.AddedTime = value;
            }
        }

        /// <summary>
        /// Orientation, location and resolution are fixed values here (Up, 0, 0 and 0x0) and
        /// are not read from the device.
        /// </summary>
        public PhotoOrientation Orientation {
            get {
                return PhotoOrientation.Up;
            }
        }

        PhotoType m_PhotoKind;

        public PhotoType PhotoKind {
            get { return m_PhotoKind; }
        }

        /// <summary>
        /// Throws if ParentFolder is null.
        /// </summary>
        public string ParentObjectId {
            get {
                return ParentFolder.ObjectKey;
            }
        }

        public StoreMedium StoreMedium {
            get {
                return Record.Medium;
            }
        }

        public MediaType MediaType {
            get {
                return Record.MediaKind;
            }
        }

        public string MimeType {
            get { return Record.MimeType; }
        }

        public MediaAttributes Attributes {
            get { return m_Attributes; }
        }

        public MediaCategoryType Category {
            get {
                if (MediaType == MediaType.Video)
                    return MediaCategoryType.Movie;
                return MediaCategoryType.Photo;
            }
        }

        public double Longitude {
            get { return 0; }
        }

        public double Latitude {
            get { return 0; }
        }

        public Size Resolution {
            get {
                ulong width = 0;
                ulong height = 0;
                return new Size((int)width, (int)height);
            }
        }

        /// <summary>
        /// Returns a stream only for Read, and needs a device object to do so; options is ignored.
        /// Any other access returns null.
        /// </summary>
        public Stream Open(FileStreamAccess access, FileOptions options) {
            if (access == FileStreamAccess.Read)
                return m_MtpObject.readMtpFile();
            return null;
        }


        /// <summary>
        /// Runs on the task thread, with state being the IStreamSource passed to Put. The parent
        /// folder is created on the device if it is not found by path, and the new device object
        /// takes Record.FileName as its name. Errors are traced and reported as a false result.
        /// </summary>
        private bool ExecutePut(AsyncTask task, object state) {
            bool result = false;

            IStreamSource source = (IStreamSource)state;
            // Needs a connection and a non-empty file name; otherwise nothing is sent and the
            // result is false. A null FileName throws here.
            if (m_ParentFolder.Session.Device.Storage != null
                    && Record.FileName.Length > 0) {
                // Looks up the parent folder on the device by path and creates it when the lookup
                // returns null.
                MtpObject folder = m_ParentFolder.Session.Device.Storage.GetMtpObjByPath(m_ParentFolder.Path);
                if (folder == null) {
                    folder = m_ParentFolder.Session.Device.Storage.CreateMtpFolder(m_ParentFolder.Path);
                }

                //Begin transfer!
                task.OnProgress(10);

                //transfer music file
                try {
                    using (Stream stream = source.OpenRead(FileOptions.None)) {
                        // The new object is assigned before the write, so the item points at it
                        // whatever the write returns.
                        m_MtpObject = new MtpObject(folder.MTPDevice, folder,
                                                                Record.FileName, null, false);
                        result = m_MtpObject.writeMtpFile(task, stream);
                    }
                }
                catch (Exception e) {
                    String strException = e.ToString();
                    System.Diagnostics.Trace.WriteLine("transfer music failed. Error:" + strException +
                             " => filename=" + Record.Title);
                }
            }

            return result;
        }


        public IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState) {
            // The source becomes the worker's state. The task starts before it is returned, so the
            // caller cannot configure it first.
            var task = new AsyncTask(ExecutePut, source, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Copies the device file into the storage given to Get, using a buffer of twice chunkSize
        /// (542720 bytes), until Read returns 0.
        /// </summary>
        private bool ExecuteGet(AsyncTask task, object state) {
            bool result = false;
            IStreamStorage storage = (IStreamStorage)state;
            uint chunkSize = 271360; // 適合大小的檔案
            // Transfer files over MTP
            Stream stream = Open(FileStreamAccess.Read, FileOptions.RandomAccess);
            if (stream != null) {
                try {
                    using (var target = storage.Create(FileOptions.None)) {
                        byte[] bytes = new byte[chunkSize * 2];
                        int readDataLen;
                        // Each pass writes exactly the bytes read, so short reads are handled.
                        // Example: a 600000-byte file read in full chunks gives 542720, then
                        // 57280, then 0, and the final zero-length write adds nothing.
                        do {
                            readDataLen = stream.Read(bytes, 0, (int)chunkSize * 2);
                            target.Write(bytes, 0, readDataLen);
                        } while (readDataLen > 0);
                        // Both streams are closed before result is set to true. The using block
                        // then disposes target again.
                        target.Close();
                        stream.Dispose();
                        result = true;
                    }
                }
                catch (Exception exc) {
                    if (stream != null)
                        stream.Dispose();

                    String strException = exc.ToString();
                    System.Diagnostics.Trace.WriteLine("ReadFile failed. Error: " + strException);
                }
            }
            else {
                System.Diagnostics.Trace.WriteLine("ReadFile failed. stream is null!");
            }
            return result;
        }

        public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState) {
            var task = new AsyncTask(ExecuteGet, storage, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Traces a message and returns false without touching the storage, so a GetThumbnail task
        /// reports false.
        /// </summary>
        private bool ExecuteGetThumbnail(AsyncTask task, object state) {
            bool result = false;
            System.Diagnostics.Trace.WriteLine("GetThumbnail: ReadFile failed. stream is null!");
            return result;
        }

        /// <summary>
        /// This task is started here, like the ones returned by Put and Get.
        /// </summary>
        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState) {
            var task = new AsyncTask(ExecuteGetThumbnail, storage, completed, userState);
            task.Start();
            return task;
        }

        public IAsyncTask SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState) {
            // Every call throws; no task is created.
            throw new NotSupportedException();
        }

        internal void ClearMediaAttribute() {
            // Clears only the Modified bit and keeps every other flag.
            m_Attributes &= ~MediaAttributes.Modified;
        }

        /// <summary>
        /// Only an item whose state is Deleted is removed from the device and, if that succeeds,
        /// accepted; a failed removal returns false. Any other state does nothing, yet true is
        /// still returned.
        /// </summary>
        protected virtual bool DeleteFromDevice(AsyncTask task, object state) {
            DataItemState itemState = ItemState;
            switch (itemState) {
                case DataItemState.Deleted:
                    // A Deleted item must still have a device object here.
                    bool deleted = m_MtpObject.delMtpFile();
                    if (!deleted)
                        return false;
                    AcceptChanges();
                    break;
                default:
                    break;
            }
            return true;
        }

        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e) {
            // Any result other than Success leaves the item as it is. For a Deleted item,
            // AcceptChanges has already run once in DeleteFromDevice.
            if (e.Result == SyncResult.Success) {
                AcceptChanges();
            }
        }

        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState) {
            // The worker gets null as its state, and this item is passed to the task together with
            // the caller's callback.
            var task = new SyncItemAsyncTask(DeleteFromDevice, null, OnSaveCompleted, userState, callback, this);
            task.Start();
            return task;
        }
    }
}
