/*
 * Wraps one file for device media transfers: opening streams directly, copying asynchronously to
 * and from stream storages, and producing PNG thumbnails. Get and Put pass a FileSource or
 * FileStorage for the file to IStreamSourceHelper.CopyToAsync, then start the task before
 * returning it. GetThumbnail runs OnGetThumbnail on a started AsyncTask; that method asks
 * GetThumbnailImage for a scaled image and writes it to the target storage.
 */
namespace ZALRELIN.Device
{
    using System;
    using System.IO;
    using ZALRELIN.Common;
    using System.Drawing;

    /// <summary>
    /// 文件媒体操作助手类。
    /// </summary>
    public sealed class FileMediaHelper
    {
        private FileInfo _file;
        /// <summary>
        /// 初始化文件媒体访问类，使用指定的 fileName;
        /// </summary>
        /// <param name="fileName"></param>
        public FileMediaHelper(string fileName)
        {
            // Only builds the FileInfo; the file need not exist until a method opens it.
            _file = new FileInfo(fileName);
        }

        public Stream OpenRead()
        {
            return _file.OpenRead();
        }

        public Stream Create()
        {
            return _file.Create();
        }

        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            switch (mode)
            {
                // Write access recreates the file from empty rather than opening it in place.
                case FileStreamAccess.Write:
                    return _file.Create();
                case FileStreamAccess.Read:
                    return _file.OpenRead();
                case FileStreamAccess.ReadWrite:
                    // FileMode.Open requires the file to exist and throws otherwise.
                    return _file.Open(FileMode.Open, FileAccess.ReadWrite);
            }
            // Any other FileStreamAccess value returns null, so callers must check the result.
            return null;
        }

        public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = IStreamSourceHelper.CopyToAsync(new FileSource(_file.FullName), storage, completed, userState);
            // The task is already running when it is returned.
            task.Start();
            return task;
        }

        public IAsyncTask Put(IStreamSource stream, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = IStreamSourceHelper.CopyToAsync(stream, new FileStorage(_file), completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// 获取文件的缩略图数据。
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="resolution"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            AsyncTaskWorkCallback work = delegate(AsyncTask tsk, object state)
            {
                // Storage and resolution are captured by the closure; OnGetThumbnail's bool
                // becomes the work result.
                return OnGetThumbnail(tsk, storage, resolution);
            };
            AsyncTask task = new AsyncTask(work, null, completed, userState);
            task.Start();
            return task;
        }

        private bool OnGetThumbnail(AsyncTask task, IStreamStorage storage, Size resolution)
        {
            using (Image image = GetThumbnailImage(resolution))
            {
                if (image != null)
                {
                    // The output stream is created only once an image exists. A missing or
                    // unreadable file therefore leaves the storage untouched and yields false.
                    using (Stream stream = storage.Create(FileOptions.SequentialScan))
                    {
                        image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    return true;
                }
            }
            return false;
        }

        public Image GetThumbnailImage(Size resolution)
        {
            try
            {
                // A missing file returns null without logging; decode and scaling errors are
                // logged and also return null.
                if (_file.Exists)
                {
                    using (Stream stream = _file.OpenRead())
                    {
                        using (Image image = Image.FromStream(stream))
                        {
                            // The stretched image is returned while the using blocks dispose the
                            // decoded source and the stream. The caller must dispose the result,
                            // as OnGetThumbnail does.
                            return ImageUtils.StretchImage(image, resolution, StretchSizeMode.Zoom, false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.Write("FileMediaHelper.GetThumbnailImage 获取文件缩略图出错。", e);
            }
            return null;
        }
    }
}
