/*
 * Serves the call log stored in a backup archive: it owns one CallLogList, gives it access to the
 * backup device through Device, and prepares it before saves. Live-call features are absent:
 * Hangup throws NotSupportedException, the incoming-call event drops every handler, and
 * capabilities report None.
 */
using System;
using ZALRELIN.Device;

namespace MobileSync
{
    internal class CallManager : ICallManager, IMobilePrepareSaveSync
    {
        private BackupMobileDevice _provider;
        private CallLogList _callLog;

        public CallManager(BackupMobileDevice provider)
        {
            _provider = provider;
            _callLog = new CallLogList(this);
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            // The task's work empties the list in memory without touching the file, marks it
            // Synced and bumps its version, then reports success.
            AsyncTask task = new AsyncTask(
                delegate(AsyncTask sender, object argument)
                {
                    _callLog.ListClear();
                    _callLog.SyncState = SyncState.Synced;
                    ((DataItemListInternal)_callLog).IncVersion();

                    return true;
                }, null, completed, userState);

            return task;
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Add:
                    // Adding needs no preparation, so it completes at once as a success.
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Change:
                    // A synced list is already current, so the change may go ahead; otherwise the
                    // list is first loaded from the archive and the caller's callback receives the
                    // load's result.
                    if (_callLog.SyncState == SyncState.Synced)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return _callLog.Load(completed, userState);
                    }

                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);
                default:
                    // Only Add, Change and Clear are handled; any other purpose throws.
                    throw new ArgumentOutOfRangeException(StringResources.LABEL_1);
            }
        }

        /// <summary>
        /// No check runs after saving; callers get null instead of a task.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public BackupMobileDevice Device
        {
            get { return _provider; }
        }

        #region ICallManager Members

        public ICallItemList CallLog
        {
            get { return _callLog; }
        }

        public IAsyncTask Hangup(SyncCompletedHandler completed)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Both accessors are empty, so subscribers are never kept and the event never fires.
        /// </summary>
        public event CallInEventHandler CallInNotification
        {
            add { }
            remove { }
        }

        public CallCapacitabilities Capacitabilities
        {
            get { return CallCapacitabilities.None; }
        }

        #endregion
    }
}
