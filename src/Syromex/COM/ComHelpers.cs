/*
 * Adapts COM IStream objects to .NET Stream, and exposes files, directories and existing COM
 * streams through the COM source and storage interfaces. The two wrapper classes present a COM
 * stream as a managed Stream and release it on Dispose only when they own it. The file-backed
 * classes build child paths with Path.Combine, open or create the file, and return it as a COM
 * IStream through ComStreamAdapter. IIStreamSource and IIStreamStorage instead hand out
 * IStreamAlone views that share one COM stream and one lock object, so each caller keeps its own
 * position over the shared stream.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;

namespace Syromex.COM {
    /// <summary>
    /// This class wraps a COM IStream object to provide a friendlier interface for C# programs.
    /// </summary>
    public partial class IComStreamWrapper : Stream {
        /// <summary>
        /// Wrapped COM stream. It becomes null once an owned stream is released in Dispose, after
        /// which CanRead, CanSeek and CanWrite report false and Length and Position report 0.
        /// </summary>
        private ICOMStream stream;
        /// <summary>
        /// When true, Dispose releases the COM object with Marshal.ReleaseComObject. When false,
        /// the reference is kept and its lifetime is left to whoever owns it.
        /// </summary>
        private bool ownsStream;
        /// <summary>
        /// Checked by Dispose to decide whether a Commit is needed first; Flush clears it after
        /// committing.
        /// </summary>
        private bool dirty;
        /// <summary>
        /// Constructor for COM native stream wrapper.
        /// </summary>
        /// <param name="stream">ICOMStream object.</param>
        /// <param name="owned">
        /// If true, the underlying stream object is
        /// considered owned by this managed object, and normal managed COM
        /// object lifetime issues apply (lifetime controlled by reference count
        /// semantics controlled ultimately by the GC).  Otherwise, if false, the
        /// underlying stream is unmanaged code, owned and destroyed by some
        /// other mechanism, and therefore ignored from reference count purposes
        /// (and can be destroyed from underneath us before this managed object
        /// is finalized).
        /// </param>
        public IComStreamWrapper(ICOMStream stream, bool owned) {
            this.stream = stream;
            this.ownsStream = owned;
        }
        /// <summary>
        /// Runs base cleanup first, then commits pending changes while the stream is still
        /// referenced, and only then releases it. A stream that is not owned is never nulled here,
        /// so the Can* properties still report true after Dispose.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if(stream == null) {
                return;
            }
            if(dirty) {
                stream.Commit(0);
                dirty = false;
            }
            if(ownsStream) {
                Marshal.ReleaseComObject(stream);
                // Clearing the field makes a second Dispose stop at the null check instead of
                // releasing twice.
                stream = null;
            }
        }

        #region Stream members
        /// <summary>
        /// All three capability flags depend only on whether a stream is held, not on what the COM
        /// stream itself supports.
        /// </summary>
        public override bool CanRead {
            get {
                return stream != null;
            }
        }
        public override bool CanSeek {
            get {
                return stream != null;
            }
        }
        public override bool CanWrite {
            get {
                return stream != null;
            }
        }
        public override void Flush() {
            if(stream != null) {
                // Commit flag 0 is STGC_DEFAULT. Nothing happens once the stream has been
                // released.
                this.stream.Commit(0);
                this.dirty = false;
            }
        }

        /// <summary>
        /// Computed by seeking: the current offset is saved, a seek to the end yields the size, and
        /// a seek back restores the offset. For a 100-byte stream at offset 10, here is 10, l is
        /// 100, and the position returns to 10.
        /// </summary>
        public override long Length {
            get {
                long l = 0;
                if(stream != null) {
                    long here = stream.Seek(0, SeekOrigin.Current);
                    l = stream.Seek(0, SeekOrigin.End);
                    stream.Seek(here, SeekOrigin.Begin);
                }
                return l;
            }
        }
        /// <summary>
        /// Reads and moves the COM stream's own seek pointer. With no stream, the getter returns 0
        /// and the setter does nothing.
        /// </summary>
        public override long Position {
            get {
                if(stream != null) { return stream.Seek(0, SeekOrigin.Current); }
                return 0;
            }
            set {
                if(stream != null) { stream.Seek(value, SeekOrigin.Begin); }
            }
        }
        /// <summary>
        /// Forwards offset and origin unchanged and returns the new absolute position reported by
        /// the COM stream.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin) {
            return stream.Seek(offset, origin);
        }
        public override void SetLength(long value) {
            stream.SetSize(value);
        }
        #endregion
    }

    /// <summary>
    /// This class wraps a COM IStream object to provide a friendlier interface for C# programs.
    /// </summary>
    public partial class IStreamWrapper : Stream {
        /// <summary>
        /// Standard interop IStream being wrapped; it becomes null after an owned stream is
        /// released.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IStream stream;
        /// <summary>
        /// Same ownership rule as in IComStreamWrapper: only an owned stream is released by
        /// Dispose.
        /// </summary>
        private bool ownsStream;
        private bool dirty;
        /// <summary>
        /// Constructor for COM native stream wrapper.
        /// </summary>
        /// <param name="stream">System.Runtime.InteropServices.ComTypes.IStream object.</param>
        /// <param name="owned">
        /// If true, the underlying stream object is
        /// considered owned by this managed object, and normal managed COM
        /// object lifetime issues apply (lifetime controlled by reference count
        /// semantics controlled ultimately by the GC).  Otherwise, if false, the
        /// underlying stream is unmanaged code, owned and destroyed by some
        /// other mechanism, and therefore ignored from reference count purposes
        /// (and can be destroyed from underneath us before this managed object
        /// is finalized).
        /// </param>
        public IStreamWrapper(System.Runtime.InteropServices.ComTypes.IStream stream, bool owned) {
            this.stream = stream;
            this.ownsStream = owned;
        }
        /// <summary>
        /// Same order as IComStreamWrapper: base cleanup, then a commit of pending changes, then
        /// release and null-out only when owned. This lets repeated Dispose calls stop at the null
        /// check.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if(this.stream == null) {
                return;
            }
            if(this.dirty) {
                this.stream.Commit(0);
                this.dirty = false;
            }
            if(ownsStream) {
                Marshal.ReleaseComObject(stream);
                this.stream = null;
            }
        }

        #region Stream members
        public override bool CanRead {
            get {
                return this.stream != null;
            }
        }
        public override bool CanSeek {
            get {
                return this.stream != null;
            }
        }
        public override bool CanWrite {
            get {
                return this.stream != null;
            }
        }
        public override void Flush() {
            if(this.stream != null) {
                this.stream.Commit(0);
                this.dirty = false;
            }
        }

        /// <summary>
        /// Goes through this wrapper's Seek override rather than calling the COM interface
        /// directly. It saves the position, seeks to the end for the size, and restores the saved
        /// position.
        /// </summary>
        public override long Length {
            get {
                long l = 0;
                if(this.stream != null) {
                    long here = Seek(0, SeekOrigin.Current);
                    l = Seek(0, SeekOrigin.End);
                    Seek(here, SeekOrigin.Begin);
                }
                return l;
            }
        }
        /// <summary>
        /// Uses this wrapper's Seek, with offset 0 from Current to read the position and from Begin
        /// to set it. Both are skipped when no stream is held.
        /// </summary>
        public override long Position {
            get {
                if(this.stream != null) { return this.Seek(0, SeekOrigin.Current); }
                return 0;
            }
            set {
                if(this.stream != null) {
                    this.Seek(value, SeekOrigin.Begin);
                }
            }
        }
        public override void SetLength(long value) {
            stream.SetSize(value);
        }
        #endregion Stream members
    }
    /// <summary>
    /// Base for objects handed to COM. The finalizer calls Dispose(false), and Dispose() calls
    /// Dispose(true) and then suppresses finalization, so subclass cleanup in the Dispose(bool)
    /// override is not repeated by the finalizer after an explicit Dispose.
    /// </summary>
    public class DisposableComObject : IDisposable, IComObjectAlive {
        ~DisposableComObject() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing) {
        }

        #region IComObjectAlive Members
        /// <summary>
        /// Always reports success; this class has no state that could make it report otherwise.
        /// </summary>
        public int IsAlive() {
            return 0; //HRESULT(S_OK)
        }
        #endregion
    }

    /// <summary>
    /// Directory-style source. GetSource resolves a name relative to info.FullName and returns a
    /// ComFileStreamSource for that path.
    /// </summary>
    public class ComFileSource : ComStreamFileInfo, IComFileSource {
        public ComFileSource(string fileName) : base(fileName) {
            // info is re-created here as a FileInfo for the given name; GetSource uses only its
            // FullName.
            info = new System.IO.FileInfo(fileName);
        }

        public ComFileSource(System.IO.FileInfo fileInfo) : base(fileInfo) {
        }

        #region IComFileSource Members

        public IComStreamSource GetSource(string fileName) {
            // Path.Combine joins the two parts, for example "data" and "a.bin" give "data\a.bin"
            // on Windows. If fileName is rooted, Combine returns fileName alone and the base path
            // is ignored.
            return new ComFileStreamSource(System.IO.Path.Combine(info.FullName, fileName));
        }

        #endregion
    }

    /// <summary>
    /// Storage counterpart keyed on a directory: GetStorage builds child paths under it and returns
    /// ComFileStreamStorage objects for them.
    /// </summary>
    public class ComFileStorage : ComStreamFileInfo, IComFileStorage {
        public ComFileStorage(string dir) : base(dir) {
        }

        public ComFileStorage(System.IO.DirectoryInfo dirInfo) : base(dirInfo) {
        }

        #region IComFileStorage Members

        public IComStreamStorage GetStorage(string fileName) {
            // Same path rule as ComFileSource.GetSource: a rooted fileName replaces the directory
            // part entirely.
            return new ComFileStreamStorage(System.IO.Path.Combine(info.FullName, fileName));
        }

        #endregion
    }

    public class ComFileStreamSource : ComStreamFileInfo, IComStreamFileInfo, IComStreamSource {
        public ComFileStreamSource(string fileName) : base(fileName) {
        }

        public ComFileStreamSource(System.IO.FileInfo info)
            : base(info) {
        }

        #region IComStreamSource Members

        /// <summary>
        /// Requires info to be a FileInfo; the cast throws InvalidCastException if it holds another
        /// kind. The file is opened read-only and the FileStream is returned as a COM IStream.
        /// </summary>
        public System.Runtime.InteropServices.ComTypes.IStream OpenRead(int options) {
            return new ComStreamAdapter(((System.IO.FileInfo)info).OpenRead(), true);
        }

        #endregion
    }

    public class ComFileStreamStorage : ComStreamFileInfo, IComStreamFileInfo, IComStreamStorage {
        public ComFileStreamStorage(string fileName)
            : base(fileName) {
        }

        public ComFileStreamStorage(System.IO.FileInfo info)
            : base(info) {
        }

        #region IComStreamStorage Members

        public System.Runtime.InteropServices.ComTypes.IStream Create(int options) {
            // FileInfo.Create creates the file or truncates an existing one to zero length. The
            // writable FileStream is then returned as a COM IStream through ComStreamAdapter.
            return new ComStreamAdapter(((System.IO.FileInfo)info).Create(), true);
        }

        #endregion
    }

    /// <summary>
    /// Source backed by an existing COM stream rather than a file. Every OpenRead returns a new
    /// view that shares _source and _syncRoot.
    /// </summary>
    public class IIStreamSource : ComStreamFileInfo, IComStreamSource {
        System.Runtime.InteropServices.ComTypes.IStream _source;
        bool ownsSource;
        /// <summary>
        /// Lock object handed to every IStreamAlone view, so their seek-then-act sequences on
        /// _source do not interleave.
        /// </summary>
        object _syncRoot = new object();

        public IIStreamSource(System.Runtime.InteropServices.ComTypes.IStream stream, string fileName, bool owned)
            : base(fileName) {
            _source = stream;
            ownsSource = owned;
        }

        /// <summary>
        /// Copies the reference into a local and clears the field before releasing it. Exists then
        /// turns false, and a repeated Dispose finds null and does nothing.
        /// </summary>
        protected override void Dispose(bool disposing) {
            System.Runtime.InteropServices.ComTypes.IStream source = _source;
            if(source != null) {
                _source = null;
                if(ownsSource) {
                    COMHelper.DisposeComObject(source);
                }
            }
        }

        #region IComStreamSource Members

        public System.Runtime.InteropServices.ComTypes.IStream OpenRead(int options) {
            // Each view starts at position 0 and keeps its own offset, while its operations on the
            // shared stream are serialized through _syncRoot.
            return new IStreamAlone(_source, _syncRoot);
        }

        #endregion

        /// <summary>
        /// Asks the COM stream for its size through Stat. STATFLAG_NONAME tells the stream not to
        /// allocate and return its name, which is not needed here.
        /// </summary>
        public override long Length {
            get {
                System.Runtime.InteropServices.ComTypes.STATSTG pstatstg;
                _source.Stat(out pstatstg, (int)StructDefine.STATFLAG_NONAME);
                return pstatstg.cbSize;
            }
        }

        /// <summary>
        /// True while the source stream is held, that is, until Dispose.
        /// </summary>
        public override bool Exists {
            get {
                return _source != null && _source != null;
            }
        }

        /// <summary>
        /// Always true for this stream-backed object.
        /// </summary>
        public override bool IsVirtual {
            get {
                return true;
            }
        }
    }

    /// <summary>
    /// Storage counterpart of IIStreamSource. Create hands out another view of the same existing
    /// stream instead of making a new one, so every caller works on one shared stream.
    /// </summary>
    public class IIStreamStorage : ComStreamFileInfo
    , IComStreamStorage {
        System.Runtime.InteropServices.ComTypes.IStream _source;
        bool ownsSource;
        /// <summary>
        /// Lock shared by every view returned from Create.
        /// </summary>
        object _syncRoot = new object();

        public IIStreamStorage(System.Runtime.InteropServices.ComTypes.IStream stream, string fileName, bool owned)
            : base(fileName) {
            _source = stream;
            ownsSource = owned;
        }

        /// <summary>
        /// Same release order as IIStreamSource.Dispose: the field is cleared first, and an owned
        /// stream is released afterwards.
        /// </summary>
        protected override void Dispose(bool disposing) {
            System.Runtime.InteropServices.ComTypes.IStream source = _source;
            if(source != null) {
                _source = null;
                if(ownsSource) {
                    COMHelper.DisposeComObject(source);
                }
            }
        }

        #region IComStreamStorage Members

        public System.Runtime.InteropServices.ComTypes.IStream Create(int options) {
            // Nothing is truncated or recreated; the returned view starts at offset 0 of the
            // existing stream.
            return new IStreamAlone(_source, _syncRoot);
        }

        #endregion

        /// <summary>
        /// Size is reported by Stat without requesting the stream name.
        /// </summary>
        public override long Length {
            get {
                System.Runtime.InteropServices.ComTypes.STATSTG pstatstg;
                _source.Stat(out pstatstg, (int)StructDefine.STATFLAG_NONAME);
                return pstatstg.cbSize;
            }
        }

        public override bool Exists {
            get {
                return _source != null && _source != null;
            }
        }

        public override bool IsVirtual {
            get {
                return true;
            }
        }
    }
}
