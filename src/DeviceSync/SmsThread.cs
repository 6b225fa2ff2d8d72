/*
 * Represents a conversation thread and wraps a thread record that supplies counts, snippet,
 * numbers and contact names. The constructor turns each stored message record into an SmsItem
 * inside a ThreadSmsItems list, then marks that list as loaded. Load starts an AsyncTask that
 * carries the caller's callback. SendSms throws NotSupportedException.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;

namespace DeviceSync
{
    class SmsThread : DataItem<ThreadRecord>, ISmsThread
    {
        private SmsManager parent;
        private ThreadSmsItems smsItemList;

        public SmsThread(SmsManager parent, ZALRELIN.Device.BlackBerry.ThreadRecord tr) : base()
        {
            this.parent = parent;
            this.Record = tr;

            // The list is created after parent is assigned, because the ThreadSmsItems constructor
            // reads the manager from this thread's OwnerList.
            smsItemList = new ThreadSmsItems(this);

            foreach (var item in tr.Items)
            {
                SmsItem si = new SmsItem(this, item);
                this.smsItemList.Add(si);
            }

            // Set after the loop, so the list reports Load only when all messages are in it.
            smsItemList.SyncState = SyncState.Load;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(completed, userState);

            task.Start();

            return task;
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }

        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            throw new NotSupportedException();
        }

        public SmsManager OwnerList => this.parent;

        public int MessageCount => this.Record.MessageCount;

        public int UnReadCount => this.Record.UnReadCount;

        /// <summary>
        /// True exactly when the record's unread count is zero.
        /// </summary>
        public bool AllRead => (UnReadCount == 0);

        public string Snippet => this.Record.Snippet;

        public DateTime Time => this.Record.Time;

        public string[] Numbers => this.Record.Numbers;

        public string DisplayName => this.Record.DisplayName;

        public SmsContactName[] Names => this.Record.NameArray;

        public ISmsItemList Items => this.smsItemList;

        public int Id => this.Record.Id;
    }
}
