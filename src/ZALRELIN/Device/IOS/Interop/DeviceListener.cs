using System;
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Interop
{
    /// <summary>
    /// Listens to the mobile-device framework for iPhones arriving and leaving, and keeps the
    /// devices it reported. Apple's mobile device service (usbmuxd) runs when the framework
    /// answers; where the framework is missing nothing runs and no device arrives.
    /// </summary>
    public static class DeviceListener
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, IntPtr> devices = new Dictionary<string, IntPtr>();
        private static IntPtr notification;
        private static IntPtr recoveryDevice;
        private static AppleMobileDevice.DeviceNotificationCallback deviceCallback;
        private static AppleMobileDevice.RecoveryNotificationCallback recoveryConnected, recoveryDisconnected;

        /// <summary>
        /// Raised with the device's UDID and native reference (zero when it left).
        /// </summary>
        internal static event Action<string, IntPtr> Changed;

        public static AppleMobileServiceType RunningServiceType { get; private set; }

        /// <summary>
        /// Subscribes to the framework's device notifications, once; false when it can't.
        /// </summary>
        public static bool Start()
        {
            lock (sync)
            {
                if (notification != IntPtr.Zero)
                    return true;
                try
                {
                    deviceCallback = OnDeviceNotification;
                    recoveryConnected = (device, context) => recoveryDevice = device;
                    recoveryDisconnected = (device, context) => recoveryDevice = IntPtr.Zero;
                    if (AppleMobileDevice.AMDeviceNotificationSubscribe(deviceCallback, 0, 0, IntPtr.Zero, out notification) == 0)
                    {
                        AppleMobileDevice.AMRestoreRegisterForDeviceNotifications(IntPtr.Zero, IntPtr.Zero, recoveryConnected, recoveryDisconnected, 0, IntPtr.Zero);
                        RunningServiceType = AppleMobileServiceType.ServiceAMDS;
                        return true;
                    }
                }
                catch (DllNotFoundException)
                {
                }
                catch (EntryPointNotFoundException)
                {
                }
                notification = IntPtr.Zero;
                RunningServiceType = AppleMobileServiceType.None;
                return false;
            }
        }

        public static bool Stop()
        {
            lock (sync)
            {
                if (notification != IntPtr.Zero)
                {
                    AppleMobileDevice.AMDeviceNotificationUnsubscribe(notification);
                    notification = IntPtr.Zero;
                    RunningServiceType = AppleMobileServiceType.None;
                }
                return true;
            }
        }

        /// <summary>
        /// Whether the mobile device service answers; serviceType tells which one.
        /// </summary>
        public static bool CheckServiceRunning(IAsyncTaskExecution task, ref AppleMobileServiceType serviceType)
        {
            bool running = Start();
            if (running)
                serviceType = RunningServiceType;
            return running;
        }

        /// <summary>
        /// The product's own copy of the mobile device service is not part of this source: it
        /// never starts.
        /// </summary>
        public static bool StartMyAppleService(IAsyncTaskExecution task, ref bool startedNow)
        {
            startedNow = false;
            return false;
        }

        /// <summary>
        /// A task that ends when the device with this UDID is there.
        /// </summary>
        public static AsyncTask AddWait(string udid, SyncCompletedHandler completed, object userState)
        {
            AsyncTask wait = new AsyncTask(WaitArrived, udid, completed, userState);
            wait.Start();
            return wait;
        }

        private static bool WaitArrived(AsyncTask task, object udid)
        {
            while (!task.IsCancelled && Find((string)udid) == IntPtr.Zero)
                task.Sleep(100);
            return !task.IsCancelled;
        }

        internal static IntPtr Find(string udid)
        {
            lock (sync)
            {
                IntPtr device;
                return udid != null && devices.TryGetValue(Key(udid), out device) ? device : IntPtr.Zero;
            }
        }

        /// <summary>
        /// A UDID as the framework gives it and as the USB serial number shows it ("-" left out)
        /// compare the same.
        /// </summary>
        internal static string Key(string udid)
        {
            return udid.Replace("-", string.Empty).ToLowerInvariant();
        }

        internal static IntPtr FindRecoveryDevice(string devicePath)
        {
            return recoveryDevice;
        }

        private static void OnDeviceNotification(ref AppleMobileDevice.DeviceNotification info, IntPtr context)
        {
            string udid = AppleMobileDevice.TakeString(AppleMobileDevice.AMDeviceCopyDeviceIdentifier(info.Device));
            if (udid == null)
                return;
            // 1: the device arrived, 2: it left.
            IntPtr device = info.Message == 1 ? info.Device : IntPtr.Zero;
            lock (sync)
            {
                if (device == IntPtr.Zero)
                    devices.Remove(Key(udid));
                else
                    devices[Key(udid)] = device;
            }
            Action<string, IntPtr> changed = Changed;
            if (changed != null)
                changed(udid, device);
        }
    }
}
