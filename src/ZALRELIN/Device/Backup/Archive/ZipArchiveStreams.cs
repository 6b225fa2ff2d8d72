using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace ZALRELIN.Device.Backup.Archive
{
    /// <summary>
    /// Adds entries to a zip under update from streams, as ArchiveInfo writes them. SharpZipLib
    /// reads an added entry's data only when the update is committed, so what is written is held
    /// in a temporary file until then; the commit reads the file and deletes it.
    /// </summary>
    internal static class ZipFileUpdates
    {
        /// <summary>
        /// A stream to write the new entry's data to; closing it adds the entry to the update.
        /// </summary>
        public static Stream AddStream(this ZipFile zipFile, string entryName, CompressionMethod method)
        {
            return new EntryStream(zipFile, entryName, method);
        }

        /// <summary>
        /// Adds the entry with the stream's data from its current position; the stream is read
        /// now, so the caller may close it at once.
        /// </summary>
        public static void Add(this ZipFile zipFile, Stream source, string entryName, CompressionMethod method)
        {
            using (Stream entry = zipFile.AddStream(entryName, method))
            {
                source.CopyTo(entry);
            }
        }

        private class EntryStream : FileStream
        {
            private ZipFile zipFile;
            private readonly string entryName;
            private readonly CompressionMethod method;

            public EntryStream(ZipFile zipFile, string entryName, CompressionMethod method)
                : base(System.IO.Path.GetTempFileName(), FileMode.Create, FileAccess.Write, FileShare.None)
            {
                this.zipFile = zipFile;
                this.entryName = entryName;
                this.method = method;
            }

            protected override void Dispose(bool disposing)
            {
                ZipFile owner = this.zipFile;
                this.zipFile = null;
                base.Dispose(disposing);
                if (disposing && owner != null)
                {
                    owner.Add(new TemporaryFileSource(this.Name), this.entryName, this.method);
                }
            }
        }

        private class TemporaryFileSource : IStaticDataSource
        {
            private readonly string path;

            public TemporaryFileSource(string path)
            {
                this.path = path;
            }

            public Stream GetSource()
            {
                return new FileStream(this.path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose);
            }
        }
    }
}

namespace ZALRELIN.Device.Backup.Archive
{
    /// <summary>
    /// An entry's data as SharpZipLib reads it, with the entry's size as its Length, which the
    /// decrypting and inflating streams do not know and readers such as FullBufferedStream ask for.
    /// </summary>
    internal class ZipEntryStream : Stream
    {
        private readonly Stream data;
        private readonly long length;
        private long position;

        public ZipEntryStream(Stream data, long length)
        {
            this.data = data;
            this.length = length;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = this.data.Read(buffer, offset, count);
            this.position += read;
            return read;
        }

        public override long Length
        {
            get { return this.length; }
        }

        public override long Position
        {
            get { return this.position; }
            set { throw new NotSupportedException(); }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.data.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
