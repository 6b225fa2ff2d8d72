using System;
using System.Drawing;
using App.Embedded;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.WinPhone;

namespace ContactSync
{
	/// <summary>
	/// A Windows Phone as the program reaches it. Its contacts and messages come from the phone's
	/// backup on OneDrive, which is opened with the OneDrive token once one is set; its photos, music
	/// and videos come over MTP (MtpDevice.Media.cs).
	/// </summary>
	internal partial class MtpDevice : IMobileDevice, IOneDriveToken
	{
		private string token;
		private VirtualDeviceConnection connection;
		private DeviceInfoSource info;
		private ContactManager contactManager;
		private SmsManager smsManager;
		private BackupFileManager backup;
		private IStorageSpaceInfos storageInfos;
		private IPhotoManager photoManager;
		private IMusicManager musicManager;
		private IVideoManager videoManager;

		partial void InitMedia();

		public void initDevice()
		{
			connection = new VirtualDeviceConnection(new DeviceBaseInfo("OneDrive", string.Empty, "OneDrive", string.Empty, string.Empty,
				string.Empty, PlatformKind.Windows, null, null, false), DeviceConnectionMode.Tunnel);
			contactManager = new ContactManager(this);
			smsManager = new SmsManager(this);
			InitMedia();
		}

		/// <summary>
		/// The OneDrive token. A new token drops the backup opened with the earlier one.
		/// </summary>
		public string Token
		{
			get { return token; }
			set
			{
				token = value;
				CloseBackup();
			}
		}

		/// <summary>
		/// The phone's backup, downloaded from OneDrive with the token into the transfer cache on first
		/// use; null while there is no token. OneDrive's refusal reaches the caller as an exception.
		/// </summary>
		internal BackupFileManager Backup
		{
			get
			{
				if (backup == null && !string.IsNullOrEmpty(token))
				{
					string archivePath = OneDriveClient.DownloadBackup(token, BaseConfig.Instance.WorkingDirectory.TransferCachePath);
					backup = new BackupFileManager(this, archivePath);
				}
				return backup;
			}
		}

		private void CloseBackup()
		{
			if (backup != null)
			{
				backup.CloseArchive();
				backup = null;
			}
		}

		public IDeviceConnection Connection
		{
			get { return connection; }
		}

		public DeviceCapacitabilities Capacitabilities
		{
			get
			{
				DeviceCapacitabilities capacitabilities = DeviceCapacitabilities.Contact | DeviceCapacitabilities.Sms;
				if (photoManager != null)
				{
					capacitabilities |= DeviceCapacitabilities.Photo | DeviceCapacitabilities.Music | DeviceCapacitabilities.Video;
				}
				return capacitabilities;
			}
		}

		/// <summary>
		/// Made on first use; its names come from the part's hidden string table.
		/// </summary>
		public IDeviceInfo DeviceInfo
		{
			get
			{
				if (info == null)
				{
					info = new DeviceInfoSource(this);
				}
				return info;
			}
		}

		public IContactManager ContactManager
		{
			get { return contactManager; }
		}

		public ISmsManager SmsManager
		{
			get { return smsManager; }
		}

		public IFileManager FileManager
		{
			get { return Backup; }
		}

		public bool IsStorageExists
		{
			get { return true; }
		}

		public IStorageSpaceInfos StorageInfos
		{
			get { return storageInfos; }
		}

		public IPhotoManager PhotoManager
		{
			get { return photoManager; }
		}

		public IMusicManager MusicManager
		{
			get { return musicManager; }
		}

		public IVideoManager VideoManager
		{
			get { return videoManager; }
		}

		/// <summary>The phone shows no screen through this connection.</summary>
		public Bitmap GetScreenshot()
		{
			return null;
		}

		public IDaemonManager DaemonManager
		{
			get { return null; }
		}

		public IDeviceSettings Settings
		{
			get { return null; }
		}

		public IDataStatistics Statistics
		{
			get { return null; }
		}

		public IAppManager AppManager
		{
			get { return null; }
		}

		public IMediaLibManager MediaManager
		{
			get { return null; }
		}

		public ICallManager CallManager
		{
			get { return null; }
		}

		public ICalendarManager CalendarManager
		{
			get { return null; }
		}

		public void Dispose()
		{
			CloseBackup();
			if (connection != null)
			{
				connection.Dispose();
			}
		}
	}
}
