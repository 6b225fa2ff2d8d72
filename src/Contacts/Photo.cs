using System;
using ZALRELIN.Device;
using System.Drawing;
using System.IO;

namespace Contacts
{
    /// <summary>
    /// A photo file on the handset, described by a record filled once from the file listing. It is
    /// read and written through the device file manager by its Path.
    /// </summary>
    class Photo : DataItem<Photo.PhotoRecord>, IPhoto
    {
        private IPhotoFolder _parent;
        private DeviceFileManager _iDeviceFileSystem;

        public Photo(IPhotoFolder parent, DeviceFileManager provider, IDeviceFileInfo fileInfo)
        {
            _parent = parent;
            _iDeviceFileSystem = provider;
            // The id starts at 0 here. The owning list assigns the real one after construction.
            Record.LoadFrom(fileInfo);
        }

        public IPhotoFolder Album { get { return _parent; } }
        public string Title { get { return Record.Title6; } set { Record.Title6 = value; } }
        public string FileName { get { return Record.FileName3; } }
        public string Extension { get { return Record.Extension3; } }
        /// <summary>
        /// Metadata the listing cannot supply is reported as fixed values: empty MIME type, no
        /// attributes, empty resolution, top orientation.
        /// </summary>
        public string MimeType { get { return string.Empty; } }
        public string Path { get { return Record.Path5; } }
        public long Size { get { return Record.Size3; } }
        public DateTime AddedTime { get { return Record.AddedTime3; } }
        public DateTime ModifiedTime { get { return Record.ModifiedTime4; } set { Record.ModifiedTime4 = value; } }
        public DateTime CreateTime { get { return Record.AddedTime3; } set { Record.AddedTime3 = value; } }
        public StoreMedium StoreMedium { get { return Record.StoreMedium3; } }
        public MediaAttributes Attributes { get { return MediaAttributes.None; } }
        public MediaType MediaType { get { return Record.MediaType3; } }
        public MediaCategoryType Category { get { return MediaCategoryType.Photo; } }
        public int PhotoId { get { return Record.Id; } set { Record.Id = value; } }
        /// <summary>
        /// The key that PhotoList.Find compares with object.Equals. It is a boxed int, so lookups
        /// must pass an int to match.
        /// </summary>
        object IObjectIdKeyDataItem.Id { get { return Record.Id; } }

        public double Latitude { get { return Record.Latitude2; } set { Record.Latitude2 = value; } }
        public double Longitude { get { return Record.Longitude2; } set { Record.Longitude2 = value; } }
        public Size Resolution { get { return System.Drawing.Size.Empty; } }
        public PhotoOrientation Orientation { get { return PhotoOrientation.Up; } }

        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Get(IStreamStorage destStream, SyncCompletedHandler completed, object userState)
        {
            // Transfers go by the full device path. Renaming Title does not change Path, so
            // transfers still hit the original file.
            return _iDeviceFileSystem.GetFile(this.Path, destStream, completed, userState);
        }
        public IAsyncTask Put(IStreamSource destStream, SyncCompletedHandler completed, object userState)
        {
            return _iDeviceFileSystem.PutFile(this.Path, destStream, completed, userState);
        }
        public IAsyncTask GetThumbnail(IStreamStorage destStream, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // No thumbnail is produced. The task is created with a false result so callers still
            // get their completion callback.
            return new DummyAsyncTask(false, completed, userState);
        }
        public IAsyncTask SetThumbnail(IStreamSource sourceStream, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            return _iDeviceFileSystem.Open(Path, access, options);
        }

        public class PhotoRecord : DataRecord
        {
            public int Id;
            public string Title6;
            public string FileName3;
            public string Extension3;
            public string Path5;
            public long Size3;
            public DateTime AddedTime3;
            public DateTime ModifiedTime4;
            public double Longitude2;
            public double Latitude2;
            public StoreMedium StoreMedium3 = StoreMedium.SDCard;
            public MediaType MediaType3 = MediaType.Unknown;

            /// <summary>
            /// Title is the name without extension. Extension drops the leading dot, so "a.jpg"
            /// gives "jpg", and a name with no dot gives an empty string.
            /// </summary>
            public void LoadFrom(IDeviceFileInfo fileInfo)
            {
                this.Id = 0;
                this.Title6 = System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name);
                this.FileName3 = fileInfo.Name;
                this.Extension3 = System.IO.Path.GetExtension(fileInfo.Name).TrimStart('.');
                this.Path5 = fileInfo.Path;
                this.Size3 = fileInfo.Length;
                // The listing gives only a last-write time, so added and modified times are the
                // same value.
                this.AddedTime3 = fileInfo.LastWriteTime;
                this.ModifiedTime4 = fileInfo.LastWriteTime;
                // The match ignores case, so "E:" and "e:" are both classed as ExternalMemory.
                if (fileInfo.Path.IndexOf("e:", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    this.StoreMedium3 = StoreMedium.SDCard;
                }
                else
                {
                    this.StoreMedium3 = StoreMedium.Memory;
                }
            }
        }
    }
}
