/*
 * Adds saving and save preparation to a load-capable sync object. Save, RunSave and CreateSaveTask
 * all wrap the subclass's ExecuteSync in an AsyncTask. PrepareSave chooses by purpose what must
 * happen before a save, reusing Load from SyncTaskBase for changes and ClearAll for clearing. The
 * syncState inherited from SyncTaskBase decides whether a change needs a fresh load.
 */
namespace MobileSync {
    internal abstract class PreparableSyncBase : SyncTaskBase, ZALRELIN.Device.IMobileWriteSync, ZALRELIN.Device.IMobileListSync, ZALRELIN.Device.IMobileSync, 
        ZALRELIN.Device.IMobileReadSync {
        /// <summary>
        ///   The write index list.
        /// </summary>
        /// <returns> The System.Boolean. </returns>
        protected abstract bool ExecuteSync(ZALRELIN.Device.AsyncTask task, object userState);

        protected PreparableSyncBase() {
        }

        /// <summary>
        ///   Runs the save, within the given task if there is one.
        /// </summary>
        /// <returns> The System.Boolean. </returns>
        public bool RunSave(ZALRELIN.Device.AsyncTask parentTask) {
            // The task carries no handlers or user state. With a parent task it runs through
            // parentTask.ExecuteTask, otherwise through its own Run, and the boolean from either
            // call is returned.
            ZALRELIN.Device.AsyncTask task = CreateSaveTask(null, null, null);
            if (parentTask != null) {
                return parentTask.ExecuteTask(task);
            } else {
                return task.Run();
            }
        }

        /// <summary>
        /// Starts the save task before returning it.
        /// </summary>
        public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler allCompleted, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object userState) {
            ZALRELIN.Device.AsyncTask task = CreateSaveTask(allCompleted, itemCompleted, userState);
            task.Start();
            return task;
        }

        public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler callback, object userState) {
            return Save(callback, null, userState);
        }

        internal ZALRELIN.Device.AsyncTask CreateSaveTask(ZALRELIN.Device.SyncCompletedHandler allCompleted, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object userState) {
            return new ZALRELIN.Device.AsyncTask(new ZALRELIN.Device.AsyncTaskWorkCallback(SaveWorker), itemCompleted, allCompleted, userState);
        }

        private bool SaveWorker(ZALRELIN.Device.AsyncTask task, object userState) {
            // Unlike the list base classes, this worker makes no per-item reports; the outcome is
            // just what ExecuteSync returns.
            return ExecuteSync(task, userState);
        }

        public ZALRELIN.Device.IAsyncTask ClearAll(ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
            // Only builds the task around ClearAllWorker with the given completion handler.
            return new ZALRELIN.Device.AsyncTask(new ZALRELIN.Device.AsyncTaskWorkCallback(ClearAllWorker), null, completed, userState);
        }

        private bool ClearAllWorker(ZALRELIN.Device.AsyncTask task, object userState) {
            // When CanClearAll agrees, the state becomes Complete, so a later PrepareSave for a
            // change returns a dummy success instead of loading again.
            bool success = CanClearAll(task, userState);
            if (success) {
                syncState = ZALRELIN.Device.SyncState.Complete;
            }
            return success;
        }

        /// <summary>
        /// By default clearing is allowed; subclasses override this to refuse.
        /// </summary>
        protected virtual bool CanClearAll(ZALRELIN.Device.AsyncTask task, object userState) {
            return true;
        }

        public ZALRELIN.Device.IAsyncTask PrepareSave(ZALRELIN.Device.PurposeOfPrepareSave purpose, ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
            switch (purpose) {
                // Adding needs no preparation, so a dummy task that already reports success
                // is returned.
                case ZALRELIN.Device.PurposeOfPrepareSave.Add: {
                        return new ZALRELIN.Device.DummyAsyncTask(true, completed, userState);
                    }
                case ZALRELIN.Device.PurposeOfPrepareSave.Change: {
                        // Already loaded data is enough for a change. After a successful Load the
                        // state is Complete and a dummy success is returned; any other state
                        // starts a new Load that passes on completed and userState.
                        if (this.SyncState == ZALRELIN.Device.SyncState.Complete) {
                            return new ZALRELIN.Device.DummyAsyncTask(true, completed, userState);
                        }

                        return this.Load(completed, userState);
                    }
                case ZALRELIN.Device.PurposeOfPrepareSave.Clear: {
                        return this.ClearAll(completed, userState);
                    }
                default:
                    // Any purpose other than Add, Change or Clear is rejected.
                    throw new System.ArgumentOutOfRangeException(StringTable.GetString(1));
            }
        }

        public ZALRELIN.Device.IAsyncTask CheckSave(ZALRELIN.Device.PurposeOfPrepareSave purpose, ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
            // No check is made, and null is returned for every purpose.
            return null;
        }

        public override ZALRELIN.Device.MobileSyncSupports SyncSupports {
            get {
                // Adds WriteSync to the ReadSync flag from SyncTaskBase.
                return base.SyncSupports | ZALRELIN.Device.MobileSyncSupports.WriteSync;
            }
        }

        /// <summary>
        /// Declared virtual rather than override, so it hides the base property: a SyncTaskBase
        /// reference still reports Load.
        /// </summary>
        public virtual ZALRELIN.Device.MobileSyncMethods SupportSyncMethods {
            get {
                return ZALRELIN.Device.MobileSyncMethods.SaveSync;
            }
        }
    }
}
