using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A local file read as a stream source.
    /// </summary>
    public class FileSource : FileInfoBase, IFileStreamSource
    {
        public FileSource(string path)
            : base(path)
        {
        }

        public FileSource(FileInfo fileInfo)
            : base(fileInfo)
        {
        }

        public Stream OpenRead(FileOptions options)
        {
            return new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, options);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A local file written as a stream storage; its folder is made when it is created.
    /// </summary>
    public class FileStorage : FileInfoBase, IStreamStorage
    {
        public FileStorage(string path)
            : base(path)
        {
        }

        public FileStorage(FileInfo fileInfo)
            : base(fileInfo)
        {
        }

        public Stream Create(FileOptions options)
        {
            if (!fileInfo.Directory.Exists)
                fileInfo.Directory.Create();
            return new FileStream(fileInfo.FullName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 4096, options);
        }
    }
}
