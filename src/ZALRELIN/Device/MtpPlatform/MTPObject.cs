/*
 * Represents one file or folder on an MTP device. It holds its owning device, its parent, its full
 * path and its object ID. Reading, writing and deleting are passed to MethodAdape with this
 * object. Name and FolderPath are derived by splitting the full path at its last separator from
 * PathSeparators.Get(1). The file size is fetched lazily and cached while nonzero.
 */
using System;
using System.IO;
using EmbeddedResources;
using ZALRELIN.Common;

namespace ZALRELIN.Device.MtpPlatform
{
    public class MtpObject
    {
        public enum MTP_File_Type
        {
            MTP_normal = 0,
            MTP_image = 1,
            MTP_music = 2,
            MTP_video = 3,
            MTP_playlist = 4
        }

        protected MtpDevice device;//设备
        protected MtpObject parent;//上一级
        protected string fullpath; //全路径，如果是Windows Mobile Device需要转成用'/'
        protected bool isFolder;//是否为文件夹
        protected MTP_File_Type mfile_type;//文件类型
        /// <summary>
        /// Zero means the size has not been read yet; FileSize queries the device while this is
        /// zero.
        /// </summary>
        protected long msize;

        protected string objectid =string.Empty;

        public MtpObject(MtpDevice device,MtpObject parent,string fullpath,string objectid,bool isfolder)
        {
            this.device = device;
            this.parent = parent;
            if (this.parent != null)
            {
                string parentPath = this.parent.FullPath;
                // This is a plain substring test. If the given path contains the parent's path
                // anywhere, it is used as is; otherwise it is joined under the parent with
                // UnixCombine. Example: parent "/Phone/DCIM" with "a.jpg" gets combined, while
                // "/Phone/DCIM/a.jpg" is kept unchanged.
                if (!fullpath.Contains(parentPath))
                {
                    this.fullpath = PathUtils.UnixCombine(parentPath,fullpath);
                }
                else
                {
                    this.fullpath = fullpath;
                }
                
            }
            else
            {
                this.fullpath = fullpath;
            }
            
            this.objectid = objectid;
            this.isFolder = isfolder;
            // Every object starts as MTP_normal; the type changes only through FileType.
            mfile_type = MTP_File_Type.MTP_normal;
        }

        /// <summary>
        /// 从移动设备中读取某个文件,返回一个读取流
        /// </summary>
        /// <returns></returns>
        public Stream readMtpFile()
        {
            return MethodAdape.ReadFileToStream(this);

        }

        /// <summary>
        /// 写文件到移动设备
        /// </summary>
        /// <param name="task">异步任务</param>
        /// <param name="sourceStream">PC文件的读取流</param>
        /// <returns></returns>
        public bool writeMtpFile(AsyncTask task,Stream sourceStream)
        {
            string strObjectID;
            bool success =  MethodAdape.WriteMtpFile(this, task, sourceStream, out strObjectID);
            // Only a non-empty returned ID replaces the current one. This happens even when the
            // write reports failure. A write that returns no ID leaves the existing ID unchanged.
            if (!string.IsNullOrEmpty(strObjectID))
            {
                objectid = strObjectID;
            }
            return success;
        }

        /// <summary>
        /// 在移动设备中删除某个文件
        /// </summary>
        /// <returns></returns>
        public bool delMtpFile()
        {
            return MethodAdape.DelMtpFile(this);
        }

        /// <summary>
        /// 在移动设备中删除某个文件夹
        /// </summary>
        /// <returns></returns>
        public bool delMtpFolder()
        {
            return MethodAdape.DelMtpFolder(this);
        }

        public string FullPath
        {
            get { return fullpath; }
        }

        public MtpDevice MTPDevice
        { 
            get { return device; }
        }

        public MtpObject Parent
        {
            get { return parent; }
        }

        public string FolderPath
        {
            get 
            {
                // A separator at index 0, or no separator at all, returns the whole path. So a
                // path whose only separator is its first character is its own FolderPath.
                if (fullpath.LastIndexOf(PathSeparators.Get(1)) > 0)
                {
                    return fullpath.Substring(0, fullpath.LastIndexOf(PathSeparators.Get(1)));
                }
                else
                {
                    return fullpath;
                }
            }
        }

        public string ObjectID
        {
            get { return objectid; }
        }

        public string Name
        {
            get 
            {
                // Length minus the last separator index minus one is the number of characters
                // after the last separator. Example: length 10 with the last separator at 4 gives
                // 5 characters starting at index 5. A trailing separator gives 0 and an empty
                // name; with no separator the index is -1, so the whole path is returned.
                if (fullpath.Length - fullpath.LastIndexOf(PathSeparators.Get(1)) - 1 > 0)
                {
                    return fullpath.Substring(fullpath.LastIndexOf(PathSeparators.Get(1)) + 1, fullpath.Length - fullpath.LastIndexOf(PathSeparators.Get(1)) - 1);
                }
                else
                {
                    return string.Empty;
                }
                
            }
        }

        public long FileSize
        {
            get 
            {
                // A file whose size is reported as zero bytes is queried again on every read.
                if(msize == 0)
                {
                    msize = MethodAdape.GetMtpFileSize(this);
                }
                return msize; 
            }
            set 
            { 
                // Setting a nonzero size skips the device query; setting zero makes the next read
                // query again.
                msize = value; 
            }
        }

        public bool IsFolder
        {
            get { return isFolder; }
        }

        public MTP_File_Type FileType
        {
            get { return mfile_type; }
            set { mfile_type = value; }
        }


    }
}
