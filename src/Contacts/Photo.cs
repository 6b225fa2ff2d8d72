/*
 * Wraps one image file on the device as a photo item: the constructor copies the file's name,
 * path, size and write time into a PhotoRecord, and the properties read from or write to that
 * record. Content transfer and stream access go to the supplied DeviceFileManager, addressed by
 * the photo's Path. Fields the file listing cannot supply, such as MIME type, resolution and
 * orientation, return fixed values. Saving or setting a thumbnail throws NotSupportedException.
 */
using System;
using ZALRELIN.Device;
using System.Drawing;
using System.IO;

namespace Contacts
{
    class Photo : DataItem<Photo.PhotoRecord>, IPhoto
    {
        /// <summary>
        /// Album this photo belongs to; it is returned by Album and never reassigned.
        /// </summary>
        private IPhotoFolder _parent;
        /// <summary>
        /// Device file access used by Get, Put and Open, each of which addresses the file by Path.
        /// </summary>
        private DeviceFileManager _iDeviceFileSystem;

        public Photo(IPhotoFolder parent, DeviceFileManager provider, IDeviceFileInfo fileInfo)
        {
            _parent = parent;
            _iDeviceFileSystem = provider;
            // Fills every record field from the listing. Id starts at 0 here, and
            // PhotoList.AddFile then assigns it through PhotoId.
            Record.LoadFrom(fileInfo);
        }

        public IPhotoFolder Album { get { return _parent; } }
        public string Title { get { return Record.Title; } set { Record.Title = value; } }
        public string FileName { get { return Record.FileName; } }
        public string Extension { get { return Record.Extension; } }
        public string MimeType { get { return string.Empty; } }
        public string Path { get { return Record.Path; } }
        public long Size { get { return Record.Size; } }
        public DateTime AddedTime { get { return Record.AddedTime; } }
        public DateTime ModifiedTime { get { return Record.ModifiedTime; } set { Record.ModifiedTime = value; } }
        /// <summary>
        /// CreateTime and AddedTime share one record field, so setting CreateTime also changes
        /// AddedTime.
        /// </summary>
        public DateTime CreateTime { get { return Record.AddedTime; } set { Record.AddedTime = value; } }
        public StoreMedium StoreMedium { get { return Record.StoreMedium; } }
        public MediaAttributes Attributes { get { return MediaAttributes.None; } }
        public MediaType MediaType { get { return Record.MediaType; } }
        public MediaCategoryType Category { get { return MediaCategoryType.Photo; } }
        public int PhotoId { get { return Record.Id; } set { Record.Id = value; } }
        /// <summary>
        /// Returns the int Id boxed, so a lookup using object.Equals matches only an int key of the
        /// same value.
        /// </summary>
        object IObjectIdKeyDataItem.Id { get { return Record.Id; } }

        public double Latitude { get { return Record.Latitude; } set { Record.Latitude = value; } }
        public double Longitude { get { return Record.Longitude; } set { Record.Longitude = value; } }
        public Size Resolution { get { return System.Drawing.Size.Empty; } }
        public PhotoOrientation Orientation { get { return PhotoOrientation.Up; } }

        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Get(IStreamStorage destStream, SyncCompletedHandler completed, object userState)
        {
            return _iDeviceFileSystem.GetFile(this.Path, destStream, completed, userState);
        }
        public IAsyncTask Put(IStreamSource destStream, SyncCompletedHandler completed, object userState)
        {
            return _iDeviceFileSystem.PutFile(this.Path, destStream, completed, userState);
        }
        public IAsyncTask GetThumbnail(IStreamStorage destStream, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // No thumbnail is read from the device; a DummyAsyncTask built with false and the
            // caller's callback is returned instead.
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
            public string Title;
            public string FileName;
            public string Extension;
            public string Path;
            public long Size;
            public DateTime AddedTime;
            public DateTime ModifiedTime;
            public double Longitude;
            public double Latitude;
            public StoreMedium StoreMedium = StoreMedium.SDCard;
            public MediaType MediaType = MediaType.Unknown;

            public void LoadFrom(IDeviceFileInfo fileInfo)
            {
                this.Id = 0;
                // For "IMG_01.jpg", Title becomes "IMG_01", FileName "IMG_01.jpg" and Extension
                // "jpg". A name without a dot gives an empty Extension.
                this.Title = System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name);
                this.FileName = fileInfo.Name;
                this.Extension = System.IO.Path.GetExtension(fileInfo.Name).TrimStart('.');
                this.Path = fileInfo.Path;
                this.Size = fileInfo.Length;
                // The listing gives only a write time, so it seeds both the added time and the
                // modified time.
                this.AddedTime = fileInfo.LastWriteTime;
                this.ModifiedTime = fileInfo.LastWriteTime;
                // The match ignores case, so "E:" and "e:" are both classed as ExternalMemory.
                if (fileInfo.Path.IndexOf("e:", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // A path containing "e:" anywhere, such as "E:\DCIM\a.jpg", is classed SDCard;
                    // every other path falls to Memory below.
                    this.StoreMedium = StoreMedium.SDCard;
                }
                else
                {
                    this.StoreMedium = StoreMedium.Memory;
                }
            }
        }
    }
}
