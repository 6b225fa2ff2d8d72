/*
 * Adapts a .NET Stream to COM's IStream and to the pointer-based ICOMStream, so native callers can
 * read, write, seek and resize it. Most stream calls take one per-adapter lock. This keeps a read
 * or seek together with the count or position it reports. If the stream implements
 * IMemoryAccessStream, the IntPtr read and write go straight to it. The owned flag set at
 * construction decides whether Dispose closes the stream.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;
using ZALRELIN.Common;

namespace Syromex.COM
{
    public partial class ComStreamAdapter : IStream, ICOMStream, IComObjectAlive, IBufferedStream
    {
        /// <summary>
        /// Dispose sets this to null, after which any call that reaches the stream throws
        /// NullReferenceException.
        /// </summary>
        protected Stream dataStream;
        /// <summary>
        /// Non-null only when the wrapped stream implements IMemoryAccessStream; the IntPtr Read
        /// and Write then skip the temporary byte array.
        /// </summary>
        private IMemoryAccessStream _memStream;

        /// <summary>
        /// When true, Dispose closes dataStream; the Stream-only constructor passes false, while
        /// the file-name constructor, Create and Open pass true.
        /// </summary>
        private bool _Owned;
        public ComStreamAdapter(Stream dataStream) : this(dataStream, false)
        {
        }

        /// <summary>
        /// Serializes stream access per adapter; Monitor locks are reentrant, so CopyTo can call
        /// Read while already holding it.
        /// </summary>
        private object locker = new object();

        public ComStreamAdapter(Stream dataStream, bool owned)
        {
            if (dataStream == null)
            {
                throw new ArgumentNullException("dataStream");
            }
            this.dataStream = dataStream;
            this._memStream = dataStream as IMemoryAccessStream;
            _Owned = owned;
        }

        public ComStreamAdapter(string fileName) : this(File.OpenRead(fileName), true)
        {
        }

        /// <summary>
        /// Dispose(bool) does not branch on its flag, so the finalizer also closes an owned stream
        /// that was never disposed.
        /// </summary>
        ~ComStreamAdapter()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            this._memStream = null;
            Stream dataStream = this.dataStream;
            if (this._Owned)
            {
                if (dataStream != null)
                {
                    dataStream.Close();
                }
            }
            this.dataStream = null;
        }

        public int IsAlive()
        {
            return 0;
        }

        public static ComStreamAdapter Create(string fileName)
        {
            return new ComStreamAdapter(File.Create(fileName), true);
        }

        public static ComStreamAdapter Open(string fileName)
        {
            return new ComStreamAdapter(File.OpenRead(fileName), true);
        }

        public static long SeekStream(ICOMStream stream, long offset, SeekOrigin origin)
        {
            return (stream != null ? stream.Seek(offset, origin) : 0);
        }

        public void Commit(int grfCommitFlags)
        {
            lock (this.locker)
            {
                this.dataStream.Flush();
            }
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            lock (this.locker)
            {
                // Copies in 4096-byte chunks until cb bytes have moved or the source ends; for cb
                // 10000 the chunks are 4096, 4096 and 1808.
                int bufferSize = 0x1000;
                byte[] readBuffer = new byte[bufferSize];
                long read = 0;
                while (read < cb)
                {
                    int chunk = bufferSize;
                    if (read + chunk > cb)
                    {
                        chunk = (int)(cb - read);
                    }
                    int lengthRead = this.Read(readBuffer, chunk);
                    if (lengthRead == 0)
                    {
                        break;
                    }
                    // The destination's own count is not requested; each chunk read is written
                    // whole, so the read total is also reported as the written total.
                    pstm.Write(readBuffer, lengthRead, IntPtr.Zero);
                    read += lengthRead;
                }
                if (pcbRead != IntPtr.Zero)
                {
                    Marshal.WriteInt64(pcbRead, read);
                }
                if (pcbWritten != IntPtr.Zero)
                {
                    Marshal.WriteInt64(pcbWritten, read);
                }
            }
        }

        public Stream GetDataStream()
        {
            return this.dataStream;
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
        }

        /// <summary>
        /// The count is stored through pcbRead as a 32-bit int, and only when the caller supplied a
        /// pointer.
        /// </summary>
        public unsafe void Read(byte[] buffer, int length, IntPtr pcbRead)
        {
            lock (this.locker)
            {
                int lengthRead = this.dataStream.Read(buffer, 0, length);
                if (pcbRead != IntPtr.Zero)
                {
                    *((int*)pcbRead) = lengthRead;
                }
            }
        }

        public int Read(byte[] buffer, int length)
        {
            int readed;
            lock (this.locker)
            {
                readed = this.dataStream.Read(buffer, 0, length);
            }
            return readed;
        }

        public unsafe void Seek(long offset, int origin, IntPtr plibNewPosition)
        {
            // COM origins 0, 1 and 2 match SeekOrigin Begin, Current and End, so the cast is
            // direct; an origin of 3 or more does nothing and leaves plibNewPosition unwritten.
            if (origin < 3)
            {
                lock (this.locker)
                {
                    long newPosition = this.dataStream.Seek(offset, (SeekOrigin)origin);
                    if (plibNewPosition != IntPtr.Zero)
                    {
                        *((long*)plibNewPosition) = newPosition;
                    }
                }
            }
        }

        public void SetSize(long value)
        {
            lock (this.locker)
            {
                this.dataStream.SetLength(value);
            }
        }

        /// <summary>
        /// grfStatFlag is ignored; only type, size and lock flags are set, and cbSize is the stream
        /// length at the moment of the call.
        /// </summary>
        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new STATSTG();
            pstatstg.type = 2;
            pstatstg.cbSize = this.dataStream.Length;
            pstatstg.grfLocksSupported = 2;
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
        }

        public unsafe void Write(byte[] buffer, int length, IntPtr pcbWritten)
        {
            lock (this.locker)
            {
                this.dataStream.Write(buffer, 0, length);
                if (pcbWritten != IntPtr.Zero)
                {
                    *((int*)pcbWritten) = length;
                }
            }
        }

        /// <summary>
        /// Without a memory-access stream, reads through a len-byte array and copies only what
        /// arrived; for len 100 with 40 bytes left, 40 bytes reach buf and 40 is returned.
        /// </summary>
        public int Read(IntPtr buf, int len)
        {
            lock (this.locker)
            {
                if (this._memStream != null)
                {
                    return this._memStream.Read(buf, len);
                }
                byte[] rgbSrc = new byte[len];
                int nCount = this.dataStream.Read(rgbSrc, 0, len);
                Marshal.Copy(rgbSrc, 0, buf, nCount);
                return nCount;
            }
        }

        public int Write(IntPtr buf, int len)
        {
            lock (this.locker)
            {
                if (this._memStream != null)
                {
                    return this._memStream.Write(buf, len);
                }
                byte[] rgbSrc = new byte[len];
                Marshal.Copy(buf, rgbSrc, 0, len);
                this.dataStream.Write(rgbSrc, 0, len);
                return len;
            }
        }

        public long Seek(long dlibMove, SeekOrigin dwOrigin)
        {
            // Origins past End leave the position where it is and simply return it.
            if (dwOrigin > SeekOrigin.End)
            {
                return this.dataStream.Position;
            }
            lock (this.locker)
            {
                return this.dataStream.Seek(dlibMove, dwOrigin);
            }
        }

        /// <summary>
        /// Forwards to BufferedStreamHelper with the wrapped stream, so the buffering level and
        /// progress events belong to that stream.
        /// </summary>
        public StreamBufferedLevel BufferedLevel
        {
            get
            {
                return BufferedStreamHelper.GetBufferedLevel(dataStream);
            }
        }

        public event System.ComponentModel.ProgressChangedEventHandler BufferedProgressChanged
        {
            add
            {
                BufferedStreamHelper.AddBufferedProgressHandler(dataStream, value);
            }
            remove
            {
                BufferedStreamHelper.RemoveBufferedProgressHandler(dataStream, value);
            }
        }
    }
}
