using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ContactSync
{
	/// <summary>
	/// The message threads of the phone's backup: a load reads every thread, with its messages, from
	/// the backup the signed-in device holds. Nothing is written back to the phone.
	/// </summary>
	internal class SmsThreadCollection : SyncListBase<SmsThread, ISmsThread>, ISmsThreadList
	{
		private SmsManager manager;

		public SmsThreadCollection(SmsManager manager)
		{
			this.manager = manager;
		}

		internal SmsManager Manager
		{
			get { return manager; }
		}

		protected override bool ExecuteLoad(AsyncTask task, object userState)
		{
			ListClear();
			BackupFileManager backup = manager.Device.Backup;
			if (backup != null)
			{
				foreach (MsgThreadRecord record in backup.ReadRecords<MsgThreadRecord>())
				{
					SmsThread thread = new SmsThread(this, record);
					ListAdd(thread);
					thread.AcceptChanges();
				}
			}
			return true;
		}

		protected override bool ExecuteSync(AsyncTask task, object userState)
		{
			return true;
		}

		public ISmsThread Add(int id)
		{
			return Add(id, new string[0], DateTime.Now);
		}

		public ISmsThread Add(int id, string[] numbers, DateTime lastTime)
		{
			SmsThread thread = new SmsThread(this, new MsgThreadRecord { Id = id, Numbers = numbers, Time = lastTime, Items = new MsgItemRecord[0] });
			base.Add(thread);
			return thread;
		}

		public ISmsThread Find(int id)
		{
			foreach (SmsThread thread in ToArray())
			{
				if (thread.Id == id)
				{
					return thread;
				}
			}
			return null;
		}

		/// <summary>
		/// The thread whose numbers are the given ones, in any order.
		/// </summary>
		public ISmsThread Find(string[] numbers)
		{
			foreach (SmsThread thread in ToArray())
			{
				string[] own = thread.Numbers ?? new string[0];
				if (own.Length == numbers.Length && new HashSet<string>(own).SetEquals(numbers))
				{
					return thread;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// One message thread over its backup record; its messages are held in m_SmsItemList.
	/// </summary>
	internal class SmsThread : SyncDataItem<MsgThreadRecord>, ISmsThread
	{
		private SmsThreadCollection owner;
		internal SmsItemList m_SmsItemList;

		public SmsThread(SmsThreadCollection owner, MsgThreadRecord record)
		{
			this.owner = owner;
			Record = record;
			m_SmsItemList = new SmsItemList(this);
			if (record.Items != null)
			{
				foreach (MsgItemRecord item in record.Items)
				{
					SmsItem sms = new SmsItem(this, item);
					m_SmsItemList.ListAdd(sms);
					sms.AcceptChanges();
				}
			}
		}

		/// <summary>
		/// The messages come with the thread, so there is nothing more to read.
		/// </summary>
		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			return new DummyAsyncTask(true, completed, userState);
		}

		/// <summary>
		/// Sending is not provided, as on the manager.
		/// </summary>
		public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
		{
			task = null;
			return null;
		}

		public int Id
		{
			get { return Record.Id; }
		}

		public int MessageCount
		{
			get { return Record.MessageCount; }
		}

		public int UnReadCount
		{
			get { return Record.UnReadCount; }
		}

		public bool AllRead
		{
			get { return Record.AllRead; }
		}

		public string Snippet
		{
			get { return Record.Snippet; }
		}

		public DateTime Time
		{
			get { return Record.Time; }
		}

		public string[] Numbers
		{
			get { return Record.Numbers; }
		}

		public string DisplayName
		{
			get { return Record.DisplayName; }
		}

		/// <summary>
		/// One name a number, with the contact of that number where the phone's contacts hold one.
		/// </summary>
		public SmsContactName[] Names
		{
			get
			{
				List<SmsContactName> names = new List<SmsContactName>();
				IContactManager contacts = owner.Manager.Device.ContactManager;
				foreach (string number in Record.Numbers ?? new string[0])
				{
					IContact contact = contacts == null ? null : contacts.Contacts.FindByNumber(number);
					if (contact != null)
					{
						names.Add(new SmsContactName { Number = number, ContactId = contact.Id, ContactName = contact.FullName });
					}
					else
					{
						names.Add(new SmsContactName { Number = number });
					}
				}
				return names.ToArray();
			}
		}

		public ISmsItemList Items
		{
			get { return m_SmsItemList; }
		}

		IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
		{
			return CreateSyncTask(completed, userState);
		}
	}
}
