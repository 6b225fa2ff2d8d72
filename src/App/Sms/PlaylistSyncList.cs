/*
 * Keeps the device's playlists as an in-memory list and synchronizes it with the phone over the
 * device session. Load requests all playlists and, on a successful reply, replaces the list
 * contents with one Playlist per returned node. Save queues a save task for each changed playlist
 * into one paged task. Both paths first set the shared syncState field to an in-progress value and
 * let their response handlers set Finished or Error. Reset returns the state to Ready and empties
 * the list without sending anything to the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Tasks;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    internal class PlaylistSyncList : DataItemList<Playlist, IPlaylist>, IPlaylists, IMobileListSync
    {
        private AndroidDevice device;
        /// <summary>
        /// Starts at Ready and is moved by Load, Save, Reset and the two response handlers; the
        /// internal setter on SyncState lets other code in the assembly overwrite it.
        /// </summary>
        private SyncState syncState = SyncState.Ready;

        internal PlaylistSyncList(AndroidDevice device)
        {
            this.device = device;
        }

        public void Reset()
        {
            syncState = SyncState.Ready;
            base.ListClear();
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // The returned task completes asynchronously, and the list is not refilled until
            // OnLoadResponse runs.
            syncState = SyncState.FirstTimeCheckingSync;
            return MediaRequests.GetPlaylists(device.Session,
                OnLoadResponse, callback, userState);
        }

        private void OnLoadResponse(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                // The list is cleared only on success, so a failed load keeps the previous
                // contents while the state becomes Error.
                this.ListClear();
                PlaylistResponse response = e.GetResponse<PlaylistResponse>();
                // A reply with no items leaves the list empty but still counts as Finished.
                if (response.items != null)
                {
                    foreach (var node in response.items) 
                    {
                        Playlist item = new Playlist(device, node);
                        this.ListAdd(item);
                        item.AcceptChanges();
                    }
                }
                syncState = SyncState.Finished;
            }
            else
            {
                syncState = SyncState.Error;
            }
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, object userState)
        {
            return Save(allCompleted, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
        {
            syncState = SyncState.UpdateSync;
            // If there are no changed playlists, no page tasks are added, but the task is still
            // started, and OnSaveCompleted sets the final state from its result.
            PagedSyncTask task = new PagedSyncTask(device.Session,
                OnSaveCompleted, allCompleted, userState);
            foreach (Playlist info in this.GetChanges())
            {
                // The per-item handler passed first is null and the caller's per-item callback is
                // passed second; the returned task must be a PageReadTask or the cast throws.
                task.AddPageTask((PageReadTask)info.QueueSave((SyncItemCompletedHandler)null, callback));
            }
            task.Start();
            return task;
        }

        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                syncState = SyncState.Finished;
            }
            else
            {
                syncState = SyncState.Error;
            }
        }


        IPlaylist IPlaylists.Find(object id)
        {
            // The id must be a boxed int; any other type makes the unboxing cast throw
            // InvalidCastException.
            return FindById((int)id);
        }
        /// <summary>
        /// Linear scan that returns the first playlist with a matching id, or null if none matches.
        /// </summary>
        public Playlist FindById(int id)
        {
            foreach (Playlist item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Backup | MobileSyncMethods.Restore; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
            internal set { syncState = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Contents;
            }
        }

        /// <summary>
        /// Creates the playlist only in the local list through Add; no request is sent here.
        /// </summary>
        public IPlaylist Add(String name)
        {
            Playlist list = new Playlist(device, name);
            Add(list);
            return list;
        }


        bool IPlaylists.Contains(IPlaylist playlist)
        {
            return Contains(playlist);
        }

        void IPlaylists.Clear()
        {
            Clear();
        }

        bool IPlaylists.Remove(IPlaylist playlist)
        {
            return Remove(playlist);
        }

        void IPlaylists.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        IPlaylist IPlaylists.this[int index]
        {
            get { return base[index]; }
        }

        Int32 IMobileReadSync.SyncVersion
        {
            get { return base.SyncVersion; }
        }
    }
}
