/*
 * Models a favorite folder as a record of device folder id, default folder number and title, plus
 * attribute bits and a collection of items whose parent is this folder. Built from device album
 * info, it copies the album's id and title and starts with attributes 0. Built from a title, it
 * starts with attributes 15 and folder id 0 until SetFolderId supplies one.
 */
namespace App.Backup.Internal {
    using System;
    using System.Drawing;
    using ZALRELIN.Device;
    using BlackBerry = ZALRELIN.Device.BlackBerry;

    internal class FavoriteFolder : DataItem<FavoriteFolder.FolderRecord>,
                                    IFavoriteFolder, IPhotoAlbum {
        private FavoriteFolders owner;

        private FavoriteItemCollection items;
        private MediaAttributes attributes;

        public FavoriteFolder(
            FavoriteFolders owner, int defaultFolderNumber,
            BlackBerry.IAlbumInfo albumInfo
        ) {
            // Runs before DefaultFolderNumber is set, and resets attributes to 0.
            LoadAlbumInfo(albumInfo);
            Record.DefaultFolderNumber = defaultFolderNumber;

            this.items = new FavoriteItemCollection(this);
            this.owner = owner;
        }

        public FavoriteFolder(
            FavoriteFolders owner, int defaultFolderNumber, string title
        ) {
            // attributes is still 0 here, so it becomes exactly 15.
            this.attributes |= (MediaAttributes)15;
            this.Record = new FolderRecord {
                DefaultFolderNumber = defaultFolderNumber,
                FolderTitle = title
            };
            this.items = new FavoriteItemCollection(this);
            this.owner = owner;
        }

        /// <summary>
        /// Can be called again on an existing folder: it clears every attribute bit, so a
        /// title-built folder drops from 15 to 0, while DefaultFolderNumber and the items stay as
        /// they were.
        /// </summary>
        internal void LoadAlbumInfo(BlackBerry.IAlbumInfo albumInfo) {
            attributes = 0;
            Record.FolderId = albumInfo.Id;
            Record.FolderTitle = albumInfo.Title;
        }
        internal void SetFolderId(int folderId) {
            Record.FolderId = folderId;
        }
        /// <summary>
        /// Clears only the bit worth 8, so 15 becomes 7 and 0 stays 0.
        /// </summary>
        internal void ClearPendingFlag() {
            attributes &= ~(MediaAttributes)8;
        }

        /// <summary>
        /// Both this Id and ObjectId return FolderId, so they follow any later LoadAlbumInfo or
        /// SetFolderId call.
        /// </summary>
        object IObjectIdKeyDataItem.Id {
            get { return Record.FolderId; }
        }
        public int ObjectId {
            get { return Record.FolderId; }
        }
        object IFavoriteFolder.DefaultFolderId {
            get { return Record.DefaultFolderNumber; }
        }
        public int DefaultFolderNumber {
            get { return Record.DefaultFolderNumber; }
        }

        public string Title {
            get { return Record.FolderTitle; }
            set { Record.FolderTitle = value; }
        }
        /// <summary>
        /// A favorite folder is a virtual album with no folder on the device.
        /// </summary>
        string IMediaFolder.Path {
            get { return string.Empty; }
        }
        public MediaFolderCategory Category {
            get { return (MediaFolderCategory)4; }
        }
        /// <summary>
        /// Both views return the one collection created in the constructor.
        /// </summary>
        IFavoriteItems IFavoriteFolder.Items { get { return items; } }
        public FavoriteItemCollection ItemList {
            get { return items; }
        }
        public MediaAttributes Attributes {
            get { return attributes; }
        }
        public FavoriteFolders Device {
            get { return owner; }
        }

        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState) {
            throw new NotImplementedException();
        }

        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed,
                                       object userState) {
            throw new NotImplementedException();
        }


        public FavoriteSubClass SubClass {
            get { return (FavoriteSubClass)1; }
        }

        public object CoverMediaId {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }


        public class FolderRecord : DataRecord {
            public int FolderId;
            public int DefaultFolderNumber;
            public string FolderTitle;
        }
    }
}
