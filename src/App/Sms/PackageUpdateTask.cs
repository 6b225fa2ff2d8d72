/*
 * Updates a daemon package on an Android device and starts its service, recording device details
 * and outcomes in a log collector. OnWork waits, fills the collector, then runs a second update
 * task built from a daemon config. If that task succeeds, it compares the installed version code
 * with the latest package's, installs when the device is older, starts the service, and submits
 * the collected data. The remaining declarations are enums, interfaces and delegates for the
 * Android device layer and its XML packet protocol, many mapping members to fixed XML strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
	/// <summary>
	/// Background task whose OnWork result becomes the task's success flag; all device calls run
	/// synchronously through ExecuteTask or AdbHelper.
	/// </summary>
	internal class PackageUpdateTask : AsyncTask
	{
		/// <summary>
		/// Source of device info, the connection's PSN and the daemon manager used for installs.
		/// </summary>
		private AndroidDevice device;

		/// <summary>
		/// Gathers key/value pairs during OnWork and submits them once, only on the path where the
		/// update task succeeds.
		/// </summary>
		private LogCollector logCollector;

		public PackageUpdateTask(AndroidDevice device, SyncCompletedHandler completed, object userState)
			: base(completed, userState)
		{
			this.device = device;
			logCollector = new LogCollector(string.Empty);
		}

		/// <summary>
		/// Returns true only if an install succeeded, so it returns false when the device already
		/// has an equal or newer version, even though startup still runs then.
		/// </summary>
		protected override bool OnWork(object workUserState)
		{
			// Waits five seconds before any device query.
			Sleep(5000);
			Loger.WriteLine("更新需开启USB调试开关", LogLevel.Info);
			bool isInstalled = false;
			// An empty Brand falls back to Manufacturer; Brand is read through Length, so it must
			// not be null.
			if (device.DeviceInfo.Brand.Length == 0)
			{
				logCollector.SetDataValue("Brand", device.DeviceInfo.Manufacturer);
			}
			else
			{
				logCollector.SetDataValue("Brand", device.DeviceInfo.Brand);
			}
			logCollector.SetDataValue("Model", device.DeviceInfo.Model);
			logCollector.SetDataValue("Version", device.DeviceInfo.OSVersion.ToString());
			logCollector.SetDataValue("Country", device.DeviceInfo.Country);
			DaemonConfig config = DaemonConfig.Create(UpdateStage.Start);
			PackageUpdateTask2 updateTask = new PackageUpdateTask2(config);
			// If the update task fails, nothing is installed, started or submitted, and the method
			// returns false.
			if (ExecuteTask(updateTask))
			{
				// Reads only the installed version code; the version name is discarded.
				AdbHelper.GetPackageVersion(null, device.DeviceInfo.PhysicalSerial, config.DaemonName, out var _, out var versionCode);
				// Example: latest 120 against installed 118 installs; 120 against 120 skips
				// straight to startup.
				if (updateTask.LatestPackage.VersionCode > versionCode)
				{
					// Placeholder result, always overwritten below once the install attempts
					// finish.
					logCollector.SetDataValue("InstallResult", "卸载原版本");
					isInstalled = InstallPackage(updateTask.LatestPackage.FilePath);
					// On a failed first install, the existing package is uninstalled and the
					// install is retried exactly once; if the uninstall fails, no retry is made.
					if (!isInstalled)
					{
						AppUninstallTask uninstallTask = new AppUninstallTask(device.Connection.DeviceInfo.PSN, config.DaemonName, AppUninstallOptions.None, null, null);
						if (ExecuteTask(uninstallTask))
						{
							isInstalled = InstallPackage(updateTask.LatestPackage.FilePath);
						}
					}
					logCollector.SetDataValue("InstallResult", (!isInstalled) ? "卸载失败" : "更新成功");
					// Pauses three seconds after the install path, before starting the service.
					Sleep(3000);
				}
				StartUpResult startUpResult = AdbHelper.StartUp(config.StartArguments, device.Connection.DeviceInfo.PSN, this);
				// Three-way mapping: Success, cancelled (recorded as a timeout), and any other
				// value as a failure.
				logCollector.SetDataValue("StartUpResult", (startUpResult != StartUpResult.Success) ? ((startUpResult == StartUpResult.cancelled) ? "推送服务启动超时" : "推送服务启动失败") : "推送服务启动成功");
				logCollector.SubmitCollectData("DailyFailedProcess", true);
			}
			return isInstalled;
		}

		/// <summary>
		/// Runs a daemon-manager install with System and ForceOverwrite options and waits for it,
		/// returning its success.
		/// </summary>
		private bool InstallPackage(string packagePath)
		{
			AsyncTask installTask = device.DaemonManager.CreateInstallTask(packagePath, AppInstallOptions.System | AppInstallOptions.ForceOverwrite, null, null);
			return ExecuteTask(installTask);
		}
	}

	/// <summary>
	/// Only Start is used by the task above.
	/// </summary>
	internal enum UpdateStage
	{
		Check,
		Uninstall,
		Start
	}
}
namespace ZALRELIN.Device.Android
{
	/// <summary>
	/// Members take consecutive values from 0, with Unknown last, so release order matches numeric
	/// order.
	/// </summary>
	public enum AndroidVersionCode
	{
		First,
		Cupcake,
		Donut,
		Eclair,
		Froyo,
		Gingerbread,
		Honeycomb,
		IceCreamSandwich,
		JellyBean,
		KitKat,
		Lollipop,
		Unknown
	}
	public delegate IQPacket GetIQQueryHandler(IDataItem dataItem);
	/// <summary>
	/// App operations exposed by an Android device, each long call returning an async task that
	/// reports through the completion handler.
	/// </summary>
	public interface IAndroidAppManager
	{
		List<IDeviceAppItem> CurrentRunningApps { get; }

		event EventHandler<AppMessageNotifyEventArgs> AppMessageNotifyEvent;

		IAsyncTask RunApp(string package, SyncCompletedHandler complete, object userState);

		IAsyncTask GetCurrentRunningApp(SyncCompletedHandler complete, object userState);
	}
	/// <summary>
	/// Read-only device properties plus status events and async checks for screen rotation and the
	/// notification service.
	/// </summary>
	public interface IAndroidDeviceInfo
	{
		AndroidVersionCode AndroidVersionCode { get; }

		bool HasRoot { get; }

		string AndroidId { get; }

		string GoogleAccount { get; }

		string Processor { get; }

		string MemoryCapacity { get; }

		string AvailableMemory { get; }

		bool Haspermanent { get; }

		ScreenRotation ScreenRotation { get; }

		bool IsNotifySeviceRuning { get; }

		event ScreenStatusChangedEventHandler ScreenStatusChanged;

		event EventHandler NotifySeviceStatusChanged;

		IAsyncTask CheckScreenRotation(SyncCompletedHandler completed, object userState);

		IAsyncTask CheckNotifySevice(SyncCompletedHandler completed, object userState);

		IAsyncTask OpenNotifyView(SyncCompletedHandler completed, object userState);
	}
	public interface IAndroidFileManager
	{
		IAsyncTask PutMediaFile(string deviceFile, IStreamSource source, SyncCompletedHandler completed, object userState);

		IAsyncTask PutAppFile(string deviceFile, IStreamSource source, AppInstallLocation instalLocation, SyncCompletedHandler completed, object userState);

		IAsyncTask PutFileAddList(string deviceFile, IStreamSource source, SyncCompletedHandler completed, object userState);
	}
	public interface IDefaultSMSAppManager
	{
		bool SupportDefaultSmsApp { get; }

		bool IsDefaultSmsApp { get; set; }

		string DefaultSmsApp { get; set; }
	}
	public interface IUpdateDirectoryUserID
	{
		bool UpdateDirectoryUserId(int uid, string path);
	}
	public delegate void ScreenStatusChangedEventHandler(ScreenStatus screenStatus);
}
namespace ZALRELIN.Device.Android.Protocols
{
	/// <summary>
	/// Async result for an IQ request; Response holds the outcome once the task completes.
	/// </summary>
	public interface IIQAsyncResult : IAsyncTask, IAsyncResult, IAsyncTaskEvents, ISyncTaskEvents, IDisposable
	{
		IQResponseEventArgs Response { get; }
	}

	public interface IMsgAsyncResult : IAsyncTask, IAsyncResult, IAsyncTaskEvents, ISyncTaskEvents, IDisposable
	{
		MsgResponseEventArgs Response { get; }
	}

	/// <summary>
	/// Matched to incoming XML by Id; OnResponse returns a bool telling whether the node was
	/// handled.
	/// </summary>
	public interface IPacketResponseHandler : IDisposable
	{
		string Id { get; }

		bool IsCancelled { get; }

		bool OnResponse(object sender, XmlElement node);
	}
	public enum PacketDirection
	{
		Error,
		Info,
		Send,
		Recv
	}
	public delegate void PacketLogHandler(string value, PacketDirection dir);
	public delegate void ReceiveNodeHandler(object sender, XmlElement node);
	public delegate void ReceivePacketHandler(object sender, XmlElement packet);
	public delegate void ReplacePortHandler(object sender, int newPort);
}
namespace ZALRELIN.Device.Android.Protocols.Packets
{
	/// <summary>
	/// Each day is a distinct power of two from 1 to 64, serialized as its decimal value; never is
	/// 128.
	/// </summary>
	public enum AlarmRepeatType
	{
		[XmlEnum("1")]
		sunday = 1,
		[XmlEnum("2")]
		monday = 2,
		[XmlEnum("4")]
		tuesday = 4,
		[XmlEnum("8")]
		wednesday = 8,
		[XmlEnum("16")]
		thursday = 0x10,
		[XmlEnum("32")]
		friday = 0x20,
		[XmlEnum("64")]
		saturday = 0x40,
		[XmlEnum("128")]
		never = 0x80
	}
	public enum AppInstallLocation
	{
		auto,
		inter,
		sd
	}

	/// <summary>
	/// Serialized as the XML strings "false" and "true".
	/// </summary>
	public enum AppInstallType
	{
		[XmlEnum("false")]
		None,
		[XmlEnum("true")]
		System
	}

	public enum BatteryNotifyCode
	{
		low,
		normal,
		ok
	}

	/// <summary>
	/// Numbering starts at 1, so Full is 5 and 0 is not a named value.
	/// </summary>
	public enum BatteryStatusCode
	{
		Unknown = 1,
		Charging,
		DisCharging,
		NotCharging,
		Full
	}

	public enum CallInAction
	{
		[XmlEnum("added")]
		added,
		[XmlEnum("remove")]
		remove,
		[XmlEnum("answering")]
		answering
	}

	/// <summary>
	/// Serialized as the digits 0 to 5 in declaration order.
	/// </summary>
	public enum CallLogType
	{
		[XmlEnum("0")]
		Unknown,
		[XmlEnum("1")]
		IncomingCall,
		[XmlEnum("2")]
		OutgoingCall,
		[XmlEnum("3")]
		IncomingMissed,
		[XmlEnum("4")]
		VoiceMail,
		[XmlEnum("5")]
		Unsaved
	}

	/// <summary>
	/// Add and Remove serialize as "+" and "-".
	/// </summary>
	public enum DataUpdateState
	{
		[XmlEnum]
		None,
		[XmlEnum("+")]
		Add,
		[XmlEnum("-")]
		Remove
	}

	/// <summary>
	/// Numbering starts at 1, matching the serialized digits.
	/// </summary>
	public enum DateTimeSettingFormat
	{
		[XmlEnum("1")]
		normal = 1,
		[XmlEnum("2")]
		monthdayyear,
		[XmlEnum("3")]
		daymonthyear,
		[XmlEnum("4")]
		yearmonthday
	}

	public enum EventRepeatType
	{
		once,
		everyDay,
		everyWorkingDay,
		everyWeek,
		every2Week,
		everyMonthWeek,
		everyMonth,
		everyYear
	}

	public enum EventStatus
	{
		[XmlEnum("0")]
		Tentative,
		[XmlEnum("1")]
		Confirmed,
		[XmlEnum("2")]
		Cancelled,
		[XmlEnum("3")]
		Unknown3,
		[XmlEnum("4")]
		Unknown4
	}

	/// <summary>
	/// Values are codes rather than independent bits: write (0x11) equals read|add numerically, so
	/// members must not be combined.
	/// </summary>
	public enum FileAction
	{
		none = 0,
		add = 1,
		remove = 2,
		update = 4,
		dir = 8,
		read = 0x10,
		write = 0x11,
		path = 0x12,
		rename = 0x14,
		create = 0x18,
		terminate = 0x20,
		del = 0x21,
		prop = 0x22,
		length = 0x23,
		thumbnail = 0x24,
		bind = 0x25,
		unbind = 0x26,
		md5 = 0x28,
		seek = 0x29,
		copy = 0x30,
		move = 0x31,
		search = 0x32,
		updateid = 0x33,
		mmspart = 0x34,
		bindmms = 0x35,
		initmms = 0x36,
		receivefile = 0x37
	}

	public enum FileSearchOption
	{
		none,
		file,
		dir,
		all
	}

	public enum FileStreamMode
	{
		read = 1,
		write,
		create
	}

	public enum IQPacketType
	{
		get,
		set
	}

	public delegate void IQResponseEventHandler(object sender, IQResponseEventArgs args);

	/// <summary>
	/// Lowercase and capitalized members are aliases sharing values 0 to 3.
	/// </summary>
	public enum IQResponseType
	{
		error,
		response,
		cancelled,
		timeout,
		Error = 0,
		Response = 1,
		Cancelled = 2,
		Timeout = 3
	}

	/// <summary>
	/// Values are rotation angles in degrees; Left is 90 and Right is 270.
	/// </summary>
	public enum ImageOrientation
	{
		[XmlEnum("0")]
		Up = 0,
		[XmlEnum("90")]
		Left = 90,
		[XmlEnum("270")]
		Right = 270,
		[XmlEnum("180")]
		Down = 180
	}

	/// <summary>
	/// none serializes as an empty string; every other member serializes under its own name.
	/// </summary>
	public enum MediaAction
	{
		[XmlEnum("")]
		none = 0,
		add = 1,
		remove = 2,
		update = 4,
		length = 5,
		sync = 6,
		read = 7,
		prop = 8,
		exist = 9,
		app2sd = 10,
		root = 11,
		hangup = 12,
		thumbnail = 13,
		smsapp = 14,
		clearappdata = 15,
		bootapp = 16,
		browserhistory = 17,
		cacheapp = 18,
		process = 19,
		killprocess = 20,
		browser = 21,
		revert = 22,
		wipedata = 23,
		stopwipedata = 24,
		screen = 25,
		runningapp = 26,
		batch = 27
	}

	public enum MediaMountState
	{
		[XmlEnum("unmounted")]
		unmounted,
		[XmlEnum("mounted")]
		mounted,
		[XmlEnum("shared")]
		shared
	}

	public enum MsgNotifyAction
	{
		unknown,
		add,
		remove,
		update
	}

	public enum MsgPacketType
	{
		notify,
		chat
	}

	public delegate void MsgResponseEventHandler(object sender, MsgResponseEventArgs args);

	/// <summary>
	/// Lowercase and capitalized members are aliases sharing values 0 to 3.
	/// </summary>
	public enum MsgResponseType
	{
		error,
		notify,
		cancelled,
		timeout,
		Error = 0,
		Notify = 1,
		Cancelled = 2,
		Timeout = 3
	}
	public enum NotifyAction
	{
		isrunning,
		appjump
	}

	/// <summary>
	/// Null shares value 0 with None but has its own XML name "null".
	/// </summary>
	public enum PacketSmsSendState
	{
		[XmlEnum(Name = "0")]
		None,
		[XmlEnum("1")]
		InBox,
		[XmlEnum("2")]
		Sent,
		[XmlEnum("3")]
		Draft,
		[XmlEnum("4")]
		Pending,
		[XmlEnum("5")]
		Fail,
		[XmlEnum("6")]
		Sending,
		[XmlEnum("null")]
		Null = 0
	}

	/// <summary>
	/// The values are 1, 2 and 3, but Alarm (3) serializes as "4".
	/// </summary>
	public enum RingTonetype
	{
		[XmlEnum("1")]
		Call = 1,
		[XmlEnum("2")]
		SMS,
		[XmlEnum("4")]
		Alarm
	}

	public enum RootRequestConfirmType
	{
		[XmlEnum("1")]
		DaemonRequestRoot,
	}

	public enum ScreenRotation
	{
		Rotation_0,
		Rotation_90,
		Rotation_180,
		Rotation_270
	}

	public enum ScreenStatus
	{
		Lock,
		Light,
		Unlock
	}

	public enum SmsAction
	{
		[XmlEnum("")]
		None,
		[XmlEnum("added")]
		Added
	}

	/// <summary>
	/// Serialized as "0" for inbox and "1" for outbox.
	/// </summary>
	public enum SmsDirection
	{
		[XmlEnum("0")]
		Inbox,
		[XmlEnum("1")]
		Outbox
	}

	/// <summary>
	/// Serialized as the digits 0 to 2 in declaration order.
	/// </summary>
	public enum StorageType
	{
		[XmlEnum("0")]
		Memory,
		[XmlEnum("1")]
		SDCard,
		[XmlEnum("2")]
		BuiltinCard
	}

	public enum ThumbnailType
	{
		none,
		image,
		audio,
		video
	}

	public enum TransferWay
	{
		read,
		write
	}
}
