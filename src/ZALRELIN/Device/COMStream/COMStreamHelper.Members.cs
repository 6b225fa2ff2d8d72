using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ZALRELIN.Device.COMStream
{
    public static partial class COMStreamHelper
    {
        private const int STREAM_SEEK_CUR = 1;
        private const int STATFLAG_NONAME = 1;

        /// <summary>
        /// Reads up to count bytes into buffer at offset; returns the number read, 0 at the end.
        /// </summary>
        public static int Read(this IStream This, byte[] buffer, int offset, int count)
        {
            byte[] target = offset == 0 ? buffer : new byte[count];
            IntPtr read = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                This.Read(target, count, read);
                int n = Marshal.ReadInt32(read);
                if (target != buffer && n > 0)
                    Array.Copy(target, 0, buffer, offset, n);
                return n;
            }
            finally
            {
                Marshal.FreeHGlobal(read);
            }
        }

        public static long Length(this IStream This)
        {
            System.Runtime.InteropServices.ComTypes.STATSTG stat;
            This.Stat(out stat, STATFLAG_NONAME);
            return stat.cbSize;
        }

        public static long Position(this IStream This)
        {
            IntPtr position = Marshal.AllocHGlobal(sizeof(long));
            try
            {
                This.Seek(0, STREAM_SEEK_CUR, position);
                return Marshal.ReadInt64(position);
            }
            finally
            {
                Marshal.FreeHGlobal(position);
            }
        }
    }
}
