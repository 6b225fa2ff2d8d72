using System;
using System.Collections.Generic;
using System.IO;
using Syromex.IOSDatabase.SMS;
using ZALRELIN.Device;

namespace App.Contacts
{
    /// <summary>
    /// A conversation of the backup's message database, by its chat rows (Record.Ids).
    /// </summary>
    internal abstract class ThreadRef : DataItem<IOSThreadRecord>
    {
        protected ThreadRef(IOSThreadRecord record) : base(record)
        {
        }

        public int Id
        {
            get { return Record.id; }
        }
    }

    /// <summary>
    /// A conversation and its messages; it selects its messages from the database.
    /// </summary>
    internal class SmsThread : ThreadRef, ISmsThread
    {
        private readonly SmsItemList items;

        public SmsThread(SmsManager manager, IOSThreadRecord record) : base(record)
        {
            items = new SmsItemList(manager, this);
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return items.Load(completed, userState);
        }

        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            task = null;
            return null;
        }

        public int MessageCount { get { return Record.msgcount; } }
        public int UnReadCount { get { return Record.unreadcount; } }
        public bool AllRead { get { return Record.read; } }
        public string Snippet { get { return Record.snippet; } }
        public DateTime Time { get { return Record.time; } }
        public string[] Numbers { get { return Record.numbers; } }
        public string DisplayName { get { return string.IsNullOrEmpty(Record.displayname) ? string.Join(", ", Record.numbers) : Record.displayname; } }
        public SmsContactName[] Names { get { return Record.names; } }
        public ISmsItemList Items { get { return items; } }
        public SmsItemList ItemList { get { return items; } }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }
    }

    /// <summary>
    /// The conversations of the backup, each loaded with its messages.
    /// </summary>
    internal class SmsThreadList : SyncDataItemListBase<SmsThread, ISmsThread>, ISmsThreadList
    {
        private readonly SmsManager manager;

        public SmsThreadList(SmsManager manager)
        {
            this.manager = manager;
        }

        protected override bool RunSync(AsyncTask task, object userState)
        {
            ListClear();
            string path = manager.Device.BackupInfo.SMSDBFullPath;
            if (!File.Exists(path))
                return false;
            using (MessageSession session = new MessageSession(path))
            {
                foreach (IOSThreadRecord record in session.GetThreads())
                {
                    SmsThread thread = new SmsThread(manager, record);
                    thread.ItemList.Fill(session.GetMessages(thread));
                    ListAdd(thread);
                }
            }
            AcceptChanges();
            return true;
        }

        public ISmsThread Add(int id)
        {
            throw new NotSupportedException();
        }

        public ISmsThread Add(int id, string[] numbers, DateTime lastTime)
        {
            throw new NotSupportedException();
        }

        public ISmsThread Find(int id)
        {
            foreach (SmsThread thread in this)
            {
                if (thread.Id == id)
                    return thread;
            }
            return null;
        }

        public ISmsThread Find(string[] numbers)
        {
            foreach (SmsThread thread in this)
            {
                if (new HashSet<string>(thread.Numbers).SetEquals(numbers))
                    return thread;
            }
            return null;
        }

        public bool Remove(ISmsThread value)
        {
            return base.Remove(value);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Messages of the backup: all of them, or those of one conversation.
    /// </summary>
    internal class SmsItemList : SyncDataItemListBase<SmsItem, ISmsItem>, ISmsItemList
    {
        private readonly SmsManager manager;
        private readonly SmsThread thread;

        public SmsItemList(SmsManager manager) : this(manager, null)
        {
        }

        public SmsItemList(SmsManager manager, SmsThread thread)
        {
            this.manager = manager;
            this.thread = thread;
        }

        protected override bool RunSync(AsyncTask task, object userState)
        {
            string path = manager.Device.BackupInfo.SMSDBFullPath;
            if (!File.Exists(path))
                return false;
            using (MessageSession session = new MessageSession(path))
            {
                Fill(thread == null ? session.GetMessages() : session.GetMessages(thread));
            }
            return true;
        }

        internal void Fill(IList<IOSSmsRecord> records)
        {
            ListClear();
            foreach (IOSSmsRecord record in records)
                ListAdd(new SmsItem(record));
            AcceptChanges();
            CurrentState = SyncState.Loaded;
        }

        public ISmsItem Add(SmsType SmsType, string numbers, string body)
        {
            throw new NotSupportedException();
        }

        public ISmsItem Find(int id)
        {
            foreach (SmsItem item in this)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }

        public bool Remove(ISmsItem value)
        {
            return base.Remove(value);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// One message of the backup. Its attachments stay in the backup (MessageSession.GetAttachments).
    /// </summary>
    internal class SmsItem : DataItem<IOSSmsRecord>, ISmsItem
    {
        private readonly AttachmentList attachments = new AttachmentList();

        public SmsItem(IOSSmsRecord record) : base(record)
        {
        }

        public int Id { get { return Record.id; } }
        public string Number { get { return Record.number; } set { Record.number = value; } }
        public string Subject { get { return Record.subject; } set { Record.subject = value; } }
        public string Body { get { return Record.text; } set { Record.text = value; } }
        public SmsType SmsType { get { return Record.smstype; } set { Record.smstype = value; } }
        public DateTime Time { get { return Record.time; } set { Record.time = value; } }
        public SmsSendState SendState { get { return Record.sendstate; } set { Record.sendstate = value; } }
        public string ContactId { get { return Record.contactid.ToString(); } set { int.TryParse(value, out Record.contactid); } }
        public int ThreadId { get { return Record.chat_id; } }
        public bool Locked { get { return Record.locked; } set { Record.locked = value; } }
        public bool Read { get { return Record.read; } set { Record.read = value; } }
        public IAttachmentList Attachments { get { return attachments; } }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }

        private class AttachmentList : List<IAttachment>, IAttachmentList
        {
            public IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType)
            {
                throw new NotSupportedException();
            }

            public IAttachment Find(object id)
            {
                return base.Find(attachment => attachment.Id.Equals(id));
            }

            public SyncState SyncState { get { return SyncState.Loaded; } }
            public MobileSyncSupports SyncSupports { get { return MobileSyncSupports.Read; } }
            public MobileSyncMethods SupportSyncMethods { get { return MobileSyncMethods.Load; } }
            public int SyncVersion { get { return 0; } }

            public IAsyncTask Load(SyncCompletedHandler completed, object userState)
            {
                return new DummyAsyncTask(true, completed, userState);
            }

            public IAsyncTask Save(SyncCompletedHandler completed, object userState)
            {
                throw new NotSupportedException();
            }

            public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
            {
                throw new NotSupportedException();
            }
        }
    }
}
