/*
 * Holds a backup device's SMS thread list and flat SMS list, both created in the constructor with
 * this manager as owner, and reports message counts and media capabilities. ClearThreads empties
 * the thread list at once and hands back a task built with the caller's callback and state.
 */
using System.Collections.Generic;

using ZALRELIN.Device;
using ZALRELIN.Conversion;
using ZALRELIN.Device.Connection;

namespace App.Contacts
{
	class SmsManager : ISmsManager, IMediaCapacitability
	{
		private BackupMobileDevice _device;
		private SmsThreadList _threadList;
		private SmsItemList _allSms;
		/// <summary>
		/// Starts as FromDevice and ToEmail; no code here changes it.
		/// </summary>
		private SmsCapacitabilities _capacitabilities = SmsCapacitabilities.FromDevice | SmsCapacitabilities.ToEmail;

		internal string sourceNumber;
		internal string messageBody;
		internal string senderName;
		internal string threadKey;

		internal int pageIndex;
		internal int pageSize;

		internal bool available;

		internal IList<string> pendingIds;

		public SmsManager(BackupMobileDevice device)
		{
			_device = device;

			_threadList = new SmsThreadList(this);
			_allSms = new SmsItemList(this);
		}

		public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
		{
			task = null;

			return null;
		}

		public IAsyncTask ClearThreads(SyncCompletedHandler callback, object state)
		{
			_threadList.ListClear();

			return new DummyAsyncTask(true, callback, state);
		}

		internal bool IsAvailable { get { return available; } }

		public BackupMobileDevice Device { get { return _device; } }
		public int SMSCount
		{
			get
			{
				// The thread list takes priority: threads holding 3 and 5 items give 8. Otherwise
				// the flat list's count is used if its sync has completed, and if neither sync has
				// completed the result is 0.
				if(_threadList.SyncState == SyncState.Completed)
				{
					int count = 0;

					foreach (SmsThread thread in _threadList)
					{
						count += thread.Items.Count;
					}

					return count;
				}
				else if (_allSms.SyncState == SyncState.Completed)
				{
					return _allSms.Count;
				}

				return 0;
			}
		}
		ISmsThreadList ISmsManager.Threads { get { return _threadList; } }
		public SmsThreadList ThreadList { get { return _threadList; } }
		ISmsItemList ISmsManager.AllSms { get { return ItemList; } }
		public SmsItemList ItemList { get { return _allSms; } }
		public SmsCapacitabilities Capacitabilities { get { return _capacitabilities; } }
		/// <summary>
		/// Both accessors discard the handler, so subscribing has no effect.
		/// </summary>
		public event SmsNotificationEventHandler SmsNotification { add { } remove { } }

		public string[] SupportFileExtensions
		{
			// A new array is built on each call, so a caller that changes it does not affect later
			// calls.
			get { return new string[] { ".3gp", ".3gpp", ".3gp2", ".3g2", ".mpg", ".asf", ".avi", ".wmv", ".mp4", ".mov", ".m4v", ".qt" }; }
		}

		public IEncodeParams EncodeParams
		{
			get
			{
				// Built from the device's screen size, for images and the iOS platform kind.
				return EPEncodeParams.Build(_device.DeviceDetails.ScreenSize, MediaType.Image, App.Embedded.PlatformKind.iOS);
			}
		}

		/// <summary>
		/// A fixed set of capabilities that does not depend on the device.
		/// </summary>
		MediaCapacitability IMediaCapacitability.Capacitabilities { get { return MediaCapacitability.FromDevice | MediaCapacitability.ToDevice | MediaCapacitability.ToOtherDevice | MediaCapacitability.SaveToFile; } }
	}
}
