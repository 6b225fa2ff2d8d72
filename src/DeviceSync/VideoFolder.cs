using System.Drawing;
using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// A video folder of the backup and its videos. Nothing is written back.
    /// </summary>
    internal class VideoFolder : DataItem<VideoFolder.FolderRecord>, IVideoFolder
    {
        private readonly VideoManager manager;
        private readonly VideoList files = new VideoList();

        public VideoFolder(VideoManager manager, long id, string path, MediaFolderCategory category)
        {
            this.manager = manager;
            Record.Id = id;
            Record.Path = path;
            Record.Category = category;
        }

        public VideoManager Manager
        {
            get { return manager; }
        }

        public VideoList Files
        {
            get { return files; }
        }

        IVideoList IVideoFolder.Items
        {
            get { return files; }
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return Record.Id; }
        }

        public string Path
        {
            get { return Record.Path; }
        }

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        public MediaFolderCategory Category
        {
            get { return Record.Category; }
        }

        public MediaAttributes Attributes
        {
            get { return MediaAttributes.None; }
        }

        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState);
        }

        /// <summary>
        /// A backup is read only: nothing is saved.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }

        internal class FolderRecord : DataRecord
        {
            public long Id;
            public string Path;
            public string Title;
            public MediaFolderCategory Category;
        }
    }

    /// <summary>
    /// The videos of one folder; files cannot be added to a backup.
    /// </summary>
    internal class VideoList : DataItemList<VideoItem, IVideo>, IVideoList
    {
        public IVideo Add(string destFileName)
        {
            throw new System.NotSupportedException();
        }

        public IVideo Add(string destFileName, MediaCategoryType category)
        {
            throw new System.NotSupportedException();
        }
    }
}
