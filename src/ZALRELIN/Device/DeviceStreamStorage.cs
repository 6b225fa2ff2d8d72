using System;
using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Create a <see cref="IStreamStorage"/> object from <see cref="IFileMedia"/>.
    /// </summary>
    /// <remarks>It has some limitation, please refer to <see cref="IStreamStorage"/>.</remarks>
    public class DeviceStreamStorage : IFileStreamStorage
    {
        /// <summary>
        /// Set once in the constructor. All metadata and the write stream come from this media.
        /// </summary>
        IFileMedia _DestMedia;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="destMedia">The dest media to create.</param>
        public DeviceStreamStorage(IFileMedia destMedia)
        {
            _DestMedia = destMedia;
        }

        #region IFileInfo

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        public string Name
        {
            get { return _DestMedia.FileName; }
        }

        /// <summary>
        /// Gets the full path of the directory or file.
        /// </summary>
        public string FullName
        {
            get { return _DestMedia.Path; }
        }

        /// <summary>
        /// Gets the extension of the file.
        /// </summary>
        public string Extension
        {
            get { return _DestMedia.Extension; }
        }

        /// <summary>
        /// Gets the size, in bytes, of the current file.
        /// </summary>
        public long Length
        {
            get { return _DestMedia.Size; }
        }

        /// <summary>
        /// Gets the MIME type.
        /// </summary>
        public string MimeType
        {
            get { return _DestMedia.MimeType; }
        }

        /// <summary>
        /// Gets or sets the creation time of the file.
        /// </summary>
        public DateTime CreationTime
        {
            get { return _DestMedia.AddedTime; }
            // The device media's times cannot be changed through this wrapper. Every setter
            // throws.
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets or sets the time when the file was last written.
        /// </summary>
        public DateTime LastWriteTime
        {
            get { return _DestMedia.ModifiedTime; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets or sets the time when the file was last accessed.
        /// </summary>
        public DateTime LastAccessTime
        {
            get
            {
                // A modified time equal to MinValue is taken as unset, and the added time is used
                // instead.
                var t = _DestMedia.ModifiedTime;
                if (t == DateTime.MinValue)
                    t = _DestMedia.AddedTime;
                return t;
            }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the file attribute.
        /// </summary>
        public FileAttributes Attributes
        {
            // Device media has no attributes, so Normal is always reported.
            get { return FileAttributes.Normal; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets a value indicating whether a file or directory exists.
        /// </summary>
        public bool Exists
        {
            // A null media, or an item that is not on the device (unchanged or modified), is reported as not existing.
            get { return _DestMedia != null && (_DestMedia.ItemState == DataItemState.Unchanged || _DestMedia.ItemState == DataItemState.Modified); }
        }

        /// <summary>
        /// Whether the data is unique from the storage.
        /// </summary>
        /// <remarks>
        /// Different interface may have their storage handle copying or storing their data.
        /// But they do not know that to if the data would be same each open from the interface.
        /// Almost all interface instances are separated and isolated beyond each other.
        /// But the data may be cached or copied already.
        /// It means, the data could be content from any other interface instances or completely same with source data
        /// of storage.
        /// Those are interface which recording this feature could provider are helpful to make their own cache
        /// mechanism.
        /// </remarks>
        public bool IsVirtual
        {
            // This is always true, so callers should not assume the content is the unique copy
            // held in storage.
            get { return true; }
        }

        /// <summary>
        /// Refreshes the state of the object.
        /// </summary>
        public void Refresh()
        {
        }

        #endregion // IFileInfo

        #region IFileInfoDelete

        /// <summary>
        /// Permanently deletes a file.
        /// </summary>
        public void Delete()
        {
            // Delete marks the media, and the following Save applies the change to the device.
            _DestMedia.Delete();
            _DestMedia.Save(null, null);
        }

        #endregion // IFileInfoDelete

        #region IFileStreamStorage

        /// <summary>
        /// Open the stream of the dest media for writing.
        /// </summary>
        /// <param name="options">The file options.</param>
        /// <returns>The opened stream.</returns>
        public Stream Create(FileOptions options)
        {
            // The media is opened read-write instead of write-only. The caller owns the returned
            // stream and must dispose it to finish the write.
            return _DestMedia.Open(FileStreamAccess.ReadWrite, options);
        }

        #endregion // IFileStreamStorage

        #region ICompleteFileDataItem

        /// <summary>
        /// 	<see cref="IStreamSource"/> object.
        /// </summary>
        /// <seealso cref="IStreamSource"/>
        public IStreamSource Source
        {
            // This object is write-only, so asking for a source throws, and Storage returns this
            // object itself.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// 	<see cref="IStreamStorage"/> object.
        /// </summary>
        /// <seealso cref="IStreamStorage"/>
        public IStreamStorage Storage
        {
            get { return this; }
        }

        #endregion // ICompleteFileDataItem
    }
}
