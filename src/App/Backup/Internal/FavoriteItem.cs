/*
 * Represents one entry of a favorite folder, stored as a record of folder number, media number, an
 * ordering value and a composite ItemKey built from the two numbers. ItemKey supplies the value
 * equality and hash used when the owning collection looks items up by key. The Media and Folder
 * references start as null and are set from outside.
 */
namespace App.Backup.Internal {
    using System;
    using ZALRELIN.Device;

    internal class FavoriteItem : DataItem<FavoriteItem.ItemRecord>,
                                  IFavoriteItem {
        private IMedia media; //null
        private IMediaFolder mediaFolder; //null
        private FavoriteFolder parentFolder;

        public FavoriteItem(FavoriteFolder parentFolder, int folderNumber, int mediaNumber, int order) {
            // ItemKey takes the media number first and the folder number second. Key is built once
            // here from the constructor arguments, and nothing in this class rebuilds it.
            Record = new ItemRecord {
                Key = new FavoriteItem.ItemKey(
                    mediaNumber, folderNumber
                ),
                FolderNumber = folderNumber,
                MediaNumber = mediaNumber,
                ItemOrder = order
            };
            this.parentFolder = parentFolder;
        }

        /// <summary>
        /// Order defaults to 0 when not given.
        /// </summary>
        public FavoriteItem(FavoriteFolder parentFolder, int folderNumber, int mediaNumber)
            : this(parentFolder, folderNumber, mediaNumber, 0) {
        }

        private void SetMediaNumber(int mediaNumber) {
            Record.MediaNumber = mediaNumber;
        }

        public FavoriteItem.ItemKey Key {
            get { return Record.Key; }
        }
        public int MediaNumber {
            get { return Record.MediaNumber; }
        }
        object IObjectIdKeyDataItem.Id {
            get { return Record.Key; }
        }
        object IFavoriteItem.FolderId {
            get { return Record.FolderNumber; }
        }
        public int FolderNumber {
            get { return Record.FolderNumber; }
        }
        object IFavoriteItem.MediaId {
            get { return Record.MediaNumber; }
        }
        public int Order {
            get { return Record.ItemOrder; }
            set { Record.ItemOrder = value; }
        }
        public IMedia Media {
            get { return media; }
            set { media = value; }
        }
        public IMediaFolder Folder {
            get { return mediaFolder; }
            set { mediaFolder = value; }
        }

        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState) {
            throw new NotImplementedException();
        }


        public class ItemRecord : DataRecord {
            public FavoriteItem.ItemKey Key;
            public int ItemOrder;
            public int MediaNumber;
            public int FolderNumber;
        }

        public struct ItemKey {
            private long mediaNumber;
            private long folderNumber;

            public ItemKey(long mediaNumber, long folderNumber) {
                this.mediaNumber = mediaNumber;
                this.folderNumber = folderNumber;
            }

            /// <summary>
            /// Only a boxed ItemKey can be equal; any other type, including null, gives false.
            /// </summary>
            public override bool Equals(object other) {
                return other is ItemKey && AreEqual((ItemKey)other, this);
            }

            public static bool AreEqual(ItemKey left, ItemKey right) {
                return left.mediaNumber == right.mediaNumber && left.folderNumber == right.folderNumber;
            }
            public static bool AreNotEqual(ItemKey left, ItemKey right) {
                return !AreEqual(left, right);
            }

            /// <summary>
            /// Equal keys always give equal hashes because both fields feed the hash. For example,
            /// media 0 and folder 1 rotate 1 left by 8 to give 256, and 0 XOR 256 gives 256. The
            /// long result is then truncated to int.
            /// </summary>
            public override int GetHashCode() {
                return (int)(mediaNumber ^ RotateLeft(folderNumber, 8));
            }
            public static long RotateLeft(long value, int shift) {
                // shift is first reduced modulo 32, so a shift of 8 combines value << 8 with value
                // >> 24. For small non-negative values the right-hand part is 0.
                shift %= 32;
                return value << shift | value >> 32 - shift;
            }
        }
    }
}
