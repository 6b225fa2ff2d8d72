/*
 * Represents a photo folder on the device. It keeps the folder's title, path and numeric id in a
 * PhotoAlbumRecord and owns a PhotoList whose photos point back to this album. The category picks
 * the id in the file-info constructor, and renaming through Title rewrites the last segment of
 * Path so the two stay in step.
 */
using System.IO;
using System.Drawing;
using ZALRELIN.Device;

namespace Contacts
{
    class PhotoAlbum : DataItem<PhotoAlbum.PhotoAlbumRecord>, IPhotoFolder, IPhotoAlbum
    {
        /// <summary>
        /// Created in both constructors with this album as parent, so Photos and Items are never
        /// null.
        /// </summary>
        private PhotoList _photos;
        private MediaFolderCategory _category;
        private MediaAttributes _attributes;

        public PhotoAlbum(IDeviceFileInfo folderInfo, MediaFolderCategory category)
        {
            Record.Populate(0, folderInfo.Name, folderInfo.Path);
            _category = category;
            // Camera folders get id 3 and Library folders id 4, while any other category keeps 0.
            // The name-and-path constructor below skips this step and leaves every album at 0.
            if (category == MediaFolderCategory.Camera)
            {
                Record.Id = 3;
            }
            else if (category == MediaFolderCategory.Library)
            {
                Record.Id = 4;
            }
            else
            {
                Record.Id = 0;
            }

            _photos = new PhotoList(this);
            _attributes = MediaAttributes.None;
        }

        public PhotoAlbum(string folderName, string folderPath, MediaFolderCategory category)
        {
            Record.Populate(0, folderName, folderPath);
            _category = category;

            _photos = new PhotoList(this);
            _attributes = MediaAttributes.None;
        }
        public PhotoList Photos { get { return _photos; } }
        IPhotoList IPhotoFolder.Items { get { return _photos; } }

        public string Title
        {
            get
            {
                return Record.Title;
            }
            set
            {
                if (value != Record.Title)
                {
                    Record.Title = value;
                    // Replaces the last path segment, so Path "\DCIM\Old" with Title "New" becomes
                    // "\DCIM\New". Setting the same title again leaves Path untouched.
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
        public MediaFolderCategory Category { get { return _category; } }
        public MediaAttributes Attributes { get { return _attributes; } }
        /// <summary>
        /// Parses the value's text into the int id. Text that is not an integer, such as "abc",
        /// sets Id to 0, because TryParse clears its out argument on failure.
        /// </summary>
        public object Id { get { return Record.Id; } set { if (Record != null) { int.TryParse(value.ToString(), out Record.Id); } } }
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            return null;
        }
        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }
        public class PhotoAlbumRecord : DataRecord
        {
            public int Id;
            public string Title;
            public string Path;

            public void Populate(int id, string folderName, string folderPath)
            {
                this.Id = id;
                this.Title = folderName;
                this.Path = folderPath;
            }
        }
    }
}
