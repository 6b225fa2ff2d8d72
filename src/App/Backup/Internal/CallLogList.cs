/*
 * Holds the call-log items of a backup device. A load clears the list and rebuilds it from the
 * CalllogRecord entries that the device's file manager reads. Add and Find work only on the
 * in-memory list. Both Save overloads throw and no sync methods are advertised, so edits are never
 * written back.
 */
using System;

using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry.Serialization;

namespace App.Backup.Internal
{
    /// <summary>
    /// 通话记录集合。
    /// </summary>
    internal class CallLogList : ReadOnlyDataItemList<CallLogItem, ICallItem>, ICallItemList, IMobileListSync
    {
        private const String FriendlyName = "Calllogs.list";

        private BackupCallManager _callMgr = null;

        public CallLogList(BackupCallManager callMgr)
        {
            _callMgr = callMgr;
        }

        /// <summary>
        /// 在这里加载记录集。
        /// </summary>
        protected override bool ExecuteTask(AsyncTask task, object userState)
        {
            // Clearing first makes a reload replace the earlier contents instead of appending to
            // them.
            base.ListClear();
            CalllogRecord[] serialization = _callMgr.Device.FileManager.ReadRecords<CalllogRecord>();
            // When ReadRecords gives null the list stays empty and the load still reports success.
            if (serialization != null)
            {
                foreach (CalllogRecord record in serialization)
                {
                    CallLogItem item = new CallLogItem(_callMgr, record);
                    base.ListAdd(item);
                    // Each item read from the file accepts its changes right after being added, so
                    // it starts from its loaded state.
                    item.AcceptChanges();
                }
            }
            return true;
        }

        #region IMobileListSync 成员

        /// <summary>
        /// Counts only items created by Add and starts at 1, so the first Add gets Id 1 and the
        /// second gets 2; the Ids of loaded items are never consulted.
        /// </summary>
        private int _lastId = 0;
        public ICallItem Add(String number, DateTime time, TimeSpan duration, CallType calltype)
        {
            CallLogItem record = new CallLogItem(_callMgr, number, time, duration, calltype);
            record.Id = ++_lastId;

            this.Add(record);
            return record;
        }

        public ICallItem Find(int id)
        {
            ICallItem ret = null;
            // A linear scan that returns the first item with a matching Id, or null when none
            // matches, so with duplicate Ids the earlier item wins.
            foreach (ICallItem item in this)
            {
                if (item.Id == id)
                {
                    ret = item;
                    break;
                }
            }

            return ret;
        }

        #endregion

        #region IMobileSync 成员

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.None; }
        }

        #endregion

        #region IMobileReadSync 成员

        public IAsyncTask Save(SyncCompletedHandler completed, Object userState)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region ICallItemList 成员

        void ICallItemList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        ICallItem ICallItemList.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        #endregion
    }
}
