using System;
using System.Collections;
using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// The playlists of the backup's music. A BB10 backup holds none, so the list is always empty
    /// and none can be added.
    /// </summary>
    internal class PlaylistManager : IPlaylists
    {
        private readonly MusicManager manager;

        public PlaylistManager(MusicManager manager)
        {
            this.manager = manager;
        }

        public IPlaylist Add(string name)
        {
            throw new NotSupportedException();
        }

        public IPlaylist Find(object id)
        {
            return null;
        }

        public bool Contains(IPlaylist value)
        {
            return false;
        }

        public void Clear()
        {
        }

        public bool Remove(IPlaylist value)
        {
            return false;
        }

        public void RemoveAt(int index)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        public IPlaylist this[int index]
        {
            get { throw new ArgumentOutOfRangeException("index"); }
        }

        public int Count
        {
            get { return 0; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public void CopyTo(Array array, int index)
        {
        }

        public IEnumerator GetEnumerator()
        {
            return new IPlaylist[0].GetEnumerator();
        }

        /// <summary>
        /// The playlists are loaded with the music, and follow its state.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return manager.Load(completed, userState);
        }

        public SyncState SyncState
        {
            get { return manager.SyncState; }
        }

        public int SyncVersion
        {
            get { return manager.SyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load; }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }
    }
}
