using System;
using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ContactSync
{
	/// <summary>
	/// The messages of one thread. They are read with the thread and not written back.
	/// </summary>
	internal class SmsItemList : SyncListBase<SmsItem, ISmsItem>, ISmsItemList
	{
		private SmsThread thread;

		public SmsItemList(SmsThread thread)
		{
			this.thread = thread;
		}

		protected override bool ExecuteLoad(AsyncTask task, object userState)
		{
			return true;
		}

		protected override bool ExecuteSync(AsyncTask task, object userState)
		{
			return true;
		}

		public ISmsItem Add(SmsType smsType, string numbers, string body)
		{
			SmsItem item = new SmsItem(thread, new MsgItemRecord { SmsType = smsType, Number = numbers, Content = body, Time = DateTime.Now, ThreadId = thread.Id });
			base.Add(item);
			return item;
		}

		public ISmsItem Find(int id)
		{
			foreach (SmsItem item in ToArray())
			{
				if (item.Id == id)
				{
					return item;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// One message over its backup record; the body is the record's content.
	/// </summary>
	internal class SmsItem : SyncDataItem<MsgItemRecord>, ISmsItem
	{
		private SmsThread thread;
		private string subject = string.Empty;

		public SmsItem(SmsThread thread, MsgItemRecord record)
		{
			this.thread = thread;
			Record = record;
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

		/// <summary>
		/// The backup record keeps no subject; one set here lives with the item.
		/// </summary>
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
			get { return Record.ThreadId != 0 ? Record.ThreadId : thread.Id; }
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

		/// <summary>
		/// The backup keeps attachments apart from the messages, so a message holds none.
		/// </summary>
		public IAttachmentList Attachments
		{
			get { return null; }
		}

		IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
		{
			return CreateSyncTask(completed, userState);
		}
	}
}
