/*
 * Wraps a USB device connection and exposes media-related managers for it. The public constructor
 * stores the connection, builds the IPodDevice info object and subscribes to the connection's
 * FinalConnection event. When that event fires, the handler makes repeated attempts to create an
 * IosDeviceBackup; the first one whose EnsureBackupReady returns true becomes the active session,
 * is also given to the device info as its Descriptor, and the event status is set to Success. The
 * music, video and media library managers are created on first access and all receive the same two
 * ApartmentGate instances. Dispose releases the gates, those managers and the session.
 */
using System;
using System.Drawing;
using ZALRELIN.Common;
using ZALRELIN.Device;
using System.Threading;
namespace App.Media {
	/// <summary>
	/// Manipulate an iOS device such as iPod, iPhone, etc
	/// </summary>
	internal class MobileDevice : IMobileDevice, IDisposable
	{
		#region Fields

		/// <summary>
		/// Holds the active session; it is assigned only by OnFinalConnection after a successful
		/// EnsureBackupReady, and Capacitabilities, FileManager and ActiveSession read it, so it
		/// stays null until then.
		/// </summary>
		private DeviceDescriptor c_debugReplacer;
		private IUSBDeviceConnection _iosHandle;
		private IPodDevice _iPodDeviceInfo;
		private MediaLibrarySync _iPodPlaylistMgr;
		private MobileMusicSyncProvider _iPodMusicMgr;
		private MobileVideoManager _iPodVideoMgr;

		private DeviceFileManager _iopFile;

		private MobileDataStatistics _iDataStat;
		private MobileStorageReader _storageInfo;

		/// <summary>
		/// Both gates are made in the private constructor and passed to each of the music, video
		/// and media library managers, so those managers share them.
		/// </summary>
		private ApartmentGate _iPodPollOperateLock;
		private ApartmentGate _iPodPollFullOperateLock;

		#endregion

        #region Constructors

		/// <summary>
		/// Chains to the private constructor so that both gates exist before any manager can be
		/// created.
		/// </summary>
		public MobileDevice(IUSBDeviceConnection mobileHandle) : this()
		{
			this._iosHandle = mobileHandle;
			_iPodDeviceInfo = new IPodDevice(this, mobileHandle.DeviceInfo);
			((IDeviceConnectionEvents)mobileHandle).FinalConnection += new DeviceConnectionEventHandler(OnFinalConnection);
		}

		private MobileDevice()
		{
			this._iPodPollOperateLock = new ApartmentGate(ApartmentState.MTA,true,new Object());
			this._iPodPollFullOperateLock = new ApartmentGate(ApartmentState.MTA,true,new Object());
		}


        /// <summary>
        /// Calls Dispose(false), which releases nothing, because every release in Dispose(bool)
        /// sits inside the disposing branch.
        /// </summary>
        ~MobileDevice()
        {
            Dispose(false);
        }

        #endregion
          public void Dispose()
          {
              Dispose(true);

              GC.SuppressFinalize(this);
          }

        /// <summary>
        /// The IsDisposed checks mean that a second call does not dispose either gate again; each
        /// manager is disposed only if its property was read at least once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
          if (disposing)
          {
            if (this._iPodPollOperateLock != null)
            {
              if (!_iPodPollOperateLock.IsDisposed)
              {
                this._iPodPollOperateLock.Dispose();
              }
            }

            if (this._iPodPollFullOperateLock != null)
            {
              if (!_iPodPollFullOperateLock.IsDisposed)
              {
                this._iPodPollFullOperateLock.Dispose();
              }
            }

			if(_iPodMusicMgr != null)
				this._iPodMusicMgr.Dispose();

			if(_iPodPlaylistMgr != null)
				this._iPodPlaylistMgr.Dispose();

			if(_iPodVideoMgr != null)
				this._iPodVideoMgr.Dispose();

		  	if(c_debugReplacer != null)
				this.c_debugReplacer.Dispose();
		  }
        }

        #region Method of configure progress's step percent

