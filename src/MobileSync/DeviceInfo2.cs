/*
 * Reads the archive's DeviceInfo.list plist into both a raw key/value dictionary and the typed
 * DeviceInfoContent fields, and writes those fields back through the backup's file manager. Load
 * and Save each wrap a work proc in an AsyncTask; LoadProc sets SyncState and raises Loaded with
 * the same result the task returns. Assign copies every field and dictionary entry from any other
 * IDeviceInfo, routing the platform through the base so the real value is kept while callers of
 * this type still see Backup.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Serialization;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Backup.Serialization;

namespace MobileSync {
	/// <summary>
	/// Device details kept in a backup archive under DeviceInfo.list; loads and saves run as
	/// background tasks, and the reported platform is always Backup.
	/// </summary>
	class DeviceInfo2 : DeviceInfoContent, IDeviceInfo, IMobileAssignable, IMobileWriteSync {
		const string FileName = "DeviceInfo.list";

		private BackupMobileDevice backup_;

		public DeviceInfo2( BackupMobileDevice backup ) {
			backup_ = backup;

			// Model and Manufacturer start as empty strings until a load or Assign fills them.
			this.Model = string.Empty;
			this.Manufacturer = string.Empty;
		}

		public void LoadBaseInfo( IDeviceBaseInfo baseInfo ) {
		}

		#region IDeviceInfo members
		#region IMobileAssignable members
		public virtual void Assign( object src ) {
			IDeviceInfo srcBase = src as IDeviceInfo;
			if ( srcBase != null ) {
				this.DisplayName = srcBase.DisplayName;
				this.CustomName = srcBase.CustomName;
				this.Manufacturer = srcBase.Manufacturer;
				this.Brand = srcBase.Brand;
				this.Model = srcBase.Model;
				this.Carrier = srcBase.Carrier;
				this.PhoneNumber = srcBase.PhoneNumber;
				this.SerialNumber = srcBase.SerialNumber;
				this.WiFiAddress = srcBase.WiFiAddress;
				this.IMEI = srcBase.IMEI;
				this.IMSI = srcBase.IMSI;
				// Written through base so the source's real platform is stored; assigning
				// this.OSPlatform would be dropped by its empty setter.
				base.OSPlatform = srcBase.OSPlatform;
				this.OSVersion = srcBase.OSVersion;
				this.OSVersionCode = srcBase.OSVersionCode;
				this.FirmwareVersion = srcBase.FirmwareVersion;
				this.ScreenSize = srcBase.ScreenSize;
				this.Language = srcBase.Language;
				this.Country = srcBase.Country;
				this.Baseband = srcBase.Baseband;
				this.Bootloader = srcBase.Bootloader;
				this.BatteryLevel = srcBase.BatteryLevel;
				this.HasRoot = srcBase.HasRoot;
				this.TimeZone = srcBase.TimeZone;
				// Cleared first so keys missing from the source do not survive; entries are copied
				// one by one, so this instance keeps its own dictionary object.
				deviceInfoDict.Clear();
				foreach ( KeyValuePair<string, object> entry in srcBase.DeviceInfoDict )
					deviceInfoDict[entry.Key] = entry.Value;
			}
		}
		#endregion

		protected DeviceInfoDictionary deviceInfoDict = new DeviceInfoDictionary();
		public IDeviceInfoDictionary DeviceInfoDict {
			get{ return deviceInfoDict; }
		}

		private BatteryStatus batteryStatus_;
		public BatteryStatus BatteryStatus {
			get{ return batteryStatus_; }
			private set{ batteryStatus_ = value; }
		}

		public Version OSVersionCode {
			// The base holds the version as a string and each read parses a new Version, e.g.
			// "7.1" gives major 7, minor 1.
			get { return new Version( base.OSVersionCode ); }
			// ToString(2) keeps only major and minor, so Version 7.1.2 is stored as "7.1" and the
			// build number is not kept.
			set { base.OSVersionCode = value.ToString( 2 ); }
		}
		#endregion

		#region IMobileReadSync members
		public IAsyncTask Load( SyncCompletedHandler callback, object userState ) {
			// Load starts the task at once; CreateLoadTask lets a caller build the same task
			// without starting it.
			AsyncTask task = CreateLoadTask( callback, userState );
			task.Start();
			return task;
		}

		public AsyncTask CreateLoadTask( SyncCompletedHandler callback, object userState ) {
			return new AsyncTask( new AsyncTaskWorkCallback( LoadProc ), null, callback, userState );
		}

		bool LoadProc( AsyncTask task, object userState ) {
			// A missing DeviceInfo.list sets SyncState to Unsupport and the load reports false
			// instead of throwing.
			ArchiveFileInfo fileInfo = backup_.BackupArchive.GetFileInfo( FileName );
			if ( fileInfo.Exists ) {
				using ( Stream stream = fileInfo.OpenRead() ) {
					// One parsed plist feeds both the raw dictionary and the typed fields, which
					// are deserialized against DeviceInfoContent, so the file is read only once.
					NSDictionary pdict = NSDictionary.FromStream( stream );
					deviceInfoDict = new DeviceInfoDictionary( pdict );

					PListSerializer serializer = new PListSerializer();
					serializer.Deserialize( pdict, this, typeof( DeviceInfoContent ) );
				}
				SyncState = SyncState.Completed;
			} else {
				SyncState = SyncState.Unsupport;
			}

			bool result = this.SyncState == SyncState.Completed;
			// Loaded is raised from inside the work proc with the same result the proc returns to
			// the task.
			OnLoaded( task.GetCompletedEventArgs( result ) );
			return result;
		}
		#endregion

		#region IMobileWriteSync members
		public IAsyncTask Save( SyncCompletedHandler callback, object userState ) {
			AsyncTask task = new AsyncTask( new AsyncTaskWorkCallback( SaveProc ), null, callback, userState );
			task.Start();
			return task;
		}

		bool SaveProc( AsyncTask task, object userState ) {
			try {
				// Saved under the same name LoadProc reads, as DeviceInfoContent, so a later load
				// reads back these fields; any exception is traced and turned into a false result.
				return backup_.FileManagerInternal.SaveObjectOfType( FileName, typeof( DeviceInfoContent ), this );
			} catch ( Exception ex ) {
				System.Diagnostics.Trace.WriteLine( "DeviceInfo::SaveProc:" + ex.Message );
				return false;
			}
		}
		#endregion

		/// <summary>
		/// Set only by LoadProc: Completed when the archive file was read, Unsupport when it was
		/// absent.
		/// </summary>
		public SyncState SyncState { get; private set; }

		public int SyncVersion { get; private set; }

		public App.Embedded.PlatformKind OSPlatformCode {
			get { return base.OSPlatform; }
			set { base.OSPlatform = value; }
		}
		/// <summary>
		/// Hides the base property so callers of this type always see Backup; the device's own platform
		/// stays reachable through OSPlatformCode.
		/// </summary>
		public new App.Embedded.PlatformKind OSPlatform {
			get { return App.Embedded.PlatformKind.Backup; }
			// The setter ignores its value; to change the stored platform use OSPlatformCode.
			set { ; }
		}

		public MobileSyncSupports SyncSupports {
			get { return MobileSyncSupports.Read | MobileSyncSupports.Write; }
		}

		public MobileSyncMethods SupportSyncMethods {
			get { return MobileSyncMethods.Load | MobileSyncMethods.ListSave; }
		}

		#region Event
		public event SyncCompletedHandler Loaded;
		public event EventHandler Changed;
		/// <summary>
		/// Add and remove do nothing, so handlers attached here are never stored or called.
		/// </summary>
		public event BatteryNotifyEventHandler BatteryNotification { add { ; } remove{ ; } }

		void OnLoaded( SyncCompletedEventArgs args ) {
			SyncCompletedHandler handler = Loaded;
			if ( handler != null )
				handler( this, args );
		}

		void OnChanged( EventArgs args ) {
			EventHandler handler = Changed;
			if ( handler != null )
				handler( this, args );
		}
		#endregion
	}
}
