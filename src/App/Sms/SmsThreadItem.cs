/*
 * Represents one SMS conversation thread on a connected device, keeping its fields in a
 * ThreadRecord and resolving the thread's phone numbers to contact names through the device's
 * contact list. An item is built from a device response node, from a list of numbers, or from a
 * single number with optional contact details. Load either rebuilds the summary from the local
 * message list when Id is 0 or sends a read query and copies the first returned node. Save and
 * SubmitChanges turn the item's state into an update packet, and the matching completion handler
 * assigns the id, recounts read messages or invalidates the manager's thread list.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    /// <summary>
    /// A data item whose whole state sits in its ThreadRecord. The public properties read and write
    /// that record directly, and the Added, Modified and Deleted states decide what SubmitChanges
    /// sends.
    /// </summary>
    class SmsThreadItem : DataItem<SmsThreadItem.ThreadRecord>, ISmsThread, IDataItem, IIntIdKeyDataItem, IMobileItemSync
    {
        private SmsManager mDevice;
        private SmsItemList mSmsItemList;
        /// <summary>
        /// Set only from the allRead constructor argument and returned by IsPlaceholder; nothing
        /// else in this class changes it.
        /// </summary>
        private bool smsProcessed;

        /// <summary>
        /// Builds the item from a device node, resolves contact names for the node's numbers, and
        /// may raise the manager's thread id counter.
        /// </summary>
        internal SmsThreadItem(SmsManager device,
            SmsThreadResponse.SmsThreadNode node)
        {
            mDevice = device;
            mSmsItemList = new SmsItemList(this);

            this.Record.CopyFromNode(node);
            this.GetNamesFromNumbers();
            // When a device id passes the counter, the counter jumps to that id plus 1000. For
            // example, node id 42 against a counter of 10 gives 1042. An id equal to or below the
            // counter leaves it unchanged.
            if (node.id > device.CurrentSmsThreadId)
            {
                device.CurrentSmsThreadId = node.id + 1000;
            }
        }
        /// <summary>
        /// Message count, unread count and snippet keep their defaults here; only id, numbers and
        /// time are set before names are resolved.
        /// </summary>
        internal SmsThreadItem(SmsManager device,
            int id, string[] numbers, DateTime time)
        {
            mDevice = device;
            mSmsItemList = new SmsItemList(this);

            this.Record.id = id;
            this.Record.numbers = numbers;
            this.Record.time = time;

            this.GetNamesFromNumbers();
        }
        internal SmsThreadItem(SmsManager device,
            int id, string number, int contactId, string snippet, string contactName, DateTime time)
            : this(device, id, number, contactId, snippet, contactName, time, false)
        {
        }
        /// <summary>
        /// Builds a single-recipient thread. A contact found by number replaces both the given
        /// contactId and the empty name. When a name is supplied, no lookup is made and the given
        /// contactId is kept as is.
        /// </summary>
        internal SmsThreadItem(SmsManager device,
            int id, string number, int contactId, string snippet, string contactName, DateTime time, bool allRead)
        {
            mDevice = device;
            mSmsItemList = new SmsItemList(this);
            this.smsProcessed = allRead;

            this.Record.id = id;
            this.Record.snippet = snippet;
            this.Record.time = time;

            string cName = contactName;
            if (string.IsNullOrEmpty(cName))
            {
                if (!string.IsNullOrEmpty(number))
                {
                    IContact cc = device.Device.ContactManager.Contacts.FindByNumber(number);
                    if (cc != null)
                    {
                        contactId = cc.Id;
                        cName = cc.FullName;
                    }
                }
            }
            // Numbers and names always get exactly one element here, even when number is null or
            // empty.
            this.Record.numbers = new string[] { number };
            this.Record.names = new SmsContactName[] { 
                new SmsContactName() { Number = number, ContactId = contactId, ContactName = cName } 
            };
        }

        /// <summary>
        /// Produces one SmsContactName per number, in the same order. Unmatched numbers carry only
        /// the number. When numbers is null or empty, the existing names array is left untouched
        /// rather than cleared.
        /// </summary>
        private void GetNamesFromNumbers()
        {
            if (this.Record.numbers != null)
            {
                if (this.Record.numbers.Length > 0)
                {
                    ContactList cContacts = this.mDevice.Device.ContactManager.Contacts;
                    List<SmsContactName> names = new List<SmsContactName>();
                    foreach (string number in this.Record.numbers)
                    {
                        IContact foundIContact = cContacts.FindByNumber(number);
                        SmsContactName sName;
                        if (foundIContact != null)
                        {
                            sName = new SmsContactName
                            {
                                Number = number,
                                ContactId = foundIContact.Id,
                                ContactName = foundIContact.FullName,
                            };
                        }
                        else
                        {
                            sName = new SmsContactName { Number = number };
                        }
                        names.Add(sName);
                    }
                    this.Record.names = names.ToArray();
                }
            }
        }

        /// <summary>
        /// Id 0 sends no query. The summary is recomputed from the in-memory message list, unless
        /// the item is detached.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            if (this.Id == 0)
            {
                if (this.ItemState != DataItemState.Detached)
                {
                    //get all smsmessage in this thread
                    int count = this.mSmsItemList.Count;
                    if (count > 0)
                    {
                        // The last list entry supplies the snippet and time. With 3 messages,
                        // index 2 is used, msgCount becomes 3 and unreadCount comes from the list.
                        ISmsItem lastItem = this.mSmsItemList[count - 1];
                        this.Record.msgCount = count;
                        this.Record.unreadCount = this.mSmsItemList.UnreadItemCount;
                        this.Record.snippet = lastItem.Body;
                        this.Record.time = lastItem.Time;
                    }
                    else
                    {
                        //There is no message in this thread
                        this.Record.msgCount = 0;
                        this.Record.unreadCount = 0;
                        this.Record.snippet = string.Empty;
                        this.Record.time = DateTime.MinValue;
                        this.Record.numbers = new string[0];
                        this.Record.names = new SmsContactName[0];
                    }
                }

                // Both branches hand back a task, so callers can treat local and remote loads
                // alike.
                return new DummyAsyncTask(true, completed, userState);
            }
            else
            {
                return this.Sender.SendAsync(new IQPacket(IQPacketType.get,
                    new SmsThreadQuery(MediaAction.read, this.Id)), this.OnLoadCompleted, 
                    completed, userState);
            }
        }

        /// <summary>
        /// Only a successful response changes the record. Of the returned nodes, only the first is
        /// copied and the rest are ignored.
        /// </summary>
        private void OnLoadCompleted(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                SmsThreadResponse response = args.GetResponse<SmsThreadResponse>();
                // CopyFromNode does not refresh names, so names from earlier remain until they are
                // empty and reread through Names or DisplayName.
                if (response.items != null && response.items.Length > 0)
                {
                    SmsThreadResponse.SmsThreadNode node = response.items[0];
                    this.Record.CopyFromNode(node);
                    this.AcceptChanges();
                }
                else if (this.ItemState != DataItemState.Detached)
                {
                    // no sms belongs to this thread. 
                    if (this.mSmsItemList.Count == 0)
                    {
                        // The clearing only happens when the device returned nothing and no
                        // messages are held locally. Otherwise the record is left as it was.
                        this.BeginEdit();
                        //no SMS in this sms thread.
                        this.Record.msgCount = 0;
                        this.Record.unreadCount = 0;
                        this.Record.snippet = string.Empty;
                        this.Record.time = DateTime.MinValue;
                        this.Record.numbers = new string[0];
                        this.Record.names = new SmsContactName[0];
                        this.EndEdit();
                        this.AcceptChanges();
                    }
                }
            }
        }

        /// <summary>
        /// SubmitChanges only builds the task, while Save also queues it on the manager.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            PageReadTask task = this.SubmitChanges(completed, userState);
            this.mDevice.EnqueueTask(task);
            return task;
        }

        public PageReadTask SubmitChanges(SyncItemCompletedHandler completed, object userState)
        {
            switch (this.ItemState)
            {
                case DataItemState.Added:
                    return this.CreateSaveTask(MediaAction.add, this.DoSaveEvent, completed, userState);
                case DataItemState.Deleted:
                    // A deleted thread with Id 0 is never sent to the device. It is accepted
                    // locally and the callback is raised synchronously with success and the Delete
                    // action.
                    if (this.Id != 0)
                        return this.CreateSaveTask(MediaAction.remove, this.OnRemoveCompleted, completed, userState);

                    this.AcceptChanges();
                    if (completed != null)
                    {
                        completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Delete));
                    }
                    break;
                case DataItemState.Modified:
                    return this.CreateSaveTask(MediaAction.update, this.OnUpdateCompleted, completed, userState);
                // Unchanged or other states produce no task and raise no callback.
                default:
                    break;
            }
            return null;
        }

        private PageReadTask CreateSaveTask(MediaAction action, IQResponseEventHandler responseHandler, SyncItemCompletedHandler completed, object userState)
        {
            // ToNode is evaluated with the state at the moment the task is created, so the packet
            // content is fixed then.
            IQPacket packet = new IQPacket(IQPacketType.set,
                new SmsThreadUpdateQuery(action, this.Record.ToNode(this.ItemState)));

            return new DataItemSyncTask(this, packet, responseHandler, completed, userState);
        }

        /// <summary>
        /// The first node in the response gives the new id; the loop returns after one pass.
        /// </summary>
        private void DoSaveEvent(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                SmsThreadResponse response = args.GetResponse<SmsThreadResponse>();
                if (response.items != null)
                {
                    foreach (var node in response.items)
                    {
                        this.BeginEdit();
                        this.Id = node.id;
                        this.EndEdit();
                        this.AcceptChanges();
                        return;
                    }
                }
            }

            // Reached on an error response, on null items or on an empty list, so the id falls
            // back to 0.
            this.BeginEdit();
            this.Id = 0;
            this.EndEdit();
            this.AcceptChanges();
        }

        /// <summary>
        /// Counts are only recomputed when the message list is already synced. With 5 messages of
        /// which 2 are unread, MessageCount becomes 5 and UnReadCount 2. Otherwise the old counts
        /// stay.
        /// </summary>
        private void OnUpdateCompleted(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                this.mDevice.ThreadList.Invalidate();
                if (this.Messages.SyncState == SyncState.Synced)
                {
                    int unread = 0;
                    int total = 0;
                    foreach (ISmsItem item in this.Messages)
                    {
                        total++;
                        if (!item.Read)
                        {
                            unread++;
                        }
                    }
                    this.UnReadCount = unread;
                    this.MessageCount = total;
                    this.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Only the thread list is invalidated on success; AcceptChanges is not called here.
        /// </summary>
        private void OnRemoveCompleted(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                this.mDevice.ThreadList.Invalidate();
            }
        }

        /// <summary>
        /// Both the number and the content must be non-empty. Otherwise nothing is created, task is
        /// null and null is returned.
        /// </summary>
        public ISmsItem SendSms(string toNumber, string content, ZALRELIN.Device.SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            if (!string.IsNullOrEmpty(toNumber) && !string.IsNullOrEmpty(content))
            {
                SmsMessage item = this.mSmsItemList.CreateItem(smsType, toNumber, content);
                task = item.SendSms(this.mDevice.Session, completed);

                return item;
            }
            task = null;
            return null;
        }

        internal SmsManager Context
        {
            get { return this.mDevice; }
        }

        /// <summary>
        /// The session used both for the read query in Load and for sending messages.
        /// </summary>
        public DeviceSession Sender
        {
            get { return this.mDevice.Session; }
        }

        public int Id
        {
            get { return this.Record.id; }
            // Written by DoSaveEvent once the device assigns or rejects an id.
            internal set { this.Record.id = value; }
        }

        /// <summary>
        /// These setters write the record directly, without BeginEdit or EndEdit in this class.
        /// </summary>
        public int MessageCount
        {
            get { return this.Record.msgCount; }
            set { this.Record.msgCount = value; }
        }

        public int UnReadCount
        {
            get { return this.Record.unreadCount; }
            set { this.Record.unreadCount = value; }
        }

        public string Snippet
        {
            get { return this.Record.snippet; }
            set { this.Record.snippet = value; }
        }

        public DateTime Time
        {
            get { return this.Record.time; }
            set { this.Record.time = value; }
        }

        /// <summary>
        /// The only value sent besides the id when a Modified item is saved.
        /// </summary>
        public bool AllRead
        {
            get { return this.Record.allRead; }
            set { this.Record.allRead = value;}
        }

        /// <summary>
        /// Returns the record's array itself, not a copy.
        /// </summary>
        public string[] Numbers
        {
            get { return this.Record.numbers; }
        }

        /// <summary>
        /// Resolves names on demand, then prefers the first entry's contact name and falls back to
        /// its number. With two recipients, only the first one decides the display name. Empty is
        /// returned when no names can be built.
        /// </summary>
        public string DisplayName
        {
            get 
            {
                if (this.Record.names == null || this.Record.names.Length == 0)
                    this.GetNamesFromNumbers();

                if (this.Record.names != null)
                {
                    if (this.Record.names.Length > 0)
                    {
                        var name = this.Record.names[0];
                        return string.IsNullOrEmpty(name.ContactName) ? name.Number : name.ContactName;
                    }
                }

                return string.Empty;
            }
        }

        public SmsContactName[] Names
        {
            get 
            {
                // Same lazy resolution as DisplayName, so an empty names array is rebuilt from
                // numbers before it is returned.
                if (this.Record.names == null || this.Record.names.Length == 0)
                    this.GetNamesFromNumbers();

                return this.Record.names; 
            }
            set { this.Record.names = value; }
        }

        public SmsItemList Messages
        {
            get { return this.mSmsItemList; }
        }
        ISmsItemList ISmsThread.Items
        {
            get { return this.mSmsItemList; }
        }

        public bool IsPlaceholder
        {
            get { return this.smsProcessed; }
        }

        /// <summary>
        /// Plain fields exchanged with the device through CopyFromNode and ToNode.
        /// </summary>
        public class ThreadRecord : DataRecord
        {
            public int id;
            public int msgCount;
            public int unreadCount;
            public string snippet;
            public DateTime time;
            public bool allRead;
            public string[] numbers;
            public SmsContactName[] names;

            public ThreadRecord()
            {
            }

            /// <summary>
            /// Any nonzero read value means all read. Numbers are split on semicolons, so a value
            /// of two numbers joined by one semicolon yields two entries, and null yields an empty
            /// array. Time is converted from Unix milliseconds.
            /// </summary>
            public void CopyFromNode(SmsThreadResponse.SmsThreadNode node)
            {
                this.id = node.id;
                this.msgCount = node.msgcount;
                this.unreadCount = node.unreadcount;
                this.snippet = node.snippet;
                this.allRead = node.read == 0 ? false : true;
                if (node.numbers != null)
                {
                    this.numbers = node.numbers.Split(';');
                }
                else
                    this.numbers = new string[0];
                this.time = DataConverter.FromUnixMilliseconds(node.time);
            }

            /// <summary>
            /// The node's content depends on state. Modified carries id and read flag, Added
            /// carries every field with the Add state, Deleted carries id and the Remove state, and
            /// any other state carries only the id.
            /// </summary>
            public SmsThreadResponse.SmsThreadNode ToNode(DataItemState state)
            {
                SmsThreadResponse.SmsThreadNode node = new SmsThreadResponse.SmsThreadNode();
                node.id = this.id;
                switch (state)
                {
                    case DataItemState.Modified:
                        //only changed read state
                        node.read = this.allRead ? 1 : 0;
                        break;
                    case DataItemState.Added:
                        node.state = DataUpdateState.Add;
                        node.msgcount = this.msgCount;
                        node.unreadcount = this.unreadCount;
                        node.snippet = this.snippet;
                        node.read = this.allRead ? 1 : 0;
                        if (this.numbers != null)
                        {
                            // Joined with the same semicolon that CopyFromNode splits on. Null
                            // numbers leave the node's numbers unset.
                            node.numbers = string.Join(";", this.numbers);
                        }

                        node.time = DataConverter.ToUnixMilliseconds(this.time);
                        break;
                    case DataItemState.Deleted:
                        node.state = DataUpdateState.Remove;
                        break;
                    default:
                        break;
                }
                return node;
            }
        }
    }
}
