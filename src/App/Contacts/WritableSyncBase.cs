/*
 * Extends ReadSyncBase with saving and save preparation. Save and ExecuteSaveSynchronously build a
 * task around SaveWork, which only forwards to the subclass's SaveItem and changes neither state
 * nor version. PrepareSave chooses the step needed before a save from its purpose: nothing for an
 * add, a load for a change unless data is already loaded, and a validation run for a clear.
 */
using System;
using System.Runtime;

using ZALRELIN.Device;

namespace App.Contacts
{
    internal abstract class WritableSyncBase : ReadSyncBase, IMobileWriteSync, IMobileListSync, IMobileSync, IMobileReadSync
    {
        protected WritableSyncBase()
        {
        }

        protected abstract bool SaveItem(AsyncTask task, object userState);

        public bool ExecuteSaveSynchronously(AsyncTask runner)
        {
            // Callbacks and user state are all null here, so only the returned bool reports the
            // outcome.
            AsyncTask t = CreateSaveTask(null, null, null);
            if (runner != null)
            {
                return runner.ExecuteTask(t);
            }
            return t.Run();
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            AsyncTask task = CreateSaveTask(allCompleted, itemCompleted, userState);
            task.Start();
            return task;
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        internal AsyncTask CreateSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            // The per-item handler goes in the task's second argument, where load tasks pass null.
            return new AsyncTask(new AsyncTaskWorkCallback(SaveWork), itemCompleted, allCompleted, userState);
        }

        private bool SaveWork(AsyncTask task, object userState)
        {
            return SaveItem(task, userState);
        }

        public IAsyncTask CreateValidateTask(SyncCompletedHandler callback, object userState)
        {
            return new AsyncTask(new AsyncTaskWorkCallback(ValidateWork), null, callback, userState);
        }

        private bool ValidateWork(AsyncTask task, object userState)
        {
            bool valid = ValidateItem(task, userState);
            if (valid)
            {
                // Only success updates the state. A failed validation leaves the earlier state in
                // place.
                CurrentState = SyncState.Success;
            }
            return valid;
        }

        protected virtual bool ValidateItem(AsyncTask task, object userState)
        {
            // By default every clear passes validation, so the state becomes Success.
            return true;
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler callback, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Add:
                    // Returns an already finished task that reports true, so callers handle this
                    // case the same way as real work.
                    return new DummyAsyncTask(true, callback, userState);
                case PurposeOfPrepareSave.Change:
                    // Example: after a successful Load, a Change prep completes at once. From
                    // Uninit, Loading or Error it starts a fresh Load, which also resets the state
                    // to Loading.
                    if (this.SyncState == SyncState.Success)
                    {
                        return new DummyAsyncTask(true, callback, userState);
                    }
                    return this.Load(callback, userState);
                case PurposeOfPrepareSave.Clear:
                    AsyncTask validateTask = (AsyncTask)this.CreateValidateTask(callback, userState);
                    validateTask.Start();
                    return validateTask;
                default:
                    throw new ArgumentOutOfRangeException(StringDecoder.DecodeString(1));
            }
        }

        public IAsyncTask PrepareCommit(PurposeOfPrepareSave purpose, SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        public override MobileSyncSupports SyncSupports
        {
            get
            {
                // Combines the inherited Read flag with Write.
                return base.SyncSupports | MobileSyncSupports.Write;
            }
        }

        public virtual MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return (MobileSyncMethods.Save);
            }
        }
    }
}
