/*
 * Gives each caller an independent cursor over a stream that several callers share. IStreamAlone
 * does this for a COM IStream and StreamAlone for a managed Stream. Each keeps its own _position
 * and, while holding a lock on a shared sync object, seeks the underlying stream to that position
 * before an operation and records where it ends up afterwards. Seeks from Begin or Current only
 * change the stored offset; seeks from End consult the underlying stream. Neither class closes or
 * releases the stream it wraps.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace System.IO {
    public unsafe partial class IStreamAlone : Syromex.COM.DisposableComObject, IStream {
        /// <summary>
        /// Underlying stream shared with other views. Its seek pointer is only relied on while
        /// _syncReader is held.
        /// </summary>
        private IStream stream;
        /// <summary>
        /// Lock shared by all views of the same stream. A null syncRoot gives this view a private
        /// lock, which then serializes only its own calls.
        /// </summary>
        private readonly object _syncReader;
        /// <summary>
        /// This view's logical offset, kept separately from the underlying stream's seek pointer.
        /// </summary>
        private long _position;

        public IStreamAlone(IStream source, object syncRoot) {
            if(syncRoot == null) {
                syncRoot = new object();
            }
            stream = source;
            _syncReader = syncRoot;
            _position = 0;
        }

        /// <summary>
        /// Leaves stream untouched, since other views may still be using it.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }

        #region IStream Members

        public void Clone(out IStream ppstm) {
            lock(_syncReader) {
                // Positions the shared stream at this view's offset before cloning, because a COM
                // clone starts at the source's current seek pointer.
                Syromex.COM.IStreamHelper.Seek(stream, _position, SeekOrigin.Begin);
                stream.Clone(out ppstm);
            }
        }

        public void Commit(int grfCommitFlags) {
            stream.Commit(grfCommitFlags);
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) {
            lock(_syncReader) {
                Syromex.COM.IStreamHelper.Seek(stream, _position, SeekOrigin.Begin);
                stream.CopyTo(pstm, cb, pcbRead, pcbWritten);
                // Reads back the underlying position after the copy, so this view advances by the
                // bytes actually consumed. For example, starting at 100 and copying 40 bytes gives
                // 140.
                _position = Syromex.COM.IStreamHelper.Seek(stream, 0, SeekOrigin.Current);
            }
        }

        public void LockRegion(long libOffset, long cb, int dwLockType) {
            stream.LockRegion(libOffset, cb, dwLockType);
        }

        public void Revert() {
            stream.Revert();
        }

        /// <summary>
        /// Values 0, 1 and 2 match COM's STREAM_SEEK values and SeekOrigin's Begin, Current and
        /// End. A value of 3 or more returns at once and leaves plibNewPosition unwritten. Begin
        /// and Current adjust only the stored offset, for example 100 moved by -20 from Current
        /// gives 80.
        /// </summary>
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) {
            if(dwOrigin >= 3) {
                return;
            }
            switch((SeekOrigin)dwOrigin) {
            case SeekOrigin.Begin:
                _position = dlibMove;
                break;
            case SeekOrigin.Current:
                _position += dlibMove;
                break;
            case SeekOrigin.End:
                lock(_syncReader) {
                    // Only End needs the real size, so only this case takes the lock and moves the
                    // shared stream.
                    _position = Syromex.COM.IStreamHelper.Seek(stream, dlibMove, SeekOrigin.End);
                }
                break;
            }
            // Writes the resulting offset through the caller's pointer as a 64-bit value; a zero
            // pointer means the caller does not want it.
            if(plibNewPosition != IntPtr.Zero) {
                *(long*)(void*)plibNewPosition = _position;
            }
        }

        public void SetSize(long libNewSize) {
            // Locked so a resize does not land between another view's seek and its operation.
            lock(_syncReader) {
                stream.SetSize(libNewSize);
            }
        }

        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) {
            stream.Stat(out pstatstg, grfStatFlag);
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType) {
            stream.UnlockRegion(libOffset, cb, dwLockType);
        }

        #endregion
    }

    /// <summary>
    /// Managed Stream version of IStreamAlone. It also passes the buffering interface through to
    /// the wrapped stream.
    /// </summary>
    public class StreamAlone : Stream, ZALRELIN.Common.IBufferedStream {
        private Stream stream;
        private object _syncReader;
        private long _position;

        public StreamAlone(Stream source, object syncRoot) {
            if(syncRoot == null) {
                syncRoot = new object();
            }
            stream = source;
            _syncReader = syncRoot;
            _position = 0;
        }

        /// <summary>
        /// Drops the reference under the shared lock without disposing the underlying stream, which
        /// stays available to other views. Later members that touch stream will throw
        /// NullReferenceException.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing) {
                lock(_syncReader) {
                    Stream m = stream;
                    if(m != null) {
                        stream = null;
                    }
                }
            }
            base.Dispose(disposing);
        }

        public override bool CanRead {
            get {
                return stream.CanRead;
            }
        }
        public override bool CanSeek {
            get {
                return stream.CanSeek;
            }
        }
        public override bool CanWrite {
            get {
                return stream.CanWrite;
            }
        }
        public override void Flush() {
            stream.Flush();
        }
        /// <summary>
        /// Length and the capability flags come straight from the underlying stream and do not
        /// depend on this view's offset.
        /// </summary>
        public override long Length {
            get {
                return stream.Length;
            }
        }
        /// <summary>
        /// Setting Position only stores the offset; the underlying stream is moved on the next Read
        /// or Write.
        /// </summary>
        public override long Position {
            get {
                return _position;
            }
            set {
                _position = value;
            }
        }
        /// <summary>
        /// Seeks, reads and advances as one locked step. The offset grows by the bytes actually
        /// read, for example 50 plus a 16-byte read gives 66. It stays unchanged when 0 is returned
        /// at end of stream.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count) {
            lock(_syncReader) {
                stream.Seek(_position, SeekOrigin.Begin);
                int c = stream.Read(buffer, offset, count);
                if(c > 0) {
                    _position += c;
                }
                return c;
            }
        }

        public override long Seek(long offset, SeekOrigin origin) {
            lock(_syncReader) {
                switch(origin) {
                case SeekOrigin.Begin:
                    _position = offset;
                    break;
                case SeekOrigin.Current:
                    _position += offset;
                    break;
                case SeekOrigin.End:
                    // End is resolved by the underlying stream, which moves and returns the
                    // absolute offset adopted here.
                    _position = stream.Seek(offset, origin);
                    break;
                }
            }
            return _position;
        }

        public override void SetLength(long value) {
            lock(_syncReader) {
                stream.SetLength(value);
            }
        }

        public override void Write(byte[] buffer, int offset, int count) {
            lock(_syncReader) {
                // The shared stream may have been moved by another view, so it is positioned at
                // this view's offset first.
                stream.Seek(_position, SeekOrigin.Begin);
                stream.Write(buffer, offset, count);
                // Advances by count, the number of bytes requested, because Stream.Write returns
                // no count.
                if(count > 0) {
                    _position += count;
                }
            }
        }

        #region IBufferedStream Members

        /// <summary>
        /// Buffering state is looked up on the wrapped stream, not on this view.
        /// </summary>
        public ZALRELIN.Common.StreamBufferedLevel BufferedLevel {
            get {
                return ZALRELIN.Common.BufferedStreamHelper.GetBufferedLevel(stream);
            }
        }

        /// <summary>
        /// Handlers are registered on the wrapped stream through the helper rather than stored on
        /// this view.
        /// </summary>
        public event System.ComponentModel.ProgressChangedEventHandler BufferedProgressChanged {
            add {
                ZALRELIN.Common.BufferedStreamHelper.AddBufferedProgressHandler(stream, value);
            }
            remove {
                ZALRELIN.Common.BufferedStreamHelper.RemoveBufferedProgressHandler(stream, value);
            }
        }

        #endregion
    }
}
