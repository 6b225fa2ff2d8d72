using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace Syromex.COM
{
    public partial class IComStreamWrapper
    {
        public override unsafe int Read(byte[] buffer, int offset, int count)
        {
            fixed (byte* data = buffer)
            {
                return stream.Read((IntPtr)(data + offset), count);
            }
        }

        /// <summary>
        /// A write marks the wrapper dirty, so Dispose commits it unless Flush already did.
        /// </summary>
        public override unsafe void Write(byte[] buffer, int offset, int count)
        {
            fixed (byte* data = buffer)
            {
                stream.Write((IntPtr)(data + offset), count);
            }
            dirty = true;
        }
    }

    public partial class IStreamWrapper
    {
        public override long Seek(long offset, SeekOrigin origin)
        {
            return IStreamHelper.Seek(stream, offset, origin);
        }

        /// <summary>
        /// IStream.Read fills its buffer from index 0, so a read at an offset goes through a
        /// temporary array.
        /// </summary>
        public override unsafe int Read(byte[] buffer, int offset, int count)
        {
            byte[] data = offset == 0 ? buffer : new byte[count];
            int read = 0;
            stream.Read(data, count, (IntPtr)(&read));
            if (data != buffer)
            {
                Buffer.BlockCopy(data, 0, buffer, offset, read);
            }
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] data = buffer;
            if (offset != 0)
            {
                data = new byte[count];
                Buffer.BlockCopy(buffer, offset, data, 0, count);
            }
            stream.Write(data, count, IntPtr.Zero);
            dirty = true;
        }
    }

    public partial class ComStreamAdapter
    {
        /// <summary>
        /// One .NET stream has one position, so it cannot be handed out twice.
        /// </summary>
        public void Clone(out IStream ppstm)
        {
            ppstm = null;
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes go straight to the stream, so there is nothing to revert to.
        /// </summary>
        public void Revert()
        {
            throw new NotSupportedException();
        }
    }
}

namespace System.IO
{
    public partial class IStreamAlone
    {
        /// <summary>
        /// The shared stream is moved to this view's position under the shared lock, and the
        /// position advances by the bytes read.
        /// </summary>
        public unsafe void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int read = 0;
            lock (_syncReader)
            {
                Syromex.COM.IStreamHelper.Seek(stream, _position, SeekOrigin.Begin);
                stream.Read(pv, cb, (IntPtr)(&read));
                _position += read;
            }
            if (pcbRead != IntPtr.Zero)
            {
                *(int*)pcbRead = read;
            }
        }

        public unsafe void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            int written = 0;
            lock (_syncReader)
            {
                Syromex.COM.IStreamHelper.Seek(stream, _position, SeekOrigin.Begin);
                stream.Write(pv, cb, (IntPtr)(&written));
                _position += written;
            }
            if (pcbWritten != IntPtr.Zero)
            {
                *(int*)pcbWritten = written;
            }
        }
    }
}
