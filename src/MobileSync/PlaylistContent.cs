/*
 * Models playlists for sync: PlaylistList wraps Playlist2 records, and each playlist holds
 * PlaylistItem2 entries that refer to media by MediaId and carry an Order position. Playlist Ids
 * and media Ids are longs, while PlayOrder and Order are ints.
 */
using System;
using System.ComponentModel;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace MobileSync
{
    class PlaylistList
    {
        public Playlist2[] Playlists;
    }

    class Playlist2 : DataRecord
    {
        public long Id;

        public string Title;

        public PlaylistKind Kind;

        /// <summary>
        /// Lowercase name; PListSerializer uses the member name as the key, so renaming it changes
        /// the stored list.
        /// </summary>
        public MediaFolderCategory category;

        public long ParentId;

        public int PlayOrder;

        public bool IsSmart;

        public bool IsFolder;

        public bool Shuffled;

        public bool Reversed;

        public bool ShuffleItems;

        /// <summary>
        /// Smart criteria and info are kept as raw byte arrays and are not parsed by these classes.
        /// </summary>
        public Byte[] SmartCriteria;

        public Byte[] SmartInfo;

        [DefaultValue(typeof(DateTime), "")]
        public DateTime AddedTime;

        [DefaultValue(typeof(DateTime), "")]
        public DateTime ModifiedTime;

        public PlaylistItem2[] Items;
    }

    class PlaylistItem2 : DataRecord
    {
        public long Id;

        public long MediaId;

        /// <summary>
        /// Order places the item within its playlist, apart from its own Id and the MediaId it
        /// points to.
        /// </summary>
        public int Order;
    }
}
