/*
 * Wraps one device file as a video item. The constructor fills a VideoRecord from the file info,
 * and most properties then read that record. Get, Put and Open pass the record's Path to the
 * DeviceFileManager, so all transfers go through that shared service. Many metadata members return
 * fixed empty values and discard what is set on them. GetThumbnail completes through a
 * DummyAsyncTask, while SetThumbnail and Save throw NotSupportedException.
 */
using System;
using System.Drawing;
using System.IO;

using ZALRELIN.Device;

namespace Contacts
{
    #region Video
    internal class Video : DataItem<Video.VideoRecord>, IVideo, IPlayableMedia
    {
        #region Private Members
        private IVideoFolder _videoFolder;
        private DeviceFileManager _devConnSvc;
        #endregion


        #region Record
        /// <summary>
        /// The constructor defaults an item to phone memory and the Video media type; LoadFromFile
        /// then recomputes StoreMedium from the path.
        /// </summary>
        public class VideoRecord : DataRecord
        {
            public int Id;
            public string Title;
            public string FileName;
            public string Extension;
            public string Path;
            public long Size;
            public double Duration;
            public DateTime AddedTime;
            public DateTime ModifiedTime;
            public StoreMedium StoreMedium;
            public MediaType MediaType;

            public VideoRecord()
            {
                StoreMedium = StoreMedium.Memory;
                MediaType = MediaType.Video;

            }

            /// <summary>
            /// Id and Duration are reset to 0 on every load. Title drops the extension and
            /// Extension drops the dot: "a.b.mp4" gives Title "a.b" and Extension "mp4", and "clip"
            /// gives Extension "".
            /// </summary>
            public void LoadFromFile(IDeviceFileInfo fileInfo)
            {
                Id = 0;
                Title = System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name);
                FileName = fileInfo.Name;
                Extension = System.IO.Path.GetExtension(fileInfo.Name).TrimStart('.');
                Duration = 0;
                Path = fileInfo.Path;
                Size = fileInfo.Length;
                // Both timestamps come from the same LastWriteTime value, so AddedTime and
                // ModifiedTime start out equal.
                AddedTime = fileInfo.LastWriteTime;
                ModifiedTime = fileInfo.LastWriteTime;
                // This is a case-sensitive substring test that can match anywhere in the path.
                // "C:\Videos\a.mp4" gives Memory, and "c:\Videos\a.mp4" gives SDCard. A null Path
                // throws here.
                if (fileInfo.Path.Contains("C:\\"))
                    StoreMedium = StoreMedium.Memory;
                else
                    StoreMedium = StoreMedium.SDCard;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Path, which Get, Put and Open use, exists only after LoadFromFile has filled the record.
        /// </summary>
        public Video(IVideoFolder videoFolder, DeviceFileManager connSvc, IDeviceFileInfo fileInfo)
        {
            _devConnSvc = connSvc;
            _videoFolder = videoFolder;
            Record.LoadFromFile(fileInfo);
        }
        #endregion

        #region IMobileItemSync Members
        /// <summary>
        /// this.Path reads Record.Path, so the transfer targets the file the item was loaded from.
        /// </summary>
        public IAsyncTask Get(IStreamStorage destStream, SyncCompletedHandler completed, object userState)
        {
            return _devConnSvc.GetFile(this.Path, destStream, completed, userState);
        }

        public IAsyncTask Put(IStreamSource destStream, SyncCompletedHandler completed, object userState)
        {
            return _devConnSvc.PutFile(this.Path, destStream, completed, userState);
        }

        public IAsyncTask GetThumbnail(IStreamStorage destStream, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // No thumbnail is fetched. The DummyAsyncTask is built with false, plus the caller's
            // handler and state.
            return new DummyAsyncTask(false, completed, userState);
        }

        public IAsyncTask SetThumbnail(IStreamSource sourceStream, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
        #endregion


        #region IVideo Members
        public IVideoFolder Folder
        {
            get { return _videoFolder; }
        }
        #endregion


        #region IMedia Members

        public string Title
        {
            get
            {
                return Record.Title;
            }
            set
            {
                Record.Title = value;
            }
        }

        public string FileName
        {
            get
            {
                return Record.FileName;
            }
        }

        public string Extension
        {
            get
            {
                return Record.Extension;
            }
        }

        public string Path
        {
            get
            {
                return Record.Path;
            }
        }

        public long Size
        {
            get
            {
                return Record.Size;
            }
        }

        /// <summary>
        /// Year is always 0, and the setter discards its value.
        /// </summary>
        public int Year
        {
            get
            {
                return 0;
            }
            set
            {
            }

        }

        public DateTime AddedTime
        {
            get
            {
                return Record.AddedTime;
            }
        }

        /// <summary>
        /// The setter changes only the in-memory record; Save throws NotSupportedException, so
        /// nothing here writes the new time back.
        /// </summary>
        public DateTime ModifiedTime
        {
            get
            {
                return Record.ModifiedTime;
            }
            set
            {
                Record.ModifiedTime = value;
            }
        }

        /// <summary>
        /// CreateTime shares the AddedTime field, so setting CreateTime also changes AddedTime.
        /// </summary>
        public DateTime CreateTime
        {
            get
            {
                return Record.AddedTime;
            }
            set
            {
                Record.AddedTime = value;
            }
        }

        public StoreMedium StoreMedium
        {
            get
            {
                return Record.StoreMedium;
            }
        }

        public string MimeType
        {
            get
            {
                return String.Empty;
            }
        }

        public MediaAttributes Attributes
        {
            get
            {
                return MediaAttributes.None;
            }
        }

        public MediaType MediaType
        {
            get
            {
                return Record.MediaType;
            }
        }

        public MediaCategoryType Category
        {
            get
            {
                return MediaCategoryType.Movie;
            }
        }
        #endregion

        #region IObjectIdKeyDataItem Members
        /// <summary>
        /// Returns the int Id boxed as an object. It is 0 after every LoadFromFile.
        /// </summary>
        public object Id
        {
            get
            {
                return Record.Id;
            }
        }
        #endregion

        #region IVisualMedia Members
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }

        public Size Resolution
        {
            get
            {
                return System.Drawing.Size.Empty;
            }
        }
        #endregion

        #region IBaseMetaInfo Members

        /// <summary>
        /// Artist, Genre and Album always return an empty string, and their setters discard the
        /// value.
        /// </summary>
        public string Artist
        {
            get
            {
                return String.Empty;
            }
            set
            {
            }
        }

        public string Genre
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }
        #endregion

        #region IDiscViewerMedia Members

        public string Album
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        #endregion

        /// <summary>
        /// Opens a stream on the device file at this item's Path through the shared file manager.
        /// </summary>
        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            return _devConnSvc.Open(Path, access, options);
        }

        #region IPlayableMedia Members

        /// <summary>
        /// LoadFromFile sets Duration to 0, and nothing in this class changes it afterwards.
        /// </summary>
        public double Duration
        {
            get
            {
                return Record.Duration;
            }
        }
        #endregion
    }
    #endregion

}
