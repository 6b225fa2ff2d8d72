/*
 * Holds the messages of one SmsThread and keeps that thread's change state in step with them, so
 * adding, deleting or changing a message marks the thread modified. New messages get ids from a
 * per-list counter and are stamped as sent with the current time. Loading and saving do no work
 * here, because SmsThreadList reads and writes messages together with their threads.
 */
using System;
using ZALRELIN.Device;

namespace MobileSync
{
    class SmsItemList : DataItemListSyncBase<SmsItem, ISmsItem>, ISmsItemList
    {
        private SmsThread thread;
        /// <summary>
        /// Highest id handed out or seen so far; CreateItem only ever raises it.
        /// </summary>
        int id = 0;

        internal SmsItemList(SmsThread thread)
        {
            this.thread = thread;
        }

        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);
            switch (e.Action)
            {
                case DataItemAction.Add:
                case DataItemAction.Delete:
                case DataItemAction.Change:
                    // Only an Unchanged thread is moved to modified, so any other state the thread
                    // already has is left as it is.
                    if (this.thread.ItemState == DataItemState.Unchanged)
                    {
                        this.thread.SetModified();
                    }
                    break;
            }
        }

        #region ISmsItemList 成员

        ISmsItem ISmsItemList.Find(int smsId)
        {
            return this.FindById(smsId);
        }

        public SmsItem FindById(int smsId)
        {
            foreach (SmsItem item in this)
            {
                if (item.Id == smsId)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Ids are numbered from 1 within this list only, so two threads may each hold a message
        /// with the same id. A new id follows the highest one already in the list.
        /// </summary>
        public SmsItem CreateItem()
        {
            SmsItem newItem = new SmsItem(thread);
            // Example: items with ids 3 and 7 and a counter of 0 give a counter of 7 and a new id
            // of 8; if that item is then removed, the counter stays 8 and the next id is 9.
            foreach (SmsItem item in this)
            {
                if (item.Id > this.id)
                {
                    this.id = item.Id;
                }
            }
            newItem.Id = ++this.id;

            this.Add(newItem);


            return newItem;
        }
        public SmsItem CreateSmsItem(SmsType smsType, string number, string body)
        {
            SmsItem smsItem = this.CreateItem();
            smsItem.SmsType = smsType;
            smsItem.Number = number;
            smsItem.Body = body;
            smsItem.Time = PathHelper.ToUtc(DateTime.Now);
            // Every message made here is marked Sent whatever its smsType.
            smsItem.SendState = SmsSendState.Sent;

            return smsItem;
        }

        ISmsItem ISmsItemList.Add(SmsType smsType, string number, string body)
        {
            return this.CreateSmsItem(smsType, number, body);
        }

        public int UnreadCount
        {
            get
            {
                int unreadCount = 0;
                // Counts items whose Read is false; an empty list gives 0.
                foreach (ISmsItem item in this)
                {
                    if (!item.Read)
                    {
                        unreadCount++;
                    }
                }
                return unreadCount;
            }
        }

        #endregion

        #region ISmsItemList 成员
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

        ISmsItem ISmsItemList.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        #endregion

        /// <summary>
        /// Both report success without work, since SmsThreadList writes and reads these messages
        /// with their threads.
        /// </summary>
        protected override bool ExecuteSync(AsyncTask task, object state)
        {
            return true;
        }

        protected override bool ExecuteLoad(AsyncTask task, object state)
        {
            return true;
        }

    }
}
