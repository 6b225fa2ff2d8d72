using System;

namespace ZALRELIN.Device
{
    #region IMobileDevice

    /// <summary>
    /// 	Battery notify type.
    /// </summary>
    public enum BatteryNotifyType
    {
        /// <summary>
        /// 	Battery level is changed.
        /// </summary>
        BatteryLevelChanged = 1,

        /// <summary>
        /// 	Battery status is changed.
        /// </summary>
        BatteryStatusChanged = 0,

        /// <summary>
        /// 	Battery level reached low, normal or ok.
        /// </summary>
        low = 2,
        normal = 3,
        ok = 4
    }

    /// <summary>
    /// 	Battery status.
    /// </summary>
    public enum BatteryStatus
    {
        /// <summary>
        /// 	Battery is high enough to support all device services.
        /// </summary>
        High = 3,

        /// <summary>
        /// 	Battery is low so that it should avoid mass communication and IO operation
        /// 	because that intermittent and limited power may cause some exception.
        /// </summary>
        Low = 1,

        /// <summary>
        /// 	Battery is no any support and let device in sleep.
        /// </summary>
        /// <remarks>
        /// 	The fail to use device result is defact that all communication with device
        /// 	would be cutoff.
        /// </remarks>
        NoBattery = 4,

        /// <summary>
        /// 	Battery is middle so that it could support device without any failure result.
        /// </summary>
        /// <remarks>
        /// 	The behavior of middle level battery to support device behavior is not
        /// 	the same with all device yet, maybe it pass the large data to device or
        /// 	asynchronously transferring some big data may cause failure, or even no
        /// 	any failure but it do cause slower speed of middle-level battery support
        /// 	than high level battery support.
        /// </remarks>
        Normal = 2,

        /// <summary>
        /// 	Charging state: on charge, on battery, on external power.
        /// </summary>
        Charging = 5,
        Discharging = 6,
        External = 7
    }

    /// <summary>
    /// A call action type.
    /// </summary>
    public enum CallAction
    {
        /// <summary>
        /// Disconnect/Reject incoming call.
        /// </summary>
        Disconnect = 0,

        /// <summary>
        /// Accept incoming call.
        /// </summary>
        Accept = 1,

        /// <summary>
        /// An incoming call; Hangup and Answering are Disconnect and Accept.
        /// </summary>
        CallIn = 2,
        Hangup = Disconnect,
        Answering = Accept
    }

    /// <summary>
    /// Call-in information.
    /// </summary>
    public class CallInEventArgs : EventArgs
    {
        string _Number;
        string _Name;
        CallAction _CallAction;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="number">The number.</param>
        /// <param name="name">The name.</param>
        /// <param name="callAction">The call action.</param>
        public CallInEventArgs(string number, string name, int callAction)
        {
            _Number = number;
            _Name = name;
            // The int is cast without a check, so values other than 0 and 1 pass through as
            // unnamed actions.
            _CallAction = (CallAction)callAction;
        }

        /// <summary>
        /// Number.
        /// </summary>
        public string Number
        {
            get { return _Number; }
        }

        /// <summary>
        /// Name.
        /// </summary>
        public string Name
        {
            get { return _Name; }
        }

        /// <summary>
        /// Call action: accepted?rejected?
        /// </summary>
        public CallAction CallAction
        {
            get { return _CallAction; }
        }
    }

    /// <summary>
    /// 	Arguments of battery notify event.
    /// </summary>
    public class BatteryNotifyEventArgs : EventArgs
    {
        BatteryNotifyType _BatteryNotifyType;
        BatteryStatus _BatteryStatus;
        int _BatteryLevel;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="notifyType">The notify type.</param>
        /// <param name="batteryStatus">The battery status.</param>
        /// <param name="batteryLevel">The battery level.</param>
        public BatteryNotifyEventArgs(BatteryNotifyType notifyType, BatteryStatus batteryStatus, int batteryLevel)
        {
            _BatteryNotifyType = notifyType;
            _BatteryStatus = batteryStatus;
            // The level is stored as given, with no range check.
            _BatteryLevel = batteryLevel;
        }

        /// <summary>
        /// 	Notify type.
        /// </summary>
        public BatteryNotifyType NotifyType
        {
            get { return _BatteryNotifyType; }
        }

        /// <summary>
        /// 	Device battery status.
        /// </summary>
        public BatteryStatus BatteryStatus
        {
            get { return _BatteryStatus; }
        }

        /// <summary>
        /// 	Device battery level.
        /// </summary>
        public int BatteryLevel
        {
            get { return _BatteryLevel; }
        }
    }

    #endregion // IMobileDevice
}
