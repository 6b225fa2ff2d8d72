/*
 * Exposes a device's storage as three storage-space entries (memory, card, external card) and
 * fills the card entry from the MTP storage when a load task runs. The constructor builds all
 * three entries with fixed media kinds and resource-string root paths. Load wraps LoadStorage in
 * an async task; LoadStorage reads available and total space from the device storage, records
 * success or failure in syncState and raises syncVersion. The MountedChanged event uses a
 * hand-written lock-free accessor pair over the mountedChanged field.
 */
using System;
using System.Threading;

namespace ContactSync
{
	internal class DeviceStorage : ZALRELIN.Device.IStorageSpaceInfos, ZALRELIN.Device.IMobileReadSync
	{
		public DeviceStorage(MtpDevice device)
		{
			this.device = device;
			memory = new StorageSpaceInfo(ZALRELIN.Device.StoreMedium.Memory, StringResources.GetString(3915));
			card = new StorageSpaceInfo(ZALRELIN.Device.StoreMedium.SDCard, StringResources.GetString(3926));
			externalCard = new StorageSpaceInfo(ZALRELIN.Device.StoreMedium.SDCard, StringResources.GetString(3935));
		}

		private void OnMountedChanged()
		{
			// Copying the field to a local first means a handler removed on another thread between
			// the null check and the call cannot leave the call on a null delegate.
			EventHandler handler = mountedChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		internal void Initialize()
		{
		}

		public ZALRELIN.Device.IStorageSpaceInfo Memory
		{
			get
			{
				return memory;
			}
		}

		public ZALRELIN.Device.IStorageSpaceInfo Card
		{
			get
			{
				return card;
			}
		}

		public ZALRELIN.Device.IStorageSpaceInfo ExternalCard
		{
			get
			{
				return externalCard;
			}
		}

		public event EventHandler MountedChanged
		{
			add
			{
				EventHandler eventHandler = mountedChanged;
				EventHandler eventHandler2;
				// Lock-free add: build the combined delegate from a snapshot, then publish it only
				// if the field still holds that snapshot; if another thread changed it meanwhile,
				// CompareExchange returns the newer value and the loop retries with it.
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref mountedChanged, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = mountedChanged;
				EventHandler eventHandler2;
				// Same compare-and-swap retry as add; Delegate.Remove drops the last occurrence of
				// value, and removing a handler that is not subscribed leaves the list unchanged.
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref mountedChanged, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		private bool LoadStorage(ZALRELIN.Device.AsyncTask task, object state)
		{
			bool loaded = false;
			// With no storage object nothing is read, so the entries keep their prior values and
			// the load counts as failed.
			if (device.Storage.StorageMtpObject != null)
			{
				// The device values are cast to long; StorageSpaceInfo.Update then clamps any
				// negative figure to zero.
				long available = (long)device.Storage.AvaiableSpace;
				long total = (long)device.Storage.TotalSpace;
				card.CanWrite = true;
				card.Update(ZALRELIN.Device.StoreMedium.Memory, total, available, StringResources.GetString(3915));
				loaded = true;
			}
			if (loaded)
			{
				syncState = ZALRELIN.Device.SyncState.Completed;
			}
			else
			{
				syncState = ZALRELIN.Device.SyncState.Failed;
			}
			// The version rises on every run, failed or not, so a caller comparing versions sees
			// each load attempt.
			syncVersion++;
			return loaded;
		}

		public ZALRELIN.Device.IAsyncTask Load(ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			// The state argument passed through to LoadStorage is null.
			return new ZALRELIN.Device.AsyncTask(new ZALRELIN.Device.AsyncTaskWorkCallback(LoadStorage), null, completed, userState);
		}

		public ZALRELIN.Device.SyncState SyncState
		{
			get
			{
				return syncState;
			}
		}

		public ZALRELIN.Device.MobileSyncSupports SyncSupports
		{
			get
			{
				return ZALRELIN.Device.MobileSyncSupports.Support;
			}
		}

		public ZALRELIN.Device.MobileSyncMethods SupportSyncMethods
		{
			get
			{
				return ZALRELIN.Device.MobileSyncMethods.Load;
			}
		}

		/// <summary>
		/// Changes only when a load runs, so two reads with no load between return the same value.
		/// </summary>
		public int SyncVersion
		{
			get
			{
				int version = syncVersion;
				return version;
			}
		}

		private MtpDevice device;

		private StorageSpaceInfo memory;

		private StorageSpaceInfo card;

		private StorageSpaceInfo externalCard;

		private int syncVersion;

		/// <summary>
		/// Holds the enum's default value until the first load sets Completed or Failed.
		/// </summary>
		protected ZALRELIN.Device.SyncState syncState;

		private EventHandler mountedChanged;
	}
}
