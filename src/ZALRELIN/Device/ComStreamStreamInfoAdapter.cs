using System;
using Syromex.COM;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Describes a file or folder to COM through IComStreamFileInfo.
    /// </summary>
    public class ComStreamStreamInfoAdapter : IComStreamFileInfo
    {
        protected readonly IFileSystemInfo info;

        public ComStreamStreamInfoAdapter(IFileSystemInfo info)
        {
            this.info = info;
        }

        public string Name { get { return info.Name; } }
        public string FullName { get { return info.FullName; } }
        public string Extension { get { return info.Extension; } }
        public long Length { get { IFileInfoLength file = info as IFileInfoLength; return file != null ? file.Length : 0; } }
        public virtual bool Exists { get { return info.Exists; } }
        public DateTime CreationTime { get { return info.CreationTime; } }
        public DateTime LastWriteTime { get { return info.LastWriteTime; } }
        public virtual bool IsVirtual { get { return info.IsVirtual; } }
    }
}
