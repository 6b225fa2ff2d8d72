using System;
using System.Drawing;
using ZALRELIN.Device;

using App.Sms;
namespace ZALRELIN.Device.Android
{
	/// <summary>
	/// Interface of the Android devices.
	/// </summary>
	internal class AndroidDevice : IMobileDevice, IDisposable, IMobileRestoreMode
	{
		#region Variables
		/// <summary>
		/// Device connection object.
		/// </summary>
		private IAndroidDeviceConnection m_Connection;

		/// <summary>
		/// Daemon manager object.
		/// </summary>
		private DaemonManager m_DeamonsMgr;

		/// <summary>
		/// Device information object.
		/// </summary>
		private AndroidDeviceInfo m_DeviceInfo;

		/// <summary>
		/// Session manager object.
		/// </summary>
		private AdbPortForwarder m_SessionMgr;

		/// <summary>
		/// Photo manager object.
		/// </summary>
		private PhotoSyncManager m_PhotoMgr;

		/// <summary>
		/// Music manager object.
		/// </summary>
		private AndroidMusicSync m_MusicMgr;

		/// <summary>
		/// Video manager object.
		/// </summary>
		private VideoManager m_VideoMgr;

		/// <summary>
		/// Contact manager object.
		/// </summary>
		private ContactManager m_ContactMgr;

		/// <summary>
		/// SMS manager object.
		/// </summary>
		private SmsManager m_SmsMgr;

		/// <summary>
		/// File manager object.
		/// </summary>
		private AndroidFileManager m_FileMgr;

		/// <summary>
		/// Application manager object.
		/// </summary>
		private AppManager m_AppMgr;

		/// <summary>
		/// Call manager object.
		/// </summary>
		private CallManagerAdapter m_CallMgr;

		/// <summary>
		/// Calendar manager object.
		/// </summary>
		private AndroidCalendarSync m_CalendarMgr;

		/// <summary>
		/// Storage information container.
		/// </summary>
		private MobileStorageSync m_StorageInfos;

		/// <summary>
		/// Statistics.
		/// </summary>
		private DeviceStatisticsSync m_Statistics;

		/// <summary>
		/// Settings manager object.
		/// </summary>
		private AndroidDeviceSettings m_SettingsMgr;

		/// <summary>
		/// Indicates whether device in restore mode or not.
		/// </summary>
		private bool m_InRestoreMode;

		/// <summary>
		/// Media library manager.
		/// </summary>
		private MobileMediaLibrary m_MediaLibrary;

		/// <summary>
		/// Event -- entered restore mode.
		/// </summary>
		public event EventHandler EnteredRestoreMode;

		/// <summary>
		/// Event -- leaved restore mode.
		/// </summary>
		public event EventHandler LeavedRestoreMode;
		#endregion // Variables

		#region Initialize/Uninitialize
		/// <summary>
		/// Initialize a new instance.
		/// </summary>
		/// <param name="connection">Device connection object of a Android phone.</param>
		public AndroidDevice(IAndroidDeviceConnection connection)
		{
			m_Connection = connection;
			m_Connection.FinalConnection +=
				new DeviceConnectionEventHandler(HandleDeviceStatusChanged);
			m_Connection.DisConnected += new EventHandler(HandleDeviceDisconnected);

			// initiate manager
			m_SessionMgr = new AdbPortForwarder(connection);
			// Session events are wired before any other manager exists, so a session that starts
			// early still reaches ResumeDeamons.
			m_SessionMgr.Protocol.New += new EventHandler(HandleSessionNew);
			m_SessionMgr.Protocol.SessionOpened += new EventHandler(HandleSessionOpened);
			m_SessionMgr.Protocol.Exiting += new EventHandler(HandleSessionExiting);
			m_DeviceInfo = new AndroidDeviceInfo(this, connection.DeviceInfo);
			// Statistics are created eagerly, unlike the other managers, so the Statistics
			// getter's null check only matters after a reset.
			m_Statistics = new DeviceStatisticsSync(this);
		}

