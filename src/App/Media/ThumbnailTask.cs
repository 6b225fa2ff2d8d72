/*
 * Queued task that asks the device media source to send a track's artwork, found by the item's
 * PersistentId, into a given stream storage.
 */
using System;

using ZALRELIN.Device;

namespace App.Media
{
    partial class SyncMediaItem
    {
        private class ThumbnailTask : SingleSyncTask
        {
            private SyncMediaItem item;
            private IStreamStorage storage;

            public ThumbnailTask(SyncMediaItem thiz, IStreamStorage storage, SyncCompletedHandler completed, object userState) :
                base(thiz, userState, completed)
            {
                // Both arguments are required, and the exception names no parameter.
                if (thiz == null || storage == null) throw new ArgumentNullException();

                this.item = thiz;
                this.storage = storage;
            }

            protected override void OnExecute()
            {
                // Success is recorded only when SendArtwork accepts the request; the task is
                // passed as the last argument, as ItemSyncTask does with its device calls.
                if (this.item.Host.Media.SendArtwork(this.item.PersistentId, this.storage, Int32.MaxValue, Int32.MaxValue, this))
                {
                    this.Outcome = SyncResult.Success;
                }
            }
        }
    }
}
