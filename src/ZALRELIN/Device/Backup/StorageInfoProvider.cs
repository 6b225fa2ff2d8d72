/*
 * Reports storage space for the backup device's three storage areas (memory, card and external
 * card), each held as a StorageSpaceInfo with a root path from the string table.
 * StorageInfoProvider creates all three in its constructor. ExecuteLoad then gives every one the
 * same free, total and used figures, read from the drive that holds the backup archive file.
 * ResetSyncState sets the inherited sync state back to NotSync and increments the inherited
 * version counter.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;

namespace ZALRELIN.Device.Backup
{
	/// <summary>
	/// Plain holder of space figures: Total, Available and Used are set independently, and nothing
	/// in this class keeps Used equal to Total minus Available.
	/// </summary>
	public class StorageSpaceInfo : ZALRELIN.Device.IStorageSpaceInfo
	{
		private long total;

		private long available;

		private long used;

		private ZALRELIN.Device.StoreMedium storeMedium;

		/// <summary>
		/// The constructor overwrites this value; an empty root would make
		/// PathHelper.GetStoreMedium match any path.
		/// </summary>
		private string rootPath = string.Empty;

		private ZALRELIN.Device.StorageMountState mountState;

		public long Total
		{
			get
			{
				return total;
			}
			set
			{
				total = value;
			}
		}

		public long Available
		{
			get
			{
				return available;
			}
			set
			{
				available = value;
			}
		}

		public long Used
		{
			get
			{
				return used;
			}
			set
			{
				used = value;
			}
		}

		public ZALRELIN.Device.StoreMedium StoreMedium
		{
			get
			{
				return storeMedium;
			}
		}

		public string RootPath
		{
			get
			{
				return rootPath;
			}
			set
			{
				rootPath = value;
			}
		}

		public ZALRELIN.Device.StorageMountState MountState
		{
			get
			{
				return mountState;
			}
		}

		/// <summary>
		/// Always true, whatever the mount state.
		/// </summary>
		public bool CanWrite
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Every instance is marked Mounted. StoreMedium and MountState have no setters, so they
		/// keep the values given here.
		/// </summary>
		public StorageSpaceInfo(ZALRELIN.Device.StoreMedium storeMedium, string rootPath)
		{
			this.storeMedium = storeMedium;
			this.rootPath = rootPath;
			mountState = ZALRELIN.Device.StorageMountState.Mounted;
		}
	}
}

namespace MobileSync
{
	internal class StorageInfoProvider : SyncTaskBase, ZALRELIN.Device.IStorageSpaceInfos, ZALRELIN.Device.IMobileReadSync
	{
		private BackupMobileDevice device;

		private ZALRELIN.Device.Backup.StorageSpaceInfo memoryInfo;

		private ZALRELIN.Device.Backup.StorageSpaceInfo cardInfo;

		private ZALRELIN.Device.Backup.StorageSpaceInfo externalCardInfo;

		public ZALRELIN.Device.IStorageSpaceInfo Memory
		{
			get
			{
				return memoryInfo;
			}
		}

		public ZALRELIN.Device.IStorageSpaceInfo Card
		{
			get
			{
				return cardInfo;
			}
		}

		public ZALRELIN.Device.IStorageSpaceInfo ExternalCard
		{
			get
			{
				return externalCardInfo;
			}
		}

		public event EventHandler MountedChanged;

		public StorageInfoProvider(BackupMobileDevice device)
		{
			this.device = device;
			// Card and ExternalCard are both given StoreMedium.SDCard; only their root paths
			// differ.
			memoryInfo = new ZALRELIN.Device.Backup.StorageSpaceInfo(ZALRELIN.Device.StoreMedium.Memory, StringTable.GetString(1405));
			cardInfo = new ZALRELIN.Device.Backup.StorageSpaceInfo(ZALRELIN.Device.StoreMedium.SDCard, StringTable.GetString(1416));
			externalCardInfo = new ZALRELIN.Device.Backup.StorageSpaceInfo(ZALRELIN.Device.StoreMedium.SDCard, StringTable.GetString(1425));
		}

		/// <summary>
		/// The null-conditional call makes raising the event with no subscribers do nothing.
		/// </summary>
		private void OnMountedChanged()
		{
			this.MountedChanged?.Invoke(this, EventArgs.Empty);
		}

		internal void ResetSyncState()
		{
			syncState = ZALRELIN.Device.SyncState.NotSync;
			syncVersion++;
		}

		/// <summary>
		/// Takes the root of the drive holding the backup archive (C:\ for an archive on drive C,
		/// for example) and copies its free space and total size into all three infos. Used is
		/// computed as TotalSize minus AvailableFreeSpace. DriveInfo errors, such as a drive that
		/// is not ready, propagate out as exceptions.
		/// </summary>
		protected override bool ExecuteLoad(ZALRELIN.Device.AsyncTask task, object userState)
		{
			System.IO.FileInfo fileInfo = new System.IO.FileInfo(device.BackupArchive.FullName);
			System.IO.DirectoryInfo root = fileInfo.Directory.Root;
			System.IO.DriveInfo driveInfo = new System.IO.DriveInfo(root.Name);
			cardInfo.Available = driveInfo.AvailableFreeSpace;
			cardInfo.Total = driveInfo.TotalSize;
			cardInfo.Used = driveInfo.TotalSize - driveInfo.AvailableFreeSpace;
			memoryInfo.Available = driveInfo.AvailableFreeSpace;
			memoryInfo.Total = driveInfo.TotalSize;
			memoryInfo.Used = driveInfo.TotalSize - driveInfo.AvailableFreeSpace;
			externalCardInfo.Available = driveInfo.AvailableFreeSpace;
			externalCardInfo.Total = driveInfo.TotalSize;
			externalCardInfo.Used = driveInfo.TotalSize - driveInfo.AvailableFreeSpace;
			return true;
		}
	}
}
