using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace MobileSync
{
    /// <summary>
    /// Implements <see cref="IFavoriteFolders"/> interface.
    /// </summary>
    internal class FavoriteFolderList :
            DataItemListSyncBase<FavoriteFolder, IFavoriteFolder>,
            IFavoriteFolders
    {
        /// <summary>
        /// The manager that owns the device connection.
        /// </summary>
        private PhotoManager manager;

        /// <summary>
        /// Generated identifers for each new Folder.
        /// </summary>
        private long idCounter;

        /// <summary>
        /// The manager is kept so every folder created here shares the same device connection used
        /// by load and sync.
        /// </summary>
        public FavoriteFolderList(PhotoManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Create a new <see cref="IFavoriteFolder"/> and add it to this collection.
        /// </summary>
        /// <param name="defaultFolderId">The default folder id for this folder.</param>
        /// <param name="name">Name of the Folder</param>
        /// <returns>IFavoriteFolder</returns>
        public IFavoriteFolder Add(object defaultFolderId, string name)
        {
            return Add(defaultFolderId, FavoriteSubClass.User, name);
        }

        /// <summary>
        /// Create a new <see cref="IFavoriteFolder"/> and add it to this collection.
        /// </summary>
        /// <param name="defaultFolderId">The default folder id for this folder.</param>
        /// <param name="subClass">The subClass of the Folder</param>
        /// <param name="name">Name of the Folder</param>
        /// <returns>IFavoriteFolder</returns>
        public IFavoriteFolder Add(object defaultFolderId, FavoriteSubClass subClass, string name)
        {

            // create a new folder
            FavoriteFolder folder = new FavoriteFolder(manager);
            folder.DefaultFolderId = defaultFolderId;
            folder.Title = name;
            folder.SubClass = subClass;
            // Ids start at 1 and only grow while this list lives; ids already held by folders in
            // this list, including those read from the device, are skipped.
            do
            {
                idCounter += 1;
            }
            while (Find(idCounter) != null);
            folder.Id = idCounter;

            // add the item to the folder list
            Add(folder);

            return folder;
        }

        /// <summary>
        /// Find an <see cref="IFavoriteFolder"/> by its unique id.
        /// </summary>
        /// <param name="id">The unique id of the folder to find.</param>
        /// <returns>The folder instance.</returns>
        public IFavoriteFolder Find(object id)
        {
            // find the item
            foreach (IFavoriteFolder folder in this)
            {
                // check for a match
                if (folder.Id.Equals(id))
                {
                    return folder;
                }
            }

            return null;
        }

        #region DataItemListSyncBase Members

        /// <summary>
        /// Loaded folders and items are added through ListAdd and then accepted, so content read
        /// from the device starts unchanged and is not written back as new.
        /// </summary>
        protected override bool ExecuteLoad(AsyncTask task, object state)
        {
            // A null result leaves the list empty and still reports success, so a missing list
            // file on the device is treated as no favourites.
            MusicFolderList data = 
                    manager.Connection.FileManagerInternal.LoadObject<MusicFolderList>(StringTable.GetString(1037));

            // create all folder records
            if (data != null)
            {
                // for each favorite folder
                foreach (MusicFolder musicFolder in data.Folders)
                {
                    // create a wrapped item
                    FavoriteFolder folder = new FavoriteFolder(manager, musicFolder);

                    base.ListAdd(folder);
                    // Accepting the folder before its children are added keeps the folder itself
                    // marked unchanged; each child is accepted on its own below.
                    folder.AcceptChanges();

                    // create wrapped item records (child records)
                    foreach (FolderMediaEntry entry in musicFolder.Items)
                    {
                        // create the wrapped item
                        FavoriteItem item = new FavoriteItem(
                            folder,
                            entry
                        );

                        folder.FavoriteItems.ListAdd(item);
                        item.AcceptChanges();
                    }
                }

            }

            return true;
        }

        /// <summary>
        /// Folder records are gathered first, then each folder's item records are attached, so the
        /// saved list holds folders in list order with their entries nested inside.
        /// </summary>
        protected override bool ExecuteSync(AsyncTask task, object state)
        {
            // create new data
            MusicFolderList data = new MusicFolderList();

            // store folders
            data.Folders = base.GetRecords<MusicFolder>();

            // create folder record, keep a reference to folder-member pairs
            // for correct indexing during member synchronization
            foreach (FavoriteFolder folder in this)
            {
                // The record is changed in place; the same instance was already collected into
                // data.Folders, so setting Items here reaches the saved list.
                MusicFolder musicFolder = folder.Record;
                musicFolder.Items = folder.FavoriteItems.GetRecords<FolderMediaEntry>();
            }

            // save the database
            bool result = manager.Connection.FileManagerInternal.SaveObject(StringTable.GetString(1037), data);

            // Changes are only accepted after a successful save, so a failed save leaves every
            // pending change in place for the next attempt.
            if (result)
            {
                // commit changes
                base.AcceptChanges();
            }

            return result;
        }

        #endregion

        #region Members

        bool IFavoriteFolders.Contains(IFavoriteFolder folder)
        {
            return base.Contains(folder);
        }

        void IFavoriteFolders.Clear()
        {
            base.Clear();
        }

        bool IFavoriteFolders.Remove(IFavoriteFolder folder)
        {
            return base.Remove(folder);
        }

        void IFavoriteFolders.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IFavoriteFolder IFavoriteFolders.this[int index]
        {
            get { return base[index]; }
        }
        #endregion
    }
}