        /// <summary>
        /// Makes up to 10 attempts, with cancellation checked at the start of each one. For
        /// example, if the backup first becomes ready when j is 2, the two earlier failures each
        /// slept 5000 ms, and the handler then returns with Success. If all 10 attempts fail,
        /// e.Status is never set here and the handler returns after about 50 seconds of sleeping.
        /// </summary>
        private void OnFinalConnection(object sender, DeviceConnectionEventArgs e)
        {
			Loger.WriteLine(StringTable.ReadString(2638),LogLevel.Error);
			IAsyncTaskExecution task = e.Task;
			// This cast throws InvalidCastException if the task does not also implement
			// IAsyncTask.
			IAsyncTask taskTemp = (IAsyncTask)task;
			Loger.WriteLine(StringTable.ReadString(2701),LogLevel.Error);

			for (int j = 0; j < 10; j++) 
			{
				if (taskTemp.IsCancelled)
					break;

				task.OnStepChanging(StringTable.ReadString(2790),TaskStep.Step3_15);
				Loger.WriteLine(string.Format(StringTable.ReadString(2815),j), LogLevel.Error);
				
				// A new backup object is created on every attempt, and a failed one is not kept.
				DeviceDescriptor debugReplacer_temp = new IosDeviceBackup(_iosHandle.DeviceInfo);								
				if (debugReplacer_temp.EnsureBackupReady())
				{	
					Loger.WriteLine(StringTable.ReadString(2936),LogLevel.Error);
				
					// The device info descriptor and the session field point to the same object,
					// so both see the one ready backup.
					this._iPodDeviceInfo.Descriptor = debugReplacer_temp;
					c_debugReplacer = debugReplacer_temp;

					// If cancellation arrives after the backup is ready, the session stays set but
					// no success status is reported, and the loop moves on to the sleep.
					if (!taskTemp.IsCancelled)
					{							
						task.OnStepChanging(StringTable.ReadString(3029),TaskStep.Step6);
	            		e.Status = DeviceConnectionStatus.Success;	
						task.OnStepChanging(StringTable.ReadString(3046), TaskStep.Step9);
						return;
					}
				}
				// Reached both when the backup is not ready and when it is ready but the task was
				// cancelled.
				Thread.Sleep(5000);
			}
        }
        #endregion

        #region IMobileDevice members

        public Image GetThumbnail()
        {
            throw new NotSupportedException();
        }

		/// <summary>
        /// Gets a reference to this device info object
		/// </summary>
		public IPodDevice DeviceDetails
		{
			get { return _iPodDeviceInfo; }
		}

        IDeviceInfo IMobileDevice.DeviceInfo
        {
		    get { return _iPodDeviceInfo; }
        }

        IDeviceConnection IMobileDevice.Connection
        {
			get {return this._iosHandle; }
        }

		public IUSBDeviceConnection UsbConnection
		{
			get { return this._iosHandle; }
		}

        public IDaemonManager DaemonManager
        {
            get { return null; }
        }

        public DeviceCapacitabilities Capacitabilities
        {
          get
          {
             // Base flags; each branch below adds flags to this value, except the second, which
             // replaces it.
             DeviceCapacitabilities cap = (DeviceCapacitabilities)286724;
             string strModel = _iPodDeviceInfo.Model.ToLower();
             // Matches the lowercased model against three table strings. In this branch, a session
             // whose SyncVersion is between 0x10 and 0x12 gets Media only, and any other case,
             // including a null or non-backup session, also gets StorageInfos.
             if(strModel.Contains(StringTable.ReadString(1064)) || strModel.Contains(StringTable.ReadString(1116)) ||
				 strModel.Contains(StringTable.ReadString(3063)))
			 {
				if(this.c_debugReplacer is IosDeviceBackup)
				{
					IosDeviceBackup temp = this.c_debugReplacer as IosDeviceBackup;
					if(temp.SyncVersion >= 0x00000010 && temp.SyncVersion <= 0x00000012)
					return cap | DeviceCapacitabilities.Media;
				}
				return cap | DeviceCapacitabilities.Media | DeviceCapacitabilities.StorageInfos;
				
			 }
			 else if(strModel.Contains(StringTable.ReadString(1101)) ||
			   (!string.IsNullOrEmpty(_iPodDeviceInfo.SerialNumber) && _iPodDeviceInfo.SerialNumber.Length < 40))
			 {
				return  (DeviceCapacitabilities)5513216;
			 }
             // Any other model gets Media and Statistics.
             return cap | DeviceCapacitabilities.Media | DeviceCapacitabilities.Statistics;
          }
        }

