/*
 * Models one SMS conversation. A ThreadRecord stores the thread id, numbers, totals, last snippet,
 * last time and resolved contact names, and an SmsItemList holds the thread's messages. Contact
 * names are resolved lazily the first time DisplayName or Names is read: each number is looked up
 * in the device's contact list through the owning manager, and the results are cached in the
 * record. SendSms adds a message to this thread's list and starts saving it. Save and Load return
 * null.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace Contacts
{
    class SmsThread : DataItem<SmsThread.ThreadRecord>, ISmsThread
    {
        SmsManager _smsManager = null;
        SmsItemList _items = null;
        #region ISmsThread 成员


        bool _bIsNewSyncItem = false;
        public bool IsPlaceholder
        {
            get { return _bIsNewSyncItem; }
        }

        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            if (!string.IsNullOrEmpty(toNumber) && !string.IsNullOrEmpty(content))
            {
                SmsItem smsItem = ItemList.AddMessage(smsType, toNumber, content);
                task = smsItem.SaveAsync(completed, null);
                return smsItem;
            }
            task = null;
            return null;
        }

        /// <summary>
        /// Builds one entry per number, in order. A number that matches a contact gets that
        /// contact's id and full name, and any other number gets an entry carrying only the number.
        /// A null or empty NumberList leaves ContactNames untouched.
        /// </summary>
        void ChangeSmsContactName()
        {
            if (Record.NumberList != null && Record.NumberList.Length > 0)
            {
                IContactList contacts = _smsManager.Device.ContactManager.Contacts;
                List<SmsContactName> names = new List<SmsContactName>();
                foreach (string number in Record.NumberList)
                {
                    IContact contact = contacts.FindByNumber(number);
                    if (contact != null)
                        names.Add(new SmsContactName() { Number = number, ContactId = contact.Id, ContactName = contact.FullName });
                    else
                        names.Add(new SmsContactName() { Number = number });
                }
                Record.ContactNames = names.ToArray();
            }
        }
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            return null;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return null;
        }
        #endregion

        #region Methods

        /// <summary>
        /// The thread's numbers and last time come from the caller, and IsPlaceholder stays false.
        /// </summary>
        internal SmsThread(SmsManager smsManager, int threadID, string[] numbers, DateTime time)
        {
            _smsManager = smsManager;
            _items = new SmsItemList(this);
            this.Record.ThreadId = threadID;
            this.Record.NumberList = numbers;
            this.Record.LastTime = time;
        }

        internal SmsThread(SmsManager smsManager, int threadID, string number)
            : this(smsManager, threadID, number, false)
        {
        }
        /// <summary>
        /// This constructor creates a single-number thread. LastTime keeps its default value.
        /// </summary>
        internal SmsThread(SmsManager smsManager, int threadID, string number, bool newSyncItem)
        {
            _smsManager = smsManager;
            _bIsNewSyncItem = newSyncItem;
            _items = new SmsItemList(this);
            Record.ThreadId = threadID;
            this.Record.NumberList = new string[] { number };
        }
        #endregion
        #region ISmsThread 成员


        ISmsItemList ISmsThread.Items
        {
            get { return _items; }
        }

        #endregion

        #region Properties

        public SmsItemList ItemList
        {
            get { return _items; }
        }

        internal SmsManager Manager
        {
            get { return _smsManager; }
        }

        public int Id
        {
            get { return this.Record.ThreadId; }
            internal set { this.Record.ThreadId = value; }
        }
        public bool AllRead
        {
            get { return this.Record.IsAllRead; }
        }

        public int UnReadCount
        {
            get { return this.Record.UnreadTotal; }
        }

        public int MessageCount
        {
            get { return this.Record.MessageTotal; }
        }





        public string[] Numbers
        {
            get { return this.Record.NumberList; }
        }

        public string DisplayName
        {
            get
            {
                // Resolution is retried on every read while no names are cached, for example when
                // NumberList is empty.
                if (this.Record.ContactNames == null || this.Record.ContactNames.Length == 0)
                    ChangeSmsContactName();
                // Only the first number's name is returned, so a thread with several numbers
                // displays the first participant.
                if (this.Record.ContactNames != null && this.Record.ContactNames.Length > 0)
                    return this.Record.ContactNames[0].ContactName;
                else
                    return string.Empty;
            }
        }

        public SmsContactName[] Names
        {
            get
            {
                if (this.Record.ContactNames == null || this.Record.ContactNames.Length == 0)
                    ChangeSmsContactName();
                return this.Record.ContactNames;
            }
        }

        /// <summary>
        /// This getter assumes NumberList is not null; an empty array yields an empty string.
        /// </summary>
        public string FirstNumber
        {
            get
            {
                if (this.Record.NumberList.Length > 0)
                    return this.Record.NumberList[0];
                return string.Empty;
            }
        }

        public string Snippet
        {
            get { return this.Record.LastSnippet; }
            internal set { this.Record.LastSnippet = value; }
        }

        public DateTime Time
        {
            get { return this.Record.LastTime; }
            internal set { this.Record.LastTime = value; }
        }
        #endregion
        #region Struct ThreadRecord

        public class ThreadRecord : DataRecord
        {
            public int ThreadId;
            public int MessageTotal = 0;
            public int UnreadTotal = 0;
            public string LastSnippet;
            public DateTime LastTime;
            public bool IsAllRead = false;
            public string[] NumberList;
            public SmsContactName[] ContactNames;
            public ThreadRecord()
            {
                // The default array has ten null slots. Both SmsThread constructors replace it
                // with their own numbers.
                NumberList = new string[10];
            }
        }
        #endregion
    }
}
