/*
 * Wraps one device file or folder record as an IDeviceFileInfo, filled once by whichever
 * constructor matches the source: a property response node, a listing node plus its parent path,
 * or a bare path. Every field is set only in the constructors and read back through get-only
 * properties, so an entry never changes after it is built.
 */
using System;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    class DeviceFileEntry : IDeviceFileInfo
    {
        #region 构造函数类型


        /// <summary>
        /// 文件信息
        /// </summary>
        public DeviceFileEntry(FilePropResponse.FilePropNode Response)
        {
            // Only the last segment of the reported name is kept, so a name of "Music/a.mp3" gives
            // "a.mp3"; the full location comes from the response's own path field instead.
            this._Name = System.IO.Path.GetFileName(Response.name);
            this._Path = Response.path;
            this._Length = Response.length;
            this._CreationTime = DataConverter.FromUnixMilliseconds(Response.addtime);
            this._LastWriteTime = DataConverter.FromUnixMilliseconds(Response.lastmodified);
            // _FileAttributes starts at the enum's zero value and each flag is OR'd in only when
            // the device reports it, so an entry that is neither readable nor writable carries no
            // flag.
            if (Response.canread)
            {
                this._FileAttributes |= FileAttribute.Read;
            }
            if (Response.canwrite)
            {
                this._FileAttributes |= FileAttribute.Write;
            }
            this._IsFolder = Response.isdir;

            // 如果是快捷方式，那么取得快捷方式的目标路径
            this._ShortCutPath = Response.shortcutpath;
        }


        /// <summary>
        /// 文件夹信息
        /// </summary>
        public DeviceFileEntry(FileResponse.FileNode Response, string parent)
        {
            this._Name = System.IO.Path.GetFileName(Response.name);
            // A listing node carries no full path, so its name is joined onto the parent; with a
            // null parent the raw name is used as the path unchanged.
            if (parent != null)
            {
                this._Path = DataConverter.CombinePaths(parent, Response.name);
            }
            else
            {
                this._Path = Response.name;
            }
            this._Length = Response.length;
            this._CreationTime = DataConverter.FromUnixMilliseconds(Response.addtime);
            this._LastWriteTime = DataConverter.FromUnixMilliseconds(Response.lastmodified);

            if (Response.canread)
            {
                this._FileAttributes |= FileAttribute.Read;
            }

            if (Response.canwrite)
            {
                this._FileAttributes |= FileAttribute.Write;
            }


            this._IsFolder = Response.isdir;

            this._ShortCutPath = Response.shortcutpath;

            // Only this constructor sets HasChildFolder; entries built by the other two
            // constructors always report false.
            this._HasChildFolder = Response.haschild;
        }


        /// <summary>
        /// FileCompleted是没一个文件下载好的时候发起的，所以只有完整路径
        /// </summary>
        /// <param name="path"></param>
        public DeviceFileEntry(string path)
        {
            // Only the path and name are filled here, so Length stays 0, both times stay
            // DateTime.MinValue, IsFolder is false and ShortCutPath is null.
            this._Path = path;
            this._Name = System.IO.Path.GetFileName(path);
        }
        #endregion

        #region 属性值
        private string _Name;
        public string Name
        {
            get { return _Name; }
        }
        private string _Path;
        public string Path
        {
            get { return _Path; }
        }

        private long _Length;
        public long Length
        {
            get { return _Length; }
        }
        private FileAttribute _FileAttributes;
        public FileAttribute FileAttributes
        {
            get { return _FileAttributes; }
        }
        private DateTime _CreationTime;

        public DateTime CreationTime
        {
            get { return _CreationTime; }
        }

        private DateTime _LastWriteTime;
        public DateTime LastWriteTime
        {
            get { return _LastWriteTime; }
        }

        private bool _IsFolder;
        public bool IsFolder
        {
            get { return _IsFolder; }
        }

        private string _ShortCutPath;
        public string ShortCutPath
        {
            get { return _ShortCutPath; }
        }

        private bool _HasChildFolder;
        public bool HasChildFolder
        {
            get { return _HasChildFolder; }
        }
        #endregion
    }


}
