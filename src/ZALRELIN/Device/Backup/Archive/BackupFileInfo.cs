/*
 * Represents one backup file on disk and opens it as a BackupMobileDevice on demand. Device
 * creates that device once, using the configured default key when backup encryption is enabled and
 * an empty key otherwise. Delete goes through the device when one exists, or else removes every
 * segment file found for the path.
 */
namespace ZALRELIN.Device.Backup.Archive
{
	using System;
	using System.IO;
	using MobileSync;
	using ZALRELIN.Configuration;

	public class BackupFileInfo : IBackupFileInfo
	{
		private FileInfo archiveInfo;
		private BackupMobileDevice backupDevice;
		private BackupRestoreMode backupRestoreMode;

		public BackupFileInfo(string filePath, BackupRestoreMode mode)
		{
			this.archiveInfo = new FileInfo(filePath);
			this.backupRestoreMode = mode;
		}

		public string Name
		{
			get { return this.archiveInfo.Name; }
		}

		public string FilePath
		{
			get { return this.archiveInfo.FullName; }
		}

		public DateTime CreationTime
		{
			get { return this.archiveInfo.CreationTime; }
		}

		/// <summary>
		/// With a device open, it disconnects and deletes through the device's archive before
		/// disposing; the cache is cleared so Device builds a new device next time.
		/// </summary>
		public void Delete()
		{
			if (this.backupDevice != null)
			{
				this.backupDevice.Disconnect();
				this.backupDevice.BackupArchive.Delete();
				this.backupDevice.Dispose();
				this.backupDevice = null;
			}
			else
			{
				foreach (FileInfo file in SegmentedZipStream.FindSegmentFiles(this.archiveInfo))
				{
					file.Delete();
				}
			}
		}

		public IMobileDevice Device
		{
			get
			{
				if (this.backupDevice == null)
				{
					string encryptKey = BaseConfig.Instance.Backup.IsEncryptBackupFile ? BaseConfig.Instance.System.DefaultEncryptKey : string.Empty;
					this.backupDevice = new BackupMobileDevice(this.archiveInfo.FullName, encryptKey, this.backupRestoreMode);
				}

				return this.backupDevice;
			}
		}

		public bool IsEncryption
		{
			get { return true; }
		}
	}
}
