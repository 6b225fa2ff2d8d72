/*
 * Exposes a backup archive file as if it were a connected mobile device. ArchiveDeviceInfo opens
 * the archive read-write in backup mode and read-only otherwise, and reopens it when its path
 * changes. BackupMobileDevice wraps a BackupConnection and creates each data manager on first
 * access, passing itself in so the manager can reach the archive through BackupArchive.
 * CalendarSyncManager loads and saves its calendar and event lists as combined async tasks and
 * keeps an overall sync state. BackupStreamCodec turns an encoded stream into bytes by optionally
 * DES-decrypting and then inflating it, using static buffers shared by every call.
 */
namespace MobileSync
{
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.IO;
	using ZALRELIN.Device;
	using ZALRELIN.Device.Backup;
	using ZALRELIN.Device.Backup.Archive;
	using ZALRELIN.Device.Connection;

	/// <summary>
	/// Device description backed by an archive file; it owns the ArchiveInfo it holds and disposes
	/// it along with itself.
	/// </summary>
	internal class ArchiveDeviceInfo : DeviceBaseInfo, ZALRELIN.Device.IBackupDeviceBaseInfo, System.IDisposable
	{
		private string path;
		private string encryptKey;
		/// <summary>
		/// The open archive; when Path changes, the old one is disposed and a new one is opened.
		/// </summary>
		private ArchiveInfo archive;
		/// <summary>
		/// Chooses the file access used by OpenArchive when Path changes.
		/// </summary>
		private BackupRestoreMode mode;

		public ArchiveDeviceInfo(string path, string encryptKey, BackupRestoreMode mode)
			: base(path, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, App.Embedded.PlatformKind.Backup, string.Empty, string.Empty, false)
		{
			this.path = path;
			this.encryptKey = encryptKey;
			this.mode = mode;
			// Must run after the assignments above, because OpenArchive reads this.encryptKey from
			// the field rather than taking it as a parameter.
			OpenArchive(path, mode);
		}

		/// <summary>
		/// Wraps an archive that is already open without storing a path, key or mode; the base name
		/// comes from the archive's full name.
		/// </summary>
		public ArchiveDeviceInfo(ArchiveInfo archive, BackupRestoreMode mode)
			: base(archive.FullName, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, App.Embedded.PlatformKind.Backup, string.Empty, string.Empty, false)
		{
			this.archive = archive;
		}

		private void OpenArchive(string path, BackupRestoreMode mode)
		{
			// Backup mode opens the file read-write and every other mode opens it read-only; the
			// stored key is passed through unchanged.
			this.archive = new ArchiveInfo(path, mode == BackupRestoreMode.Backup ? FileAccess.ReadWrite : FileAccess.Read, this.encryptKey, 0);
		}

