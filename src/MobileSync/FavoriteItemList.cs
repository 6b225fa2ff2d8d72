using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace MobileSync
{
    /// <summary>
    /// Implements the <see cref="IFavoriteItems"/> interface - A collection
    /// of <see cref="IFavoriteItem"/>'s.
    /// </summary>
    internal class FavoriteItemList :
            DataItemList<FavoriteItem, IFavoriteItem>,
            IFavoriteItems
    {
        /// <summary>
        /// Reference to the parent <see cref="IFavoriteFolder"/> that contains this collection.
        /// </summary>
        private FavoriteFolder parent;

        /// <summary>
        /// Generated identifers for each new item, because the device does not have one.
        /// </summary>
        private long idCounter = 0;

        /// <summary>
        /// The parent folder is handed to every item created here, so all items in one list share
        /// the same folder instance.
        /// </summary>
        public FavoriteItemList(FavoriteFolder parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Create a new <see cref="IFavoriteItem"/> and add it to the collection.
        /// </summary>
        /// <param name="folderId">The folder id of the item that will be created.</param>
        /// <param name="photoId">The id of the <see cref="IMedia"/> item.</param>
        /// <returns></returns>
        public IFavoriteItem Add(object folderId, object photoId)
        {
            // create the wrapped item
            FavoriteItem item = new FavoriteItem(parent);
            // Ids continue after the highest id already in the list, so a new item does not
            // repeat an id read from the device.
            foreach (IFavoriteItem existing in this)
            {
                if (existing.Id is long && (long)existing.Id > idCounter)
                {
                    idCounter = (long)existing.Id;
                }
            }
            item.Id = idCounter += 1;
            item.FolderId = folderId;
            item.MediaId = photoId;

            // add the item to the collection
            Add(item);

            return item;
        }

        /// <summary>
        /// Find an <see cref="IFavoriteItem"/> by its unique id.
        /// </summary>
        /// <param name="id">The unique id of the item.</param>
        /// <returns>The item instance.</returns>
        public IFavoriteItem FindById(object id)
        {
            // find the item
            foreach (IFavoriteItem item in this)
            {
                // check for a match
                if (item.Id.Equals(id))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Remove an existing <see cref="IFavoriteItem"/> item
        /// with the specified id.
        /// </summary>
        /// <param name="id">The unique id of the <see cref="IFavoriteItem"/>.</param>
        /// <returns>True on success, False otherwise.</returns>
        public bool RemoveById(object id)
        {
            // The search runs from the end, so when ids repeat the last matching entry is the one
            // removed, and only that one.
            for (int i = Count - 1; i >= 0; i--)
            {
                IFavoriteItem item = this[i];
                // Equals compares boxed values, so a caller passing an int id will not match a
                // stored long id.
                if (item.Id.Equals(id))
                {
                    this.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        #region Members

        bool IFavoriteItems.Contains(IFavoriteItem item)
        {
            return base.Contains(item);
        }

        void IFavoriteItems.Clear()
        {
            base.Clear();
        }

        bool IFavoriteItems.Remove(IFavoriteItem item)
        {
            return base.Remove(item);
        }

        void IFavoriteItems.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IFavoriteItem IFavoriteItems.this[int index]
        {
            get { return base[index]; }
        }
        #endregion
    }
}
