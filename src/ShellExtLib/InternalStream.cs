/*
 * Adapts the ICOMStream interface to a .NET Stream, with the same commit-and-release disposal as
 * ISequentialStream. ICOMStream reads and writes through a raw pointer and byte count, so Read and
 * Write pin the caller's array and pass the address at the offset directly, without a temporary
 * copy. Seek, Length and Position all call ICOMStream.Seek.
 */
using System.IO;

namespace ShellExtLib
{
    public class InternalStream : Stream
    {
        Syromex.COM.ICOMStream _Stream = null;
        bool _Commit = false;
        bool _ReleaseCOM = false;

        public InternalStream(Syromex.COM.ICOMStream stream, bool commit)
        {
            _Stream = stream;
            // The second argument decides whether Dispose calls Marshal.ReleaseComObject on the
            // wrapped stream.
            _ReleaseCOM = commit;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (_Stream != null)
            {
                if (_Commit)
                {
                    _Stream.Commit(0);
                    _Commit = false;
                }
                if (_ReleaseCOM)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(_Stream);
                    _Stream = null;
                }
            }
        }

        public override bool CanRead
        {
            get
            {
                return _Stream != null;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return _Stream != null;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return _Stream != null;
            }
        }

        public override void Flush()
        {
            if (_Stream != null)
            {
                _Stream.Commit(0);
                _Commit = false;
            }
        }

        public override long Length
        {
            get
            {
                long ln = 0;
                if (_Stream != null)
                {
                    // The position is restored after measuring, so reading Length leaves Position
                    // where it was.
                    long lOldposition = _Stream.Seek(0, SeekOrigin.Current);
                    ln = _Stream.Seek(0, SeekOrigin.End);
                    _Stream.Seek(lOldposition, SeekOrigin.Begin);
                }
                return ln;
            }
        }

        public override long Position
        {
            get
            {
                if (_Stream != null)
                {
                    return _Stream.Seek(0, SeekOrigin.Current);
                }
                return 0;
            }
            set
            {
                if (_Stream != null)
                {
                    _Stream.Seek(value, SeekOrigin.Begin);
                }
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _Stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _Stream.SetSize(value);
        }

        public override unsafe int Read(byte[] buffer, int offset, int count)
        {
            fixed (byte* data = buffer)
            {
                // fixed pins the array only for this call. data + offset points at buffer[offset],
                // so with offset 4 the stream fills from the fifth byte onward; the caller must
                // keep offset + count within the array, since nothing here checks it. The stream's
                // return value is passed back as the count read.
                return _Stream.Read((System.IntPtr)(data + offset), count);
            }
        }

        public override unsafe void Write(byte[] buffer, int offset, int count)
        {
            fixed (byte* data = buffer)
            {
                // Same pinning as Read: count bytes starting at buffer[offset] are handed to the
                // stream.
                _Stream.Write((System.IntPtr)(data + offset), count);
            }
        }
    }
}
