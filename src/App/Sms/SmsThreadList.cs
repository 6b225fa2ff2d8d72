using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    /// <summary>
    /// The phone's SMS threads, loaded page by page from the agent (ThreadEvent); changed threads are saved
    /// through the manager's queue, in one batch inside a transaction.
    /// </summary>
    class SmsThreadList : DataItemList<SmsThreadItem, ISmsThread>, ISmsThreadList
    {
        private SmsManager manager;
        private SyncState syncState;

        public SmsThreadList(SmsManager manager)
        {
            this.manager = manager;
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
            set { this.syncState = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.ReadWrite; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load | MobileSyncMethods.ItemSave | MobileSyncMethods.Transaction; }
        }

        /// <summary>
        /// The phone's SMS count from its statistics.
        /// </summary>
        public IStatItem StatItem
        {
            get { return this.manager.Device.Statistics.Sms; }
        }

        public SyncState StatSyncState
        {
            get { return ((StatItem)StatItem).IsDirtied ? SyncState.WaitForSync : SyncState.Success; }
        }

        /// <summary>
        /// The SMS count changed: the statistics are read again when next asked.
        /// </summary>
        public void MarkStatDirty()
        {
            ((StatItem)StatItem).IsDirtied = true;
        }

        /// <summary>
        /// The threads changed on the phone: the list is loaded again when next needed.
        /// </summary>
        public void Invalidate()
        {
            this.syncState = SyncState.WaitForSync;
            MarkStatDirty();
        }

        public void ResetThreads()
        {
            ListClear();
            this.syncState = SyncState.None;
        }

        public SmsThreadItem FindById(int id)
        {
            foreach (SmsThreadItem thread in this)
            {
                if (thread.Id == id)
                {
                    return thread;
                }
            }
            return null;
        }

        /// <summary>
        /// A thread that the phone reported (with a received message) and the list did not hold yet.
        /// </summary>
        public SmsThreadItem CreateThread(int id, string number, int contactId, string contactName, string snippet, DateTime time)
        {
            SmsThreadItem thread = new SmsThreadItem(this.manager, id, number, contactId, snippet, contactName, time);
            ListAdd(thread);
            return thread;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            this.syncState = SyncState.Loading;
            return this.manager.Session.GetThreads(OnThreadsLoaded, completed, userState);
        }

        private void OnThreadsLoaded(object sender, IQResponseEventArgs e)
        {
            if (e.State != IQResponseType.response)
            {
                this.syncState = SyncState.Faulted;
                return;
            }
            SmsThreadResponse response = e.GetResponse<SmsThreadResponse>();
            lock (SyncRoot)
            {
                if (response.IsFirstPage)
                {
                    ListClear();
                }
                if (response.items != null)
                {
                    foreach (SmsThreadResponse.SmsThreadNode node in response.items)
                    {
                        SmsThreadItem thread = new SmsThreadItem(this.manager, node);
                        ListAdd(thread);
                        thread.AcceptChanges();
                    }
                }
            }
            if (response.IsLastPage)
            {
                this.syncState = SyncState.Success;
                IncVersion();
            }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return Save(completed, null, userState);
        }

        /// <summary>
        /// Sends each changed thread in one batch request.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
        {
            List<PageReadTask> tasks = new List<PageReadTask>();
            foreach (SmsThreadItem thread in GetChanges())
            {
                PageReadTask task = thread.SubmitChanges(itemCompleted, userState);
                if (task != null)
                {
                    tasks.Add(task);
                }
            }
            SmsUpdateTask update = new SmsUpdateTask(this.manager, tasks.ToArray(), completed, userState);
            update.Start();
            return update;
        }

        public ISmsThread Add(int id)
        {
            return Add(id, new string[0], DateTime.Now);
        }

        public ISmsThread Add(int id, string[] numbers, DateTime lastTime)
        {
            SmsThreadItem thread = new SmsThreadItem(this.manager, id, numbers, lastTime);
            Add(thread);
            return thread;
        }

        public ISmsThread Find(int id)
        {
            return FindById(id);
        }

        public ISmsThread Find(string[] numbers)
        {
            foreach (SmsThreadItem thread in this)
            {
                if (thread.Numbers != null && numbers != null && thread.Numbers.SequenceEqual(numbers))
                {
                    return thread;
                }
            }
            return null;
        }

        void ISmsThreadList.Clear()
        {
            Clear();
        }

        bool ISmsThreadList.Remove(ISmsThread item)
        {
            return Remove(item);
        }

        void ISmsThreadList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        ISmsThread ISmsThreadList.this[int index]
        {
            get { return this[index]; }
        }
    }

    /// <summary>
    /// The messages of one thread, or of every thread for the manager's thread 0.
    /// </summary>
    class SmsItemList : DataItemList<SmsMessage, ISmsItem>, ISmsItemList
    {
        private SmsThreadItem thread;
        private SyncState syncState;

        public SmsItemList(SmsThreadItem thread)
        {
            this.thread = thread;
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.ReadWrite; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load | MobileSyncMethods.ItemSave | MobileSyncMethods.Transaction; }
        }

        public int UnreadItemCount
        {
            get { return this.Count(message => !message.Read); }
        }

        /// <summary>
        /// A new message of this thread, waiting to be sent or saved.
        /// </summary>
        public SmsMessage CreateItem(SmsType type, string number, string body)
        {
            SmsMessage message = new SmsMessage(this.thread, number, body, type);
            Add(message);
            return message;
        }

        public SmsMessage FindById(int id)
        {
            foreach (SmsMessage message in this)
            {
                if (message.Id == id)
                {
                    return message;
                }
            }
            return null;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            this.syncState = SyncState.Loading;
            DeviceSession session = this.thread.Sender;
            return this.thread.Id == 0
                ? session.GetSms(OnMessagesLoaded, completed, userState)
                : session.GetSms(this.thread.Id, OnMessagesLoaded, completed, userState);
        }

        private void OnMessagesLoaded(object sender, IQResponseEventArgs e)
        {
            if (e.State != IQResponseType.response)
            {
                this.syncState = SyncState.Faulted;
                return;
            }
            SmsResponse response = e.GetResponse<SmsResponse>();
            lock (SyncRoot)
            {
                if (response.IsFirstPage)
                {
                    ListClear();
                }
                if (response.items != null)
                {
                    foreach (SmsResponse.SmsNode node in response.items)
                    {
                        SmsMessage message = new SmsMessage(this.thread, node);
                        ListAdd(message);
                        message.AcceptChanges();
                    }
                }
            }
            if (response.IsLastPage)
            {
                this.syncState = SyncState.Success;
                IncVersion();
            }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return Save(completed, null, userState);
        }

        /// <summary>
        /// Sends each changed message in one batch request.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
        {
            List<PageReadTask> tasks = new List<PageReadTask>();
            foreach (SmsMessage message in GetChanges())
            {
                PageReadTask task = message.DispatchSync(itemCompleted, userState);
                if (task != null)
                {
                    tasks.Add(task);
                }
            }
            SmsUpdateTask update = new SmsUpdateTask(this.thread.Context, tasks.ToArray(), completed, userState);
            update.Start();
            return update;
        }

        public ISmsItem Add(SmsType type, string numbers, string body)
        {
            return CreateItem(type, numbers, body);
        }

        public ISmsItem Find(int id)
        {
            return FindById(id);
        }

        void ISmsItemList.Clear()
        {
            Clear();
        }

        bool ISmsItemList.Remove(ISmsItem item)
        {
            return Remove(item);
        }

        void ISmsItemList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        ISmsItem ISmsItemList.this[int index]
        {
            get { return this[index]; }
        }
    }
}
