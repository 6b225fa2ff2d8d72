/*
 * Reads property-list files out of a local backup folder and deserializes them into typed objects,
 * and also copies or opens files for reading. ReadPlist builds a path under the backup's FilePath,
 * parses the file inside a lock and deserializes the result outside it, and Read<T> casts that
 * result. Writing is not supported: PutFile returns null instead of a task.
 */
using System;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace App.Contacts
{
    partial class BackupFileManager : IFileManager
    {
        private BackupMobileDevice Context;
        /// <summary>
        /// 以备份方式读取机器数据
        /// </summary>
        public BackupFileManager(BackupMobileDevice ctx)
        {
            this.Context = ctx;
        }

        /// <summary>
        /// Serializes file opening and parsing across threads; deserialization runs after the lock
        /// is released.
        /// </summary>
        private object padlock = new object();

        public T Read<T>(string relativeFile)
        {
            // A missing file gives null here, which Read turns into default(T).
            object result = ReadPlist(relativeFile, typeof(T));
            if (result != null)
            {
                return (T)result;
            }
            return default(T);
        }

        public object ReadPlist(string relativeFile, Type classType)
        {
            NSDictionary dict = null;

            lock (padlock)
            {
                // Path.Combine returns relativeFile unchanged when it is rooted, so such a path
                // escapes the backup folder.
                FileInfo info = new FileInfo(System.IO.Path.Combine(Context.BackupInfo.FilePath, relativeFile));
                if (info.Exists)
                {
                    using (Stream stream = info.OpenRead())
                    {
                        dict = NSDictionary.FromStream(stream);
                    }
                }

            }

            if (dict != null)
            {
                PListSerializer serializer = new PListSerializer();
                // The dictionary is mapped onto classType; that object is what Read casts to T.
                return serializer.Deserialize(dict, classType);
            }
            else
            {
                return null;
            }
        }

        public IAsyncTask PutFile(string deviceFile, IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            // 不能直接将文件写进iphone手机
            return null;
        }

        public IAsyncTask GetFile(string deviceFile, IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            // Copies from deviceFile as given, not combined with the backup root, using 1024 * 80
            // = 81920 as the size argument; the task is started before it is returned.
            AsyncTask result = IStreamSourceHelper.CopyToAsync(new FileSource(deviceFile), storage, 1024 * 80, completed, userState);
            result.Start();
            return result;
        }

        /// <summary>
        /// Unlike ReadPlist, deviceFile is used as a plain path and is not resolved under the
        /// backup folder; a missing file throws FileNotFoundException.
        /// </summary>
        public System.IO.Stream Open(string deviceFile, FileStreamAccess mode, FileOptions options)
        {
            // mode and options are ignored; the file always opens read-only with FileMode.Open,
            // shared for reading.
            return File.Open(deviceFile, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }
}
