using System;
using System.Runtime.InteropServices;
using ZALRELIN.Device;
using ZALRELIN.Device.Symbian;

namespace Contacts
{
	/// <summary>
	/// One message of the phone: a text message read from a header record of the messages database,
	/// a multimedia message from a descriptor record, or a new message to be written there. The
	/// record's state nibble is read back as SmsReader writes it: 4 unread, 5 read, 2 failed, 6 sent,
	/// 7 error, 12 no service.
	/// </summary>
	class SmsItem : DataItem<SmsItem.SmsRecord>, ISmsItem, IPIMItem
	{
		public class SmsRecord : DataRecord
		{
			public int ItemId;
			public int FolderId;
			public byte[] ItemUID;
			public string Number;
			public string Subject;
			public string Body;
			public SmsType SmsType;
			public DateTime Time;
			public SmsSendState SendState;
			public string ContactId;
			public bool Locked;
			public bool Read;
			public byte[] MMSData;
		}

		private SmsThread thread;

		/// <summary>A text message read from the phone.</summary>
		public SmsItem(ObjectHeader info, ItemIdentifier entry)
		{
			SetEntry(entry);
			Record.SmsType = SmsType.SMS;
			Record.Number = ReadNumber(info.IsValid, info.Data);
			Record.Body = info.Handle != IntPtr.Zero ? Marshal.PtrToStringUni(info.Handle, info.Kind / 2) : string.Empty;
			SetState(BitFields.GetNibble2(info.Version));
			Record.Time = NativeInterop.ToDateTime(info.Flags);
		}

		/// <summary>A multimedia message read from the phone: its content is kept as the phone's bytes.</summary>
		public SmsItem(ObjectDescriptor info, ItemIdentifier entry)
		{
			SetEntry(entry);
			Record.SmsType = SmsType.MMS;
			Record.Number = ReadNumber(info.IsValid, info.Data);
			Record.Body = string.Empty;
			Record.MMSData = new byte[info.Kind];
			if (info.Handle != IntPtr.Zero && info.Kind > 0)
			{
				Marshal.Copy(info.Handle, Record.MMSData, 0, info.Kind);
			}
			SetState(BitFields.GetNibble2(info.Version));
			Record.Time = NativeInterop.ToDateTime(info.Flags);
		}

		/// <summary>A new message of the thread, not yet on the phone.</summary>
		public SmsItem(SmsThread thread, SmsType smsType, string number, string body)
		{
			this.thread = thread;
			Record.SmsType = smsType;
			Record.Number = number;
			Record.Body = body;
			Record.Time = DateTime.Now;
			Record.Read = true;
			Record.MMSData = new byte[0];
		}

		private void SetEntry(ItemIdentifier entry)
		{
			Record.ItemId = entry.Category;
			Record.FolderId = entry.Flags;
			Record.ItemUID = new byte[entry.Revision];
			if (entry.Handle != IntPtr.Zero && entry.Revision > 0)
			{
				Marshal.Copy(entry.Handle, Record.ItemUID, 0, entry.Revision);
			}
		}

		/// <summary>The first of the record's numbers, an array of count string references.</summary>
		private static string ReadNumber(int count, IntPtr numbers)
		{
			if (count == 0 || numbers == IntPtr.Zero)
			{
				return string.Empty;
			}
			ItemRef first = (ItemRef)Marshal.PtrToStructure(numbers, typeof(ItemRef));
			return Marshal.PtrToStringUni(first.Handle);
		}

		private void SetState(int state)
		{
			switch (state)
			{
				case 4:
				case 5:
					Record.SendState = SmsSendState.InBox;
					Record.Read = state == 5;
					break;
				case 2:
					Record.SendState = SmsSendState.Fail;
					break;
				case 6:
					Record.SendState = SmsSendState.Sent;
					break;
				case 7:
					Record.SendState = SmsSendState.Error;
					break;
				case 12:
					Record.SendState = SmsSendState.NoService;
					break;
			}
			if (state != 4)
			{
				Record.Read = true;
			}
		}

		/// <summary>The thread that holds the message; SmsItemList.SetSmsItem sets it.</summary>
		internal SmsThread Thread
		{
			get { return thread; }
			set { thread = value; }
		}

		/// <summary>
		/// Writes the message to the phone's messages database of its kind: a new record, or the
		/// record it was read from.
		/// </summary>
		private bool WriteToPhone()
		{
			using (SmsReader reader = new SmsReader(thread.Manager, SmsType))
			{
				return Record.ItemUID == null ? reader.Add(this) : reader.Save(this);
			}
		}

		private bool WriteWork(AsyncTask task, object state)
		{
			bool written = WriteToPhone();
			if (written)
			{
				AcceptChanges();
			}
			return written;
		}

		public IAsyncTask SaveAsync(SyncCompletedHandler completed, object userState)
		{
			AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(WriteWork), null, completed, userState);
			task.Start();
			return task;
		}

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			return new DummyAsyncTask(WriteWork(null, null), completed, userState);
		}

		public int ItemId
		{
			get { return Record.ItemId; }
			set { Record.ItemId = value; }
		}

		public int FolderId
		{
			get { return Record.FolderId; }
			set { Record.FolderId = value; }
		}

		public byte[] ItemUID
		{
			get { return Record.ItemUID; }
			set { Record.ItemUID = value; }
		}

		public int Id
		{
			get { return Record.ItemId; }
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

		public byte[] MMSData
		{
			get { return Record.MMSData; }
			set { Record.MMSData = value; }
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
			get { return thread != null ? thread.Id : 0; }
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

		/// <summary>The phone's records carry no attachment list: a multimedia message keeps its bytes in MMSData.</summary>
		public IAttachmentList Attachments
		{
			get { return null; }
		}
	}

	/// <summary>
	/// The messages of one thread, oldest first once SyncLast has run.
	/// </summary>
	class SmsItemList : DataItemList<SmsItem, ISmsItem>, ISmsItemList
	{
		private SmsThread thread;

		public SmsItemList(SmsThread thread)
		{
			this.thread = thread;
		}

		public SyncState SyncState { get; set; }

		/// <summary>A new message of the thread; SaveAsync writes it to the phone.</summary>
		public SmsItem AddMessage(SmsType smsType, string number, string body)
		{
			SmsItem item = new SmsItem(thread, smsType, number, body);
			Add(item);
			return item;
		}

		/// <summary>Files a message read from the phone under this thread.</summary>
		public SmsItem SetSmsItem(SmsItem item)
		{
			item.Thread = thread;
			ListAdd(item);
			item.AcceptChanges();
			return item;
		}

		/// <summary>Orders the messages by time, so the last is the newest.</summary>
		public void SyncLast()
		{
			ListSort((a, b) => a.Time.CompareTo(b.Time));
		}

		public ISmsItem Add(SmsType smsType, string numbers, string body)
		{
			return AddMessage(smsType, numbers, body);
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

		/// <summary>The messages are read with their threads (SmsThreadList.Load).</summary>
		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			return new DummyAsyncTask(true, completed, userState);
		}

		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			return Save(completed, null, userState);
		}

		/// <summary>Writes the messages added to the list to the phone.</summary>
		public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
		{
			MultiAsyncTask task = new MultiAsyncTask(completed, userState);
			foreach (SmsItem item in GetChanges(DataItemState.Added))
			{
				task.Add(item.Save(itemCompleted, userState));
			}
			task.Start();
			return task;
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.ReadWrite; }
		}

		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.ItemSave; }
		}
	}
}
