using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ZALRELIN.Common
{
    /// <summary>
    /// A random-access cache of a given size, kept in a temporary file that is deleted when the
    /// stream is closed.
    /// </summary>
    public class FileMappingStream : FileStream
    {
        /// <summary>
        /// The size of one cached unit.
        /// </summary>
        public static readonly int MinPageSize = Environment.SystemPageSize;

        public FileMappingStream(long capacity)
            : base(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, MinPageSize, FileOptions.DeleteOnClose)
        {
            SetLength(capacity);
        }

        public int Read(IntPtr buffer, int count)
        {
            byte[] bytes = new byte[count];
            int read = Read(bytes, 0, count);
            if (read > 0)
                Marshal.Copy(bytes, 0, buffer, read);
            return read;
        }

        /// <summary>
        /// Writes at the current position and returns the position that the write began at.
        /// </summary>
        public long Write(IntPtr buffer, int count)
        {
            long position = Position;
            byte[] bytes = new byte[count];
            Marshal.Copy(buffer, bytes, 0, count);
            Write(bytes, 0, count);
            return position;
        }
    }

    internal static class FileHelper
    {
        internal const string StreamClosedError = "Cannot access a closed stream.";
        internal const string CannotSeekError = "The stream does not support seeking.";
        internal const string NegativeSeekError = "An attempt was made to move the position before the beginning of the stream.";
    }
}
