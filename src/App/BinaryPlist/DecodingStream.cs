using System;
using System.IO;

namespace App.BinaryPlist
{
    /// <summary>
    /// The read-only view of a property-list stream that the XML reader reads through; closing it
    /// leaves the caller's stream open.
    /// </summary>
    internal class DecodingStream : Stream
    {
        private readonly Stream source;

        public DecodingStream(Stream source)
        {
            this.source = source;
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) { return source.Read(buffer, offset, count); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
        public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
    }
}
