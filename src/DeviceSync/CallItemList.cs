/*
 * Holds the call log entries of one call manager and starts their loading. Load launches a
 * CallLogLoadTask on the manager's database path only while the manager's context is connected,
 * and sets the read state to LOADING. That task fills the manager's CallLogStore and sets its
 * SyncState to LOADED through the internal setter. ResetList returns the list to NOP and empties
 * it, saving throws, and the ICallItemList members forward to FindById and the base list.
 */
using System;
using ZALRELIN.Device;

namespace DeviceSync
{
    using ZALRELIN.Device.BlackBerry;

    class CallItemList : DataItemList<CallLogItem, ICallItem>, ICallItemList
    {
        private CallManager m_Manager;
        private SyncState m_ReadState;
        public CallItemList(CallManager manager)
        {
            m_Manager = manager;
        }

        internal void ResetList()
        {
            m_ReadState = ZALRELIN.Device.SyncState.NOP;
            ListClear();
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            if (m_Manager.Context.IsConnected)
            {
                m_ReadState = SyncState.LOADING;
                CallLogLoadTask task = new CallLogLoadTask(m_Manager, m_Manager.DatabasePath, m_Manager.Context.VersionKind, callback, userState);
                task.Start();
                return task;
            }
            // When the context is not connected, a plain AsyncTask is returned and the read state
            // is left unchanged. Either way the caller gets a task object.
            return new AsyncTask();
        }

        /// <summary>
        /// Both Save overloads throw NotSupportedException.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.ALL; }
        }

        public SyncState SyncState
        {
            get { return m_ReadState; }
            internal set { m_ReadState = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.SYNC_ALL_ITEMS | MobileSyncSupports.SYNC_ONE_ITEM; }
        }

        /// <summary>
        /// The item is built against this list's manager and appended before it is returned.
        /// </summary>
        public ICallItem Add(string number, DateTime time, TimeSpan duration, CallType calltype)
        {
            CallLogItem callItem = new CallLogItem(m_Manager, number, time, duration, calltype);
            Add(callItem);
            return callItem;
        }

        /// <summary>
        /// This is a linear scan comparing Id, with each entry cast to CallLogItem. It returns the
        /// first match, or null when nothing matches or the list is empty.
        /// </summary>
        public CallLogItem FindById(int id)
        {
            foreach (ICallItem item in this)
            {
                CallLogItem baseItem = (CallLogItem)item;
                if (baseItem.Id == id)
                {
                    return baseItem;
                }
            }

            return null;
        }

        #region ICallItemList Members

        /// <summary>
        /// The explicit interface members delegate to FindById and to the base list's RemoveAt and
        /// indexer.
        /// </summary>
        ICallItem ICallItemList.Find(int id)
        {
            return FindById(id);
        }

        void ICallItemList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        ICallItem ICallItemList.this[int index]
        {
            get { return base[index]; }
        }
        #endregion

        #region ICommonSync Members


        int IMobileReadSync.SyncVersion
        {
            get { return base.SyncVersion; }
        }

        #endregion
    }
}
