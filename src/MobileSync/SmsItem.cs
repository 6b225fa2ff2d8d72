/*
 * Wraps one stored SmsMessage record of a thread as an editable item. Most properties read and
 * write the record held by the DataItem base, while the thread reference and the attachment list
 * live on the item itself. Every constructor chains to the thread-only one, which builds the
 * attachment list and stamps the thread id. The record-taking constructor then swaps in the stored
 * record and wraps its attachments as FileAttachment items.
 */
using System;
using ZALRELIN.Device;

namespace MobileSync
{
    class SmsItem : DataItem<SmsMessage>, ISmsItem, IIntIdKeyDataItem, IMobileItemSync
    {
        private SmsThread deviceSmsThread;
        private AttachmentList attachmentList;

        /// <summary>
        /// Every other constructor runs this first, so the attachment list always exists and the
        /// current record carries the thread's id.
        /// </summary>
        internal SmsItem(SmsThread deviceSmsThread)
        {
            this.deviceSmsThread = deviceSmsThread;
            this.attachmentList = new AttachmentList(this);
            base.Record.ThreadId = deviceSmsThread.Id;
        }

        internal SmsItem(SmsThread deviceSmsThread, string number, string content, SmsType smsType)
            : this(deviceSmsThread)
        {
            Record.Number = number;
            Record.Content = content;
            Record.SmsType = smsType;
        }

        internal SmsItem(SmsThread deviceSmsThread, SmsMessage record)
            : this(deviceSmsThread)
        {
            // Assigning the loaded record replaces the one stamped in the chained constructor, so
            // ThreadId on the record comes from storage, not from deviceSmsThread.
            this.Record = record;
            this.Record.Time = PathHelper.ToLocal(record.Time);

            if (record.Attachments != null)
            {
                foreach (MessageAttachment attachmentRecord in record.Attachments)
                {
                    FileAttachment attachment = new FileAttachment(this, attachmentRecord);
                    // ListAdd followed by AcceptChanges puts each stored attachment in the list
                    // already accepted, the same pattern SmsThreadList uses for loaded threads and
                    // messages.
                    attachmentList.ListAdd(attachment);

                    attachment.AcceptChanges();
                }
            }
        }

        #region ISmsItem 成员

        /// <summary>
        /// No per-message save is done; the placeholder task is built with false, where
        /// SmsManager.PrepareSave passes true to report success.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState);
        }

        #endregion

        #region IIntIdKeyDataItem 成员

        public int Id
        {
            get
            {
                return Record.Id;
            }
            internal set
            {
                Record.Id = value;
            }
        }

        #endregion

        public SmsThread Thread
        {
            get
            {
                return this.deviceSmsThread;
            }
        }

        #region ISmsItem 成员

        public string Number
        {
            get
            {
                return base.Record.Number;
            }
            set
            {
                base.Record.Number = value;
            }
        }

        public string Body
        {
            get
            {
                return base.Record.Content;
            }
            set
            {
                base.Record.Content = value;
            }
        }

        public SmsType SmsType
        {
            get
            {
                return base.Record.SmsType;
            }
            set
            {
                base.Record.SmsType = value;
            }
        }

        /// <summary>
        /// The record keeps the value passed through ToUtc, and reads pass it back through ToLocal,
        /// so callers work in local time.
        /// </summary>
        public DateTime Time
        {
            get
            {
                return PathHelper.ToLocal(base.Record.Time);
            }
            set
            {
                base.Record.Time = PathHelper.ToUtc(value);
            }
        }

        public SmsSendState SendState
        {
            get
            {
                return base.Record.SendState;
            }
            set
            {
                base.Record.SendState = value;
            }
        }

        public string ContactId
        {
            get
            {
                return base.Record.ContactId;
            }
            set
            {
                base.Record.ContactId = value;
            }
        }

        /// <summary>
        /// Taken from the owning thread rather than the record; 0 when no thread is set.
        /// </summary>
        public int ThreadId
        {
            get
            {
                if (deviceSmsThread != null)
                {
                    return deviceSmsThread.Id;
                }
                return 0;
            }
        }

        public bool Locked
        {
            get
            {
                return base.Record.Locked;
            }
            set
            {
                base.Record.Locked = value;
            }
        }

        public bool Read
        {
            get
            {
                return base.Record.Read;
            }
            set
            {
                base.Record.Read = value;
            }
        }

        #endregion

        /// <summary>
        /// The explicit interface member and the public Attachments return the same list instance.
        /// </summary>
        IAttachmentList ISmsItem.Attachments
        {
            get
            {
                return this.attachmentList;
            }
        }

        public AttachmentList Attachments
        {
            get
            {
                return this.attachmentList;
            }
        }

        #region ISmsItem 成员

        public string Subject
        {
            get
            {
                return base.Record.Subject;
            }
            set
            {
                base.Record.Subject = value;
            }
        }

        #endregion

    }
}