        public DeviceFileManager FileManager
        {
          get
          {
		  	// Built once from the session's FileSession, so it needs OnFinalConnection to have set
		  	// the session first; later reads return this same instance.
		  	if(this._iopFile == null)
			{
				this._iopFile = new DeviceFileManager(this.c_debugReplacer.FileSession);
			}
			return this._iopFile;
          }
        }
        IFileManager IMobileDevice.FileManager 
        {
            get { return this.FileManager; }
        }

        IAppManager IMobileDevice.AppManager
        {
		    get { return null; }
        }

        IContactManager IMobileDevice.ContactManager
        {
            get { return null; }
        }

        ISmsManager IMobileDevice.SmsManager
        {
            get { return null; }
        }

        IPhotoManager IMobileDevice.PhotoManager
        {
            get { return null; }
        }

		/// <summary>
        /// 获取一个此设备的可操作音乐对象,
		/// 可使用此对象操作音乐的添加(删除)(同步)和播放列表的添加和同步等一些操作.
		/// </summary>
		public MobileMusicSyncProvider MusicManager
		{
		  get
          {
           if(_iPodMusicMgr == null)
           {
               // Created on first access with the shared gates, and disposed by Dispose(true).
               _iPodMusicMgr = new MobileMusicSyncProvider(this, _iPodPollOperateLock, _iPodPollFullOperateLock);
           }
           return _iPodMusicMgr;
          }
        }
        IMusicManager IMobileDevice.MusicManager
        {
            get { return this.MusicManager; }
        }

		/// <summary>
        /// 获得一个此设备的可操作视频对象,
		/// 可使用此对象下管理添加(删除)(同步)视频等一些操作.
		/// </summary>
		public MobileVideoManager VideoManager
		{
		  get
          {
			if(_iPodVideoMgr == null)
			{
				_iPodVideoMgr = new MobileVideoManager(this, _iPodPollOperateLock, _iPodPollFullOperateLock);
			}
			return _iPodVideoMgr;
          }
        }

        IVideoManager IMobileDevice.VideoManager
        {
            get { return this.VideoManager; }
        }
		/// <summary>
        /// Provides an object to manage the information of playlists.
		/// </summary>
		public MediaLibrarySync MediaManager
		{
		  get
          {
            if(_iPodPlaylistMgr == null)
            {
               _iPodPlaylistMgr = new MediaLibrarySync(this, _iPodPollOperateLock, _iPodPollFullOperateLock);
            }
            return _iPodPlaylistMgr;
          }
        }

        IMediaLibManager IMobileDevice.MediaManager
        {
            get { return this.MediaManager; }
        }

		/// <summary>
		/// Gets the object which is used to statistics infomation of device.
		/// </summary>
		public IDataStatistics Statistics
		{
		  get
          {
			// Statistics and storage readers receive only this device, not the gates, and Dispose
			// does not release them.
			if(_iDataStat == null)
			{
				_iDataStat = new MobileDataStatistics(this);
			}
			return _iDataStat;
          }
        }
		/// <summary>
		/// Gets the object which is used to obtain device storage information.
		/// </summary>
		public IStorageSpaceInfos StorageInfos
		{
			get
		    {	
				if(_storageInfo == null)
				{
				 	_storageInfo = new MobileStorageReader(this);
				}
				return _storageInfo;
            }
        }

		/// <summary>
		/// Always reports that storage exists, whatever the device model is.
		/// </summary>
		public bool IsStorageExists
        {
            get { return true; }
        }

		public ICallManager CallManager
		{
			get { return null; }
		}

        public ICalendarManager CalendarManager
        {
            get { throw new NotSupportedException(); }
        }

		/// <summary>
		/// Returns null until the connection handler has found a ready backup.
		/// </summary>
		internal DeviceDescriptor ActiveSession
		{
			get { return c_debugReplacer; }
		}

        Bitmap IMobileDevice.GetScreenshot()
        {
            return null;
        }

	    public IDeviceSettings Settings
	    {
            get { throw new NotSupportedException(); }
	    }

		#endregion
	}//end class
}// end namespace