		/// <summary>
		/// Base disposal runs first; the archive is released only on explicit disposal, not on the
		/// finalizer path.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				this.archive.Dispose();
			}
		}

		public ArchiveInfo Archive
		{
			get { return this.archive; }
		}

		public string Path
		{
			get { return path; }
			set
			{
				// Assigning the current path does nothing; a different path closes the current
				// archive before opening the new file with the stored mode and key.
				if (value != path)
				{
					if (this.archive != null)
					{
						this.archive.Dispose();
					}

					path = value;
					OpenArchive(value, this.mode);
				}
			}
		}

		public System.DateTime AddedTime
		{
			get { return this.archive.CreationTime; }
		}

		public System.DateTime ModifiedTime
		{
			get { return this.archive.ModifiedTime; }
		}
	}

	/// <summary>
	/// Decodes a stream into a byte array. The static buffers are reused by every call, so
	/// concurrent callers must go through DecodeSynchronized, and each call clears what the
	/// previous one left behind.
	/// </summary>
	internal class BackupStreamCodec
	{
		private static readonly object syncRoot;
		private static readonly System.IO.MemoryStream decryptBuffer;
		private static readonly System.IO.MemoryStream inflateBuffer;

		static BackupStreamCodec()
		{
			decryptBuffer = new System.IO.MemoryStream(0);
			inflateBuffer = new System.IO.MemoryStream(0);
			syncRoot = new object();
		}

		/// <summary>
		/// Parses the 16 hex digits after "PublicKeyToken=" in the assembly's full name into 8
		/// bytes in written order on a little-endian machine; for example, 0011223344556677 gives
		/// bytes 00 11 22 33 44 55 66 77. Returns null when the token is absent, is null, or cannot
		/// be parsed.
		/// </summary>
		private static byte[] GetPublicKeyToken(System.Reflection.Assembly assembly)
		{
			try
			{
				string fullName = assembly.FullName;
				int index = fullName.IndexOf("PublicKeyToken=");
				if (index < 0)
				{
					index = fullName.IndexOf("publickeytoken=");
				}

				if (index < 0)
				{
					return null;
				}

				// 15 is the length of "PublicKeyToken="; a value starting with n is the literal
				// null that assemblies without a strong name report.
				index += 15;
				if (fullName[index] == 'n' || fullName[index] == 'N')
				{
					return null;
				}

				// Substring throws if fewer than 16 characters follow, and the empty catch turns
				// that, or a parse failure, into a null return.
				string token = fullName.Substring(index, 16);
				long value = long.Parse(token, System.Globalization.NumberStyles.HexNumber);
				byte[] bytes = System.BitConverter.GetBytes(value);
				System.Array.Reverse(bytes);
				return bytes;
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Holds the lock for the whole decode so the shared static buffers are never filled by two
		/// callers at once.
		/// </summary>
		internal static byte[] DecodeSynchronized(System.IO.Stream stream)
		{
			lock (syncRoot)
			{
				return DecodeStream(97, stream);
			}
		}

		/// <summary>
		/// If the synchronized call throws HostProtectionException, decoding is retried without the
		/// lock; the reserved argument is ignored.
		/// </summary>
		internal static byte[] DecodeWithFallback(long reserved, System.IO.Stream stream)
		{
			try
			{
				return DecodeSynchronized(stream);
			}
			catch (System.Security.HostProtectionException)
			{
				return DecodeStream(97, stream);
			}
		}

		/// <summary>
		/// Reads a 4-byte header whose first byte, inverted, holds the flags. Bit value 2 means an
		/// 8-byte IV, an 8-byte key and DES ciphertext follow, and bit value 8 means the data,
		/// decrypted or raw, is deflate-compressed. With neither bit set, the rest of the stream is
		/// returned as is. The stream must be seekable, because Length and Position are read.
		/// </summary>
		internal static byte[] DecodeStream(long reserved, System.IO.Stream stream)
		{
			System.IO.Stream source = stream;
			System.IO.MemoryStream result = null;

			// For example, a stored 0xF5 inverts to a low byte of 0x0A, which has both bit 2 and
			// bit 8 set.
			ushort flags = (ushort)stream.ReadByte();
			flags = (ushort)~flags;

			// Skips the other three header bytes.
			for (int i = 1; i < 4; i++)
			{
				stream.ReadByte();
			}

			if ((flags & 2) != 0)
			{
				System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
				byte[] iv = new byte[8];
				stream.Read(iv, 0, 8);
				des.IV = iv;

				byte[] key = new byte[8];
				stream.Read(key, 0, 8);

				bool emptyKey = true;
				foreach (byte value in key)
				{
					if (value != 0)
					{
						emptyKey = false;
						break;
					}
				}

				// A stored key of all zeros is replaced with the executing assembly's public key
				// token.
				if (emptyKey)
				{
					key = GetPublicKeyToken(System.Reflection.Assembly.GetExecutingAssembly());
				}

				des.Key = key;

				// Empties the shared buffer; the caller gets a copy via ToArray, so later calls
				// don't alter returned data.
				decryptBuffer.SetLength(0);
				System.Security.Cryptography.ICryptoTransform decryptor = des.CreateDecryptor();

				int inputBlockSize = decryptor.InputBlockSize;

				byte[] output = new byte[decryptor.OutputBlockSize];
				byte[] input = new byte[decryptor.InputBlockSize];

				// Full blocks are decrypted while more than one block remains, and the tail goes
				// to TransformFinalBlock, which handles padding. With 8-byte blocks and 20 bytes
				// left, the loop takes two blocks (position advances 16) and the last 4 bytes form
				// the final block.
				int position = (int)stream.Position;

				while (position + inputBlockSize < stream.Length)
				{
					stream.Read(input, 0, inputBlockSize);
					int written = decryptor.TransformBlock(input, 0, inputBlockSize, output, 0);
					decryptBuffer.Write(output, 0, written);
					position += inputBlockSize;
				}

				stream.Read(input, 0, (int)(stream.Length - position));
				byte[] finalBlock = decryptor.TransformFinalBlock(input, 0, (int)(stream.Length - position));
				decryptBuffer.Write(finalBlock, 0, finalBlock.Length);

				// Later steps read from the decrypted buffer instead of the original stream.
				source = decryptBuffer;
				source.Position = 0;
				result = decryptBuffer;
			}

			if ((flags & 8) != 0)
			{
				// Any failure while inflating is swallowed and result keeps its earlier value, so
				// the decrypted bytes, or the raw remainder when there was no encryption, are
				// returned instead.
				try
				{
					inflateBuffer.SetLength(0);
					// Inflates from the decrypted buffer or, without encryption, from the original
					// stream at its current position just after the header.
					System.IO.Compression.DeflateStream inflater = new System.IO.Compression.DeflateStream(source, System.IO.Compression.CompressionMode.Decompress);
					const int chunkSize = 1000;
					int read;
					byte[] chunk = new byte[chunkSize];

					// Keeps reading while each read fills a whole 1000-byte chunk; the first
					// shorter read ends the loop.
					do
					{
						read = inflater.Read(chunk, 0, chunkSize);
						if (read > 0)
						{
							inflateBuffer.Write(chunk, 0, read);
						}
					}
					while (read >= chunkSize);

					result = inflateBuffer;
				}
				catch (System.Exception)
				{
				}
			}

			if (result != null)
			{
				return result.ToArray();
			}
			else
			{
				// No transform was applied, so whatever follows the header is returned.
				byte[] remaining = new byte[stream.Length - stream.Position];
				stream.Read(remaining, 0, remaining.Length);
				return remaining;
			}
		}
	}

	/// <summary>
	/// Presents a backup archive through the mobile device interface; each manager property builds
	/// its manager once, caches it and returns the same instance afterwards.
	/// </summary>
	internal class BackupMobileDevice : ZALRELIN.Device.IMobileDevice, System.IDisposable
	{
		private BackupConnection connection;
		private DeviceInfo2 deviceInfo;
		private MobileStatistics statistics;
		private StorageInfoProvider storageInfos;
		private ArchiveFileManager fileManager;
		private PhotoManager photoManager;
		private VideoManager videoManager;
		private AppManager appManager;
		private CallManager callManager;
		private ContactManager contactManager;
		private SmsManager smsManager;
		private MusicManager musicManager;
		private CalendarSyncManager calendarManager;

		public BackupMobileDevice(string path, string encryptKey, ZALRELIN.Device.Backup.BackupRestoreMode mode)
		{
			this.connection = new BackupConnection(this, path, encryptKey, mode);
		}

		public BackupMobileDevice(
			ZALRELIN.Device.Backup.Archive.ArchiveInfo archive,
			ZALRELIN.Device.Backup.BackupRestoreMode mode)
		{
			this.connection = new BackupConnection(archive, mode);
		}

		~BackupMobileDevice()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Pending file manager tasks are cleared before the connection, and with it the archive,
		/// is disposed; the finalizer path releases nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.fileManager != null)
				{
					fileManager.ClearTasks();
				}

				this.connection.Dispose();
			}
		}

		/// <summary>
		/// Connects synchronously by blocking on the connection task and returning its result.
		/// </summary>
		public bool Connect()
		{
			IAsyncTask task = this.connection.BeginConnect(
				DeviceConnectionToStatus.Attached, System.IntPtr.Zero, ConnectionOptions.None, null, null);
			return task.WaitDone();
		}

		public void Disconnect()
		{
			this.connection.DisConnect(null, null);
		}

		public Bitmap GetScreenshot()
		{
			return null;
		}

		public bool IsStorageExists
		{
			get { return true; }
		}

		IDeviceConnection IMobileDevice.Connection
		{
			get { return this.connection; }
		}

		public BackupConnection DeviceConnection
		{
			get { return this.connection; }
		}

		public DeviceInfo2 DeviceInfo
		{
			get
			{
				if (deviceInfo == null)
				{
					this.deviceInfo = new DeviceInfo2(this);
				}

				return deviceInfo;
			}
		}

		IDeviceInfo IMobileDevice.DeviceInfo
		{
			get { return DeviceInfo; }
		}

		public IDaemonManager DaemonManager
		{
			get { return null; }
		}

		/// <summary>
		/// Lists the features a backup offers; Settings and MediaManager are not listed and throw
		/// NotSupportedException.
		/// </summary>
		public DeviceCapacitabilities Capacitabilities
		{
			get { return DeviceCapacitabilities.Statistics | DeviceCapacitabilities.StorageInfos | DeviceCapacitabilities.GetDeviceSettings | DeviceCapacitabilities.FileManagable | DeviceCapacitabilities.Contact | DeviceCapacitabilities.Sms | DeviceCapacitabilities.CallLog | DeviceCapacitabilities.Alarm | DeviceCapacitabilities.Photo | DeviceCapacitabilities.Music | DeviceCapacitabilities.Video | DeviceCapacitabilities.Calendar | DeviceCapacitabilities.AppManagable; }
		}

		public IDeviceSettings Settings
		{
			get { throw new System.NotSupportedException(); }
		}

		public IDataStatistics Statistics
		{
			get
			{
				if (statistics == null)
				{
					statistics = new MobileStatistics(this);
				}

				return statistics;
			}
		}

		public IStorageSpaceInfos StorageInfos
		{
			get
			{
				if (storageInfos == null)
				{
					storageInfos = new StorageInfoProvider(this);
				}

				return storageInfos;
			}
		}

		/// <summary>
		/// Gives this assembly the concrete type, while the interface property returns the same
		/// cached instance.
		/// </summary>
		internal ArchiveFileManager FileManagerInternal
		{
			get
			{
				if (fileManager == null)
				{
					fileManager = new ArchiveFileManager(this);
				}

				return fileManager;
			}
		}

		IFileManager IMobileDevice.FileManager
		{
			get { return FileManagerInternal; }
		}

		public IContactManager ContactManager
		{
			get
			{
				if (contactManager == null)
				{
					contactManager = new ContactManager(this);
				}

				return contactManager;
			}
		}

		public ISmsManager SmsManager
		{
			get
			{
				if (smsManager == null)
				{
					smsManager = new SmsManager(this);
				}

				return smsManager;
			}
		}

		public IPhotoManager PhotoManager
		{
			get
			{
				if (photoManager == null)
				{
					photoManager = new PhotoManager(this);
				}

				return photoManager;
			}
		}

		public IMusicManager MusicManager
		{
			get
			{
				if (musicManager == null)
				{
					musicManager = new MusicManager(this);
				}

				return musicManager;
			}
		}

		public IVideoManager VideoManager
		{
			get
			{
				if (videoManager == null)
				{
					videoManager = new VideoManager(this);
				}

				return videoManager;
			}
		}

		public IAppManager AppManager
		{
			get
			{
				if (appManager == null)
				{
					appManager = new AppManager(this);
				}

				return appManager;
			}
		}

		public IMediaLibManager MediaManager
		{
			get { throw new System.NotSupportedException(); }
		}

		public ICallManager CallManager
		{
			get
			{
				if (callManager == null)
				{
					callManager = new CallManager(this);
				}

				return callManager;
			}
		}

		public ICalendarManager CalendarManager
		{
			get
			{
				if (calendarManager == null)
				{
					calendarManager = new CalendarSyncManager(this);
				}

				return calendarManager;
			}
		}

		/// <summary>
		/// Managers reach the archive through this property, which reads it from the connection.
		/// </summary>
		internal ZALRELIN.Device.Backup.Archive.ArchiveInfo BackupArchive
		{
			get { return this.connection.Archive; }
		}
	}

	/// <summary>
	/// Keeps calendars and events as two lists owned by this manager; the overall sync state is set
	/// by Load, its completion handler and ClearAll.
	/// </summary>
	internal class CalendarSyncManager : ZALRELIN.Device.ICalendarManager, ZALRELIN.Device.IMobilePrepareSaveSync, ZALRELIN.Device.IMobileSync, ZALRELIN.Device.IMobileReadSync, ZALRELIN.Device.IMobileWriteSync
	{
		internal BackupMobileDevice device;
		private ZALRELIN.Device.SyncState syncState;
		private CalendarList calendars;
		private CalendarEventList events;

		public CalendarSyncManager(BackupMobileDevice device)
		{
			this.device = device;
			this.calendars = new CalendarList(this);
			this.events = new CalendarEventList(this);
		}

		/// <summary>
		/// Marks the state Loading, then runs both list loads under one MultiAsyncTask;
		/// OnLoadCompleted sets Loaded or Error from the combined result.
		/// </summary>
		public ZALRELIN.Device.IAsyncTask Load(ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			this.syncState = SyncState.Loading;
			ZALRELIN.Device.MultiAsyncTask task = new ZALRELIN.Device.MultiAsyncTask(
				OnLoadCompleted, completed, null, userState);
			task.Add(
				calendars.CreateLoadTask(null, null));
			task.Add(
				events.CreateLoadTask(null, null));
			task.Start();
			return task;
		}

		private void OnLoadCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			if (e.Result == ZALRELIN.Device.SyncResult.Success)
			{
				this.syncState = SyncState.Loaded;
			}
			else
			{
				this.syncState = SyncState.Error;
			}
		}

		public ZALRELIN.Device.SyncState SyncState
		{
			get { return syncState; }
		}

		/// <summary>
		/// The sum of the two lists' versions, so a change to either list changes this value; for
		/// example 3 + 5 = 8 becomes 9 after one IncVersion.
		/// </summary>
		public int SyncVersion
		{
			get { return ((ZALRELIN.Device.DataItemListInternal)calendars).SyncVersion + ((ZALRELIN.Device.DataItemListInternal)events).SyncVersion; }
		}

		public ZALRELIN.Device.MobileSyncSupports SyncSupports
		{
			get { return ZALRELIN.Device.MobileSyncSupports.Read | ZALRELIN.Device.MobileSyncSupports.Write; }
		}

		/// <summary>
		/// Clears in memory only and completes at once through a DummyAsyncTask; bumping each
		/// list's version and marking it Loaded lets readers treat the empty lists as current.
		/// </summary>
		public ZALRELIN.Device.IAsyncTask ClearAll(ZALRELIN.Device.SyncCompletedHandler callback, object userState)
		{
			this.calendars.ListClear();
			this.calendars.SyncState = ZALRELIN.Device.SyncState.Loaded;
			((ZALRELIN.Device.DataItemListInternal)this.calendars).IncVersion();
			this.events.ListClear();
			this.events.SyncState = ZALRELIN.Device.SyncState.Loaded;
			((ZALRELIN.Device.DataItemListInternal)this.events).IncVersion();
			this.syncState = ZALRELIN.Device.SyncState.Loaded;
			return new ZALRELIN.Device.DummyAsyncTask(true, callback, userState);
		}

		/// <summary>
		/// Add needs no existing data, Change needs the lists loaded and loads them if they are
		/// not, and Clear empties both lists; any other value throws.
		/// </summary>
		public ZALRELIN.Device.IAsyncTask PrepareSave(ZALRELIN.Device.PurposeOfPrepareSave purpose, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			switch (purpose)
			{
				case ZALRELIN.Device.PurposeOfPrepareSave.Add:
					return new ZALRELIN.Device.DummyAsyncTask(true, completed, userState);

				case ZALRELIN.Device.PurposeOfPrepareSave.Change:
					if (this.SyncState == ZALRELIN.Device.SyncState.Loaded)
					{
						return new ZALRELIN.Device.DummyAsyncTask(true, completed, userState);
					}
					else
					{
						return this.Load(completed, userState);
					}

				case ZALRELIN.Device.PurposeOfPrepareSave.Clear:
					return this.ClearAll(completed, userState);

				default:
					throw new System.ArgumentOutOfRangeException(StringTable.GetString(1));
			}
		}

		public ZALRELIN.Device.IAsyncTask CheckSave(ZALRELIN.Device.PurposeOfPrepareSave purpose, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		public ZALRELIN.Device.ICalendarList Calendars
		{
			get { return calendars; }
		}

		public ZALRELIN.Device.ICalendarEventList Events
		{
			get { return events; }
		}

		public ZALRELIN.Device.MobileSyncMethods SupportSyncMethods
		{
			get { return ZALRELIN.Device.MobileSyncMethods.Compare; }
		}

		/// <summary>
		/// Saves both lists under one combined task; unlike Load, it leaves syncState unchanged.
		/// </summary>
		public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			ZALRELIN.Device.MultiAsyncTask task = new ZALRELIN.Device.MultiAsyncTask(completed, userState);
			task.Add(calendars.Save(null, null));
			task.Add(events.Save(null, null));
			task.Start();
			return task;
		}
	}
}
