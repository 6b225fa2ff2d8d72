/*
 * Adds saving to a loadable data-item list. Save or CreateSaveTask wraps SaveWorker in an
 * AsyncTask; SaveWorker runs the subclass's ExecuteSync, turns its outcome into a SyncResult and
 * may then report every item, with an action derived from that item's ItemState. ResetItems
 * empties the list without a load and marks it as never synced. The syncState field and the
 * version counter come from DataItemSyncBase and are shared with its load path.
 */
namespace MobileSync {
    internal abstract class DataItemListSyncBase<TItem, TInterface> : DataItemSyncBase<TItem, TInterface>, ZALRELIN.Device.IMobileWriteSync, ZALRELIN.Device.IMobileListSync, ZALRELIN.Device.IMobileSync, ZALRELIN.Device.IMobileReadSync where TItem
         : class, ZALRELIN.Device.IDataItem, TInterface {
        /// <summary>
        /// Writes the list to the device and returns true on success; SaveWorker reads a false
        /// return as Cancelled when the task was cancelled and as Failure otherwise.
        /// </summary>
        protected abstract bool ExecuteSync(ZALRELIN.Device.AsyncTask task, object userState);

        protected DataItemListSyncBase() {
        }

        /// <summary>
        /// Clears the items, sets the state to Never so the list reads as not yet synced, and
        /// raises the version so readers of SyncVersion can tell the contents changed.
        /// </summary>
        public void ResetItems() {
            ListClear();

            syncState = ZALRELIN.Device.SyncState.Never;
            IncVersion();
        }

        /// <summary>
        /// Builds the save task and starts it before returning it, so callers receive an already
        /// started task.
        /// </summary>
        public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler allCompleted, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object userState) {
            ZALRELIN.Device.AsyncTask task = CreateSaveTask(allCompleted, itemCompleted, userState);
            task.Start();
            return task;
        }

        public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler callback, object userState) {
            // Same save with no per-item handler.
            return Save(callback, null, userState);
        }

        internal ZALRELIN.Device.AsyncTask CreateSaveTask(ZALRELIN.Device.SyncCompletedHandler allCompleted,
            ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object userState) {
            // Only builds the task; nothing runs until it is started. AsyncTask takes the item
            // handler before the completion handler.
            ZALRELIN.Device.AsyncTask task = new ZALRELIN.Device.AsyncTask(new ZALRELIN.Device.AsyncTaskWorkCallback(SaveWorker), 
                itemCompleted, allCompleted, userState);
            return task;
        }

        private bool SaveWorker(ZALRELIN.Device.AsyncTask task, object userState) {
            bool success = ExecuteSync(task, userState);
            // A true return gives Success; a false one gives Cancelled if task.IsCancelled is set,
            // else Failure.
            ZALRELIN.Device.SyncResult result;
            if (success) {
                result = ZALRELIN.Device.SyncResult.Success;
            } else {
                if (task.IsCancelled) {
                    result = ZALRELIN.Device.SyncResult.Cancelled;
                } else {
                    result = ZALRELIN.Device.SyncResult.Failure;
                }
            }
            ZALRELIN.Device.SyncItemCompletedHandler syncItemCompleted = userState as ZALRELIN.Device.SyncItemCompletedHandler;
            if (syncItemCompleted != null) {
                // The list is walked through its TInterface enumerator and each element is cast
                // back to TItem; the cast goes through object because C# does not convert directly
                // between two type parameters.
                System.Collections.Generic.IEnumerator<TInterface> enumerator = ((System.Collections.Generic.IEnumerable<TInterface>)this).GetEnumerator();

                try {
                    while (enumerator.MoveNext()) {
                        TInterface element = enumerator.Current;
                        TItem syncItem = (TItem)(object)element;
                        ZALRELIN.Device.DataItemState dataItemStatus = syncItem.ItemState;

                        ZALRELIN.Device.SyncItemAction action;
                        // Modified items map to a write, added items to an info save and deleted
                        // items to an info delete; any other state is reported as Unknown.
                        switch (dataItemStatus) {
                            case ZALRELIN.Device.DataItemState.Modified:
                                action = ZALRELIN.Device.SyncItemAction.WriteToRemote;
                                break;
                            case ZALRELIN.Device.DataItemState.Added:
                                action = ZALRELIN.Device.SyncItemAction.InfoSaveToRemote;
                                break;
                            case ZALRELIN.Device.DataItemState.Deleted:
                                action = ZALRELIN.Device.SyncItemAction.InfoDeleteOnRemote;
                                break;
                            default:
                                action = ZALRELIN.Device.SyncItemAction.Unknown;
                                break;
                        }

                        // Every item receives the same overall result and the task's error code
                        // and text, not an outcome of its own.
                        ZALRELIN.Device.SyncItemCompletedEventArgs e = new ZALRELIN.Device.SyncItemCompletedEventArgs(userState,
                             syncItem, result, task.ErrorCode, task.ErrorText, action);
                        syncItemCompleted(task, e);
                    }
                } finally {
                    // This finally does what a foreach would do: the enumerator is disposed even
                    // when a handler throws.
                    if (enumerator != null) {
                        enumerator.Dispose();
                    }
                }
            }
            return success;
        }

        public override ZALRELIN.Device.MobileSyncSupports SyncSupports {
            get {
                // Adds WriteSync to the base flags, so this list reports both ReadSync and
                // WriteSync.
                return base.SyncSupports | ZALRELIN.Device.MobileSyncSupports.WriteSync;
            }
        }

        /// <summary>
        /// Declared virtual instead of override, so it hides the base property: code holding a
        /// DataItemSyncBase reference still gets Load, while this type reports only SaveSync.
        /// </summary>
        public virtual ZALRELIN.Device.MobileSyncMethods SupportSyncMethods {
            get {
                return ZALRELIN.Device.MobileSyncMethods.SaveSync;
            }
        }
    }
}
