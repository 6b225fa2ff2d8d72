/*
 * Keeps the device's SMS threads, with their messages and attachments, in memory. They are loaded
 * and saved as one stored object through the device file manager. Two sync states run side by
 * side: the base list state, and statSyncState for the message count and total attachment size
 * that LoadStat gathers. LoadStat and ExecuteLoad both rebuild the list through LoadData, and
 * ExecuteSync rebuilds the stored object from the in-memory threads before saving.
 */
using System;
using ZALRELIN.Device;

namespace MobileSync
{ 

    /// <summary>
    /// SmsThreadList
    /// </summary>
    class SmsThreadList : DataItemListSyncBase<SmsThread, ISmsThread>, ISmsThreadList, IMobileStatistics
    {
        const string mobileStatFilePath = "Messages.list";
        private SmsManager manager;
        /// <summary>
        /// Highest thread id loaded or handed out; LoadData only raises it and the create methods
        /// increment it before use, so new ids stay above every loaded one.
        /// </summary>
        int id = 0;

        StatItem statItem;
        SyncState statSyncState = SyncState.Unload;
                
        internal SmsThreadList(SmsManager manager)
        {
            this.manager = manager;
            this.statItem = new StatItem();
        }
        #region IMobileListStat Members

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            // Statistics already loaded: a finished task with true is returned and nothing is read
            // again.
            if(statSyncState==SyncState.Loaded)
            {
                return new DummyAsyncTask(true, completed, userState);
            }
            statSyncState = SyncState.Loading;

            AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(LoadWorkMethod), null, completed, userState);
            task.Start();
            return task;
        }

        private bool LoadWorkMethod(AsyncTask task, object state)
        {
            // Example: two threads with 2 and 1 messages, one of which has a single 100-byte
            // attachment, give a count of 3 and a size of 100.
            int count = 0;
            long size = 0;
            SmsThreadList2 threadList = manager.DataStore.FileManagerInternal.LoadObject<SmsThreadList2>(StringTable.GetString(1331));
            if (threadList != null)
            {
                foreach (SmsThread2 thread in threadList.Threads)
                {
                    count += thread.Items.Length;
                    foreach (SmsMessage item in thread.Items)
                    {
                        if (item.Attachments != null)
                        {
                            foreach (MessageAttachment attachment in item.Attachments)
                            {
                                size += attachment.Size;
                            }
                        }
                    }
                }
                // The same loaded object also rebuilds the list, and the list state is set to
                // Loaded as well.
                LoadData(threadList);
                base.syncState = SyncState.Loaded;
            }

            // Reached also when nothing was stored: the statistics are then marked loaded with a
            // count and size of 0, while the list state is left as it was.
            statSyncState = SyncState.Loaded;

            statItem.Count = count;
            statItem.Size = size;
            statItem.IsDirtied = false;
            return true;
        }
        private void LoadData(SmsThreadList2 threadList)
        {
            // The list is emptied first, so a null result leaves no threads.
            base.ListClear();

            if (threadList != null)
            {
                foreach (SmsThread2 item in threadList.Threads)
                {
                    SmsThread thread = new SmsThread(manager, item);
                    base.ListAdd(thread);
                    if (thread.Id > this.id)
                    {
                        this.id = thread.Id;
                    }
                    // Each thread and each message is added with ListAdd and then accepted, so
                    // data read from storage starts accepted.
                    thread.AcceptChanges();
                    foreach (SmsMessage sms in item.Items)
                    {
                        SmsItem smsItem = new SmsItem(thread, sms);
                        thread.ItemList.ListAdd(smsItem);
                        smsItem.AcceptChanges();
                    }
                }
            }
        }

        #endregion
        protected override bool ExecuteLoad(AsyncTask task, object state)
        {
            // Unlike LoadWorkMethod, this path leaves the statistics and their state untouched.
            SmsThreadList2 threadList = manager.DataStore.FileManagerInternal.LoadObject<SmsThreadList2>(StringTable.GetString(1331));

            LoadData(threadList);

            return true;
        }
        protected override bool ExecuteSync(AsyncTask task, object state)
        {
            SmsThreadList2 threadList = new SmsThreadList2();
            threadList.Threads = base.GetRecords<SmsThread2>();
            foreach (SmsThread thread in this)
            {
                SmsThread2 threadRecord = thread.Record;
                // Each thread record gets its messages, and each message record gets its
                // attachments. The count and all-read flag come from the in-memory lists, so a
                // thread with 4 messages, 1 unread, stores MessageCount 4 and AllRead false.
                threadRecord.Items = thread.ItemList.GetRecords<SmsMessage>();
                foreach (SmsItem smsItem in thread.ItemList)
                {
                    SmsMessage message = smsItem.Record;
                    message.Attachments = smsItem.Attachments.GetRecords<MessageAttachment>();
                }

                threadRecord.MessageCount = thread.ItemList.Count;
                threadRecord.AllRead = thread.UnReadCount == 0;
            }

            bool saved = manager.DataStore.FileManagerInternal.SaveObject(StringTable.GetString(1331), threadList);
            // Changes are accepted only after a successful save, so a failed save keeps them
            // pending for the next sync.
            if (saved)
            {
                base.AcceptChanges();
            }
            return saved;
        }

        #region ISmsThreadList 成员

        ISmsThread ISmsThreadList.Find(int threadId)
        {
            return this.FindById(threadId);
        }

        public SmsThread FindById(int threadId)
        {
            foreach (SmsThread thread in this)
            {
                if (thread.Id == threadId)
                {
                    return thread;
                }
            }
            return null;
        }

        ISmsThread ISmsThreadList.Find(string[] members)
        {
            return this.FindByNumbers(members);
        }

        public SmsThread FindByNumbers(string[] members)
        {
            foreach (SmsThread thread in this)
            {
                // The first thread whose numbers match under StringUtils.StringArrayEquals is
                // returned, or null when none does.
                if (StringUtils.StringArrayEquals(thread.Numbers, members))
                {
                    return thread;
                }
            }
            return null;
        }

        ISmsThread ISmsThreadList.Add(int threadId, string[] numbers, DateTime timeOfLastMessage)
        {
            SmsThread thread = new SmsThread(manager, threadId, numbers, timeOfLastMessage);
            // The given threadId goes to the constructor, but Id is then taken from the list
            // counter; with a highest id of 5 the new thread gets 6.
            thread.Id = ++this.id;
            this.Add(thread);
            return thread;
        }

        ISmsThread ISmsThreadList.Add(int threadId)
        {
            return this.CreateThread(threadId, string.Empty, 0, string.Empty, string.Empty, DateTime.Now);
        }

        public SmsThread CreateThread(int threadId, string number, int contactId, string displayName, string snippet, DateTime timeOfLastMessage)
        {
            SmsThread thread = new SmsThread(manager, threadId, number, contactId, displayName, snippet, timeOfLastMessage);
            thread.Id = ++this.id;
            this.Add(thread);
            return thread;
        }

        #endregion

        #region IMobileStatistics Members

        public IStatItem StatItem
        {
            get
            {
                return statItem;
            }
        }

        #endregion

        /// <summary>
        /// State of the statistics, separate from the base list state; SmsManager.SMSCount reads
        /// it.
        /// </summary>
        public SyncState SyncState2
        {
            get
            {
                return statSyncState;
            }
        }

        #region ISmsThreadList 成员
        void ISmsThreadList.Clear()
        {
            base.Clear();
        }

        bool ISmsThreadList.Remove(ISmsThread item)
        {
            return base.Remove(item);
        }

        void ISmsThreadList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        ISmsThread ISmsThreadList.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        #endregion
    }
}
