/*
 * Wraps one file on the device as a media item. The constructor keeps the DeviceFileManager and
 * fills a nested MediaRecord from the file info, and every property then reads or writes that
 * record. Put, Get and Open pass the record's Path to the file manager, so the item's location is
 * fixed when it is built. Audio members and GetThumbnail return fixed empty values, while Save and
 * SetThumbnail throw NotSupportedException.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing;

using ZALRELIN.Device;

namespace Contacts
{
    class FileMediaItem : DataItem<FileMediaItem.MediaRecord>, IAudio, IPlayableMedia, IMedia, IFileMedia, IBaseMedia, IDataItem, IMobileItemSync, IBaseMetaInfo, IObjectIdKeyDataItem
    {
        /// <summary>
        /// File manager that performs every transfer and stream open for this item; the item keeps
        /// no device handle of its own.
        /// </summary>
        private DeviceFileManager m_contentSource;

        public FileMediaItem(DeviceFileManager source, IDeviceFileInfo diInfo)
        {
            m_contentSource = source;
            // Record comes from the DataItem base, and LoadFromFile fills it before any property
            // can be read.
            Record.LoadFromFile(diInfo);
        }

        #region IFile Members

        /// <summary>
        /// Put and Get hand the transfer to the file manager using the record path; the outcome
        /// reaches the caller through completed with userState.
        /// </summary>
        public IAsyncTask Put(IStreamSource stream, SyncCompletedHandler completed, object userState)
        {
            return m_contentSource.PutFile(this.Path, stream, completed, userState);
        }

        public IAsyncTask Get(IStreamStorage destStream, SyncCompletedHandler completed, object userState)
        {
            return m_contentSource.GetFile(this.Path, destStream, completed, userState);
        }

        public IAsyncTask GetThumbnail(IStreamStorage destStream, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            // Builds a task from the caller's callback and state without touching destStream or
            // the file manager, so no thumbnail data is produced.
            return new ZALRELIN.Device.DummyAsyncTask(false, completed, userState);    
        }

        public IAsyncTask SetThumbnail(IStreamSource sourceStream, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The returned stream comes straight from the file manager for this item's Path.
        /// </summary>
        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            return m_contentSource.Open(this.Path, access, options);
        }

        #endregion

        #region IDataIte Members

        public string Title
        {
            get { return Record.RecordTitle; }
            set { Record.RecordTitle = value; }
        }

        #endregion

        #region IMedia Members

        public string FileName
        {
            get { return Record.RecordFileName; }
        }

        public string Extension
        {
            get { return Record.RecordExtension; }
        }

        public string Path
        {
            get { return Record.RecordPath; }
        }

        public long Size
        {
            get { return Record.RecordSize; }
        }

        public DateTime AddedTime
        {
            get { return Record.RecordAddedTime; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.RecordModifiedTime; }
            set { Record.RecordModifiedTime = value; }
        }

        /// <summary>
        /// CreateTime reads and writes the same record field as AddedTime, so setting one changes
        /// what the other returns.
        /// </summary>
        public DateTime CreateTime
        {
            get { return Record.RecordAddedTime; }
            set { Record.RecordAddedTime = value; }
        }

        /// <summary>
        /// As the phone's photos and videos, a file item is not saved on its own.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }

        public StoreMedium StoreMedium
        {
            get { return Record.RecordStoreMedium; }
        }

        public MediaType MediaType
        {
            get { return Record.RecordMediaType; }
        }

        /// <summary>
        /// No attribute flags are ever reported for a file item.
        /// </summary>
        public MediaAttributes Attributes
        {
            get { return (MediaAttributes)0; }
        }

        /// <summary>
        /// Every file item reports the Photo category, whatever its MediaType.
        /// </summary>
        public MediaCategoryType Category
        {
            get { return MediaCategoryType.Photo; }
        }

        public object Id
        {
            get { return Record.RecordId; }
        }
        #endregion

        #region IAudio Members

        /// <summary>
        /// The IAudio members return zero or empty strings, and their setters discard the value, so
        /// tag edits on a file item are not kept.
        /// </summary>
        public double Duration
        {
            get { return 0d; }
        }

        public string MimeType
        {
            get { return string.Empty; }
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

        #endregion

        /// <summary>
        /// Plain field storage behind the item; the Memory and Image defaults hold until
        /// LoadFromFile runs, and LoadFromFile never changes the media type, so it stays Image.
        /// </summary>
        public class MediaRecord : DataRecord
        {
            public int RecordId;
            public string RecordTitle;
            public string RecordFileName;
            public string RecordExtension;
            public string RecordPath;
            public long RecordSize;
            public DateTime RecordAddedTime;
            public DateTime RecordModifiedTime;
            public StoreMedium RecordStoreMedium = StoreMedium.Memory;
            public MediaType RecordMediaType = MediaType.Image;

            public void LoadFromFile(IDeviceFileInfo itemInfo)
            {
                // Id is 0 for every file item, so Path, not Id, tells two items apart.
                this.RecordId = 0;
                // For the name "IMG_01.jpg" the title is "IMG_01" and the extension "jpg", because
                // TrimStart drops the leading dot; a name without an extension gives an empty
                // extension.
                this.RecordTitle = System.IO.Path.GetFileNameWithoutExtension(itemInfo.Name);
                this.RecordFileName = itemInfo.Name;
                this.RecordExtension = System.IO.Path.GetExtension(itemInfo.Name).TrimStart('.');
                this.RecordPath = itemInfo.Path;
                this.RecordSize = itemInfo.Length;
                // Both timestamps start as the file's last write time.
                this.RecordAddedTime = itemInfo.LastWriteTime;
                this.RecordModifiedTime = itemInfo.LastWriteTime;
                // A path containing the table string is treated as phone memory and any other path
                // as the SD card; Contains compares case-sensitively.
                this.RecordStoreMedium = (itemInfo.Path.Contains(StringTable.GetString(4391))) ? StoreMedium.Memory : StoreMedium.SDCard;
            }
        }
    }
}
