/*
 * Represents a device directory that holds videos. It combines a FolderRecord (id, title, path), a
 * category, and a VideoList that is given this folder as its owner. The directory-info constructor
 * derives the Id from the category, while the title-and-path constructor leaves the Id at 0.
 * Setting Title rewrites the last segment of Path in the record. Save and GetThumbnail return null
 * instead of a task.
 */
using System.Drawing;

using ZALRELIN.Device;

namespace Contacts
{
    #region VideoFolder
    internal class VideoFolder : DataItem<VideoFolder.FolderRecord>, IVideoFolder
    {
        #region Data Record
        public class FolderRecord : DataRecord
        {
            public int Id;
            public string Title;
            public string Path;

            public FolderRecord()
            {
            }

            public void SetValues(int id, string title, string path)
            {
                this.Id = id;
                this.Title = title;
                this.Path = path;
            }
        }
        #endregion

        #region Private Members
        private VideoList _videos;
        private MediaFolderCategory _category;
        private MediaAttributes _attributes;
        #endregion


        #region Constructor
        public VideoFolder(IDeviceFileInfo dirInfo, MediaFolderCategory category)
        {
            // The Id is first set to 0 and then replaced by the category switch below.
            base.Record.SetValues(0, dirInfo.Name, dirInfo.Path);
            _category = category;
            // Camera maps to 3, Library to 4, and any other category to 0.
            switch (category)
            {
                case MediaFolderCategory.Camera:
                    Record.Id = 3;
                    break;
                case MediaFolderCategory.Library:
                    Record.Id = 4;
                    break;
                default:
                    Record.Id = 0;
                    break;
            }
            _videos = new VideoList(this);
            _attributes = MediaAttributes.None;
        }

        /// <summary>
        /// There is no category switch here, so a Camera folder built this way, as CameraFolder in
        /// VideoFolderList does, keeps Id 0.
        /// </summary>
        public VideoFolder(string title, string path, MediaFolderCategory category)
        {
            base.Record.SetValues(0, title, path);
            _category = category;
            _videos = new VideoList(this);
            _attributes = MediaAttributes.None;
        }
        #endregion

        #region IVideoFolder Members
        IVideoList IVideoFolder.Items
        {
            get { return _videos; }
        }

        public VideoList Videos
        {
            get { return _videos; }
        }
        #endregion


        #region IMediaFolder Members
        public string Title
        {
            get
            {
                return Record.Title;
            }
            set
            {
                // The rename replaces the last path segment: Path "C:\Data\Old" with the new title
                // "New" becomes "C:\Data\New". Only the record changes; no directory is renamed
                // here.
                if (value != Record.Title)
                {
                    Record.Title = value;
                    Record.Path = System.IO.Path.GetDirectoryName(Record.Path) + "\\" + value;
                }
            }
        }

        public string Path
        {
            get
            {
                return Record.Path;
            }
            set
            {
                Record.Path = value;
            }
        }
        #endregion

        public MediaFolderCategory Category
        {
            get { return _category; }
        }

        public MediaAttributes Attributes
        {
            get { return _attributes; }
        }


        #region IObjectIdKeyDataItem Members
        public object Id
        {
            get
            {
                return Record.Id;
            }
            // TryParse writes 0 to the Id when parsing fails, so "7" sets 7 and "abc" sets 0. A
            // null value throws at ToString.
            set
            {
                if (Record != null)
                    int.TryParse(value.ToString(), out Record.Id);
            }
        }
        #endregion


        #region IMobileItemSync Members

        /// <summary>
        /// Returns null rather than a task, so a caller must not wait on the result or call members
        /// on it.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            return null;
        }
        #endregion

        #region IVideoFolder Members


        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion
    }
    #endregion
}
