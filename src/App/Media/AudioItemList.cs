/*
 * Keeps audio file items belonging to one sync provider and offers lookup, adding and removal
 * through the audio list interface. Adding an item first asks the owner's media library for a
 * track id, then stores the item in the base list. Items reported as added or changed get this
 * list set as their context, and most interface members just forward to the base list.
 */
namespace App.Media {
    using System.Collections;
    using System.Collections.Generic;
    using ZALRELIN.Device;

    internal class AudioItemList : DataItemList<AudioFileItem, IAudio>, IAudioList, ICollection, IEnumerable {
        private MobileMusicSyncProvider owner;
        public AudioItemList(MobileMusicSyncProvider owner) {
            this.owner = owner;
        }
        IAudio IAudioList.Find(object id) {
            // Unboxing needs a boxed long, so any other boxed type, even an int, throws
            // InvalidCastException.
            return FindById((long)id);
        }
        public IAudio FindById(long id) {
            // Linear scan that returns the first item with a matching id, or null when none match.
            foreach (AudioFileItem e in this) {
                if (e.ObjectId == id) {
                    return e;
                }
            }
            return null;
        }
        public IAudio Find(string path) {
            foreach (AudioFileItem e in this) {
                // Uses the default case-sensitive, culture-aware comparison, so paths that differ
                // only in case do not match.
                if (string.Compare(e.Path, path) == 0) {
                    return e;
                }
            }
            return null;
        }
        public IAudio Add(string fileName) {
            // Calls without a category file the item as Music.
            return Add(fileName, MediaCategoryType.Music);
        }
        public IAudio Add(string destFileName, MediaCategoryType category) {
            AudioFileItem item = new AudioFileItem(destFileName, category);
            long trackId;
            // The allocation result is ignored, so the id is set whatever TryCreateTrackId
            // returns.
            owner.Media.TryCreateTrackId(out trackId, MediaLibrarySync.ToInternalCategory(category));
            item.SetObjectId(trackId);
            base.Add(item);
            return item;
        }
        public IAudio FindByKeys(string firstKey, string secondKey) {
            return null;
        }
        protected override void OnItemChanged(DataItemChangeEventArgs e) {
            base.OnItemChanged(e);
            // Other actions leave the item's context unchanged.
            if (e.Action == DataItemAction.Add || e.Action == DataItemAction.Change) {
                AudioFileItem p = (AudioFileItem)e.DataItem;
                p.Context = this;
            }
        }
        public MobileMusicSyncProvider Owner {
            get {
                return owner;
            }
        }
        bool IAudioList.Contains(IAudio item) {
            return base.Contains(item);
        }
        void IAudioList.Clear() {
            base.Clear();
        }
        bool IAudioList.Remove(IAudio item) {
            return base.Remove(item);
        }
        void IAudioList.RemoveAt(int index) {
            base.RemoveAt(index);
        }
        IAudio IAudioList.this[int index] {
            get {
                return base[index];
            }
        }
    }
}
