using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A local folder written through storages for its files and folders.
    /// </summary>
    public class DirectoryStorage : DirectoryInfoBase, IDirectoryStorage
    {
        public DirectoryStorage(string path)
            : base(path)
        { }

        public IStreamStorage GetFileStorage(string fileName)
        {
            return new FileStorage(Path.Combine(info.FullName, fileName));
        }

        public IDirectoryStorage GetDirStorage(string dirName)
        {
            return new DirectoryStorage(Path.Combine(info.FullName, dirName));
        }
    }
}
