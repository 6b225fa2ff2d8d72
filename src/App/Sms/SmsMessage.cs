/*
 * Represents one SMS or MMS message that belongs to a thread and keeps it in step with the phone.
 * A new message takes a local id from a counter on the thread's SmsManager, while a synced message
 * takes the phone's id and pushes that counter ahead. Save and DispatchSync turn the item's state
 * into an IQ set request, built by SmsRecord.ToNode. The reply handlers then copy the
 * phone-assigned ids back and accept the changes. SendSms sends a chat packet and tracks SendState
 * through progress reports and the reply, and HandleIncoming files the returned message into its
 * real thread and raises a notification. SmsRecord holds the stored fields and converts them to
 * and from protocol nodes.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

namespace App.Sms
{
    /// <summary>
    /// Every property reads or writes the inherited Record, so sync code and the UI share one set
    /// of values.
    /// </summary>
    internal class SmsMessage : DataItem<SmsMessage.SmsRecord>, ISmsItem, IMsgItem, IDataItem, IIntIdKeyDataItem, IMobileItemSync
    {
        private SmsThreadItem mThread;
        /// <summary>
        /// Created lazily by the AttachmentList property, or up front by the sync constructor;
        /// ToNode and BuildAttachmentXml read the field directly, so null there means no
        /// attachments.
        /// </summary>
        private AttachmentList mAttachments;

        /// <summary>
        /// A locally created message takes the next id from the shared counter on the manager. For
        /// example, if the counter is 41, both the counter and RecordId become 42.
        /// </summary>
        internal SmsMessage(SmsThreadItem thread)
        {
            this.mThread = thread;
            SmsRecord record = Record;
            SmsManager manager = thread.Context;
            // The increment runs unchecked, so a counter at int.MaxValue wraps to int.MinValue
            // instead of throwing.
            unchecked
            {
                record.RecordId = manager.NextMessageId = manager.NextMessageId + 1;
            }
            record.ThreadKey = thread.Id;
        }
        /// <summary>
        /// Chains to the thread constructor, so a fresh id is still allocated before the content
        /// fields are set.
        /// </summary>
        internal SmsMessage(SmsThreadItem thread, string number, string body, SmsType type)
            : this(thread)
        {
            SmsRecord record = Record;
            record.Number = number;
            record.Body = body;
            record.SmsKind = type;
        }

        /// <summary>
        /// 在同步时使用
        /// </summary>
        /// <param name="node"></param>
        internal SmsMessage(SmsThreadItem thread, SmsResponse.SmsNode node)
        {
            this.mThread = thread;
            this.mAttachments = new AttachmentList(this);
            // record必须另设，因为要读取附件列表
            Record.LoadFromNode(node, this);

            SmsManager manager = thread.Context;
            // Moves the local counter well past any phone id it has seen, so later local ids do
            // not collide with synced ones. For example, a counter of 500 and a node id of 700
            // give 1700, and the next local message gets 1701. An equal or lower node id leaves
            // the counter unchanged.
            if (node.id > manager.NextMessageId)
            {
                manager.NextMessageId = node.id + 1000;
            }
        }

        /// <summary>
        /// Returns null when the current state needs no request. Otherwise the task is queued on
        /// the manager and returned to the caller.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            PageReadTask task = DispatchSync(completed, userState);
            if (task != null)
            {
                mThread.Context.EnqueueTask(task);
                return task;
            }
            return null;
        }

        /// <summary>
        /// Builds the request without queuing it. States not listed here, and Detached items
        /// outside these conditions, yield null.
        /// </summary>
        public PageReadTask DispatchSync(SyncItemCompletedHandler completed, object userState)
        {
            switch (ItemState)
            {
                case DataItemState.Added:
                    return OnSave(MediaAction.add, OnAdd, completed, userState);

                case DataItemState.Deleted:
                    // A removed item with Id 0 never reached the phone. It is accepted locally,
                    // and the callback reports Success without sending a request.
                    if (Id == 0)
                    {
                        AcceptChanges();
                        if (completed != null)
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Delete));
                        break;
                    }
                    return OnSave(MediaAction.remove, OnRemove, completed, userState);
                case DataItemState.Modified:
                    return OnSave(MediaAction.update, OnUpdate, completed, userState);
                case DataItemState.Detached:
                    // A detached item that the phone knows about is removed only inside a manager
                    // transaction, and no reply handler is attached to that request.
                    if (Id != 0)
                    {
                        if (mThread.Context.InTransaction)
                        {
                            return OnSave(MediaAction.remove, null, completed, userState);
                        }
                    }
                    break;
            }
            return null;
        }

        private PageReadTask OnSave(MediaAction action, IQResponseEventHandler handler, SyncItemCompletedHandler completed, object userState)
        {
            // The node is built from the current ItemState, which decides whether ToNode fills in
            // full content or only the id and a remove flag.
            IQPacket packet = new IQPacket(IQPacketType.set, new SmsUpdateQuery(action, Record.ToNode(ItemState, this)));
            return new DataItemSyncTask(this, packet, handler, completed, userState);
        }

        void OnAdd(object sender, IQResponseEventArgs e)
        {
            // Replies in any state other than a response are ignored, so the item keeps its
            // pending state.
            if (e.State == IQResponseType.response)
            {
                // The thread list is invalidated before the reply is parsed, so it is refreshed
                // even when the reply has no items.
                mThread.Context.ThreadList.Invalidate();

                SmsResponse response = e.GetResponse<SmsResponse>();
                if (response.items == null)
                    return;
                foreach (SmsResponse.SmsNode node in response.items)
                {
                    // Only nodes with a nonzero old id update this item; the phone's id then
                    // replaces the local id.
                    if (node.oldid != 0)
                    {
                        Id = node.id;

                        if (node.parts != null && node.parts.Length > 0)
                        {
                            // ToNode sends the attachments followed by one extra layout part, so
                            // ids are copied only when the reply has exactly one part more than
                            // the local list. For example, with 2 attachments and 3 parts, parts 0
                            // and 1 give their ids, and index 2 fails the i < Count check.
                            if (AttachmentList != null && AttachmentList.Count == node.parts.Length - 1)
                            {
                                for (int i =0; i<node.parts.Length; i++)
                                {
                                    if (i < AttachmentList.Count)
                                    {
                                        AttachmentItem att = (AttachmentItem)AttachmentList[i];
                                        att.RecordId = node.parts[i].id;
                                        att.AcceptChanges();
                                    }
                                }
                            }
                        }
                        // Runs once for each matching node, whether or not attachment ids were
                        // copied.
                        AcceptChanges();
                    }
                }
            }
        }
        void OnUpdate(object sender, IQResponseEventArgs e)
        {
        }
        void OnRemove(object sender, IQResponseEventArgs e)
        {
            // Runs for every reply state, not only successful ones.
            mThread.Context.ThreadList.Invalidate();
        }

        public IAsyncTask SendSms(DeviceSession session, SyncCompletedHandler userCompleted)
        {
            MsgBody body = new SmsMsgBody(Number, Body);
            MsgPacket packet = new MsgPacket(MsgPacketType.chat, body);
            // Set to Sending before the request goes out; OnSendProgressChanged and OnSendResponse
            // then move it to Sent or Fail.
            SendState = SmsSendState.Sending;
            // The returned task must implement ISyncTaskEvents, because the cast on the next line
            // throws InvalidCastException otherwise.
            IAsyncTask task = session.SendMessageAsync(packet, OnSendResponse, userCompleted);
            ((ISyncTaskEvents)task).ProgressChanged += new ProgressChangedEventHandler(OnSendProgressChanged);
            return task;
        }

        /// <summary>
        /// Any report of 25 percent or more sets Sent. Reports below 25 leave the state
        /// unchanged.
        /// </summary>
        void OnSendProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Traced: 60 takes the first branch, while 100 skips it and meets the 25 check. A
            // value of 30 skips the first branch but sets Sent through the second, and 10 sets
            // nothing.
            if (e.ProgressPercentage < 100)
            {
                if (e.ProgressPercentage >= 50)
                {
                    SendState = SmsSendState.Sent;
                    return;
                }
            }
            if (e.ProgressPercentage >= 25)
            {
                SendState = SmsSendState.Sent;
            }
        }

        internal void HandleIncoming(ReceiveSmsMsgBody sms)
        {
            // A body without a node is ignored: nothing is loaded and no notification is raised.
            if (sms.sms != null)
            {
                Record.LoadFromNode(sms.sms, this);

                int threadid = sms.sms.threadid;
                SmsThreadItem thread = Thread;
                // Thread id 0 marks a placeholder thread. The message moves into the real thread
                // with the node's thread id, and that thread is created from the node's number,
                // contact and body if the list lacks it.
                if (Thread.Id == 0)
                {
                    thread = Thread.Context.ThreadList.FindById(threadid);
                    if (thread == null)
                    {
                        thread = Thread.Context.ThreadList.CreateThread(threadid, Record.Number, sms.sms.contactid, sms.sms.name, Record.Body, Record.Timestamp);
                    }
                    // The message leaves the placeholder before joining the target thread, and it
                    // is not added twice if a message with the same id is already there.
                    Thread.Messages.ListRemove(this);
                    if (thread.Messages.FindById(Id) == null)
                        thread.Messages.Add(this);

                    mThread = thread;
                }

                String name = thread.DisplayName;
                // A null message list counts as zero. Snippet and time then follow this message,
                // and AcceptChanges keeps these edits out of the next sync.
                thread.MessageCount = thread.Messages == null ? 0 : thread.Messages.Count;
                thread.Snippet = Body;
                thread.Time = Time;
                thread.AcceptChanges();
                AcceptChanges();
                // Always raised with the Inbox direction, using the display name read before the
                // thread was updated.
                thread.Context.RaiseSmsNotification(new SmsNotificationEventArgs(thread, this, Number, name, Body, ZALRELIN.Device.SmsDirection.Inbox));
            }
        }

        void OnSendResponse(object sender, MsgResponseEventArgs e)
        {
            if (e.State == MsgResponseType.notify)
            {
                ReceiveSmsMsgBody sms = e.GetBody<ReceiveSmsMsgBody>();
                // HandleIncoming reloads the record from the returned node, so StateCode is
                // overwritten by the node's type right after this assignment.
                SendState = SmsSendState.Sent;

                HandleIncoming(sms);
            }
            else
            {
                // Any state other than notify is treated as a failed send.
                SendState = SmsSendState.Fail;
            }
            // The user callback runs after the state change, in both the success and the failure
            // case, when the user state holds a SyncCompletedHandler.
            if (e.UserState is SyncCompletedHandler)
                ((SyncCompletedHandler)e.UserState)(this, e.ToSyncCompletedEventArgs(null));
        }

        /// <summary>
        /// Builds the layout document that ToNode sends as the last MMS part: a root element with a
        /// head and a body, then one wrapper in the body for each listed attachment. Element and
        /// attribute names come from EmbeddedStrings lookups.
        /// </summary>
        public string BuildAttachmentXml()
        {
            XmlDocument xdoc = new XmlDocument();

            XmlElement rootElement = xdoc.CreateElement(EmbeddedStrings.DecodeString(7802));
            xdoc.AppendChild(rootElement);
            XmlElement headElement = xdoc.CreateElement(EmbeddedStrings.DecodeString(7811));
            rootElement.AppendChild(headElement);
            XmlElement layoutElement = xdoc.CreateElement(EmbeddedStrings.DecodeString(7820));
            headElement.AppendChild(layoutElement);
            XmlElement bodyElement = xdoc.CreateElement(EmbeddedStrings.DecodeString(7833));
            rootElement.AppendChild(bodyElement);

            if (this.mAttachments != null && this.mAttachments.Count > 0)
            {
                // The index counts every attachment, including skipped ones, so a generated file
                // name keeps the attachment's position. For example, an unnamed image, a skipped
                // text part and an unnamed audio item get names formatted with 0 and 2.
                int i = 0;
                foreach (IAttachment att in this.mAttachments)
                {
                    XmlElement mediaElement = null;
                    switch (att.MediaType)
                    {
                        case MediaType.Image:
                            mediaElement = xdoc.CreateElement(EmbeddedStrings.DecodeString(5564));
                            mediaElement.SetAttribute(EmbeddedStrings.DecodeString(7842), EmbeddedStrings.DecodeString(7855));
                            break;
                        case MediaType.Audio:
                            mediaElement = xdoc.CreateElement(EmbeddedStrings.DecodeString(5347));
                            mediaElement.SetAttribute(EmbeddedStrings.DecodeString(7842), EmbeddedStrings.DecodeString(7866));
                            break;
                        case MediaType.Video:
                            mediaElement = xdoc.CreateElement(EmbeddedStrings.DecodeString(7877));
                            mediaElement.SetAttribute(EmbeddedStrings.DecodeString(7842), EmbeddedStrings.DecodeString(7884));
                            break;
                        case MediaType.Text:
                        case MediaType.TextFile:
                            // Text parts whose MIME type matches the content type ToNode gives the
                            // layout part are left out, so a loaded layout part is not listed in
                            // itself.
                            if (!string.Equals(att.MimeType, EmbeddedStrings.DecodeString(6784), StringComparison.OrdinalIgnoreCase))
                            {
                                mediaElement = xdoc.CreateElement(EmbeddedStrings.DecodeString(7895));
                                mediaElement.SetAttribute(EmbeddedStrings.DecodeString(7842), EmbeddedStrings.DecodeString(7904));
                            }
                            break;
                        default:
                            // Other media types get an element without the type attribute that the
                            // cases above set.
                            mediaElement = xdoc.CreateElement(EmbeddedStrings.DecodeString(7913));
                            break;
                    }
                    if (mediaElement != null)
                    {
                        XmlElement parElement = xdoc.CreateElement(EmbeddedStrings.DecodeString(7920));
                        parElement.AppendChild(mediaElement);
                        bodyElement.AppendChild(parElement);
                        parElement.SetAttribute(EmbeddedStrings.DecodeString(7927), EmbeddedStrings.DecodeString(7934));
                        if (!string.IsNullOrEmpty(att.FileName))
                            mediaElement.SetAttribute(EmbeddedStrings.DecodeString(7947), att.FileName);
                        else
                            mediaElement.SetAttribute(EmbeddedStrings.DecodeString(7947), string.Format(NumberFormatInfo.InvariantInfo, EmbeddedStrings.DecodeString(7954), i));
                    }
                    i++;
                }
            }
            else
            {
                // With no attachments, the body gets a single text entry with a fixed file-name
                // value instead.
                XmlElement textElement = xdoc.CreateElement(EmbeddedStrings.DecodeString(7895));
                textElement.SetAttribute(EmbeddedStrings.DecodeString(7842), EmbeddedStrings.DecodeString(7904));
                XmlElement parElement = xdoc.CreateElement(EmbeddedStrings.DecodeString(7920));
                parElement.SetAttribute(EmbeddedStrings.DecodeString(7927), EmbeddedStrings.DecodeString(7934));
                bodyElement.AppendChild(parElement);
                parElement.AppendChild(textElement);
                textElement.SetAttribute(EmbeddedStrings.DecodeString(7947), EmbeddedStrings.DecodeString(7979));
            }

            return xdoc.OuterXml;
        }

        #region public properties
        public SmsThreadItem Thread
        {
            get { return mThread; }
        }
        public int Id
        {
            get { return Record.RecordId; }
            internal set { Record.RecordId = value; }
        }

        public string Number
        {
            get { return Record.Number; }
            set { Record.Number = value; }
        }

        public string Subject
        {
            get { return Record.Subject; }
            set { Record.Subject = value; }
        }

        public string Body
        {
            get { return Record.Body; }
            set { Record.Body = value; }
        }

        public SmsType SmsType
        {
            get { return Record.SmsKind; }
            set { Record.SmsKind = value; }
        }

        public DateTime Time
        {
            get { return Record.Timestamp; }
            set { Record.Timestamp = value; }
        }

        public SmsSendState SendState
        {
            get { return Record.StateCode; }
            set { Record.StateCode = value; }
        }

        public string ContactId
        {
            get { return Record.ContactKey; }
            set { Record.ContactKey = value; }
        }

        public int ThreadId
        {
            get
            {
                // Returns 0 when there is no thread or when the thread does not exist yet.
                if (mThread != null)
                {
                    if (mThread.ItemExists)
                        return mThread.Id;
                }
                return 0;
            }
        }

        public bool Locked
        {
            get { return Record.IsLocked; }
            set { Record.IsLocked = value; }
        }

        public bool Read
        {
            get { return Record.IsRead; }
            set { Record.IsRead = value; }
        }

        public AttachmentList AttachmentList
        {
            get
            {
                // Created on first read, so callers never see null here.
                if (mAttachments == null)
                {
                    mAttachments = new AttachmentList(this);
                }
                return mAttachments;
            }
        }
        #endregion

        #region ISmsItem 成员

        IAttachmentList ISmsItem.Attachments
        {
            get { return AttachmentList; }
        }

        #endregion

        /// <summary>
        /// The fields map to storage. LoadFromNode fills them from a phone node, and ToNode builds
        /// the node sent in update requests.
        /// </summary>
        public class SmsRecord : DataRecord
        {
            #region DataBaseMapping
            public int RecordId;
            public string Subject;
            public string Body;
            public string Number;
            public SmsType SmsKind;
            public DateTime Timestamp;
            public SmsSendState StateCode;
            public string ContactKey;
            public int ThreadKey;
            public bool IsLocked;
            public bool IsRead;
            #endregion

            public SmsRecord()
            {
            }

            public void LoadFromNode(SmsResponse.SmsNode node, SmsMessage item)
            {
                RecordId = node.id;
                Body = node.content;
                // The subject comes from the pdu block when the node has one, and from the plain
                // subject field otherwise.
                Subject = node.pdu == null ? node.subject : node.pdu.sub;
                Number = node.number;
                SmsKind = node.smstype;
                // Plain SMS times are read as Unix milliseconds. A node with parts is re-read
                // below as seconds, which matches the way ToNode writes MMS times.
                Timestamp = DataConverter.FromUnixMilliseconds(node.time);
                StateCode = (SmsSendState)node.type;
                ContactKey = node.contactid.ToString(CultureInfo.InvariantCulture);
                ThreadKey = node.threadid;
                IsLocked = node.locked == 0 ? false : true;
                IsRead = node.read == 0 ? false : true;

                if (node.parts != null && node.parts.Length > 0)
                {
                    SmsKind = SmsType.MMS;
                    Timestamp = DataConverter.FromUnixSeconds(node.time);
                    foreach (SmsResponse.part mp in node.parts)
                    {
                        // The layout part is skipped, so only real media become attachments.
                        if (!String.Equals(mp.ct, EmbeddedStrings.DecodeString(6784), StringComparison.OrdinalIgnoreCase))
                        {
                            AttachmentItem att = new AttachmentItem(item, mp);
                            // A lone attachment takes the message size from the pdu block, since
                            // no other size is read here.
                            if (node.pdu != null && node.parts.Length == 1)
                            {
                                att.Size = node.pdu.m__size;
                            }
                            // Each attachment is added to the existing list and accepted at once,
                            // so it does not count as a pending addition.
                            item.AttachmentList.ListAdd(att);
                            att.AcceptChanges();
                        }
                    }
                }
            }

            /// <summary>
            /// for set
            /// </summary>
            /// <returns></returns>
            public SmsResponse.SmsNode ToNode(DataItemState itemState, SmsMessage item)
            {
                SmsResponse.SmsNode node = new SmsResponse.SmsNode();
                node.id = RecordId;
                // Deleted and Detached items send only the id and the remove flag. Modified keeps
                // the node's default state, and any other state returns just the id.
                switch (itemState)
                {
                    case DataItemState.Added:
                        node.state = DataUpdateState.Add;
                        break;
                    case DataItemState.Modified:
                        break;
                    case DataItemState.Detached:
                    case DataItemState.Deleted:
                        node.state = DataUpdateState.Remove;
                        return node;
                    default:
                        return node;
                }

                node.subject = Subject;
                // An empty body is replaced by a fixed EmbeddedStrings value rather than being
                // sent empty.
                node.content = string.IsNullOrEmpty(Body) ? EmbeddedStrings.DecodeString(1648) : Body;
                node.number = Number;
                // Stays Unknown for plain SMS; the block below changes it to MMS.
                node.smstype = SmsType.Unknown;
                node.time = DataConverter.ToUnixMilliseconds(Timestamp);
                node.type = (PacketSmsSendState)StateCode;
                node.threadid = item.mThread.Id;
                node.locked = IsLocked ? 1 : 0;
                node.read = IsRead ? 1 : 0;

                // Overwrites the subject set above, so an empty subject is sent as null.
                node.subject = string.IsNullOrEmpty(Subject) ? null : Subject;
                // A non-empty subject or at least one attachment turns the node into MMS. The time
                // is then sent in Unix seconds and the pdu size is the sum of the attachment
                // sizes.
                if (!string.IsNullOrEmpty(Subject)
                    || item.mAttachments != null && item.mAttachments.Count > 0)
                {
                    node.smstype = SmsType.MMS;
                    node.pdu = new SmsResponse.pdu();
                    node.pdu.sub = Subject;
                    node.time = DataConverter.ToUnixSeconds(Timestamp);

                    List<SmsResponse.part> parts = new List<SmsResponse.part>();
                    if (item.mAttachments != null && item.mAttachments.Count > 0)
                    {
                        int ipart = 0;
                        foreach (AttachmentItem att in item.mAttachments)
                        {
                            // Every attachment is cast to AttachmentItem and numbered in list
                            // order, and its part is built from its own record and state.
                            SmsResponse.part part = att.Record.ToPart(att.ItemState, ipart);
                            parts.Add(part);
                            node.pdu.m__size += (int)att.Size;
                            ipart++;
                        }
                    }
                    else
                    {
                        // With a subject but no attachments, the body is sent as one text
                        // part.
                        SmsResponse.part part = new SmsResponse.part();
                        part.ct = EmbeddedStrings.DecodeString(8000);
                        part.cl = EmbeddedStrings.DecodeString(7979);
                        part.cid = EmbeddedStrings.DecodeString(8021);
                        part.text = Body;
                        parts.Add(part);
                    }

                    // The layout part is always appended last. OnAdd relies on this when it
                    // expects one part more than the attachment count.
                    SmsResponse.part mp = new SmsResponse.part();
                    mp.text = item.BuildAttachmentXml();
                    mp.name = mp.cl = EmbeddedStrings.DecodeString(8038);
                    mp.cid = EmbeddedStrings.DecodeString(8055);
                    mp.ct = EmbeddedStrings.DecodeString(6784);
                    parts.Add(mp);
                    node.parts = parts.ToArray();
                }

                return node;
            }

        }
    }
}
