using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using ZALRELIN.Device;

namespace App.Contacts
{
    /// <summary>
    /// The rest of the backup's file manager. Paths are local files, as GetFile and Open take them:
    /// they are queried as they are, and nothing is written, moved or deleted in a backup.
    /// </summary>
    partial class BackupFileManager
    {
        private static readonly LocalPath localPath = new LocalPath();

        public IDevicePath Path
        {
            get { return localPath; }
        }

        public bool Delete(string path)
        {
            return false;
        }

        public bool Rename(string ExistingFileName, string newFileName)
        {
            return false;
        }

        public IAsyncTask MoveFile(string srcFileName, string destFileName, bool copy, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public bool CreateDirectory(string path)
        {
            return false;
        }

        public bool DeleteDirectory(string path, bool recursive)
        {
            return false;
        }

        public long FileSize(string path)
        {
            FileInfo info = new FileInfo(path);
            return info.Exists ? info.Length : 0;
        }

        public bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        public bool IsDirectory(string path)
        {
            return Directory.Exists(path);
        }

        public IDeviceFileInfo GetFileInfo(string path)
        {
            if (File.Exists(path))
                return new LocalFileInfo(new FileInfo(path));
            if (Directory.Exists(path))
                return new LocalFileInfo(new DirectoryInfo(path));
            return null;
        }

        public string GetFileMd5(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (Stream stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLower();
            }
        }

        public IDeviceFileInfo[] GetFiles(string path)
        {
            return List(new DirectoryInfo(path).GetFiles());
        }

        public IDeviceFileInfo[] GetDirectories(string path)
        {
            return List(new DirectoryInfo(path).GetDirectories());
        }

        public IDeviceFileInfo[] GetFileAndDirectories(string path)
        {
            return List(new DirectoryInfo(path).GetFileSystemInfos());
        }

        private static IDeviceFileInfo[] List(FileSystemInfo[] infos)
        {
            return Array.ConvertAll(infos, info => (IDeviceFileInfo)new LocalFileInfo(info));
        }

        public IAsyncTask GetThumbnail(IStreamStorage storage, string deviceFile, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask Search(string path, string key, SyncCompletedHandler callback, SyncPageReadHandler pageCompleted, object userState)
        {
            return null;
        }

        private class LocalPath : IDevicePath
        {
            public string Combine(string path1, string path2)
            {
                return System.IO.Path.Combine(path1, path2);
            }

            public char DirectorySeparatorChar
            {
                get { return System.IO.Path.DirectorySeparatorChar; }
            }
        }

        private class LocalFileInfo : IDeviceFileInfo
        {
            private readonly FileSystemInfo info;

            public LocalFileInfo(FileSystemInfo info)
            {
                this.info = info;
            }

            public string Name { get { return info.Name; } }
            public string Path { get { return info.FullName; } }
            public long Length { get { return IsFolder ? 0 : ((FileInfo)info).Length; } }
            public FileAttribute FileAttributes { get { return FileAttribute.Read; } }
            public bool IsFolder { get { return info is DirectoryInfo; } }
            public DateTime CreationTime { get { return info.CreationTime; } }
            public DateTime LastWriteTime { get { return info.LastWriteTime; } }
            public string ShortCutPath { get { return null; } }
            public bool HasChildFolder { get { return IsFolder && ((DirectoryInfo)info).GetDirectories().Length > 0; } }
        }
    }
}
