/*
 * Loads a backup's call history into a list of CallLogItem objects and exposes it through the
 * call-list interface. A sync clears the list, picks the call database path from the session's iOS
 * version, wraps every record in a new item and accepts the changes, setting the sync state from
 * the outcome. Saving throws, so the list is only filled by sync or local Add.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

using Syromex.IOSDatabase.Calllogs;

namespace App.Contacts
{
    class CallLogList : SyncDataItemListBase<CallLogItem, ICallItem>, ICallItemList
    {
        private CallManager m_owner;

        public CallLogList(CallManager owner)
        {
            m_owner = owner;
        }

        protected override bool RunSync(AsyncTask task, object userState)
        {
            try
            {
                // The list is emptied first, so each sync replaces its contents and a failed load
                // leaves it empty.
                ListClear();
                // With full access the method reports success right after clearing, without
                // loading records or changing SyncState.
                if (m_owner.Session.IsFullAccess)
                    return true;

                bool result = CallLoadFromDevice();
                // set state
                this.SyncState = result ? ZALRELIN.Device.SyncState.Synced : ZALRELIN.Device.SyncState.Error;
                return result;
            }
            catch
            {
                this.SyncState = ZALRELIN.Device.SyncState.Error;
                return false;
            }
        }

        private bool CallLoadFromDevice()
        {
            try
            {

                string sDBFullPath;

                // iOS versions below 8, such as 7.1 or the 7.0 fallback, use CalllogDBFullPath;
                // 8.0 and later use the iOS 8 path.
                if(m_owner.Session.ProductVersion.Major < 8)
                    sDBFullPath = m_owner.Session.BackupInfo.CalllogDBFullPath;
                else
                    sDBFullPath = m_owner.Session.BackupInfo.CalllogDBFullPath_iOS8;

                using (Syromex.IOSDatabase.Calllogs.ICallLogDB db =
                    Syromex.IOSDatabase.Calllogs.CallLogDB.GetDB(m_owner.Session.ProductVersion, sDBFullPath))
                {
                    IList<BaseCalllogRecord> recordList = db.GetItems();
                    if (recordList != null)
                    {
                        foreach (BaseCalllogRecord record in recordList)
                        {
                            // Each record gets a new random id, so ids used with Find are not
                            // stable across syncs.
                            CallLogItem callLog = new CallLogItem(m_owner, record.number, record.time, record.duration, record.calltype);
                            ListAdd(callLog);
                        }
                        // AcceptChanges after the additions marks the loaded items as the
                        // baseline; a null record list returns false without it.
                        AcceptChanges();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                // Any exception while opening or reading the database becomes false, which RunSync
                // records as Error.
                return false;
            }
        }

        #region IMobileSync Members

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.ReadListSync | MobileSyncMethods.WriteListSync;
            }
        }

        #endregion

        public ICallItem Add(string number, DateTime time, TimeSpan duration, CallType calltype)
        {
            CallLogItem item = new CallLogItem(m_owner, number, time, duration, calltype);
            Add(item);
            return item;
        }

        /// <summary>
        /// Returns the first item with a matching Id, or null.
        /// </summary>
        public ICallItem Find(int id)
        {
            foreach (CallLogItem item in this)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// A backup is read-only.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        ICallItem ICallItemList.this[int index]
        {
            get { return this[index];}
        }

        void ICallItemList.RemoveAt(int index)
        {
            RemoveAt(index);
        }
    }
}