		/// <summary>
		/// Finalize an instance of the <see cref="AndroidDevice" /> class.
		/// </summary>
		~AndroidDevice()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Release manager natively.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Release managed objects and manager natively.
		/// </summary>
		/// <param name="disposing">True if you need to dispose any managed resource.</param>
		protected void Dispose(bool disposing)
		{
			// Managers are reset only on an explicit Dispose; the finalizer path does nothing,
			// because the managers are managed objects that may already have been finalized.
			if (disposing)
			{
				DisposeImpl();
				// The session manager is disposed after the managers are reset, so their reset
				// calls still have a live session.
				m_SessionMgr.Dispose();
			}
		}
		#endregion // Initialize/Uninitialize

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Handle device status changed event.
		/// </summary>
		/// <param name="sender">Who sends this event.</param>
		/// <param name="e">Event arguments.</param>
		private void HandleDeviceStatusChanged(object sender,
			DeviceConnectionEventArgs e)
		{
			// The connect path is chosen each time the connection finishes, so a phone that gains
			// or loses ADB support takes the other path on the next connection.
			if (m_Connection.IsSupportADB)
			{
				ConnectedByADB(sender, e);
			}
			else
			{
				ConnectedByDebugApp(sender, e);
			}
		}

		/// <summary>
		/// Handle device status changed event asynchronously.
		/// </summary>
		/// <param name="sender">Who sends this event.</param>
		/// <param name="e">Event arguments.</param>
		private void ConnectedByADB(object sender, DeviceConnectionEventArgs e)
		{
			// Runs the connect task on the caller's task runner and copies its status back into
			// the event arguments, so the connection sees the outcome once the handler returns.
			AndroidDeviceConnectTask task =
				new AndroidDeviceConnectTask(this, m_Connection);
			e.Task.ExecuteTask(task, null, TaskStep.CheckingSynchronizeMode, 1d);
			e.Status = task.ConnectionStatus;
			// m_DeamonsMgr is read directly here rather than through DaemonManager, so it must
			// already be created when this runs or the call throws NullReferenceException.
			m_DeamonsMgr.InstallMgaIfNeeded();
		}

		/// <summary>
		/// Handle connected by debug app.
		/// </summary>
		/// <param name="sender">Who sends this event.</param>
		/// <param name="e">Event arguments.</param>
		private void ConnectedByDebugApp(object sender, DeviceConnectionEventArgs e)
		{
			// Without ADB the debug app connects through the daemon instead, and no helper install
			// is tried afterwards.
			DaemonConnectTask task =
				new DaemonConnectTask(this, m_Connection);
			e.Task.ExecuteTask(task, null, TaskStep.CheckingSynchronizeMode, 1d);
			e.Status = task.CurrentStatus;
		}

