using System;
using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A stream given as a storage: Create hands out the stream itself, to be written from its position.
    /// </summary>
    public class StreamStorage : IStreamStorage
    {
        private readonly Stream stream;

        public StreamStorage(Stream stream)
        {
            this.stream = stream;
        }

        public bool Exists
        {
            get { return stream != null; }
        }

        public Stream Create(FileOptions options)
        {
            return stream;
        }

        /// <summary>
        /// Drops what was written, where the stream allows it.
        /// </summary>
        public void Delete()
        {
            if (stream.CanSeek && stream.CanWrite)
            {
                stream.SetLength(0);
            }
        }
    }
}
