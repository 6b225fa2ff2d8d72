/*
 * Serves call-log data for a backup-backed device. It owns one CallLogList, which reads its
 * records through this manager's Device, and exposes that list as the call log. It also builds a
 * clear task that empties the list. Hangup throws, incoming-call subscriptions are ignored, and no
 * call capabilities are reported.
 */
using System;

using ZALRELIN.Device;

namespace App.Backup.Internal
{
    /// <summary>
    /// 通话记录管理器
    /// </summary>
    internal class BackupCallManager : ICallManager
    {
        private BackupDevice _device;
        private CallLogList _callItemList;

        public BackupCallManager(BackupDevice device)
        {
            _device = device;
            // The list keeps this manager so it can reach Device and its backup file manager when
            // it loads records.
            _callItemList = new CallLogList(this);
        }

        #region Private Interface

        public IAsyncTask CreateClearTask(SyncCompletedHandler completed, object userState)
        {
            // Only wraps DoClear in an AsyncTask; nothing is cleared until the returned task runs.
            AsyncTask task = new AsyncTask(DoClear, null, completed, userState);
            return task;
        }

        private bool DoClear(AsyncTask task, object userState)
        {
            _callItemList.ListClear();
            // After the clear the list is set to Loaded and its version is raised, so the empty
            // contents stand as the current loaded state.
            _callItemList.SyncState = SyncState.Loaded;
            ((DataItemListInternal)_callItemList).IncVersion();
            return true;
        }

        public BackupDevice Device
        {
            get { return _device; }
        }

        #endregion

        #region ICallManager 成员

        public ICallItemList CallLog
        {
            get { return _callItemList; }
        }

        public IAsyncTask Hangup(SyncCompletedHandler completed)
        {
            throw new NotSupportedException();
        }

        public event CallInEventHandler CallInNotification
        {
            // Handlers are accepted and dropped, so subscribers never receive a call-in
            // notification.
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
