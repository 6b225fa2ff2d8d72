using System;
using System.Drawing;
using System.IO;

using ZALRELIN.Device;

namespace Contacts
{
    #region Video
    /// <summary>
    /// One video file on the phone. Its fields are read from the file's directory entry, not from
    /// the media itself, so duration and resolution stay empty.
    /// </summary>
    internal class Video : DataItem<Video.VideoRecord>, IVideo, IPlayableMedia
    {
        #region Private Members
        private IVideoFolder _videoFolder;
        private DeviceFileManager _devConnSvc;
        #endregion


        #region Record
        public class VideoRecord : DataRecord
        {
            public int Id3;
            public string Title3;
            public string FileName2;
            public string Extension2;
            public string Path3;
            public long Size2;
            public double Duration2;
            public DateTime AddedTime2;
            public DateTime ModifiedTime2;
            public StoreMedium StoreMedium2;
            public MediaType MediaType2;

            public VideoRecord()
            {
                StoreMedium2 = StoreMedium.Memory;
                MediaType2 = MediaType.Video;

            }

            /// <summary>
            /// Both the added and the modified time take the file's last write time, because the
            /// entry gives no creation time.
            /// </summary>
            public void LoadFromFile(IDeviceFileInfo fileInfo)
            {
                Id3 = 0;
                Title3 = System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name);
                FileName2 = fileInfo.Name;
                // The extension is stored without its leading dot. For example, "clip.3gp" gives
                // "3gp", and a name with no extension gives an empty string.
                Extension2 = System.IO.Path.GetExtension(fileInfo.Name).TrimStart('.');
                Duration2 = 0;
                Path3 = fileInfo.Path;
                Size2 = fileInfo.Length;
                AddedTime2 = fileInfo.LastWriteTime;
                ModifiedTime2 = fileInfo.LastWriteTime;
                // Any path containing "C:\" counts as phone memory, and every other path counts as
                // the memory card.
                if (fileInfo.Path.Contains("C:\\"))
                    StoreMedium2 = StoreMedium.Memory;
                else
                    StoreMedium2 = StoreMedium.SDCard;
            }
        }
        #endregion

        #region Constructor
        public Video(IVideoFolder videoFolder, DeviceFileManager connSvc, IDeviceFileInfo fileInfo)
        {
            _devConnSvc = connSvc;
            _videoFolder = videoFolder;
            Record.LoadFromFile(fileInfo);
        }
        #endregion

        #region IMobileItemSync Members
        /// <summary>
        /// The copy is made by file path through the file manager that was passed to the
        /// constructor.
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
            // There is no thumbnail support, so this returns a task built with false that still
            // reports to the callback.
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
                return Record.Title3;
            }
            set
            {
                Record.Title3 = value;
            }
        }

        public string FileName
        {
            get
            {
                return Record.FileName2;
            }
        }

        public string Extension
        {
            get
            {
                return Record.Extension2;
            }
        }

        public string Path
        {
            get
            {
                return Record.Path3;
            }
        }

        public long Size
        {
            get
            {
                return Record.Size2;
            }
        }

        /// <summary>
        /// The year always reads 0, and anything assigned to it is ignored.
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
                return Record.AddedTime2;
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return Record.ModifiedTime2;
            }
            set
            {
                Record.ModifiedTime2 = value;
            }
        }

        public DateTime CreateTime
        {
            get
            {
                return Record.AddedTime2;
            }
            set
            {
                Record.AddedTime2 = value;
            }
        }

        public StoreMedium StoreMedium
        {
            get
            {
                return Record.StoreMedium2;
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
                return Record.MediaType2;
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
        public object Id
        {
            get
            {
                return Record.Id3;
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

        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            return _devConnSvc.Open(Path, access, options);
        }

        #region IPlayableMedia Members

        public double Duration
        {
            get
            {
                return Record.Duration2;
            }
        }
        #endregion
    }
    #endregion

}
