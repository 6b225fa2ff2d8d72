using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The link to one device: it is connected through prepare, wait-ready and the final
    /// connection (see ZALRELIN.Device.Connection.DeviceConnection), and it holds the services
    /// that the device's managers register on it.
    /// </summary>
    public interface IDeviceConnection : IServiceContainer, IDisposable
    {
        IDeviceBaseInfo DeviceInfo { get; }

        DeviceConnectionMode Mode { get; }

        DeviceConnectionStatus Status { get; }

        /// <summary>
        /// The tip the user is shown; the window layer sets it, so a task does not post the same tip twice.
        /// </summary>
        DeviceConnectionTipStatus TipStatus { get; set; }

        bool IsOnline { get; }

        /// <summary>
        /// Raised before the device is shut down or restarted; a handler may cancel it.
        /// </summary>
        event EventHandler<DeviceShutdowningEventArgs> Shutdowning;

        DeviceConnectPrepareStatus ConnectPrepareCheck();

        /// <summary>
        /// Starts connecting; null when a connect is already running.
        /// </summary>
        IAsyncTask BeginConnect(DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState);

        void CancelConnect();

        IAsyncTask DisConnect(SyncCompletedHandler completed, object userState);

        IAsyncTask Shutdown(DeviceShutdownKind kind, SyncCompletedHandler completed, object userState);

        IAsyncTask Eject(EjectDeviceOptions options, SyncCompletedHandler completed, object userState);
    }

    /// <summary>
    /// A connection to a device on the USB bus.
    /// </summary>
    public interface IUSBDeviceConnection : IDeviceConnection
    {
        new IUSBDeviceBaseInfo DeviceInfo { get; }

        /// <summary>
        /// Starts repairing a device that stays offline.
        /// </summary>
        IAsyncTask FixOffline(bool blockEvents);
    }

    public delegate void DeviceConnectionEventHandler(object sender, DeviceConnectionEventArgs e);

    public interface IDeviceConnectionEvents
    {
        event DeviceConnectionEventHandler BeginConnected;

        event DeviceConnectionEventHandler Connected;

        event DeviceConnectionEventHandler EndConnected;

        /// <summary>
        /// Raised once the device is ready; handlers finish the connection on its task and set Status to what they reached.
        /// </summary>
        event DeviceConnectionEventHandler FinalConnection;

        event EventHandler DisConnected;

        event EventHandler Plugged;

        event EventHandler TcpListenChanged;
    }

    /// <summary>
    /// Holds back the events named by <see cref="PreventingEvents"/> between Begin and End.
    /// </summary>
    public interface IDeviceConnectionEventsPreventing
    {
        void BeginPreventEvents(PreventingEvents events);

        /// <summary>
        /// Ends the last Begin, or all of them; true when no event is held back any more.
        /// </summary>
        bool EndPreventEvents(bool all);
    }

    public interface IDeviceConnectionRebootPreventing
    {
        /// <summary>
        /// False while shutdowns are held back; else records the shutdown about to be made.
        /// </summary>
        bool CheckAndRecordRebootNotPreventing(DeviceShutdownKind kind);
    }

    [Flags]
    public enum PreventingEvents
    {
        None = 0,
        /// <summary>The device is plugged in.</summary>
        DeviceConnect = 0x1,
        /// <summary>The device is lost.</summary>
        DeviceDisconnect = 0x2,
        Connected = 0x4,
        TcpListenChanged = 0x8,
        Shutdowning = 0x10,
        All = 0x1F,
        All_Exclude_DeviceConnect_Disconnect = All & ~(DeviceConnect | DeviceDisconnect),
    }

    public class DeviceConnectionEventArgs : EventArgs
    {
        public DeviceConnectionEventArgs(IAsyncTaskExecution task, DeviceConnectionStatus status)
        {
            Task = task;
            Status = status;
        }

        /// <summary>
        /// The connect task, which handlers use to run their own steps.
        /// </summary>
        public IAsyncTaskExecution Task { get; private set; }

        public DeviceConnectionStatus Status { get; set; }
    }

    public class DeviceConnectingEventArgs : DeviceConnectionEventArgs
    {
        public DeviceConnectingEventArgs(IAsyncTaskExecution task, DeviceConnectionStatus status, bool cancelled)
            : base(task, status)
        {
            Cancelled = cancelled;
        }

        public bool Cancelled { get; private set; }
    }

    public class DeviceShutdowningEventArgs : CancelEventArgs
    {
        public DeviceShutdowningEventArgs(DeviceShutdownKind kind)
        {
            Kind = kind;
        }

        public DeviceShutdownKind Kind { get; private set; }
    }

    /// <summary>
    /// What the connect waits for. Names that mean the same wait stand for one value.
    /// </summary>
    public enum WaitReadyState
    {
        /// <summary>The device is attached and answers.</summary>
        Connect = 0,
        Connected = Connect,
        /// <summary>The device's interface and driver are up.</summary>
        SystemIdle = 1,
        WaitDriverReady = SystemIdle,
        Connect_AskingPair = 2,
        /// <summary>The device is paired and ready for all work.</summary>
        Pair = 3,
        WaitAllControlReady = Pair,
        Pair_Timeout = 4,
        WaitAllSettingSpaceReady = Pair_Timeout,
    }

    /// <summary>
    /// How far BeginConnect goes: Attached waits only for the device, the others until it is ready for work.
    /// </summary>
    public enum DeviceConnectionToStatus
    {
        Ready,
        Connected,
        Attached,
    }

    [Flags]
    public enum ConnectionOptions
    {
        None = 0,
    }

    public enum DeviceShutdownKind
    {
        PowerOff,
        Shutdown = PowerOff,
        Reboot,
        Restart = Reboot,
        Recovery,
        Boot,
    }

    /// <summary>
    /// What ConnectPrepareCheck found ready on this computer. Names that mean the same check stand for one flag.
    /// </summary>
    [Flags]
    public enum DeviceConnectPrepareStatus
    {
        None = 0,
        NONE = None, NotReady = None, Unknown = None,
        License = 0x1,
        /// <summary>The driver of the expected interface is started.</summary>
        Driver = 0x2,
        Prepared = Driver, DriverStarted = Driver,
        Service = 0x4,
        ProtocolAvailable = Service,
        IOService = 0x8,
        MainBinaryExnsts = IOService,
        /// <summary>The expected interface of the device is found.</summary>
        DeviceInfo = 0x10,
        ExpectDevice = DeviceInfo, DriverInstalled = DeviceInfo, DEVICEINFO_READY = DeviceInfo,
        ConnectMonitor = 0x20,
        MonitorEvent = 0x40,
        Paired = 0x80,
        PAIRED = Paired,
        Backuped = 0x100,
        BACKUPED = Backuped,
        Busying = 0x200,
        DeviceInvalid = 0x400,
        TunnelNotFound = 0x800,
        Ready = DeviceInfo | Driver,
        READY = Ready,
        All = License | Driver | Service | IOService | DeviceInfo | ConnectMonitor | MonitorEvent,
        AllOK = All, AllReady = All, Success = All,
    }

    /// <summary>
    /// The state of a connection. Names that mean the same state stand for one value.
    /// </summary>
    public enum DeviceConnectionStatus
    {
        Unknown = 0,
        Idle,
        Disconnected,
        Offline = Disconnected,
        WaitingDevice,
        WaitingConnect,
        Connecting,
        /// <summary>The device answers; the final connection is still to be made.</summary>
        Ready,
        Connected,
        Online = Connected, Successful = Connected, Success = Connected, STATUS_CONNECTED = Connected,
        ModeChanged,
        AdbLost,
        Unauthorized,
        DeviceNeedAuth = Unauthorized,
        FixingOffline,
        Pairing,
        Pairing_WaitUserTrust,
        Pairing_WaitUserUnLockDevice,
        Pairing_WaitUserCancelTrust,
        Pairing_DeleteRecordFailure,
        DeviceLocked,
        DeviceRemoved,
        NotFound = DeviceRemoved,
        Abnormal,
        Aborting,
    }

    /// <summary>
    /// The tip that the user is shown while connecting.
    /// </summary>
    public enum DeviceConnectionTipStatus
    {
        None = 0,
        Cancelled,
        Rebooting,
        WaitingDriverInitialize,
        NormalUSBConnected,
        ConfirmInstallAPKInDevice,
        InputYesOrNoInDeviceForInstallAPK,
        Tip_UserTrustThisComputer,
        Tip_UserUnLockDevice,
        Tip_DeletePairRecordFailure,
    }

    /// <summary>
    /// How a connection reaches its device. Names that mean the same way stand for one value.
    /// </summary>
    public enum DeviceConnectionMode
    {
        Unknown = 0,
        USB,
        Usb = USB, Wired = USB, Normal = USB, WaitConnect = USB, MTP = USB,
        Bootloader,
        /// <summary>adb over the network.</summary>
        Wifi,
        AndroidTcpIp = Wifi, AndroidWirelessADB = Wifi,
        /// <summary>The agent on the device is reached without adb.</summary>
        AndroidUsbForward,
        Plugin,
        MobileDriver,
        /// <summary>The program's own backup archive, written to or read from (MobileSync).</summary>
        Backup,
        /// <summary>MainController's name for the backup archive as a destination.</summary>
        AndroidDebugMode = Backup,
        Restore,
        Tunnel,
        iTunesBackup,
        BackupFile,
        MODE_VIRTUAL_BACKUPFILE = BackupFile,
    }
}
