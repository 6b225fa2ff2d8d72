using System;
using System.Drawing;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// A music or video file of the unpacked backup, read from its local path. Nothing is written
    /// back.
    /// </summary>
    internal abstract class PathMediaItem : DataItem<PathMediaItem.MediaRecord>, IPlayableMedia
    {
        protected PathMediaItem(string path, long id, MediaType mediaType)
        {
            FileInfo file = new FileInfo(path);
            Record.Id = id;
            Record.Path = path;
            Record.Title = System.IO.Path.GetFileNameWithoutExtension(path);
            Record.Size = file.Exists ? file.Length : 0;
            Record.AddedTime = file.CreationTime;
            Record.ModifiedTime = file.LastWriteTime;
            Record.MediaType = mediaType;
        }

        public abstract MediaCategoryType Category { get; }

        object IObjectIdKeyDataItem.Id
        {
            get { return Record.Id; }
        }

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        public string Path
        {
            get { return Record.Path; }
        }

        public string FileName
        {
            get { return System.IO.Path.GetFileName(Record.Path); }
        }

        public string Extension
        {
            get { return System.IO.Path.GetExtension(Record.Path).TrimStart('.'); }
        }

        public string MimeType
        {
            get { return MimeTypes.MimeTypeByExtension(Extension); }
        }

        public MediaType MediaType
        {
            get { return Record.MediaType; }
        }

        public long Size
        {
            get { return Record.Size; }
        }

        public DateTime AddedTime
        {
            get { return Record.AddedTime; }
        }

        /// <summary>
        /// The file's creation time, held as its added time.
        /// </summary>
        public DateTime CreateTime
        {
            get { return Record.AddedTime; }
            set { Record.AddedTime = value; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.ModifiedTime; }
            set { Record.ModifiedTime = value; }
        }

        public StoreMedium StoreMedium
        {
            get { return StoreMedium.Local; }
        }

        public MediaAttributes Attributes
        {
            get { return MediaAttributes.None; }
        }

        /// <summary>
        /// The backup holds no tags or playing time for its files.
        /// </summary>
        public double Duration
        {
            get { return 0; }
        }

        public string Artist
        {
            get { return string.Empty; }
            set { }
        }

        public string Album
        {
            get { return string.Empty; }
            set { }
        }

        public string Genre
        {
            get { return string.Empty; }
            set { }
        }

        public int Year
        {
            get { return 0; }
            set { }
        }

        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            return File.Open(Path, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Copies the file to the storage; the task is started here.
        /// </summary>
        public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = IStreamSourceHelper.CopyToAsync(new FileSource(Path), storage, completed, userState);
            task.Start();
            return task;
        }

        public IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState);
        }

        public IAsyncTask SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A backup is read only: nothing is saved.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }

        internal class MediaRecord : DataRecord
        {
            public long Id;
            public string Path;
            public string Title;
            public long Size;
            public DateTime AddedTime;
            public DateTime ModifiedTime;
            public MediaType MediaType;
        }
    }

    /// <summary>
    /// A music file; its id is its index in the backup's music list.
    /// </summary>
    internal class AudioItem : PathMediaItem, IAudio
    {
        public AudioItem(string path, int index)
            : base(path, index, MediaType.Audio)
        {
        }

        public override MediaCategoryType Category
        {
            get { return MediaCategoryType.Music; }
        }
    }

    /// <summary>
    /// A video file of a video folder.
    /// </summary>
    internal class VideoItem : PathMediaItem, IVideo
    {
        private readonly VideoFolder folder;

        public VideoItem(VideoFolder folder, int id, string path)
            : base(path, id, MediaType.Video)
        {
            this.folder = folder;
        }

        public VideoFolder Folder
        {
            get { return folder; }
        }

        public override MediaCategoryType Category
        {
            get { return MediaCategoryType.Movie; }
        }
    }
}
