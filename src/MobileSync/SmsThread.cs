/*
 * Represents one SMS conversation under an SmsManager, wrapping a SmsThread2 record and owning a
 * list of its messages. Times are kept in UTC in the record and turned into local time when read.
 * A thread can be built from a record, from a set of numbers, or from one number, where a missing
 * display name is looked up among the contacts. Load and Save do no work and return dummy tasks,
 * so changes stay in memory. AcceptChanges commits the thread and then its messages.
 */
using System;
using ZALRELIN.Device;

namespace MobileSync
{
	internal class SmsThread : DataItem<SmsThread2>, ISmsThread, ZALRELIN.Device.IDataItem, IIntIdKeyDataItem, IMobileItemSync
	{
		private SmsManager owner;

		private SmsItemList itemList;

		private bool isPlaceholder;

		internal SmsThread(SmsManager owner, SmsThread2 record)
			: base()
		{
			this.owner = owner;
			this.itemList = new SmsItemList(this);
			base.Record = record;
		}

		/// <summary>
		/// Builds a thread from its numbers alone; the time given is stored in UTC.
		/// </summary>
		internal SmsThread(SmsManager owner, int id, string[] numbers, DateTime time)
			: base()
		{
			this.owner = owner;
			this.itemList = new SmsItemList(this);
			base.Record.Id = id;
			base.Record.Numbers = numbers;
			base.Record.Time = PathHelper.ToUtc(time);
		}

		internal SmsThread(SmsManager owner, int id, string number, int contactId, string displayName, string snippet, DateTime time)
			: this(owner, id, number, contactId, displayName, snippet, time, false)
		{
		}

		internal SmsThread(SmsManager owner, int id, string number, int contactId, string displayName, string snippet, DateTime time, bool isPlaceholder)
			: base()
		{
			this.owner = owner;
			this.isPlaceholder = isPlaceholder;
			this.itemList = new SmsItemList(this);
			base.Record.Id = id;
			base.Record.Snippet = snippet;
			base.Record.Time = PathHelper.ToUtc(time);
			// When no display name is given but a number is, the owner's contacts are searched by
			// that number. A match supplies its FullName. With no match, the display name stays
			// null or empty as passed.
			string name = displayName;
			if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(number))
			{
				IContact contact = this.owner.DataStore.ContactManager.Contacts.FindByNumber(number);
				if (contact != null)
				{
					contactId = ((IIntIdKeyDataItem)contact).Id;
					name = contact.FullName;
				}
			}
			base.Record.DisplayName = name;
			// The number is always wrapped in a one-element array, even when it is null.
			base.Record.Numbers = new string[1] { number };
		}

		/// <summary>
		/// The thread's own changes are committed before those of its message list.
		/// </summary>
		public override void AcceptChanges()
		{
			base.AcceptChanges();
			this.ItemList.AcceptChanges();
		}

		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			return new DummyAsyncTask(false, completed, userState);
		}

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			return new DummyAsyncTask(false, completed, userState);
		}

		public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
		{
			task = null;
			return null;
		}

		internal SmsManager Owner
		{
			get
			{
				return this.owner;
			}
		}

		public int Id
		{
			get
			{
				return base.Record.Id;
			}
			internal set
			{
				base.Record.Id = value;
			}
		}

		public int MessageCount
		{
			get
			{
				return base.Record.MessageCount;
			}
			set
			{
				base.Record.MessageCount = value;
			}
		}

		public int UnReadCount
		{
			get
			{
				return base.Record.UnReadCount;
			}
			set
			{
				base.Record.UnReadCount = value;
			}
		}

		public string Snippet
		{
			get
			{
				return base.Record.Snippet;
			}
			set
			{
				base.Record.Snippet = value;
			}
		}

		/// <summary>
		/// Converted on both get and set, so setting a local time and reading it back returns that
		/// local time.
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

		public bool AllRead
		{
			get
			{
				return base.Record.AllRead;
			}
			set
			{
				base.Record.AllRead = value;
			}
		}

		/// <summary>
		/// Returns the record's own array, so changing an element changes the record.
		/// </summary>
		public string[] Numbers
		{
			get
			{
				return base.Record.Numbers;
			}
		}

		public string DisplayName
		{
			get
			{
				return base.Record.DisplayName;
			}
		}

		public SmsItemList ItemList
		{
			get
			{
				return this.itemList;
			}
		}

		ISmsItemList ZALRELIN.Device.ISmsThread.Items
		{
			get
			{
				return this.itemList;
			}
		}

		/// <summary>
		/// True only when the eight-argument constructor was given true; every other constructor
		/// leaves it false.
		/// </summary>
		public bool IsPlaceholder
		{
			get
			{
				return this.isPlaceholder;
			}
		}

		public SmsContactName[] Names
		{
			get
			{
				return null;
			}
		}
	}
}
