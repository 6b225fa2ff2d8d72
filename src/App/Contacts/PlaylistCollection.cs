/*
 * Exposes a list of Playlist2 objects owned by a music manager through the IPlaylists interface,
 * with its explicit members forwarding to the base list's own operations. Adding and saving throw
 * NotSupportedException, and RunSync reports success without loading anything.
 */
using ZALRELIN.Common;
using ZALRELIN.Device;
namespace App.Contacts
{
    class PlaylistCollection : SyncDataItemListBase<Playlist2, ZALRELIN.Device.IPlaylist>, ZALRELIN.Device.IPlaylists
    {
        private BackupMusicManager owner;

        public PlaylistCollection(BackupMusicManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The id is unboxed straight to int, so a boxed value of any other type throws
        /// InvalidCastException.
        /// </summary>
        ZALRELIN.Device.IPlaylist ZALRELIN.Device.IPlaylists.Find(object id)
        {
            return FindById((int)id);
        }

        /// <summary>
        /// Linear scan returning the first playlist with a matching PlaylistId, or null when none
        /// matches.
        /// </summary>
        public Playlist2 FindById(int id)
        {
            foreach (Playlist2 item in this)
            {
                if (item.PlaylistId == id)
                {
                    return item;
                }
            }
            return null;
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                // Unlike the photo manager, WriteToDevice is not offered here.
                return MobileSyncMethods.WriteToDatabase | MobileSyncMethods.WriteToNewLocation;
            }
        }

        protected override bool RunSync(ZALRELIN.Device.AsyncTask task, object userState)
        {
            return true;
        }

        /// <summary>
        /// The playlists come from the local iTunes library, which is only read.
        /// </summary>
        public ZALRELIN.Device.IPlaylist Add(string name)
        {
            throw new System.NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new System.NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new System.NotSupportedException();
        }

        bool ZALRELIN.Device.IPlaylists.Contains(ZALRELIN.Device.IPlaylist playlist)
        {
            return this.Contains(playlist);
        }

        void ZALRELIN.Device.IPlaylists.Clear()
        {
            this.Clear();
        }

        bool ZALRELIN.Device.IPlaylists.Remove(ZALRELIN.Device.IPlaylist playlist)
        {
            return this.Remove(playlist);
        }

        void ZALRELIN.Device.IPlaylists.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }

        ZALRELIN.Device.IPlaylist ZALRELIN.Device.IPlaylists.this[int index]
        {
            get { return this[index]; }
        }
    }
}
