/*
 * Represents one SMS message within a thread, and its properties read and write an SMS record. The
 * record-based constructor also builds the attachment collection from the record's attachments and
 * marks it loaded. The constructor for a new message instead sets number, content, type and the
 * current local time.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;

namespace DeviceSync
{
    class SmsItem : DataItem<ZALRELIN.Device.BlackBerry.SmsRecord>, ISmsItem
    {
        private SmsThread thread;
        private AttachmentCollection attachments;
        public SmsItem(SmsThread thread, string number, string content, SmsType smsType) : base()
        {
            // No attachment collection is created in this constructor, so Attachments returns null
            // for messages built here.
            this.thread = thread;
            
            this.Record.Number = number;
            this.Record.Content = content;
            this.Record.SmsType = smsType;
            // DateTime.Now gives local time, not UTC.
            this.Record.Time = DateTime.Now;


        }
        public SmsItem(SmsThread thread, SmsRecord sms) : base()
        {
            this.thread = thread;
            this.Record = sms;

            // The collection is created before the records are wrapped, so each SmsAttachment's
            // parent already exposes it.
            attachments = new AttachmentCollection (this);
            foreach (var item in sms.Attachments)
            {
                SmsAttachment attach = new SmsAttachment(this, item);
                this.attachments.Add(attach);
            }

            // Set after the loop, so the list reports Load only once every stored attachment has
            // been added.
            attachments.SyncState = SyncState.Load;
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }

        public SmsThread Thread => this.thread;

        public IAttachmentList Attachments => this.attachments;

        public string Number
        {
            get => this.Record.Number;
            set => this.Record.Number = value;
        }

        public string Subject
        {
            get => this.Record.Subject;
            set => this.Record.Subject = value;
        }

        public string Body
        {
            get => this.Record.Content;
            set => this.Record.Content = value;
        }

        public SmsType SmsType
        {
            get => this.Record.SmsType;
            set => this.Record.SmsType = value;
        }

        public DateTime Time
        {
            get => this.Record.Time;
            set => this.Record.Time = value;
        }

        public SmsSendState SendState
        {
            get => this.Record.SendState;
            set => this.Record.SendState = value;
        }

        public string ContactId
        {
            get => this.Record.ContactId;
            set => this.Record.ContactId = value;
        }

        public int ThreadId => this.Record.ThreadId;

        public bool Locked
        {
            get => this.Record.Locked;
            set => this.Record.Locked = value;
        }

        public bool Read
        {
            get => this.Record.Read;
            set => this.Record.Read = value;
        }

        /// <summary>
        /// Integer id from the record. SmsAttachment adds to it to derive new attachment ids.
        /// </summary>
        public int Id => this.Record.Id;
    }
}
