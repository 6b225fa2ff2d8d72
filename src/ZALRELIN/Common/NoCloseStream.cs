using System;
using System.IO;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Wraps a stream so that closing the wrapper leaves the inner stream open, unless asked to close it.
    /// </summary>
    public class NoCloseStream : Stream
    {
        private readonly Stream inner;
        private readonly bool closeInner;

        private NoCloseStream(Stream inner, bool closeInner)
        {
            this.inner = inner;
            this.closeInner = closeInner;
        }

        public static NoCloseStream GetNoCloseStream(Stream stream, bool closeInner)
        {
            return new NoCloseStream(stream, closeInner);
        }

        public override bool CanRead { get { return inner.CanRead; } }
        public override bool CanSeek { get { return inner.CanSeek; } }
        public override bool CanWrite { get { return inner.CanWrite; } }
        public override long Length { get { return inner.Length; } }
        public override long Position { get { return inner.Position; } set { inner.Position = value; } }
        public override void Flush() { inner.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { return inner.Read(buffer, offset, count); }
        public override long Seek(long offset, SeekOrigin origin) { return inner.Seek(offset, origin); }
        public override void SetLength(long value) { inner.SetLength(value); }
        public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (closeInner)
                    inner.Dispose();
                else
                    inner.Flush();
            }
            base.Dispose(disposing);
        }
    }
}
