using System;
using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A stream given as a source. Each OpenRead of a seekable stream reads it from the start with
    /// a position of its own; a stream that can't seek can be read once.
    /// </summary>
    public class StreamSource : IStreamSource, IDisposable
    {
        private Stream stream;
        private readonly bool owned;

        public StreamSource(Stream stream)
            : this(stream, false)
        {
        }

        /// <param name="owned">Whether Dispose closes the stream.</param>
        public StreamSource(Stream stream, bool owned)
        {
            this.stream = stream;
            this.owned = owned;
        }

        public bool Exists
        {
            get { return stream != null; }
        }

        public long Length
        {
            get { return stream.Length; }
        }

        public Stream OpenRead(FileOptions options)
        {
            Stream source = stream;
            if (source == null)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            return source.CanSeek ? new ReadView(source) : source;
        }

        public void Dispose()
        {
            Stream source = stream;
            stream = null;
            if (owned && source != null)
            {
                source.Dispose();
            }
        }

        /// <summary>
        /// Reads the shared stream at a position of its own.
        /// </summary>
        private sealed class ReadView : Stream
        {
            private readonly Stream source;
            private long position;

            public ReadView(Stream source)
            {
                this.source = source;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return true; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { return source.Length; } }

            public override long Position
            {
                get { return position; }
                set { position = value; }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                lock (source)
                {
                    source.Position = position;
                    int read = source.Read(buffer, offset, count);
                    position += read;
                    return read;
                }
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                switch (origin)
                {
                    case SeekOrigin.Current: position += offset; break;
                    case SeekOrigin.End: position = Length + offset; break;
                    default: position = offset; break;
                }
                return position;
            }

            public override void Flush() { }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }
    }
}
