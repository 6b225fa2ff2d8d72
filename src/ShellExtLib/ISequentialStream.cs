/*
 * Adapts a System.Runtime.InteropServices.ComTypes.IStream to a .NET Stream. Reads, writes and
 * size changes go to the wrapped COM stream, and seeking goes through IStreamHelper.Seek, from
 * which Length and Position are built. Dispose commits when _Commit is set and releases the COM
 * object when the constructor's second argument was true. After that, the field is null and
 * CanRead, CanSeek and CanWrite return false.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace ShellExtLib
{
    public class ISequentialStream : Stream
    {
        System.Runtime.InteropServices.ComTypes.IStream _Stream = null;
        bool _Commit = false;
        bool _ReleaseCOM = false;

        public ISequentialStream(System.Runtime.InteropServices.ComTypes.IStream stream, bool commit)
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
                    // The field is cleared only on release, so a wrapper built with false still
                    // reports CanRead true after Dispose.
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
                // Commit(0) requests the default commit behaviour (STGC_DEFAULT).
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
                    // Length is measured by seeking. At position 10 in a 100-byte stream, it seeks
                    // to current (10), to end (100), back to 10, and returns 100.
                    long lOldposition = Seek(0, SeekOrigin.Current);
                    ln = Seek(0, SeekOrigin.End);
                    Seek(lOldposition, SeekOrigin.Begin);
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
                    return Seek(0, SeekOrigin.Current);
                }
                return 0;
            }
            set
            {
                if (_Stream != null)
                {
                    Seek(value, SeekOrigin.Begin);
                }
            }
        }

        public override void SetLength(long value)
        {
            _Stream.SetSize(value);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return Syromex.COM.IStreamHelper.Seek(_Stream, offset, origin);
        }

        /// <summary>
        /// IStream.Read fills its buffer from index 0, so a read at an offset goes through a
        /// temporary array.
        /// </summary>
        public override unsafe int Read(byte[] buffer, int offset, int count)
        {
            // With offset 4, count 8 and 5 bytes read, the 5 bytes land in buffer[4..8] and 5 is
            // returned. read is a stack local, so its address can be taken without pinning.
            byte[] data = offset == 0 ? buffer : new byte[count];
            int read = 0;
            _Stream.Read(data, count, (System.IntPtr)(&read));
            if (data != buffer)
                System.Buffer.BlockCopy(data, 0, buffer, offset, read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] data = buffer;
            if (offset != 0)
            {
                data = new byte[count];
                System.Buffer.BlockCopy(buffer, offset, data, 0, count);
            }
            // IntPtr.Zero means the number of bytes written is not reported back. With offset 0
            // the whole array is passed, but only count bytes are written.
            _Stream.Write(data, count, System.IntPtr.Zero);
        }
    }
}
