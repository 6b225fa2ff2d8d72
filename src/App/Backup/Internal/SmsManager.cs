/*
 * Backup-side SMS manager. It owns one SmsThreadList, created with itself as owner, and exposes it
 * through both ISmsManager.Threads and ThreadCollection. The list reads its records through the
 * Store property. Refresh empties that list.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry.Serialization;

namespace App.Backup.Internal {
	internal class SmsManager: ISmsManager {
		private BackupDevice _repo;
		private const SmsCapacitabilities DefaultCapacitabilities = (SmsCapacitabilities)50;
		private SmsThreadList _threads;

		public SmsManager(BackupDevice repo) { 
			this._repo = repo;
			_threads = new SmsThreadList(this);
		}

		#region ISmsManager Members

		public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task) {
			task = null;
			return null;
		}

		public int SMSCount {
			get {
				int count = 0;
				// Counts only the items already loaded into each thread: threads holding 3 and 4
				// items give 7, and an empty list gives 0.
				foreach (SmsThread t in _threads) {
					count += t.ItemList.Count;
				}
				return count;
			}
		}

		public BackupDevice Store {
			get { return _repo; }
		}

		ISmsThreadList ISmsManager.Threads {
			get { return _threads; }
		}

		public SmsThreadList ThreadCollection {
			get { return _threads; }
		}

		ISmsItemList ISmsManager.AllSms {
			get { return null; }
		}

		public SmsCapacitabilities Capacitabilities {
			get { return DefaultCapacitabilities; }
		}

		public event SmsNotificationEventHandler SmsNotification;

		internal void RaiseSmsNotification(SmsNotificationEventArgs e) {
			// Copying the delegate first means an unsubscribe between the null check and the call
			// cannot leave a null delegate to invoke.
			SmsNotificationEventHandler handler = SmsNotification;
			if (handler != null)
				handler(this, e);
		}

		public IAsyncTask Refresh(SyncCompletedHandler allCompleted, object userState) {
			_threads.ListClear();
			return new DummyAsyncTask(true,allCompleted,userState);
		}

		#endregion
	}
}