		/// <summary>
		/// Handle device session opened event.
		/// </summary>
		/// <param name="sender">Who sends this event.</param>
		/// <param name="e">Event arguments.</param>
		private void HandleSessionOpened(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Handle device status changed event.
		/// </summary>
		/// <param name="sender">Who sends this event.</param>
		/// <param name="e">Event arguments.</param>
		private void HandleDeviceDisconnected(object sender, EventArgs e)
		{
			// On disconnect the session is refreshed rather than disposed, so the same
			// AndroidDevice can be reused when the phone reconnects.
			m_SessionMgr.Refresh();
		}

		/// <summary>
		/// Handle device session exiting event.
		/// When session is exiting, the device connection is closed.
		/// </summary>
		/// <param name="sender">Who sends this event.</param>
		/// <param name="e">Event arguments.</param>
		private void HandleSessionExiting(object sender, EventArgs e)
		{
			// When a session exits, the device connection is closed too, which keeps the two in
			// step.
			m_Connection.DisConnect(null, null);
		}

		private void HandleSessionNew(object sender, EventArgs e)
		{
			// Every new session may need the daemons started again while in restore mode.
			ResumeDeamons(sender);
		}

		/// <summary>
		/// Each manager is created lazily, so any of them may still be null here. This code only
		/// resets their state and does not dispose them.
		/// </summary>
		private void DisposeImpl()
		{
			if (m_DeviceInfo != null)
			{
				m_DeviceInfo.ResetSyncState();
			}
			if (m_PhotoMgr != null)
			{
				m_PhotoMgr.ResetState();
			}
			if (m_MusicMgr != null)
			{
				m_MusicMgr.ResetSyncState();
			}
			if (m_VideoMgr != null)
			{
				m_VideoMgr.Reset();
			}
			if (m_ContactMgr != null)
			{
				m_ContactMgr.ResetSync();
			}
			if (m_SmsMgr != null)
			{
				m_SmsMgr.Reset();
			}
			if (m_AppMgr != null)
			{
				m_AppMgr.ClearAppList();
			}
			if (m_CallMgr != null)
			{
				// The call manager is refreshed, not cleared, when the device is released.
				m_CallMgr.RefreshCallLog();
			}
			if (m_CalendarMgr != null)
			{
				m_CalendarMgr.Reset();
			}
			if (m_StorageInfos != null)
			{
				m_StorageInfos.ResetSync();
			}
			if (m_Statistics != null)
			{
				m_Statistics.Reset();
			}
		}
		#region IMobileRestoreMode Members
		/// <summary>
		/// Actively enter restore mode.
		/// </summary>
		/// <returns>Indicates whether enter restore mode successfully.</returns>
		public bool EnterRestoreMode()
		{
			// Entering is idempotent: the event fires only on the first call, and the call returns
			// true every time.
			if (!m_InRestoreMode)
			{
				// The event is raised before the flag is set, so handlers still see IsRestoreMode
				// as false.
				OnEnteredRestoreMode(EventArgs.Empty);
				m_InRestoreMode = true;
			}

			return m_InRestoreMode;
		}

		/// <summary>
		/// Actively leave restore mode.
		/// </summary>
		/// <returns>Indicates whether leave restore mode successfully.</returns>
		public bool LeaveRestoreMode()
		{
			// Returns false if the device was not in restore mode, so LeavedRestoreMode fires at
			// most once per entry.
			if (m_InRestoreMode)
			{
				// As on entry, handlers run while IsRestoreMode still reads true.
				OnLeavedRestoreMode(EventArgs.Empty);
				m_InRestoreMode = false;
				return true;
			}

			return false;
		}
		#endregion

		/// <summary>
		/// Resume deamons after session new.
		/// </summary>
		/// <param name="sender">Who sends this event.</param>
		private void ResumeDeamons(object sender)
		{
			// resume deamons
			if (m_InRestoreMode)
			{
				// An offline phone cannot hold restore mode, so the mode is dropped and
				// LeavedRestoreMode is raised.
				if (m_Connection.IsOnline)
				{
					if (m_Connection.IsSupportADB)
					{
						try
						{
							// This starts the daemon manager through the DaemonManager property,
							// which creates it if needed. Failures are ignored so that a failed
							// resume never stops session handling.
							DaemonManager.Start(null, null);
						}
						catch (Exception)
						{
						}
					}
				}
				else
				{
					LeaveRestoreMode();
				}
			}
		}

		#region IMobileDevice Members
		/// <summary>
		/// Reset device to factory settings.
		/// </summary>
		/// <param name="completed">Rsult.</param>
		/// <param name="userState">State.</param>
		/// <returns>Asynchronous task object.</returns>
		public IAsyncTask ResetFactory(SyncCompletedHandler completed, object userState)
		{
			// Reset is allowed only in the Online status. Any other status throws here, before a
			// request goes out.
			if (m_Connection.Status != DeviceConnectionStatus.Online)
			{
				throw new InvalidOperationException("Only online device can be reset");
			}
			// The reset is sent as an asynchronous request over the current session; the returned
			// task reports completion through the given callback.
			IAsyncTask task =
				DeviceInfoRequests.RevertMediaData(this.Session, null, completed, userState);
			return task;
		}

		/// <summary>
		/// Gets a value indicating whether storage exists.
		/// </summary>
		/// <value>
		/// <c>true</c> if 'IsStorageExists' exists; otherwise, <c>false</c>.
		/// </value>
		public bool IsStorageExists
		{
			get
			{
				bool ret = false;
				// A phone with no card, or with a card whose total is zero, reports no storage.
				if (StorageInfos.Card != null)
				{
					ret = StorageInfos.Card.Total > 0;
				}

				return ret;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is in restore mode.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is in restore mode; otherwise, <c>false</c>.
		/// </value>
		public bool IsRestoreMode
		{
			get
			{
				return m_InRestoreMode;
			}
		}

		/// <summary>
		/// Gets the screenshot of device.
		/// </summary>
		/// <returns>Image of device's screen.</returns>
		public Bitmap GetScreenshot()
		{
			// Screenshots are taken only over ADB; without it the result is always null.
			if (!m_Connection.IsSupportADB)
			{
				return null;
			}
			ScreenshotCapture task =
				new ScreenshotCapture(m_DeviceInfo.PhysicalSerial);
			Bitmap screenshot = null;
			// Any failure during capture is swallowed, so callers see null in the same way as when
			// ADB is missing.
			try
			{
				screenshot = task.Execute();
			}
			catch
			{

			}

			if (screenshot != null)
			{
				// Model names are matched case-insensitively by substring, so any model string
				// containing these fragments gets the same rotation.
				string deviceModel = m_DeviceInfo.Model.ToLower();
				// Screenshots from models containing "a500" are turned 90 degrees and returned at
				// once, so the width/height check below never applies to them.
				if (deviceModel.Contains("a500"))
				{
					screenshot.RotateFlip(RotateFlipType.Rotate90FlipNone);
					return screenshot;
				}
				else if (deviceModel.Contains("v880") ||
					deviceModel.Contains("p7500"))
				{
					screenshot.RotateFlip(RotateFlipType.Rotate180FlipNone);
				}

				// A capture at least as wide as it is tall is turned upright; a square image
				// counts as wide. For example, an 800x480 capture comes out 480x800.
				if (screenshot.Width >= screenshot.Height)
				{
					// Models containing "p1000" are turned the other way (270 degrees) from every
					// other model.
					if (deviceModel.Contains("p1000"))
					{
						screenshot.RotateFlip(RotateFlipType.Rotate270FlipNone);
					}
					else
					{
						screenshot.RotateFlip(RotateFlipType.Rotate90FlipNone);
					}
				}
			}
			return screenshot;
		}

		/// <summary>
		/// Close current session.
		/// </summary>
		internal void CloseSession()
		{
			m_SessionMgr.Refresh();
		}
		#endregion

		#region IMobileDevice members

		/// <summary>
		/// Gets the device connection object.
		/// </summary>
		IDeviceConnection IMobileDevice.Connection
		{
			get
			{
				return m_Connection;
			}
		}

		/// <summary>
		/// Gets the device connection object.
		/// </summary>
		public IAndroidDeviceConnection Connection
		{
			get
			{
				return m_Connection;
			}
		}

		/// <summary>
		/// Gets the java like device info.
		/// </summary>
		public AndroidDeviceInfo DeviceInfo
		{
			get
			{
				return m_DeviceInfo;
			}
		}

		/// <summary>
		/// Gets the device info object.
		/// </summary>
		IDeviceInfo IMobileDevice.DeviceInfo
		{
			get
			{
				return m_DeviceInfo;
			}
		}

		/// <summary>
		/// Gets the phone's system language, from its device info.
		/// </summary>
		internal global::Device.Language SystemLanguage
		{
			get
			{
				return global::Device.Languages.FromName(m_DeviceInfo.Language);
			}
		}

		/// <summary>
		/// Gets the daemon manager object.
		/// </summary>
		public DaemonManager DaemonManager
		{
			get
			{
				if (m_DeamonsMgr == null)
				{
					m_DeamonsMgr = new DaemonManager(this);
				}

				return m_DeamonsMgr;
			}
		}

		/// <summary>
		/// Gets the daemon manager object.
		/// </summary>
		IDaemonManager IMobileDevice.DaemonManager
		{
			get
			{
				return this.DaemonManager;
			}
		}

		/// <summary>
		/// Gets device capacitabilities.
		/// </summary>
		public DeviceCapacitabilities Capacitabilities
		{
			get
			{
				DeviceCapacitabilities ret = DeviceCapacitabilities.Contact |
					DeviceCapacitabilities.Sms |
					DeviceCapacitabilities.Photo |
					DeviceCapacitabilities.Video |
					DeviceCapacitabilities.Music |
					DeviceCapacitabilities.FileManagable |
					DeviceCapacitabilities.Calendar |
					DeviceCapacitabilities.CallLog;
				if (m_Connection.Mode == DeviceConnectionMode.USB)
				{
					IUSBDeviceBaseInfo usbInfo = m_Connection.DeviceInfo as IUSBDeviceBaseInfo;
					IDeviceNodeInfo node = usbInfo.DeviceNode.WpdNode;
					if (node != null)
					{
						ret |= DeviceCapacitabilities.Snapshot;
					}
				}
				// Hardware capability is tied to ADB support, not to the connection mode.
				if (m_Connection.IsSupportADB)
				{
					ret |= DeviceCapacitabilities.HwCapability;
				}

				return ret;
			}
		}

		/// <summary>
		/// Gets the session object which provides session open, exit functions.
		/// </summary>
		public AdbPortForwarder SessionMgr
		{
			get
			{
				return m_SessionMgr;
			}
		}

		/// <summary>
		/// Gets the session object which provides session access functions.
		/// </summary>
		public DeviceSession Session
		{
			get
			{
				return m_SessionMgr.Protocol;
			}
		}

		/// <summary>Gets a value indicating whether the daemon is ready.</summary>
		/// <value><c>true</c> if the daemon is ready; otherwise, <c>false</c>.</value>
		internal bool IsDaemonReady
		{
			// Unlike DaemonManager, this does not create the manager, so it throws if the manager
			// has not been created yet.
			get
			{
				return m_DeamonsMgr.IsEnabled;
			}
		}

		/// <summary>
		/// Gets the storage information object.
		/// </summary>
		IStorageSpaceInfos IMobileDevice.StorageInfos
		{
			get
			{
				return this.StorageInfos;
			}
		}

		/// <summary>
		/// Gets the storage information object.
		/// </summary>
		public MobileStorageSync StorageInfos
		{
			get
			{
				if (m_StorageInfos == null)
				{
					m_StorageInfos = new MobileStorageSync(this);
				}
				return m_StorageInfos;
			}
		}

		/// <summary>
		/// Gets the statistics object.
		/// </summary>
		public DeviceStatisticsSync Statistics
		{
			get
			{
				if (m_Statistics == null)
				{
					m_Statistics = new DeviceStatisticsSync(this);
				}
				return m_Statistics;
			}
		}

		/// <summary>
		/// Gets the statistics object.
		/// </summary>
		IDataStatistics IMobileDevice.Statistics
		{
			get
			{
				return this.Statistics;
			}
		}

		/// <summary>
		/// Gets the settings object.
		/// </summary>
		public IDeviceSettings Settings
		{
			get
			{
				if (m_SettingsMgr == null)
				{
					m_SettingsMgr = new AndroidDeviceSettings(this);
				}
				return m_SettingsMgr;
			}
		}

		/// <summary>
		/// Gets the file manager object.
		/// </summary>
		public AndroidFileManager FileManager
		{
			get
			{
				if (m_FileMgr == null)
				{
					m_FileMgr = new AndroidFileManager(this);
				}
				return m_FileMgr;
			}
		}

		/// <summary>
		/// Gets the file manager object.
		/// </summary>
		IFileManager IMobileDevice.FileManager
		{
			get
			{
				return this.FileManager;
			}
		}

		/// <summary>
		/// Gets the app manager object.
		/// </summary>
		public IAppManager AppManager
		{
			get
			{
				if (m_AppMgr == null)
				{
					m_AppMgr = new App.Sms.AppManager(this);
				}
				return m_AppMgr;
			}
		}

		/// <summary>
		/// Gets the contact manager object.
		/// </summary>
		public ContactManager ContactManager
		{
			get
			{
				if (m_ContactMgr == null)
				{
					m_ContactMgr = new ContactManager(this);
				}
				return m_ContactMgr;
			}
		}

		/// <summary>
		/// Gets the contact manager object.
		/// </summary>
		IContactManager IMobileDevice.ContactManager
		{
			get
			{
				return this.ContactManager;
			}
		}

		/// <summary>
		/// Gets the sms manager object.
		/// </summary>
		public ISmsManager SmsManager
		{
			get
			{
				if (m_SmsMgr == null)
				{
					m_SmsMgr = new App.Sms.SmsManager(this);
				}
				return m_SmsMgr;
			}
		}

		/// <summary>
		/// Gets the photo manager object.
		/// </summary>
		public IPhotoManager PhotoManager
		{
			get
			{
				if (m_PhotoMgr == null)
				{
					m_PhotoMgr = new PhotoSyncManager(this);
				}
				return m_PhotoMgr;
			}
		}

		/// <summary>
		/// Gets the music manager object.
		/// </summary>
		public IMusicManager MusicManager
		{
			get
			{
				if (m_MusicMgr == null)
				{
					m_MusicMgr = new AndroidMusicSync(this);
				}
				return m_MusicMgr;
			}
		}

		/// <summary>
		/// Gets the video manager object.
		/// </summary>
		public IVideoManager VideoManager
		{
			get
			{
				if (m_VideoMgr == null)
				{
					m_VideoMgr = new App.Sms.VideoManager(this);
				}
				return m_VideoMgr;
			}
		}

		/// <summary>
		/// Gets the media manager object.
		/// </summary>
		public IMediaLibManager MediaManager
		{
			get
			{
				if (m_MediaLibrary == null)
				{
					m_MediaLibrary = new MobileMediaLibrary(this);
				}

				return m_MediaLibrary;
			}
		}

		/// <summary>
		/// Gets calendar manager.
		/// </summary>
		public ICalendarManager CalendarManager
		{
			get
			{
				if (m_CalendarMgr == null)
				{
					m_CalendarMgr = new AndroidCalendarSync(this);
				}
				return m_CalendarMgr;
			}
		}

		/// <summary>
		/// Gets call manager.
		/// </summary>
		public ICallManager CallManager
		{
			get
			{
				if (m_CallMgr == null)
				{
					m_CallMgr = new CallManagerAdapter(this);
				}
				return m_CallMgr;
			}
		}
		#endregion

		/// <summary>
		/// Raise the entered restore mode event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		private void OnEnteredRestoreMode(EventArgs e)
		{
			EventHandler handler = EnteredRestoreMode;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Raise the leaved restore mode event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		private void OnLeavedRestoreMode(EventArgs e)
		{
			EventHandler handler = LeavedRestoreMode;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
