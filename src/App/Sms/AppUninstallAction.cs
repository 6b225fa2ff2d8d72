/*
 * Runs an app uninstall as a page read task, so it follows the same Start, OnWork and Cancel flow
 * as other device work. Start launches the inner AppUninstallTask and keeps it, OnWork blocks
 * until it ends, and Cancel stops it and rolls back the app item. When the inner task finishes,
 * UninstallCompleted turns its sync result into an IQ response, calls both stored handlers, and
 * only then completes this task.
 */
using System;
using System.ComponentModel;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    internal class AppUninstallAction : PageReadTask
    {
        private AppItem mAppItem;
        private string mPackageName;
        private string mSaveToDirectory;
        private AppUninstallOptions mUninstallOptions;
        IAsyncTask mUninstallTask;
        IQResponseEventHandler IQResultHandler;
        SyncItemAction SyncItemAction;
        SyncItemCompletedHandler SyncItemCompletedHandler;
        /// <summary>
        /// The base gets no session and no handler here. The completion handler arrives later
        /// through Start and is kept in IQResultHandler.
        /// </summary>
        internal AppUninstallAction(AppItem appItem,
                                string packageName,
                                string saveToDirectory,
                                AppUninstallOptions uninstallOptions,
                                SyncItemCompletedHandler syncItemCompletedHandler, Object workUserState)
            : base(null, (IQResponseEventHandler)null, workUserState)
        {
            mPackageName = packageName;
            mSaveToDirectory = saveToDirectory;
            mUninstallOptions = uninstallOptions;
            mAppItem = appItem;
            // Fixed at Copy for this action. It is passed to the sync-item handler with every
            // completion.
            SyncItemAction = SyncItemAction.Copy;
            SyncItemCompletedHandler = syncItemCompletedHandler;

        }
        public override IAsyncTask Start(DeviceSession session, IQResponseEventHandler completedHandler)
        {
            IQResultHandler = completedHandler;
            AppUninstallTask uninstallTask = new AppUninstallTask(mPackageName, mSaveToDirectory, mUninstallOptions,
                new SyncCompletedHandler(UninstallCompleted), userState);
            uninstallTask.Start();
            // The progress handler is attached only after Start, so progress raised before this
            // subscription does not reach HandleProgressChanged.
            uninstallTask.ProgressChanged += new ProgressChangedEventHandler(HandleProgressChanged);
            mUninstallTask = uninstallTask;
            return uninstallTask;
        }

        protected override bool OnWork(object workUserState)
        {
            // Blocks until the inner task is done; Start(session, handler) must have run first or there is no task
            // to wait on.
            return WaitTaskDone(mUninstallTask);
        }
        public override void Cancel()
        {
            if (mUninstallTask != null)
            {
                mUninstallTask.Cancel();
            }
            base.Cancel();
            // Discards pending changes on the app item. This is the counterpart of AcceptChanges,
            // which UninstallCompleted calls on success.
            mAppItem.RejectChanges();
        }

        private void UninstallCompleted(object sender, SyncCompletedEventArgs e)
        {
            IQResponseType response;
            // Only Success commits the app item. Any result other than Success, Cancelled or
            // Timeout becomes an error response.
            switch (e.Result)
            {
                case SyncResult.Success:
                    {
                        mAppItem.AcceptChanges();
                        response = IQResponseType.response;
                        break;
                    }
                case SyncResult.Cancelled:
                    {
                        response = IQResponseType.cancelled;
                        break;
                    }
                case SyncResult.Timeout:
                    {
                        response = IQResponseType.timeout;
                        break;
                    }
                default:
                    response = IQResponseType.error;
                    break;
            }
            // Either handler may be null and is then skipped. The IQ handler gets this task's
            // userState, while the sync-item handler gets the original event args plus the action.
            if (IQResultHandler != null)
            {
                IQResultHandler(sender, new IQResponseEventArgs(response, userState));
            }
            if (SyncItemCompletedHandler != null)
            {
                SyncItemCompletedHandler(sender, new SyncItemCompletedEventArgs(e, SyncItemAction));
            }
            // Both handlers are called before Complete, so they see the outcome before this task
            // is marked done.
            Complete(e);

        }



    }
}
