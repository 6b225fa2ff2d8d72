/*
 * Maps device-style paths, written with '/' separators, and local paths onto the file system, then
 * opens, lists, creates, deletes, renames and inspects the files and directories found there.
 * Every public method that takes a path first passes it through GetDeviceFolder. Most then use the
 * converted path as given if it already exists locally, and otherwise join it to the mount point
 * taken from the backup at construction. Most failures are caught, logged through Loger and
 * returned as false, null or Stream.Null instead of exceptions. ArtworkInfo, in the same
 * namespace, is a plain holder of artwork sizes, padding, offsets and identifiers.
 */
namespace App.Media
{
    using ZALRELIN;
    using ZALRELIN.Common;
    using System;
    using System.Collections.Generic;
    using System.Data.Sql;
    using System.Drawing;
    using System.IO;

    internal class LocalStorage : IFileAccess, IDisposable
    {
        /// <summary>
        /// Root folder that relative device paths are joined to. It is set once in the constructor
        /// and only read afterwards, so every path resolution in this class depends on it.
        /// </summary>
        private string _iPodMountingPoint;

        public LocalStorage(IosDeviceBackup device)
        {
            this._iPodMountingPoint = device.MountPoint;
        }
        /// <summary>
        /// 获取文件的信息，如果文件是다디拥有目录性质，则文件大小为0
        /// </summary>
        /// <param name="result">返回操作结果，</param>
        /// <param name="path">文件绝对路径可以是iPod文件类型，也可以是本机文件类型</param>
        /// <returns>如果成功则返回文件的信息</returns>
        public bool TryGetFile(out TrackRecord result, string path)
        {
            // Location and Name are filled before anything can fail, so a caller that gets false
            // still receives a record carrying the requested path and its file name.
            result = new TrackRecord();
            result.Location = path;
            result.Name = Path.GetFileName(path);
            string tempPath = string.Empty;
            this.GetDeviceFolder(path, out path);
            // Path resolution: a path that already names an existing local file is kept as it is.
            // Anything else is joined to the mount point. For example, with a mount point of E:\,
            // "/iPod_Control/Music/F00/a.mp3" becomes "iPod_Control\Music\F00\a.mp3" on Windows
            // and then "E:\iPod_Control\Music\F00\a.mp3".
            if (File.Exists(path))
            {
                tempPath = path;
            }
            else
            {
                tempPath = Path.Combine(_iPodMountingPoint, path);
            }
            try
            {
                FileInfo fi = new FileInfo(tempPath);
                // Attributes is a flag set, so the Directory bit is masked out rather than
                // compared for equality. Only files get a Size, and a directory keeps the record's
                // default size.
                if ((fi.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    result.Owner = EntryKind.Directory2;
                }
                else
                {
                    result.Owner = EntryKind.File2;
                    result.Size = fi.Length;
                }
                return true;
            }
            catch (Exception e)
            {
                Loger.WriteLine("GetFileInfo::" + e.Message, LogLevel.ERROR);
                return false;
            }
        }
        /// <summary>
        /// 根据文件全路径功额创建数据流
        /// </summary>
        /// <param name="path">文件路径可以是iPod文件类型，也可以是本地文件类型</param>
        /// <param name="fopenmode">对这个文件的操作模式</param>
        /// <returns>如果成功则连接改文件的流</returns>
        public Stream OpenStream(string path, FileOpenMode fopenmode)
        {
            this.GetDeviceFolder(path, out path);
            string newPath = string.Empty;
            if (File.Exists(path))
            {
                newPath = path;
            }
            else
            {
                newPath = Path.Combine(_iPodMountingPoint, path);
            }
            // Stream.Null is the failure value for every caller. A mode that matches none of the
            // cases below falls through and also returns Stream.Null.
            Stream result = System.IO.Stream.Null;
            try
            {
                switch (fopenmode)
                {
                    case FileOpenMode.RdAppend:
                        // Append mode only allows writing, so the returned stream cannot read. It
                        // positions at the end of the file and creates the file if it is missing.
                        result = new FileStream(newPath, FileMode.Append, FileAccess.Write);
                        break;
                    case FileOpenMode.RdOnly:
                        // FileShare.Read lets other readers open the same file while this stream
                        // is open.
                        result = new FileStream(newPath, FileMode.Open, FileAccess.Read,FileShare.Read);
                        break;
                    case FileOpenMode.Rdwr:
                        result = new FileStream(newPath, FileMode.Open, FileAccess.ReadWrite);
                        break;
                    case FileOpenMode.WrOnly:
                        // FileMode.Create truncates an existing file to zero length before the
                        // caller writes. FileShare.None keeps the file locked until the stream is
                        // disposed.
                        result = new FileStream(newPath, FileMode.Create, FileAccess.ReadWrite,FileShare.None);
                        break;
                    default:
                        break;
                }
                // The caller owns the returned stream and must dispose it. This class keeps no
                // reference to it.
                return result;
            }
            catch (Exception e)
            {
                result = System.IO.Stream.Null;
                Loger.WriteLine("实始化fopen失败." + e.Message, LogLevel.ERROR);
                return result;
            }
        }
        /// <summary>
        /// 打开一个文件并读取
        /// </summary>
        /// <param name="path">文件路径可以是iPod文件类型，也可以是本地文件类型</param>
        /// <param name="fopenmode">打开文件的方法</param>
        /// <param name="pos">读取文件的起始地址</param>
        /// <param name="expectedBytes">读取长度</param>
        /// <returns>如果打开文件失败则返回null</returns>
        public Stream OpenStreamRange(string path, FileOpenMode fopenmode, long pos, long expectedBytes)
        {
            try
            {
                this.GetDeviceFolder(path, out path);
                string newPath = string.Empty;
                if (File.Exists(path))
                {
                    newPath = path;
                }
                else
                {
                    newPath = Path.Combine(_iPodMountingPoint, path);
                }
                // The already resolved path is passed to OpenStream, which runs the same
                // resolution again. A path that now exists locally is therefore kept unchanged
                // there.
                Stream stream = this.OpenStream(newPath, fopenmode);
                // OpenStream reports failure with Stream.Null rather than null, so that is what is
                // compared here.
                if (stream != System.IO.Stream.Null)
                {
                    // Only the requested range outlives the file handle. The using block closes
                    // the file stream, and the bytes are returned as an independent MemoryStream
                    // positioned at zero.
                    using (stream)
                    {
                        // The buffer always has expectedBytes entries. If the file ends before pos
                        // + expectedBytes, the unread tail stays zero. A negative length makes the
                        // allocation throw, which the catch below turns into Stream.Null.
                        byte[] bytes = new byte[expectedBytes];
                        stream.Seek(pos, SeekOrigin.Begin);
                        stream.Read(bytes, 0, (int)expectedBytes);
                        return new MemoryStream(bytes);
                    }
                }
                else
                {
                    return System.IO.Stream.Null;
                }
                
            }
            catch (Exception e)
            {
                Loger.WriteLine("打开文件失败，" + e.Message, LogLevel.ERROR);
                return System.IO.Stream.Null;
            }
        }
        /// <summary>
        /// 创建一个文件
        /// </summary>
        /// <param name="path">创建文件全路径，可以iPod文件类型，也可以是文件类型</param>
        public Stream OpenWrite(string path)
        {
            this.GetDeviceFolder(path, out path);
            string newPath = string.Empty;
            if (File.Exists(path))
            {
                newPath = path;
            }
            else
            {
                newPath = Path.Combine(_iPodMountingPoint, path);
            }
            try
            {
                // FileMode.Create replaces any existing content. The caller owns and must dispose
                // the returned stream.
                Stream stream = new FileStream(newPath, FileMode.Create, FileAccess.ReadWrite);
                return stream;
            }
            catch (Exception e)
            {
                Loger.WriteLine("创建文件失败>>" + e.Message, LogLevel.ERROR);
                return System.IO.Stream.Null;
            }
        }
        /// <summary>
        /// 读取全路径里面子文件
        /// </summary>
        /// <param name="path">文件全路径，可以是iPod文件类型，也可以是本地文件类型</param>
        /// <returns>以string[]形式返回子文件名全路径</returns>
        public string[] ListFiles(string path)
        {
            this.GetDeviceFolder(path, out path);
            string newPath = string.Empty;
            // Listing methods test Directory.Exists instead of File.Exists when choosing between
            // the local path and the mount-point path.
            if (Directory.Exists(path))
            {
                newPath = path;
            }
            else
            {
                newPath = Path.Combine(_iPodMountingPoint, path);
            }
            try
            {
                // Returns null both when the folder is missing and when enumeration throws.
                // Callers must null-check before iterating.
                if (Directory.Exists(newPath))
                {
                    List<string> pathList = new List<string>();
                    DirectoryInfo directory = new DirectoryInfo(newPath);
                    // Only the top level is scanned, and entries are full paths rather than bare
                    // names.
                    foreach (FileInfo fileinfo in directory.GetFiles("*", SearchOption.TopDirectoryOnly))
                    {
                        pathList.Add(fileinfo.FullName);
                    }
                    return pathList.ToArray();
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("GetFileListDir函数异常.>>" + e.Message, LogLevel.ERROR);
                return null;
            }
            return null;
        }

        public string[] ListDirectories(string path)
        {
            this.GetDeviceFolder(path, out path);
            string newPath = string.Empty;
            if (Directory.Exists(path))
            {
                newPath = path;
            }
            else
            {
                newPath = Path.Combine(_iPodMountingPoint, path);
            }
            try
            {
                // Unlike ListFiles, a missing folder yields an empty array here. Null is returned
                // only when enumeration throws.
                List<string> pathList = new List<string>();
                if (Directory.Exists(newPath))
                {
                    DirectoryInfo directory = new DirectoryInfo(newPath);
                    foreach (DirectoryInfo dirinfo in directory.GetDirectories("*", SearchOption.TopDirectoryOnly))
                    {
                        pathList.Add(dirinfo.FullName);
                    }
                }
                return pathList.ToArray();
            }
            catch (Exception e)
            {
                Loger.WriteLine("GetFileListDir函数异常.>>" + e.Message, LogLevel.ERROR);
                return null;
            }
        }
        /// <summary>
        /// 读取iPod文件夹路径或者是本机路勁，返回路径里所有文件文件夹路径
        /// </summary>
        /// <param name="path">文件全路径，可以是iPod文件类型，也可以是本地文件类型</param>
        /// <param name="astruct">File2:文件，Directory2:目录，两者组合：文件和目录</param>
        /// <returns>所有子文件文件夹全路径</returns>
        public string[] ListFilesFiltered(string path, EntryKind astruct)
        {
            this.GetDeviceFolder(path, out path);
            string newPath = string.Empty;
            if (Directory.Exists(path))
            {
                newPath = path;
            }
            else
            {
                newPath = Path.Combine(_iPodMountingPoint, path);
            }
            try
            {

                List<string> pathList = new List<string>();
                if (Directory.Exists(newPath))
                {
                    DirectoryInfo directory = new DirectoryInfo(newPath);
                    // Directories are added before files. Passing both flags returns every child,
                    // and passing neither returns an empty array.
                    if ((astruct & EntryKind.Directory2) == EntryKind.Directory2)
                    {
                        foreach (DirectoryInfo dirinfo in directory.GetDirectories("*", SearchOption.TopDirectoryOnly))
                        {
                            pathList.Add(dirinfo.FullName);
                        }
                    }
                    if ((astruct & EntryKind.File2) == EntryKind.File2)
                    {
                        foreach (FileInfo fileinfo in directory.GetFiles("*", SearchOption.TopDirectoryOnly))
                        {
                            pathList.Add(fileinfo.FullName);
                        }
                    }
                }
                return pathList.ToArray();
            }
            catch (Exception e)
            {
                Loger.WriteLine("GetFileListDir函数异常.>>" + e.Message, LogLevel.ERROR);
                return null;
            }
        }
        /// <summary>
        /// 该方法是创建文件夹，可以创建多级
        /// </summary>
        /// <param name="path">创建文件夹的全路径，可以是iPod文件类型，也可以是本地文件类型</param>
        /// <returns>是否创建成功</returns>
        public bool FileExists(string path)
        {
            try
            {
                // Creates the directory, including any missing parent folders, under the mount
                // point. The local-path check used elsewhere is skipped here. An already existing
                // folder is not an error, so true is also returned in that case.
                this.GetDeviceFolder(path, out path);
                string newPath = string.Empty;
                newPath = Path.Combine(_iPodMountingPoint, path);
                Directory.CreateDirectory(newPath);
                return true;
            }
            catch (Exception e)
            {
                Loger.WriteLine("makedir failed," + e.Message, LogLevel.ERROR);
                return false;
            }
           
        }
        /// <summary>
        /// 该方法是删除一个文件夹
        /// </summary>
        /// <param name="path">目录的全路径，可以是iPod文件类型，也可以是本地文件类型</param>
        /// <returns>是否删除成功</returns>
        public bool DirectoryExists(string path)
        {
            try
            {
                this.GetDeviceFolder(path, out path);
                string newPath = string.Empty;
                if (Directory.Exists(path))
                {
                    newPath = path; 
                }
                else
                {
                    newPath = Path.Combine(_iPodMountingPoint, path);
                }
                if (Directory.Exists(newPath))
                {
                    // Deletes recursively, so all files and subfolders go with the folder. A
                    // folder that is not there gives false rather than an exception.
                    Directory.Delete(newPath, true);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch(Exception e)
            {
                Loger.WriteLine("DeleteDir failed>>" + e.Message,LogLevel.ERROR);
                return false;
            }
        }
        /// <summary>
        /// 检查该路径里的文件夹是否存在
        /// </summary>
        /// <param name="path">目录的全路径，可以是iPod文件类型，也可以是本地文件类型</param>
        /// <returns>文件夹是否存在</returns>
        public bool PathExists(string path)
        {
            // There is no try block here. Directory.Exists reports false instead of throwing, but
            // an exception from Path.Combine, such as a null path, reaches the caller.
            this.GetDeviceFolder(path, out path);
            string newPath = string.Empty;
            if (Directory.Exists(path))
            {
                newPath = path;
            }
            else
            {
                newPath = Path.Combine(_iPodMountingPoint, path);
            }
            return Directory.Exists(newPath);
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="path">文件全路径，可以是iPod文件类型，也可以是本地文件类型</param>
        /// <returns>是否删除成功</returns>
        public bool DeleteFile(string path)
        {
            try
            {
                this.GetDeviceFolder(path, out path);
                string newPath = string.Empty;
                if (File.Exists(path))
                {
                    newPath = path;
                }
                else
                {
                    newPath = Path.Combine(_iPodMountingPoint, path);
                }
                // False means that no file existed at either candidate location. Errors during
                // deletion are logged and also reported as false.
                if (File.Exists(newPath))
                {
                    File.Delete(newPath);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("删除文件失败，" + e.Message, LogLevel.ERROR);
                return false;
            }
        }

        /// <summary>
        /// 检查该文件是否存在
        /// </summary>
        /// <param name="path">文件全路径，可以是iPod文件类型，也可以是本地文件类型</param>
        /// <returns>如果存在的话则返回true</returns>
        public bool DeleteDirectory(string path)
        {
            // Deletes nothing. It only reports whether a file exists at the resolved location,
            // using the same local-then-mount-point order as the other methods.
            this.GetDeviceFolder(path, out path);
            string newPath = string.Empty;
            if (File.Exists(path))
            {
                newPath = path;
            }
            else
            {
                newPath = Path.Combine(_iPodMountingPoint, path);
            }
            return File.Exists(newPath);
        }
        /// <summary>
        /// 更改文件名,源文件不再存在，如果目标文件名存在，则返回false
        /// </summary>
        /// <param name="path">源文件名，可以是iPod文件类型，也可以是本地文件类型</param>
        public bool RenameFile(string path, string NewName)
        {
            this.GetDeviceFolder(path, out path);
            string newPath = string.Empty;
            if (File.Exists(path))
            {
                newPath = path;
            }
            else
            {
                newPath = Path.Combine(_iPodMountingPoint, path);
            }
            if (File.Exists(newPath))
            {
                try
                {
                    // The new name stays in the same folder and keeps the old extension. For
                    // example, renaming ".../a.mp3" to "b" gives ".../b.mp3", while "b.mp3" would
                    // give "b.mp3.mp3".
                    string oldPath = Path.GetDirectoryName(newPath);
                    string ExtensionName = Path.GetExtension(newPath);
                    string Path2 = Path.Combine(oldPath, NewName + ExtensionName);
                    // File.Move throws when the target already exists. The catch turns that, like
                    // any other move error, into false without logging.
                    File.Move(newPath, Path2);
                    return true;
                }
                catch(Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Holds no handles or other resources. Every stream handed out is owned and disposed by
        /// its caller.
        /// </summary>
        public void Dispose()
        {
            
        }


        // Methods
        private void GetDeviceFolder(string InFolderPath, out string outPath)
        {
            outPath = InFolderPath;
            char separator = Path.DirectorySeparatorChar;
            if (separator != '/')
            {
                if (!string.IsNullOrEmpty(InFolderPath))
                {
                    if (InFolderPath.IndexOf('/') == 0)
                    {
                        // Only the first character is removed. A path starting with "//" keeps one
                        // leading separator after the replace below.
                        InFolderPath = InFolderPath.Substring(1, InFolderPath.Length - 1);
                    }
                    outPath = InFolderPath.Replace('/', separator);
                }
            }
        }
    }
    /// <summary>
    /// Plain data holder for one artwork image. Every numeric field starts at zero, and
    /// ArtworkFilePath starts as null until it is assigned.
    /// </summary>
    internal class ArtworkInfo
    {
        private int wight = 0;
        private int height = 0;
        private int widthPading = 0;
        private int heigthPading = 0;

        private int offset = 0;
        private long artworkpid = 0;
        private int artworkId = 0;

        private int SizeIndex = 0;

        private string artworkFilePath;
        private int collerationId;

        public ArtworkInfo()
        {
        }

        public int Width
        {
            get { return wight; }
            set { wight = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public int WidthPading
        {
            get { return widthPading; }
            set { widthPading = value; }
        }

        public int HeigthPading
        {
            get { return heigthPading; }
            set { heigthPading = value; }
        }

        public int Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        public long Artworkpid
        {
            get { return artworkpid; }
            set { artworkpid = value; }
        }

        public int ArtworkID
        {
            get { return artworkId; }
            set { artworkId = value; }
        }

        /// <summary>
        /// ImageSize reads and writes the SizeIndex field. The property and the field have
        /// different names but hold the same value.
        /// </summary>
        public int ImageSize
        {
            get { return SizeIndex; }
            set { SizeIndex = value; }
        }

        public string ArtworkFilePath
        {
            get { return artworkFilePath; }
            set { artworkFilePath = value; }
        }

        public int CollerationID
        {
            get { return collerationId; }
            set { collerationId = value; }
        }
    }
}
