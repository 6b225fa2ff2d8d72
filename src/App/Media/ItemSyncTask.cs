/*
 * Runs one save of a SyncMediaItem against the device media source as a queued SingleSyncTask.
 * OnExecute picks import, update or removal from the item's ItemState. It then either hands the
 * task itself to that device call or completes at once. OnCompleting clears the item's pending
 * flags, reloads the device entry after a successful add, accepts the changes, raises the item
 * callback and finally releases the item's inProgress guard. One constructor carries an upload
 * stream and a plain completion handler; the other carries only an item callback, which
 * CreateSaveTask can extend through CompletedCallback.
 */
using System;

using ZALRELIN.Device;

namespace App.Media
{
    partial class SyncMediaItem
    {
        private class ItemSyncTask : SingleSyncTask
        {
            /// <summary>
            /// The item being saved; OnCompleting writes its private attributes and inProgress
            /// fields directly, which the nested class is allowed to do.
            /// </summary>
            private SyncMediaItem item;
            /// <summary>
            /// Upload stream, set only by the first constructor and read only by the Added branch
            /// of OnExecute.
            /// </summary>
            private IStreamSource source;

            /// <summary>
            /// Item-level callback raised in OnCompleting; it stays null unless the second
            /// constructor or CompletedCallback sets it.
            /// </summary>
            private SyncItemCompletedHandler completedCallback;
            /// <summary>
            /// Reported in the completion arguments; it is set only when a Modified or Deleted item
            /// has PersistentId 0, and otherwise keeps the enum's default value.
            /// </summary>
            private SyncItemAction action;

            /// <summary>
            /// Upload constructor used by Put: the handler goes to the base task and no item
            /// callback is set, so a later += in CreateSaveTask starts from null and leaves just
            /// that callback.
            /// </summary>
            public ItemSyncTask(SyncMediaItem item, IStreamSource source, SyncCompletedHandler completed, object userState) :
                base(item, userState, completed)
            {
                this.item = item;
                this.source = source;
            }

            /// <summary>
            /// Save constructor: the base task gets no completion handler, so results reach the
            /// caller only through completedCallback.
            /// </summary>
            public ItemSyncTask(SyncMediaItem item, SyncItemCompletedHandler completed, object userState) :
                base(item, userState, null)
            {
                if (item == null) throw new ArgumentNullException("item");

                this.item = item;

                this.completedCallback = completed;
            }

            /// <summary>
            /// Chooses the device operation from the item state; branches that need no device call,
            /// or whose device call is refused, complete immediately through NotifyComplete.
            /// </summary>
            protected override void OnExecute()
            {
                IMediaSource mediaSource = this.GetMediaSource();

                switch (this.item.ItemState)
                {
                    case DataItemState.Added:
                        {
                            // An added item can only be created from an uploaded stream; without
                            // IsUploading, or when ImportTrack refuses, the task fails at once.
                            if ((this.item.attributes & MediaAttributes.IsUploading) != MediaAttributes.IsUploading
                                || !mediaSource.ImportTrack(this.item.PersistentId, this.item.Title, this.item.FileName,
                                    this.source, MediaLibrarySync.ToInternalCategory(this.item.Category), this))
                            {
                                SyncResult = SyncResult.Failure;
                                ErrorText = StringTable.ReadString(69032);
                                this.NotifyComplete();
                            }
                        }
                        break;
                    case DataItemState.Modified:
                        // With PersistentId 0 no device call is made and the task succeeds at
                        // once; otherwise the record's MediaMetaInfo is sent, and if UpdateTrack
                        // accepts it, the task is not completed here.
                        if (this.item.PersistentId != 0)
                        {
                            if (!mediaSource.UpdateTrack(this.item.Record.GetDatabaseRecord(this.item.ItemState),
                                this))
                            {
                                ErrorMessage = StringTable.ReadString(68995);
                                Outcome = SyncResult.Failure;
                                this.NotifyComplete();
                            }
                        }
                        else
                        {
                            Outcome = SyncResult.Success;

                            this.action = SyncItemAction.Modify;

                            this.NotifyComplete();
                        }
                        break;
                    case DataItemState.Deleted:
                        // Same pattern as Modified, with RemoveTrack given the persistent id.
                        if (this.item.PersistentId != 0)
                        {
                            if (!mediaSource.RemoveTrack(this.item.PersistentId, this))
                            {
                                ErrorMessage = StringTable.ReadString(68995);
                                Outcome = SyncResult.Failure;
                                this.NotifyComplete();
                            }
                        }
                        else
                        {
                            Outcome = SyncResult.Success;

                            this.action = SyncItemAction.Delete;

                            this.NotifyComplete();
                        }
                        break;
                    // Any other state has nothing to send, so the task completes without setting a
                    // result.
                    default:
                        this.NotifyComplete();
                        break;
                }
            }

            private IMediaSource GetMediaSource()
            {
                // Reached through Host, so the item's Owner must already be set.
                IMediaSource mediaSource = this.item.Host.Media;

                return mediaSource;
            }

            protected override void OnCompleting(EventArgs e)
            {
                // The pending flags are cleared first, whether the save succeeded or failed.
                item.attributes &= ~(MediaAttributes.NewAdded | MediaAttributes.IsUploading | MediaAttributes.IsDeleteting);

                if (this.SyncResult == SyncResult.Success)
                {
                    // For a new track, the device id is looked up from PersistentId and category,
                    // and the entry found under it replaces the item's record; if no entry is
                    // found, the local record stays.
                    if (item.ItemState == DataItemState.Added)
                    {
                        IMediaSource mediaSource = GetMediaSource();

                        long trackId;
                        mediaSource.TryMapTrackId(item.PersistentId, MediaLibrarySync.ToInternalCategory(item.Category), out trackId);


                        MediaMetaInfo newRecord = mediaSource.FindTrackEntry(trackId);

                        if (newRecord != null)
                        {
                            this.item.InitializeRecord(newRecord);
                        }
                    }

                    // Changes are accepted only on success, so after a failure they are left
                    // unaccepted.
                    item.AcceptChanges();
                }

                if (this.completedCallback != null)
                    this.completedCallback(this.item, new SyncItemCompletedEventArgs(this.AsyncState,
                        this.item, this.Outcome, 0, this.ErrorMessage, this.action));

                base.OnCompleting(e);

                // inProgress is cleared last, so a Save issued from inside the callback or base
                // completion still gets null from CreateSaveTask.
                item.inProgress = false;
            }

            /// <summary>
            /// Exposed so that CreateSaveTask can append another callback to a running upload task.
            /// </summary>
            public SyncItemCompletedHandler CompletedCallback
            {
                get { return this.completedCallback; }
                set { this.completedCallback = value; }
            }
        }
    }
}
