/*
 * Holds an SMS thread list and a flat SMS list for one mobile device, both created at construction
 * with the manager as their owner. The message count is taken from whichever list has finished
 * syncing. Subscribers to SmsNotification are kept in a private delegate field.
 */
using ZALRELIN.Device;

namespace DeviceSync
{
	/// <summary>
	/// SMS manager.
	/// </summary>
	class SmsManager : ISmsManager
	{
		readonly MobileDevice m_Device;

		/// <summary>
		/// SMS threads.
		/// </summary>
		internal SmsThreadList threads;

		/// <summary>
		/// All SMS.
		/// </summary>
		internal ThreadSmsItems smsItems;

		SmsNotificationEventHandler m_SmsNotificationHandler;

		/// <summary>
		/// Creates a new instance of the <see cref="SmsManager"/> class.
		/// </summary>
		/// <param name="device">The owner.</param>
		public SmsManager(MobileDevice device)
		{
			this.m_Device = device;
			threads = new SmsThreadList(this);
			smsItems = new ThreadSmsItems(this);
		}

		#region ISmsManager Members
		public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
		{
			task = null;
			return null;
		}

		public IAsyncTask SaveAll(SyncCompletedHandler completed, object userState)
		{
			return null;
		}
		void OnPrepareSaveCompleted(object sender, SyncCompletedEventArgs e)
		{
		}

		public MobileDevice Device
		{
			get
			{
				return m_Device;
			}
		}

		/// <summary>
		/// The thread list takes priority. With threads synced holding 3 and 2 messages, the count
		/// is 5 even if the flat list is also complete. If only the flat list is complete, its
		/// Count is used; otherwise the count is 0.
		/// </summary>
		public int SMSCount
		{
			get
			{
				if (threads.SyncState == SyncState.Complete)
				{
					int count = 0;
					foreach (SmsThread thread in threads)
					{
						count += thread.Items.Count;
					}
					return count;
				}
				if (smsItems.SyncState == SyncState.Complete)
					return smsItems.Count;
				return 0;
			}
		}

		public ISmsThreadList Threads
		{
			get { return threads; }
		}

		public ISmsItemList AllSms
		{
			get { return smsItems; }
		}

		public SmsCapacitabilities Capacitabilities
		{
			get
			{
				return SmsCapacitabilities.DeliverReport
					| SmsCapacitabilities.SmsNotification;
			}
		}

		public event SmsNotificationEventHandler SmsNotification
		{
			add { m_SmsNotificationHandler += value; }
			remove { m_SmsNotificationHandler -= value; }
		}
		#endregion
	}
}
