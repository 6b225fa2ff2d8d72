using System;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry.Serialization;

namespace App.Backup.Internal
{
    /// <summary>
    /// One conversation of the backup, over its thread record; SmsThreadList fills its messages
    /// when the threads are loaded.
    /// </summary>
    internal class SmsThread : DummyAsyncDataItem<MsgThreadRecord>, ISmsThread
    {
        private SmsManager manager;
        private SmsItemList itemList;

        public SmsThread(SmsManager manager, MsgThreadRecord record)
        {
            this.manager = manager;
            Record = record;
            itemList = new SmsItemList(this);
        }

        public SmsThread(SmsManager manager, int threadId, string[] numbers, DateTime time)
            : this(manager, new MsgThreadRecord { Id = threadId, Numbers = numbers, Time = time, AllRead = true, Items = new MsgItemRecord[0] })
        {
        }

        public SmsThread(SmsManager manager, int threadId, string numbers, int messageCount, string snippet, string displayName, DateTime time)
            : this(manager, threadId, numbers.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), time)
        {
            Record.MessageCount = messageCount;
            Record.Snippet = snippet;
            Record.DisplayName = displayName;
        }

        public SmsManager Manager
        {
            get { return manager; }
        }

        public SmsItemList ItemList
        {
            get { return itemList; }
        }

        public int Id
        {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        public int MessageCount
        {
            get { return Record.MessageCount; }
        }

        public int UnReadCount
        {
            get { return Record.UnReadCount; }
        }

        public bool AllRead
        {
            get { return Record.AllRead; }
        }

        public string Snippet
        {
            get { return Record.Snippet; }
        }

        public DateTime Time
        {
            get { return Record.Time; }
        }

        public string[] Numbers
        {
            get { return Record.Numbers; }
        }

        public string DisplayName
        {
            get { return Record.DisplayName; }
        }

        public SmsContactName[] Names
        {
            get { return new SmsContactName[0]; }
        }

        public ISmsItemList Items
        {
            get { return itemList; }
        }

        /// <summary>
        /// The messages are read with the threads, so this completes at once.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(true, completed, userState);
        }

        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            task = null;
            return null;
        }

        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
        {
            return CreateDummyTask(completed, userState);
        }
    }

    /// <summary>
    /// One message of a backup thread, over its message record.
    /// </summary>
    internal class SmsItem : DummyAsyncDataItem<MsgItemRecord>, ISmsItem
    {
        private SmsThread thread;
        private string subject;

        public SmsItem(SmsThread thread, MsgItemRecord record)
        {
            this.thread = thread;
            Record = record;
        }

        public SmsThread Thread
        {
            get { return thread; }
        }

        /// <summary>
        /// Classic backups carry no message attachments.
        /// </summary>
        public IAttachmentList Attachments
        {
            get { return null; }
        }

        public int Id
        {
            get { return Record.Id; }
        }

        public string Number
        {
            get { return Record.Number; }
            set { Record.Number = value; }
        }

        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }

        public string Body
        {
            get { return Record.Content; }
            set { Record.Content = value; }
        }

        public SmsType SmsType
        {
            get { return Record.SmsType; }
            set { Record.SmsType = value; }
        }

        public DateTime Time
        {
            get { return Record.Time; }
            set { Record.Time = value; }
        }

        public SmsSendState SendState
        {
            get { return Record.SendState; }
            set { Record.SendState = value; }
        }

        public string ContactId
        {
            get { return Record.ContactId; }
            set { Record.ContactId = value; }
        }

        public int ThreadId
        {
            get { return Record.ThreadId; }
        }

        public bool Locked
        {
            get { return Record.Locked; }
            set { Record.Locked = value; }
        }

        public bool Read
        {
            get { return Record.Read; }
            set { Record.Read = value; }
        }

        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
        {
            return CreateDummyTask(completed, userState);
        }
    }

    /// <summary>
    /// The messages of one backup thread.
    /// </summary>
    internal class SmsItemList : ReadOnlyDataItemList<SmsItem, ISmsItem>, ISmsItemList
    {
        private SmsThread thread;

        public SmsItemList(SmsThread thread)
        {
            this.thread = thread;
        }

        /// <summary>
        /// The thread list fills the messages, so there is nothing more to read.
        /// </summary>
        protected override bool ExecuteTask(AsyncTask task, object userState)
        {
            return true;
        }

        public ISmsItem Add(SmsType smsType, string numbers, string body)
        {
            SmsItem item = new SmsItem(thread, new MsgItemRecord { SmsType = smsType, Number = numbers, Content = body, Time = DateTime.Now, ThreadId = thread.Id });
            Add(item);
            return item;
        }

        public ISmsItem Find(int id)
        {
            foreach (SmsItem item in ToArray())
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }

        void ISmsItemList.Clear()
        {
            base.Clear();
        }

        bool ISmsItemList.Remove(ISmsItem value)
        {
            return base.Remove(value);
        }

        void ISmsItemList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        ISmsItem ISmsItemList.this[int index]
        {
            get { return base[index]; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.None; }
        }
    }
}
