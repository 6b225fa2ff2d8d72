/*
 * A list of SMS messages owned by one thread or by a manager, exposed through the SMS item list
 * interface. The constructors record the owning thread and manager. Lookup by id, removal and
 * indexing go to the base list, and the owning thread sets SyncState to Load after filling it. The
 * Save overload that takes a per-item callback throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace DeviceSync
{
    class ThreadSmsItems : DataItemList<SmsItem, ISmsItem>, ISmsItemList
    {
        private SmsManager manager;
        private SmsThread thread;
        private SyncState _SyncState;
        int IMobileReadSync.SyncVersion => base.SyncVersion;

        public ThreadSmsItems(SmsThread thread)
            : base()
        {
            this.thread = thread;
            // Relies on the thread's parent already being set; SmsThread assigns it before
            // creating this list.
            manager = thread.OwnerList;
        }
        public ThreadSmsItems(SmsManager manager) : base()
        {
            // The thread field stays null when the list is built from a manager.
            this.manager = manager;
        }
        public ISmsItem Add(SmsType SmsType, string numbers, string body)
        {
            return null;
        }

        void ISmsItemList.Clear()
        {
            base.Clear();
        }

        bool ISmsItemList.Remove(ISmsItem item)
        {
            return base.Remove(item);
        }

        void ISmsItemList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }
        public ISmsItem Find(int id)
        {
            // Linear scan in list order. The first item whose integer id equals id is returned,
            // and null if none matches.
            foreach (var item in this)
            {
                if ((item as IIntIdKeyDataItem).Id == id)
                {
                    return item as ISmsItem;
                }
            }
            return null;
        }

        ISmsItem ISmsItemList.this[int index] => base[index];

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return  MobileSyncMethods.Sync | MobileSyncMethods.Async; }
        }

        /// <summary>
        /// Any caller can set this. SmsThread sets it to Load after filling the list.
        /// </summary>
        public SyncState SyncState { get => _SyncState; set => _SyncState = value; }
        public MobileSyncSupports SyncSupports => MobileSyncSupports.Read; 
    }
}
