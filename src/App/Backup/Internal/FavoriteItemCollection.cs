/*
 * Holds the favorite items of one folder. It creates each added item with that folder as parent
 * and finds items by their composite ItemKey with a linear scan. Interface members with object
 * parameters unbox them to int or ItemKey, so a boxed value of any other type throws
 * InvalidCastException.
 */
namespace App.Backup.Internal {
    using System;
    using ZALRELIN.Device;

    internal class FavoriteItemCollection : DataItemList<FavoriteItem, IFavoriteItem>,
                                            IFavoriteItems {
        private FavoriteFolder folder;

        internal FavoriteItemCollection(FavoriteFolder folder) {
            this.folder = folder;
        }

        IFavoriteItem IFavoriteItems.Add(object folderNumber, object mediaNumber) {
            return AddItem((int)folderNumber, (int)mediaNumber);
        }
        public IFavoriteItem AddItem(int folderNumber, int mediaNumber) {
            // No duplicate check is done here; if two items share a key, FindItem returns
            // whichever one the enumeration reaches first.
            IFavoriteItem item = new FavoriteItem(folder, folderNumber, mediaNumber);
            base.Add(item);
            return item;
        }

        IFavoriteItem IFavoriteItems.FindById(object key) {
            return FindItem((FavoriteItem.ItemKey)key);
        }
        public IFavoriteItem FindItem(FavoriteItem.ItemKey key) {
            // Each item's Id is its boxed ItemKey, compared field by field. Null is returned when
            // nothing matches, including when the list is empty.
            foreach (IFavoriteItem item in this) {
                if (FavoriteItem.ItemKey.AreEqual(
                    (FavoriteItem.ItemKey)((IObjectIdKeyDataItem)item).Id, key
                ))
                    return item;
            }
            return null;
        }
        public bool RemoveById(object id) {
            throw new NotImplementedException();
        }

        bool IFavoriteItems.Contains(IFavoriteItem item) {
            return base.Contains(item);
        }
        void IFavoriteItems.Clear() {
            base.Clear();
        }
        bool IFavoriteItems.Remove(IFavoriteItem item) {
            return base.Remove(item);
        }
        void IFavoriteItems.RemoveAt(int index) {
            base.RemoveAt(index);
        }

        IFavoriteItem IFavoriteItems.this[int index] {
            get { return base[index]; }
        }
    }
}
