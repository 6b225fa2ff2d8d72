/*
 * Describes a file by name or by FileSystemInfo, and in two virtual variants hands out COM streams
 * over one shared .NET stream. ComStreamFileInfo answers name, size, existence and times from the
 * file system. ComStreamSource and ComStreamStorage keep the name but take size and existence from
 * their stream. Each OpenRead or Create call wraps that stream in a new StreamAlone that shares
 * the instance's lock, inside an adapter that owns the wrapper.
 */
using System;
using System.IO;

namespace Syromex.COM
{
    public class ComStreamFileInfo : DisposableComObject, IComStreamFileInfo
    {
        protected FileSystemInfo info;
        private string fullName;
        public ComStreamFileInfo(string fileName)
        {
            // fullName keeps the string as given, so FullName may be relative even though the
            // FileInfo resolves it; a null name becomes an empty path, which FileInfo rejects with
            // ArgumentException.
            this.fullName = fileName;
            this.info = new FileInfo(fileName ?? string.Empty);
        }
        /// <summary>
        /// This constructor takes fullName from the given FileSystemInfo, so FullName returns its
        /// full path.
        /// </summary>
        public ComStreamFileInfo(FileSystemInfo fileInfo)
        {
            this.info = fileInfo;
            this.fullName = fileInfo.FullName;
        }

        public virtual string Name
        {
            get { return info.Name; }
        }

        public virtual string FullName
        {
            get { return this.fullName; }
        }

        public virtual string Extension
        {
            get { return info.Extension; }
        }

        public virtual long Length
        {
            get
            {
                // Only files have a length; a DirectoryInfo or any other FileSystemInfo gives -1.
                FileInfo fileInfo = this.info as FileInfo;
                if (fileInfo != null)
                {
                    return fileInfo.Length;
                }
                return -1;
            }
        }

        public virtual bool Exists
        {
            get { return info.Exists; }
        }

        public virtual DateTime CreationTime
        {
            get { return info.CreationTime; }
        }

        public virtual DateTime LastWriteTime
        {
            get { return info.LastWriteTime; }
        }

        public virtual bool IsVirtual
        {
            get { return false; }
        }
    }

    public class ComStreamSource : ComStreamFileInfo, IComStreamSource
    {
        private Stream _Stream;
        private bool _Owned;
        /// <summary>
        /// Passed to every StreamAlone this source creates, so all the streams it opens share one
        /// lock.
        /// </summary>
        private readonly object locker = new object();

        /// <summary>
        /// The caller keeps the stream: disposing the source leaves it open.
        /// </summary>
        public ComStreamSource(Stream stream, string fileName) : this(stream, fileName, false)
        {
        }

        public ComStreamSource(Stream stream, string fileName, bool owned)
            : base(fileName)
        {
            this._Stream = stream;
            this._Owned = owned;
        }

        /// <summary>
        /// The reference is cleared first, so Exists then reports false while Length throws; the
        /// stream is closed only when owned.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            Stream stream = this._Stream;
            if (stream != null)
            {
                this._Stream = null;
                if (this._Owned)
                {
                    stream.Close();
                }
            }
        }

        public System.Runtime.InteropServices.ComTypes.IStream OpenRead(int options)
        {
            // options is ignored; the returned adapter owns the new StreamAlone wrapper, not this
            // source.
            return new ComStreamAdapter(new StreamAlone(this._Stream, this.locker), true);
        }

        /// <summary>
        /// Replaces the file-based length with the stream's, so it works for names that do not
        /// exist on disk.
        /// </summary>
        public override long Length
        {
            get { return this._Stream.Length; }
        }

        public override bool Exists
        {
            get { return this._Stream != null ? this._Stream.CanRead : false; }
        }

        public override bool IsVirtual
        {
            get { return true; }
        }
    }

    public class ComStreamStorage : ComStreamFileInfo, IComStreamStorage
    {
        private Stream _Stream;
        private bool _Owned;
        /// <summary>
        /// Plays the same shared-lock role as in ComStreamSource; Create works like OpenRead there
        /// and also ignores options.
        /// </summary>
        private readonly object locker = new object();

        public ComStreamStorage(Stream stream, string fileName, bool owned)
            : base(fileName)
        {
            this._Stream = stream;
            this._Owned = owned;
        }

        protected override void Dispose (bool disposing)
        {
            Stream current = this._Stream;
            if (current == null)
            {
                return;
            }
            this._Stream = null;
            if (this._Owned)
            {
                current.Close();
            }
        }

        public System.Runtime.InteropServices.ComTypes.IStream Create(int options)
        {
            StreamAlone shared = new StreamAlone(this._Stream, this.locker);
            return new ComStreamAdapter(shared, true);
        }

        public override long Length
        {
            get { return this._Stream.Length; }
        }

        public override bool Exists
        {
            get { return this._Stream != null && this._Stream.CanRead; }
        }

        public override bool IsVirtual
        {
            get { return true; }
        }
    }
}
