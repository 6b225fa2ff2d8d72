/*
 * Holds a read-only count and byte size for one category; the parameterless constructor gives zero
 * for both.
 */
namespace App.Media {
    class StatItem : ZALRELIN.Device.IStatItem {
        private int count;
        private long size;

        public StatItem() {

        }
        public StatItem(int count, long size) {
            this.count = count;
            this.size = size;
        }

        public int Count {
            get {
                return count;
            }
        }

        public long Size {
            get {
                return size;
            }
        }

        /// <summary>
        /// Always false; these items are snapshots and are never changed.
        /// </summary>
        public bool IsDirtied {
            get {
                return false;
            }
        }
    }
}
