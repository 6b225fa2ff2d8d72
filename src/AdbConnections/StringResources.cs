/*
 * Waits for an Android device reached through adb to become ready, provides two wireless
 * connection types, and reads length-prefixed UTF-16 strings from an embedded resource.
 * WaitReadyTask polls the adb device state in a loop and reacts to bootloader, recovery, offline
 * and unauthorized states by setting the connection status and starting recovery tasks. Otherwise
 * it runs a status-window task whose output lines can end it; once the device is ready it reads
 * model, OS version and brand into the device info. AdbDeviceConnection runs an adb command for
 * the serial and then runs WaitReadyTask, and it also handles shutdown, auth retry, port
 * forwarding and disconnect, while NonAdbDeviceConnection builds its device info from a driver
 * lookup. StringResources decodes its resource once in the static constructor, and the strings
 * used throughout come from it.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.ComponentModel.Design;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Connection;
using App.Embedded;

namespace AdbConnections
{
	internal class WaitReadyTask : AsyncTask
	{
		private DeviceConnection connection;
		private WaitReadyState expectState;
		/// <summary>
		/// The status-window task of the current loop pass, kept so OnDeviceInfoChanged can point
		/// it at a new serial while it runs.
		/// </summary>
		private IAsyncReadLineTask statusTask;
		public WaitReadyTask(DeviceConnection connection, WaitReadyState expectState)
		{
			this.connection = connection;
			this.expectState = expectState;
		}
		private void OnDeviceInfoChanged(object sender, EventArgs e)
		{
			// If the serial changes during a status-window run, the adb transport task is
			// retargeted to the new PSN; a task of any other type is left alone.
			IADBTransportTask transportTask = statusTask as IADBTransportTask;
			if (transportTask != null)
			{
				transportTask.DeviceSn = connection.DeviceInfo.PSN;
			}
		}
		protected override bool OnWork(object workUserState)
		{
			DeviceBaseInfo deviceInfo = connection.DeviceInfo;
			// The handler is attached only for the duration of the wait and removed in finally, so
			// it is detached even if WaitReady throws.
			deviceInfo.Changed += OnDeviceInfoChanged;
			try
			{
				return WaitReady(deviceInfo);
			}
			finally
			{
				deviceInfo.Changed -= OnDeviceInfoChanged;
			}
		}

		/// <summary>
		/// Returns true only when the device reaches Device state, the status window reports it, or
		/// any state counts under Connected; it returns false on cancel, bootloader, recovery or a
		/// started offline fix.
		/// </summary>
		private bool WaitReady(DeviceBaseInfo deviceInfo)
		{
			bool ready = false;
			while (!IsCancelled && !ready)
			{
				AndroidDeviceStatus state = AdbHelper.GetDeviceState(this, deviceInfo.PSN);
				ConnectionDataCollector.SetDataValue(connection, ConnectionDataCollectorKeys.AdbState, state.ToString());
				// With Connected, any state other than NoDevice counts as ready, so for example
				// Unauthorized returns true at once and the switch below is skipped.
				if (expectState == WaitReadyState.Connected)
				{
					ready = (state != AndroidDeviceStatus.NoDevice);
					if (ready)
					{
						break;
					}
				}

				switch (state)
				{
					// Bootloader and recovery end the wait with false after recording the working
					// mode, which DoWaitReady checks before starting another wait.
					case AndroidDeviceStatus.Bootloader:
						{ // bootloader
							deviceInfo.WorkingMode = DeviceWorkingMode.Bootloader;
							connection.Status = DeviceConnectionStatus.AdbLost;
						}
						return false;
					case AndroidDeviceStatus.Recovery:
						{ // recovery
							deviceInfo.WorkingMode = DeviceWorkingMode.Recovery;
							connection.Status = DeviceConnectionStatus.AdbLost;
						}
						return false;
					case AndroidDeviceStatus.Offline:
						{ //offline
							// The offline fix is tried only for USB connections whose prepare
							// check has the Ready flag; if the fix task succeeds the wait returns
							// false, otherwise control falls through to the status window.
							USBDeviceConnection usbConnection = connection as USBDeviceConnection;
							if (usbConnection != null)
							{
								DeviceConnectPrepareStatus prepareStatus = usbConnection.ConnectPrepareCheck();
								if ((prepareStatus & DeviceConnectPrepareStatus.Ready)
									== DeviceConnectPrepareStatus.Ready)
								{
									if (ExecuteTask(usbConnection.GetFixOfflineTask(true)))
									{
										connection.Status = DeviceConnectionStatus.FixingOffline; // Fixing Offline
										OnStepChanging(StringResources.GetString(394), TaskStep.FixOffline);
										return false;
									}
								}
							}
						}
						break;
					case AndroidDeviceStatus.Unauthorized:
						{ // unauthorized
							connection.Status = DeviceConnectionStatus.Unauthorized; // Unauthorized
							DeviceConnectionTipStatus tipStatus = connection.TipStatus;
							// A Cancelled tip status suppresses the retry prompt, but the status
							// is still set to Unauthorized.
							if (tipStatus != DeviceConnectionTipStatus.Cancelled)
							{
								ExecuteTask(connection.GetRetryAuthTask(null, null));
								OnStepChanging(StringResources.GetString(415), TaskStep.RetryAuth);
							}
						}
						break;
				}
				// Short-circuit: WaitStatusWindow runs only when the state is not Device, and its
				// result is stored in ready.
				if (state == AndroidDeviceStatus.Device
					|| (ready = WaitStatusWindow(this, deviceInfo, state)))
				{ // device online, test ping ok
					ready = true;
					connection.Status = DeviceConnectionStatus.Ready; // Wait Ready.
					OnStepChanging(StringResources.GetString(447), TaskStep.WaitReady);
					ReadDeviceProperties();
					break;
				}
				// After a failed status window, the connection status, which OnStatusLine may have
				// changed, picks the pause: 500 ms when unauthorized, none when AdbLost, and 3000
				// ms after rerunning adb detection for disconnected, idle or unknown.
				DeviceConnectionStatus status = connection.Status;
				switch (status)
				{
					case DeviceConnectionStatus.Unauthorized:
						state = AndroidDeviceStatus.Unauthorized;
						Sleep(500);
						break;
					case DeviceConnectionStatus.AdbLost:
						state = AndroidDeviceStatus.Recovery;
						break;
					case DeviceConnectionStatus.Disconnected:
					case DeviceConnectionStatus.Idle:
					case DeviceConnectionStatus.Unknown:
						{
							AdbUsbConnection adbUsbConnection = connection as AdbUsbConnection;
							if (adbUsbConnection != null)
							{
								adbUsbConnection.RunAdbDetect(this);
							}
						}

						state = AdbHelper.GetDeviceState(this, deviceInfo.PSN);
						Sleep(3000);
						break;
				}
			}
			return ready;
		}
		/// <summary>
		/// Runs nothing and returns false when the serial is empty; in bootloader mode it uses a
		/// fastboot status task, otherwise an adb one, and returns whatever ExecuteTask reports,
		/// which OnStatusLine can force through FireCompleted.
		/// </summary>
		private bool WaitStatusWindow(IAsyncTaskExecution execution, DeviceBaseInfo deviceInfo, AndroidDeviceStatus state)
		{
			bool result = false;
			string serial = deviceInfo.PSN;
			if (!string.IsNullOrEmpty(serial))
			{
				bool subscribed = false;
				// Cleared first so that OnDeviceInfoChanged cannot touch the previous pass's
				// finished task.
				this.statusTask = null;
				try
				{
					if (deviceInfo.WorkingMode == DeviceWorkingMode.Bootloader)
					{
						this.statusTask = FastbootHelper.GetStatusWindowTask(execution, serial, null, null);
					}
					else
					{
						this.statusTask = (IAsyncReadLineTask)AdbHelper.GetStatusWindowTask(execution, serial, null, null);
					}
					subscribed = true;
					this.statusTask.NewOutputLine += OnStatusLine;
					result = execution.ExecuteTask(this.statusTask);
				}
				finally
				{
					// The handler is removed and a process-based task has its process closed, so
					// each loop pass starts a fresh status task.
					if (subscribed && this.statusTask != null)
					{
						this.statusTask.NewOutputLine -= OnStatusLine;
						AsyncProcessTask processTask = this.statusTask as AsyncProcessTask;
						if (processTask != null)
						{
							processTask.CloseProcess(true);
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Only lines that start with the resource prefix (case-insensitive) carry a state; Device
		/// completes the task with true, Offline completes it with false unless rebooting, and the
		/// other handled states update status while the task keeps running.
		/// </summary>
		private void OnStatusLine(object sender, AsyncTaskReadLineEventArgs e)
		{
			Loger.WriteLine(string.Format(StringResources.GetString(467), e.Result), LogLevel.Debug);
			string line = e.Result;
			if (!string.IsNullOrEmpty(line))
			{
				if (line.StartsWith(StringResources.GetString(498), StringComparison.OrdinalIgnoreCase))
				{
					DeviceBaseInfo deviceInfo = connection.DeviceInfo;
					// The text after the prefix is trimmed before it is parsed as a state.
					string stateText = line.Substring(StringResources.GetString(498).Length).Trim();
					AndroidDeviceStatus state = AdbHelper.GetDeviceState(stateText);
					ConnectionDataCollector.SetDataValue(connection, ConnectionDataCollectorKeys.AdbState, state.ToString());
					switch (state)
					{
						case AndroidDeviceStatus.Device:
							((BaseAsyncTask)e.Task).FireCompleted(true);
							break;
						case AndroidDeviceStatus.Bootloader:
							deviceInfo.WorkingMode = DeviceWorkingMode.Bootloader;
							connection.Status = DeviceConnectionStatus.AdbLost;
							break;
						case AndroidDeviceStatus.Recovery:
							deviceInfo.WorkingMode = DeviceWorkingMode.Recovery;
							connection.Status = DeviceConnectionStatus.AdbLost;
							break;
						case AndroidDeviceStatus.Offline:
							connection.Status = DeviceConnectionStatus.FixingOffline;
							if (connection.TipStatus != DeviceConnectionTipStatus.Rebooting)
							{
								e.Task.OnStepChanging(StringResources.GetString(394), TaskStep.FixOffline);
								((BaseAsyncTask)e.Task).FireCompleted(false);
							}
							break;
						case AndroidDeviceStatus.Unauthorized:
							connection.Status = DeviceConnectionStatus.Unauthorized;
							if (connection.TipStatus != DeviceConnectionTipStatus.Cancelled)
							{
								e.Task.OnStepChanging(StringResources.GetString(415), TaskStep.RetryAuth);
							}
							break;
					}
				}
			}
		}
		/// <summary>
		/// Fills in device properties after readiness; a failed query leaves the existing value
		/// untouched.
		/// </summary>
		private void ReadDeviceProperties()
		{
			string model;
			DeviceBaseInfo deviceInfo = connection.DeviceInfo;
			USBDeviceBaseInfo usbInfo = deviceInfo as USBDeviceBaseInfo;
			bool modelDetected = deviceInfo.ModelDetected;
			// Model is queried for non-wired connections, or for wired ones whose model is not yet
			// detected and that lack a WPD name.
			if (connection.Mode != DeviceConnectionMode.Wired || (!modelDetected && (usbInfo == null || !usbInfo.HasWpdName)))
			{
				if (AdbHelper.GetDeviceModel(this, deviceInfo.PSN, out model))
				{
					deviceInfo.Model = model;
				}
			}
			string version;
			if (AdbHelper.GetDeviceBuildVersion(this, deviceInfo.PSN, 20000, out version))
			{
				try
				{
					// Only a version string starting with a digit is parsed; a parse exception is
					// logged, which leaves OSVersion unset for the SDK fallback below.
					if (char.IsDigit(version, 0))
					{
						deviceInfo.OSVersion = new Version(version);
					}
				}
				catch (Exception ex)
				{
					Loger.WriteLine(StringResources.GetString(511), ex);
				}
			}
			// Fallback when no usable version was found: two resource values map to 5.0, a third
			// maps to 5.1, and any integer above the first value maps to 5.0.
			if (deviceInfo.OSVersion == null || deviceInfo.OSVersion.Major == 0)
			{
				if (AdbHelper.GetDeviceBuildSdk(this, deviceInfo.PSN, 20000, out version))
				{
					try
					{
						int sdkLevel, baseSdkLevel;
						if (version == StringResources.GetString(552) || version == StringResources.GetString(557))
						{
							deviceInfo.OSVersion = new Version(5, 0);
						}
						else if (version == StringResources.GetString(562))
						{
							deviceInfo.OSVersion = new Version(5, 1);
						}
						else if (int.TryParse(version, out sdkLevel) && int.TryParse(StringResources.GetString(552), out baseSdkLevel) && sdkLevel > baseSdkLevel)
						{
							deviceInfo.OSVersion = new Version(5, 0);
						}
					}
					catch (Exception ex)
					{
						Loger.WriteLine(StringResources.GetString(567), ex);
					}
				}
			}
			// Brand is fetched only when not already known.
			if (string.IsNullOrEmpty(deviceInfo.Brand))
			{
				string brand;
				if (AdbHelper.GetDeviceProp(this, deviceInfo.PSN, StringResources.GetString(616), 20000, out brand))
				{
					deviceInfo.Brand = brand;
				}
			}
		}
	}
}
namespace AdbConnections
{
	internal class AdbDeviceConnection : WirelessConnection, IDeviceConnection, IAndroidDeviceConnection, IDisposable, IServiceProvider, IServiceContainer, IDeviceConnectionEvents, IDeviceConnectionEventsPreventing, IDeviceConnectionRebootPreventing
	{
		/// <summary>
		/// Every retry-auth task is added to this one scheduler before it is executed.
		/// </summary>
		private readonly IAsyncTaskScheduler retryAuthScheduler = new SingleAsyncTaskScheduler();
		public AdbDeviceConnection(DeviceBaseInfo deviceInfo) : base(deviceInfo, DeviceConnectionMode.AndroidTcpIp)
		{
		}
		public override DeviceConnectPrepareStatus ConnectPrepareCheck()
		{
			return DeviceConnectPrepareStatus.Ready;
		}
		/// <summary>
		/// Bootloader or recovery mode reports AdbLost without touching adb; otherwise the
		/// formatted adb command for this serial must succeed before WaitReadyTask runs.
		/// </summary>
		protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
		{
			DeviceBaseInfo deviceInfo = base.DeviceInfo;
			DeviceWorkingMode mode = deviceInfo.WorkingMode;
			if (mode == DeviceWorkingMode.Bootloader || mode == DeviceWorkingMode.Recovery)
			{
				base.Status = DeviceConnectionStatus.AdbLost;
				return false;
			}
			string output;
			if (AdbHelper.Execute(task, string.Format(StringResources.GetString(15), base.DeviceInfo.PSN), string.Empty, out output))
			{
				WaitReadyTask waitTask = new WaitReadyTask(this, expectState);
				return task.ExecuteTask(waitTask);
			}
			return false;
		}
		/// <summary>
		/// Returns false when a reboot is prevented, OnShutdowning declines, or the working mode is
		/// not handled.
		/// </summary>
		protected override bool DoShutdown(IAsyncTaskExecution task, DeviceShutdownKind kind)
		{
			if (base.CheckAndRecordRebootNotPreventing(kind))
			{
				string command = string.Empty;
				// The command is chosen from the kind first; a Shutdown kind gets its own command
				// only on the adb path, so in bootloader mode it keeps the empty command.
				switch (kind)
				{
					case DeviceShutdownKind.Boot:
						command = StringResources.GetString(173);
						break;
					case DeviceShutdownKind.Recovery:
						command = StringResources.GetString(186);
						break;
				}
				switch (base.DeviceInfo.WorkingMode)
				{
					case DeviceWorkingMode.Normal:
					case DeviceWorkingMode.Recovery:
						if (base.OnShutdowning(kind))
						{
							if (kind == DeviceShutdownKind.Shutdown)
							{
								command = StringResources.GetString(221);
							}
							return task.ExecuteTask(AdbHelper.GetExecuteTask(command, base.DeviceInfo.PSN, null, null));
						}
						break;
					case DeviceWorkingMode.Bootloader:
						if (base.OnShutdowning(kind))
						{
							// Fastboot counts as successful when it returns null or empty output.
							return string.IsNullOrEmpty(FastbootHelper.Execute(task, command, base.DeviceInfo.PSN));
						}
						break;
				}
			}
			return false;
		}
		protected override bool DoRetryAuth(IAsyncTaskExecution task, object userState)
		{
			AsyncTask retryTask = AdbHelper.GetRetryAuthTask(base.DeviceInfo.PSN, null, null);
			retryAuthScheduler.Add(retryTask);
			return task.ExecuteTask(retryTask);
		}
		/// <summary>
		/// localPort is passed by reference, so the helper can report the port it actually used.
		/// </summary>
		public bool Forward(IAsyncTaskExecution task, ref int localPort, int remotePort)
		{
			return AdbHelper.Forward(task, ref localPort, remotePort, base.DeviceInfo.PSN);
		}
		public bool UnForward(IAsyncTaskExecution task, int localPort)
		{
			return AdbHelper.UnForward(task, localPort, base.DeviceInfo.PSN);
		}
		protected override bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
		{
			string output;
			// OnLosted is raised only when the disconnect command succeeds.
			bool disconnected = AdbHelper.Execute(task, string.Format(StringResources.GetString(358), base.DeviceInfo.PSN), string.Empty, out output);
			if (disconnected)
			{
				base.OnLosted();
			}
			return disconnected;
		}
		protected override bool DoStartTcpListen(IAsyncTaskExecution task, IPEndPoint host)
		{
			// Starting a TCP listener is not supported here and always reports failure.
			return false;
		}
		protected override bool DoStopTcpListen(IAsyncTaskExecution task)
		{
			string output;
			// The result of this first command is ignored; only the disconnect below decides the
			// return value.
			AdbHelper.Execute(task, StringResources.GetString(387), base.DeviceInfo.PSN, out output);
			bool disconnected = AdbHelper.Execute(task, string.Format(StringResources.GetString(358), base.DeviceInfo.PSN), string.Empty, out output);
			if (disconnected)
			{
				base.OnLosted();
			}
			return disconnected;
		}
		public bool IsSupportADB { get { return true; } }
		public string DeviceId { get { return base.DeviceInfo.Id; } }
	}
}
namespace AdbConnections
{
	internal class NonAdbDeviceConnection : WirelessConnection, IDeviceConnection, IAndroidDeviceConnection, IDisposable, IServiceProvider, IServiceContainer, IDeviceConnectionEvents, IDeviceConnectionEventsPreventing, IDeviceConnectionRebootPreventing
	{
		public NonAdbDeviceConnection(string address, string manufacturer, string model, string id) : base(CreateDeviceInfo(address, manufacturer, model, id), DeviceConnectionMode.AndroidUsbForward)
		{
		}
		private static DeviceBaseInfo CreateDeviceInfo(string address, string manufacturer, string model, string id)
		{
			// A catalog match keeps its alias, brand, icons and unknown flag but takes the
			// caller's id and address; with no match a minimal Android info is built.
			DeviceBaseInfo deviceInfo = USBDriverManager.FindDeviceInfoByModel(manufacturer, model);
			if (deviceInfo == null)
			{
				deviceInfo = new DeviceBaseInfo(id, address, string.Empty, manufacturer, string.Empty, model, PlatformKind.Android, string.Empty, string.Empty, false);
			}
			else
			{
				deviceInfo = new DeviceBaseInfo(id, address, deviceInfo.Alias, deviceInfo.Manufacturer, deviceInfo.Brand, deviceInfo.Model, PlatformKind.Android, deviceInfo.SmallIcon, deviceInfo.LargeIcon, deviceInfo.IsUnknown);
			}
			deviceInfo.Address = address;
			return deviceInfo;
		}
		/// <summary>
		/// Reports success without forwarding anything, and localPort is left unchanged.
		/// </summary>
		public bool Forward(IAsyncTaskExecution task, ref int localPort, int remotePort)
		{
			return true;
		}
		public bool UnForward(IAsyncTaskExecution task, int localPort)
		{
			return true;
		}
		public bool IsSupportADB
		{
			get
			{
				return false;
			}
		}
	}
}
namespace AdbConnections
{
	internal class StringResources
	{
		/// <summary>
		/// Decoded resource buffer; every GetString offset indexes into it.
		/// </summary>
		internal static readonly byte[] resourceBytes;

		static StringResources()
		{
			if (resourceBytes == null)
			{
				// The manifest resource name is stored as Base64 of UTF-8 text and decoded before
				// lookup.
				string resourceName = "QW5kcm9pZENvbm5lY3Rpb24k";
				byte[] nameBytes = Convert.FromBase64String(resourceName);
				resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
				Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
				resourceBytes = StreamDecoder.Decode(97L, stream);
			}
		}

		public StringResources()
		{
		}

		/// <summary>
		/// The length prefix uses its top bits: 0 gives a 7-bit length in one byte, 10 a 15-bit
		/// length in two bytes, and 11 a 30-bit length in four bytes. For example, 0x81 0x04 gives
		/// (0x01&lt;&lt;8)|0x04 = 260 bytes, which is 130 UTF-16 characters starting at offset+2.
		/// </summary>
		internal static string GetString(int offset)
		{
			int length;
			byte first = resourceBytes[offset];
			if ((first & 0x80) == 0)
			{
				length = first;
				offset += 1;
			}
			else if ((first & 0x40) == 0)
			{
				length = ((first & 0x7F) << 8) | resourceBytes[offset + 1];
				offset += 2;
			}
			else
			{
				length = ((first & 0x3F) << 24)
					| (resourceBytes[offset + 1] << 16)
					| (resourceBytes[offset + 2] << 8)
					| resourceBytes[offset + 3];
				offset += 4;
			}
			// A zero length yields an empty string without reading any text.
			if (length < 1)
			{
				return string.Empty;
			}
			string text = Encoding.Unicode.GetString(resourceBytes, offset, length);
			// Interned, so repeated lookups of the same offset share one instance.
			return string.Intern(text);
		}
	}
}
