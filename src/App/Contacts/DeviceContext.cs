using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Contacts
{
    /// <summary>
    /// Base of a backup's video manager: it knows its backup device (Session) and holds its own
    /// video folders. A backup's films are listed with its photos (PhotoManager), so a video
    /// manager over a backup holds none; nothing is written.
    /// </summary>
    internal abstract class DeviceContext : ReadSyncBase, IVideoManager
    {
        private readonly BackupMobileDevice session;
        private readonly VideoFolderList folders = new VideoFolderList();

        protected DeviceContext(BackupMobileDevice device)
        {
            session = device;
        }

        public BackupMobileDevice Session
        {
            get { return session; }
        }

        public IVideoFolderList Folders
        {
            get { return folders; }
        }

        public int VideoCount
        {
            get
            {
                int count = 0;
                foreach (IVideoFolder folder in folders)
                    count += folder.Items.Count;
                return count;
            }
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public string[] SupportFileExtensions
        {
            get { return new string[] { ".mp4", ".mov", ".m4v" }; }
        }

        public IEncodeParams EncodeParams
        {
            get { return null; }
        }

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.Stream; }
        }

        private class VideoFolderList : List<IVideoFolder>, IVideoFolderList
        {
            public IVideoFolder Add(string path, MediaFolderCategory category)
            {
                throw new NotSupportedException();
            }

            public IVideoFolder Find(string path)
            {
                return base.Find(folder => folder.Path == path);
            }

            public IVideoFolder CameraFolder
            {
                get { return base.Find(folder => folder.Category == MediaFolderCategory.Camera); }
            }
        }
    }
}
