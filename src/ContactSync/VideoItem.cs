/*
 * Keeps the video entries of one folder on an MTP device as list items, and moves their content to
 * and from the device. VideoList builds VideoItem objects either from objects already on the
 * device or for new local file names, giving each new item a name the list does not yet hold. A
 * VideoItem holds a VideoRecord and an optional device object; most name, path and id getters
 * prefer the device object and fall back to the record until the item is uploaded. Put writes
 * content under the owning folder's path, creating that folder when absent, and Get copies content
 * out through the device read stream. Save runs the delete path, which touches the device only for
 * items in the Deleted state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

using ZALRELIN.Device;
using ZALRELIN.Device.MtpPlatform;
using System.Diagnostics;

namespace ContactSync
{
    #region Video
    /// <summary>
    /// List of VideoItem entries for one VideoFolder; the explicit IVideoList members forward to
    /// the base list, so callers going through the interface see and change the same items.
    /// </summary>
    internal class VideoList : DataItemList<VideoItem, IVideo>, IVideoList
    {
        /// <summary>
        /// Owning folder, handed to every item this list creates so each item can later reach the
        /// device manager and the folder path when writing.
        /// </summary>
        VideoFolder folder;

        public VideoList(VideoFolder owner)
        {
            this.folder = owner;

        }

        /// <summary>
        /// Linear scan with ==, so the match is exact and case-sensitive, and GetUniqueFileName
        /// repeats it once per candidate name. It reads each item's FileName, which is the device
        /// name for uploaded items and the record name for pending ones.
        /// </summary>
        bool FileNameExists(string fileName)
        {
			foreach (VideoItem current in this)
			{
                if (current.FileName == fileName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Example: if "clip.mp4" and "clip(1).mp4" are both taken, this tries "clip.mp4", then
        /// "clip(1).mp4", and returns "clip(2).mp4". The suffix goes before the extension; a name
        /// with no extension just gets "(n)" appended.
        /// </summary>
        string GetUniqueFileName(string fileName)
        {
            
            string extension = Path.GetExtension(fileName);
            string name = Path.GetFileNameWithoutExtension(fileName);
            string temp = name + extension;
            // Starts at 1, so the first duplicate becomes name(1) rather than name(0).
            int index = 1;
            while (FileNameExists(temp))
            {
                temp = string.Format("{0}({1}){2}", name, index, extension);
                index++;
            }
            return temp;
        }


        /// <summary>
        /// Only the file name part of the given path is kept. The new item has no device object, so
        /// it lives only in this list until Put uploads it.
        /// </summary>
        public IVideo Add(string fileName)
        {
            string cleanName = Path.GetFileName(fileName);
            // Invalid characters become '_' before the uniqueness check, so two names that differ
            // only in such characters collide and one of them gets a suffix.
            cleanName = MtpDevice.ReplaceInvalidChars(cleanName, '_');
            VideoItem newData = new VideoItem(folder, null, string.Empty);
            // The FileName setter also fills the record's Extension and Title from this name.
            newData.FileName = GetUniqueFileName(cleanName);
            Add(newData);
            return newData;
        }

        /// <summary>
        /// Wraps an object that already exists on the device; there is no uniqueness check, and the
        /// name comes from the object itself.
        /// </summary>
        public IVideo AddFromDevice(MtpObject mtpObject)
        {
            VideoItem newData = new VideoItem(folder, mtpObject, string.Empty);
            Add(newData);
            return newData;
        }

        /// <summary>
        /// The category argument is not used; the item keeps the record's default category, Movie.
        /// </summary>
        public IVideo Add(string destFileName, MediaCategoryType category)
        {
           return Add(destFileName);
        }

        #region IVideoList 成员

        void IVideoList.Clear()
        {
            base.Clear();
        }

        bool IVideoList.Remove(IVideo item)
        {
            return base.Remove(item);
        }

        void IVideoList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }



        IVideo IVideoList.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        #endregion
    }

    internal class VideoItem : DataItem<VideoItem.VideoRecord>,
         IVideo, IFileMedia, IMobileItemSync
    {
        #region Record
        /// <summary>
        /// Plain data for one video. Fields with initializers default to media type Video, category
        /// Movie, storage Unknown, an empty MIME type and an empty Size.
        /// </summary>
        internal class VideoRecord : DataRecord
        {
            //Properties:
            public long Handle;//"ID"
            public string Title;//"Title"
            public string FileName;//"FileName"
            public string Extension;//"Extension"
            public string Path;//"Path"
            public double Duration;//"Duration"
            public long Size;//"Size"
            public DateTime AddedTime;//"AddedTime"
            public DateTime ModifiedTime;//"ModifiedTime"
            public string Album;//"Album"
            public string Artist;//"Artist"
            public string Genre;//"Genre"
            public int Year;//"Year"
            public Size Resolution = new Size();//"Resolution"
            public string MimeType = string.Empty;
            public StoreMedium StoreMedium = StoreMedium.Unknown;
            public MediaType MediaType = MediaType.Video;
            public MediaCategoryType Category = MediaCategoryType.Movie;
            public VideoRecord()
            {
            }

            /// <summary>
            /// Size and times come from FileInfo on the local file system, so path must name an
            /// existing local file, since FileInfo.Length throws FileNotFoundException otherwise.
            /// The extension is stored without its dot, so "a.mp4" gives "mp4".
            /// </summary>
            public VideoRecord(string path, long handle)
            {
                this.Handle = handle;
                Title = System.IO.Path.GetFileNameWithoutExtension(path);
                this.Path = path;
                FileName = System.IO.Path.GetFileName(path);
                Extension = System.IO.Path.GetExtension(path).TrimStart(new char[] {'.'});
                FileInfo fi = new FileInfo(path);
                Size = fi.Length;
                AddedTime = fi.CreationTime;
                ModifiedTime = fi.LastWriteTime;
            }
        }
        #endregion

        /// <summary>
        /// Folder whose Manager supplies the device and whose Path is the upload target in
        /// WriteToDevice.
        /// </summary>
        VideoFolder folder;

        /// <summary>
        /// Nothing in this class changes it, so Attributes always reports None.
        /// </summary>
        MediaAttributes attributes = MediaAttributes.None;

        /// <summary>
        /// Null until the item is bound to a device object, either when it is built from one or in
        /// WriteToDevice just before the write starts. Many getters switch between device data and
        /// record data on whether this is null.
        /// </summary>
        MtpObject mtpObject = null;
        #region 构造函数
        public VideoItem(VideoFolder owner, int objectID, string filePath)
        {
            this.folder = owner;
            Record = new VideoRecord(filePath, objectID);
        }

        /// <summary>
        /// With a null file, as VideoList.Add passes, the record keeps its defaults; with a device
        /// object, the name, title, full path and extension are copied into the record.
        /// </summary>
        public VideoItem(VideoFolder owner, MtpObject file, string path)
        {
            this.folder = owner;
            mtpObject = file;
            Record = new VideoRecord();
            if (file != null)
            {
                Record.FileName = mtpObject.Name;
                Record.Title = System.IO.Path.GetFileNameWithoutExtension(mtpObject.Name);
                Record.Path = mtpObject.FullPath;
                // Replace turns the leading dot into a space and TrimStart drops it, so ".mp4"
                // becomes "mp4"; the FileName setter and the Extension getter use the same step.
                Record.Extension = System.IO.Path.GetExtension(Record.FileName).Replace('.', ' ').TrimStart();

            }
        }

        #endregion

        #region IDataItem 成员
        /// <summary>
        /// Runs as the body of the task started by Save. A device delete happens only when the item
        /// is in the Deleted state, and the state change is then accepted only when the delete call
        /// succeeded; a failed delete returns false. Every other state returns true without touching the device.
        /// </summary>
        protected virtual bool DeleteDeviceFile(AsyncTask task, object state)
        {
            DataItemState itemState = ItemState;
            switch (itemState)
            {
                case DataItemState.Deleted:
                    // A Deleted item is expected to hold a device object here, since the delete
                    // call goes through mtpObject.
                    bool bRet = mtpObject.delMtpFile();
                    if (!bRet)
                        return false;
                    AcceptChanges();
                    break;

            }
            return true;
        }

        /// <summary>
        /// Pending changes are accepted only when the whole sync finished with Success. Any other
        /// result leaves the item dirty, so it is picked up again.
        /// </summary>
        void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                AcceptChanges();
            }
        }

        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            // DeleteDeviceFile runs as the task body and OnSaveCompleted runs afterwards; the
            // caller's callback, its user state and this item go into the task as well.
            SyncItemAsyncTask tsk = new SyncItemAsyncTask(DeleteDeviceFile,
                                                            null,
                                                            OnSaveCompleted,
                                                            userState,
                                                            callback,
                                                            this);
            tsk.Start();
            return tsk;
        }

        //保存Media
        public IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            // The task is started at once, and WriteToDevice receives source as its state
            // argument.
            AsyncTask tsk = new AsyncTask(WriteToDevice, source, completed, userState);

            tsk.Start();
            return tsk;
        }

        bool ReadThumbnail(AsyncTask task, object state)
        {
            bool retStatus = false;
            IStreamStorage storage = (IStreamStorage)state;
            uint chunkSize = 0;
            Stream input = null;
            if (input != null)
            {
                try
                {
                    using (Stream output = storage.Create(FileOptions.None))
                    {
                        byte[] buffer = new byte[chunkSize * 2];
                        int read;
                        do
                        {
                            read = input.Read(buffer, 0, (int)chunkSize * 2);
                            output.Write(buffer, 0, read);
                        }
                        while (read > 0);
                        output.Close();
                        input.Dispose();
                        retStatus = true;
                    }


                }
                catch (Exception ex)
                {
                    input.Dispose();
                    string message = ex.ToString();
                    Trace.WriteLine("Read fail!!" + message);
                    throw ex;
                }
            }

            return retStatus;
        }


        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(ReadThumbnail, storage, completed, userState);
        }

        public IAsyncTask SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(ReadFromDevice, storage, completed, userState);
        }

        bool ReadFromDevice(AsyncTask task, object state)
        {
            bool retStatus = false;

            IStreamStorage storage = (IStreamStorage)state;
            // The buffer is chunkSize * 2 = 542720 bytes, and each Read asks for up to that many
            // bytes.
            uint chunkSize = 271360;
            // For read access, Open returns the device object's read stream.
            Stream input = Open(FileStreamAccess.Read, FileOptions.RandomAccess);

            try
            {
                using (Stream output = storage.Create(FileOptions.None))
                {
                    byte[] buffer = new byte[chunkSize * 2];
                    int read;
                    do
                    {
                        // The loop ends when Read returns 0, so the last pass writes zero bytes.
                        read = input.Read(buffer, 0, (int)chunkSize * 2);
                        output.Write(buffer, 0, read);
                    }
                    while (read > 0);
                    output.Close();
                    input.Dispose();
                    retStatus = true;
                }


            }
            catch (Exception ex)
            {
                // Any exception during the copy is traced and swallowed, so the failure shows up
                // only as a false result; input can be null here when Open returned null.
                if (input != null)
                    input.Dispose();
                string message = ex.ToString();
                Trace.WriteLine("Read fail!!" + message);
            }
            return retStatus;

        }

        bool WriteToDevice(AsyncTask task, object state)
        {
            bool retStatus = false;
            IStreamSource source = (IStreamSource)state;
            
            // Without device storage nothing is written and the result stays false; an empty
            // record file name below gives false too.
            if (folder.Manager.MtpDevice.Storage != null)
            {
                if (Record.FileName.Length > 0)
                {
                    // The parent is looked up by the owning folder's path and created when
                    // missing, so an upload into a folder the device does not yet have still
                    // works.
                    MtpObject parentItem = folder.Manager.MtpDevice.Storage.GetMtpObjByPath(folder.Path);
                    if (parentItem == null)
                    {
                        parentItem = folder.Manager.MtpDevice.Storage.CreateMtpFolder(folder.Path);
                    }
                    
                    using (Stream input = source.OpenRead(FileOptions.None))
                    {
                        // The new device object takes the record's FileName, the unique name set
                        // by Add. Because the field is assigned before the write, FileName, Path,
                        // Size and ObjectId read device values from here on, whatever writeMtpFile
                        // returns.
                        mtpObject = new MtpObject(parentItem.MTPDevice, parentItem, Record.FileName, null, false);
                        retStatus = mtpObject.writeMtpFile(task, input); 
                    }
                }

            }
            return retStatus;
        }
       
        /// <summary>
        /// Only read access is handled; every other access value returns null.
        /// </summary>
        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            if (access == FileStreamAccess.Read)
            {
                return mtpObject.readMtpFile(); 
            }
            return null;
        }
        #endregion

        #region IVideo 成员
        public Size Resolution
        {
            get
            {
                ulong width;
                ulong height;
                width = height = 0;
                return new Size((int)width, (int)height);
            }
        }

            public double Duration
        {
            get 
            {    //返回秒
                ulong duration;
                duration = 0;
                return ((double)duration) / 1000;
            }
        }

        public string MimeType
        {
            get { return Record.MimeType; }
        }

        public string Artist
        {
            get { return Record.Artist; }
            set { Record.Artist = value; }
        }
        public string Album
        {
            get { return Record.Album; }
            set { Record.Album = value; }
        }  
        public string Genre
        {
            get { return Record.Genre; }
            set { Record.Genre = value; }
        }

        public int Year
        {
            get { return Record.Year; }
            set { Record.Year = value; }
        }

        #endregion

        #region IMedia 成员

        /// <summary>
        /// Once a device object is bound, the getter derives the title from the device name, so a
        /// value set afterwards reaches only the record and does not show in the getter.
        /// </summary>
        public string Title
        {
            get
            {
                if (mtpObject != null)
                    return System.IO.Path.GetFileNameWithoutExtension(mtpObject.Name);
                else
                    return Record.Title;
            }
            set
            {
                Record.Title = value;
            }
        }

        #endregion

        #region IFileMedia 成员

        /// <summary>
        /// The getter reads the device object when one exists and the record before upload. The setter
        /// writes only the record, so a freshly added item reads back the unique name stored for the
        /// upload.
        /// </summary>
        public string FileName
        {
            get
            {
                if (mtpObject != null)
                    return mtpObject.Name;
                else
                    return Record.FileName;
            }
            set
            {
                Record.FileName = value;
                Record.Extension = System.IO.Path.GetExtension(Record.FileName).Replace('.', ' ').TrimStart();
                Record.Title = System.IO.Path.GetFileNameWithoutExtension(Record.FileName);
            }
        }

        /// <summary>
        /// Same device-first rule as FileName; the setter writes only the record.
        /// </summary>
        public string Path
        {
            get
            {
                if (mtpObject != null)
                    return mtpObject.FullPath;
                else
                    return Record.Path;
            }
            set
            {
                Record.Path = value;
            }
        }

        /// <summary>
        /// There is no record fallback here, so an item not yet uploaded returns an empty string
        /// even though the FileName setter filled Record.Extension.
        /// </summary>
        public string Extension
        {
            get
            {
                if (mtpObject != null && !String.IsNullOrEmpty(mtpObject.Name))
                {
                    return System.IO.Path.GetExtension(mtpObject.Name).Replace('.', ' ').TrimStart();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Stays 0 until a device object is bound; Record.Size is not consulted.
        /// </summary>
        public long Size
        {
            get
            {
                if (mtpObject != null)
                    return mtpObject.FileSize;
                return 0;
            }
        }

        #endregion

        #region IBaseMedia 成员

        public DateTime AddedTime
        {
            get { return Record.AddedTime; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.ModifiedTime; }
            set { Record.ModifiedTime = value; }
        }

        /// <summary>
        /// CreateTime and AddedTime share Record.AddedTime, so setting CreateTime also changes what
        /// AddedTime returns.
        /// </summary>
        public DateTime CreateTime
        {
            get { return Record.AddedTime; }
            set { Record.AddedTime = value; }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.StoreMedium; }
        }

        #endregion

        #region IPlayableMedia 成员
        public MediaType MediaType
        {
            get { return Record.MediaType; }
        }
        public MediaAttributes Attributes
        {
            get { return attributes; }
        }
        #endregion

        #region IObjectIdKeyDataItem 成员

        /// <summary>
        /// Null before the item has a device object; the explicit Id property below returns the
        /// same value.
        /// </summary>
        public string ObjectId
        {
            get
            {
                if (mtpObject != null)
                    return mtpObject.ObjectID;
                else
                    return null;
            }
        }

        object IObjectIdKeyDataItem.Id
        {
            get
            {
                if (mtpObject != null)
                    return mtpObject.ObjectID;
                else
                    return null;
            }
        }

        #endregion

        #region IVisualMedia 成员

        /// <summary>
        /// Read-only through this class and taken from the record, where it defaults to Movie.
        /// </summary>
        public MediaCategoryType Category
        {
            get { return Record.Category; }
        }

        #endregion
    }
    #endregion Video
}
