using System;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Create <see cref="IStreamSource"/> object from <see cref="IFileMedia"/> object.
    /// </summary>
    /// <remarks>It has some limitation, please refer to <see cref="IStreamSource"/></remarks>
    public class DeviceStreamSource : IFileStreamSource
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor. All file metadata below is read live from this media.
        /// </summary>
        IFileMedia _Source;
        /// <summary>
        /// When false, every OpenRead opens the device media directly and nothing is cached.
        /// </summary>
        bool _Buffered;
        /// <summary>
        /// This is the cached in-memory copy of the media content. It is created on the first
        /// buffered read, shared by later reads, and released in Dispose.
        /// </summary>
        StreamSource _MemoryStreamSource;

        /// <summary>
        /// Guards the lazy creation of the cached copy so two readers cannot each buffer the media.
        /// </summary>
        readonly object _syncRoot = new object();

        #endregion // Fields

        #region Constructor/Destructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="source">The source media to open.</param>
        /// <param name="buffered">Buffer the content before use it.</param>
        public DeviceStreamSource(IFileMedia source, bool buffered = true)
        {
            _Source = source;
            _Buffered = buffered;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~DeviceStreamSource()
        {
            // The finalizer path still releases the cached buffer, because that buffer is the only
            // resource this class owns.
            Dispose(false);
        }

        /// <summary>
        /// Dispose resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The buffer is already gone, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        #endregion // Constructor/Destructor

        #region Methods

        /// <summary>
        /// Dispose resource.
        /// </summary>
        /// <param name="disposing">Whether it is called from <see cref="Dispose()"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The field is read into a local and cleared before disposing, so a repeated Dispose
            // finds null and does nothing.
            var buffer = _MemoryStreamSource;
            if (buffer != null)
            {
                _MemoryStreamSource = null;
                buffer.Dispose();
            }
        }

        #endregion // Methods

        #region IFileInfo

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        public string Name
        {
            get { return _Source.FileName; }
        }

        /// <summary>
        /// Gets the full path of the directory or file.
        /// </summary>
        public string FullName
        {
            get { return _Source.Path; }
        }

        /// <summary>
        /// Gets the extension of the file.
        /// </summary>
        public string Extension
        {
            get { return _Source.Extension; }
        }

        /// <summary>
        /// Gets the size, in bytes, of the current file.
        /// </summary>
        public long Length
        {
            get { return _Source.Size; }
        }

        /// <summary>
        /// Gets the MIME type.
        /// </summary>
        public string MimeType
        {
            get { return _Source.MimeType; }
        }

        /// <summary>
        /// Gets or sets the creation time of the file.
        /// </summary>
        public DateTime CreationTime
        {
            get { return _Source.AddedTime; }
            // The device media's times are read-only through this wrapper. Every setter throws.
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets or sets the time when the file was last written.
        /// </summary>
        public DateTime LastWriteTime
        {
            get { return _Source.ModifiedTime; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets or sets the time when the file was last accessed.
        /// </summary>
        public DateTime LastAccessTime
        {
            get
            {
                // A modified time equal to MinValue is taken to mean unset, so the added time is
                // used instead.
                var t = _Source.ModifiedTime;
                if (t == DateTime.MinValue)
                    t = _Source.AddedTime;
                return t;
            }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the file attribute.
        /// </summary>
        public FileAttributes Attributes
        {
            // Device media carries no file attributes, so Normal is always reported.
            get { return FileAttributes.Normal; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets a value indicating whether a file or directory exists.
        /// </summary>
        public bool Exists
        {
            // Only items on the device, unchanged or modified since, count as existing. Any other
            // state, or a null source, reports false.
            get { return _Source != null && (_Source.ItemState == DataItemState.Unchanged || _Source.ItemState == DataItemState.Modified); }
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
            // This is always true, so callers should not treat the content as the unique copy held
            // in storage.
            get { return true; }
        }

        /// <summary>
        /// Open the stream for read only.
        /// </summary>
        /// <param name="options">The file options.</param>
        /// <returns>The opened stream.</returns>
        /// <remarks>
        /// Normally, <see cref="IStreamSource"/> object may be not thread-safe,so caller should invoke
        /// method(e.g. <code>OpenRead OpenWrite Open</code>) in thread-safe content.
        /// In future, maybe all methods of <see cref="IStreamSource"/>, <see cref="IStreamStorage"/> and all
        /// <see cref="IFileStreamSource"/> and <see cref="IFileStreamStorage"/> will be thread-safe, so that caller
        /// could use them directly without any concerning.
        /// Currently the situation, the <see cref="IStreamStorage"/> are completely designed for be protected by
        /// caller in thread-safe content, so it is free be timed and threaded.
        /// </remarks>
        public Stream OpenRead(FileOptions options)
        {
            lock (_syncRoot)
            {
                var streamSource = _MemoryStreamSource;
                if (streamSource == null)
                {
                    var access = FileStreamAccess.Read;
                    // The device media is opened before the buffering decision. The unbuffered
                    // path returns this stream as it is, and the caller owns it.
                    var stream = _Source.Open(access, options);
                    if (!_Buffered)
                        return stream;

                    // Write-through or sequential-scan reads skip the cache and get the raw device
                    // stream. No cached copy is created for them, so a later read opens the media
                    // again.
                    if ((options & (FileOptions.WriteThrough | FileOptions.SequentialScan)) != 0)
                        return stream;

                    // The cached copy is built from the first opened stream. It serves every later
                    // OpenRead, whatever options those later calls pass.
                    _MemoryStreamSource = streamSource = new StreamSource(FullBufferedStream.Buffered(stream, options), true);
                }
                // Each call gets its own stream from the shared cached source.
                return streamSource.OpenRead(options);
            }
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
            // The delete only takes effect on the device once Save runs. Save is called with no
            // callbacks, so its result is not observed here.
            _Source.Delete();
            _Source.Save(null, null);
        }

        #endregion // IFileInfoDelete

        #region ICompleteFileDataItem

        /// <summary>
        /// 	<see cref="IStreamSource"/> object.
        /// </summary>
        /// <seealso cref="IStreamSource"/>
        public IStreamSource Source
        {
            // This object is read-only, so it is its own source and has no storage.
            get { return this; }
        }

        /// <summary>
        /// 	<see cref="IStreamStorage"/> object.
        /// </summary>
        /// <seealso cref="IStreamStorage"/>
        public IStreamStorage Storage
        {
            get { throw new NotSupportedException(); }
        }

        #endregion // ICompleteFileDataItem
    }
}
