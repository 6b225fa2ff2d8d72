using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using App.Embedded;
using DeviceSupport;
using ZALRELIN.Common;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device.Management
{
    public delegate void MobileDeviceEventHandler(IMobileDevice device);

    public delegate void USBDeviceEventHandler(IUSBDeviceBaseInfo deviceInfo);

    /// <summary>
    /// The phones this computer reaches. It listens to USB arrival (DeviceSupport.DeviceNotifier, on the Mac) and
    /// makes each phone's device object through the connection of its platform (DeviceManager.Android.cs,
    /// DeviceManager.IOS.cs); the phones adb reaches over the network, which no arrival announces, are
    /// listed again whenever the phones are asked for. A phone that no connection serves (a classic
    /// BlackBerry; a Windows Phone, whose device ContactSync makes from a OneDrive token alone) is listed in
    /// ConnectionHub.UnsupportDevices.
    /// </summary>
    public static partial class DeviceManager
    {
        static readonly object syncRoot = new object();
        static readonly List<IMobileDevice> devices = new List<IMobileDevice>();
        // The device made for each USB path, so that its removal finds it again.
        static readonly Dictionary<string, IMobileDevice> devicesByPath = new Dictionary<string, IMobileDevice>();
        static bool usbRegistered;

        public static event MobileDeviceEventHandler DeviceInserted;

        public static event MobileDeviceEventHandler DeviceRemoved;

        public static event USBDeviceEventHandler UnsupportDeviceInserted;

        public static event USBDeviceEventHandler UnsupportDeviceRemoved;

        /// <summary>
        /// The phones connected now, as a copy: arrivals and removals come on other threads. adb's network
        /// phones are listed again first; a new one is inserted after the copy, so that it reaches the program
        /// once, as a USB arrival does: through DeviceInserted, not also through the list handed out.
        /// </summary>
        public static List<IMobileDevice> Devices
        {
            get
            {
                var arrived = new Dictionary<string, IMobileDevice>();
                ListNetworkDevices(arrived);
                List<IMobileDevice> copy;
                lock (syncRoot)
                {
                    copy = new List<IMobileDevice>(devices);
                }
                foreach (KeyValuePair<string, IMobileDevice> phone in arrived)
                {
                    Insert(phone.Key, phone.Value);
                }
                return copy;
            }
        }

        /// <summary>
        /// Starts listening to USB arrival, once. IOKit is the Mac's: its first call runs on a pool
        /// thread, where a failure would end the program, so elsewhere nothing is registered.
        /// </summary>
        public static void RegisterUSBDevicesNotify(HandleRef windowHandle)
        {
            lock (syncRoot)
            {
                if (usbRegistered || !OSUtils.IsMacOSX)
                {
                    return;
                }
                usbRegistered = true;
            }
            DeviceNotifier.DeviceChanged += OnUsbDeviceChanged;
            DeviceRegistry.RegisterArrivalNotification(windowHandle, null, null);
        }

        static void OnUsbDeviceChanged(DeviceRegistry.DeviceEntry entry, bool isArrival)
        {
            // This runs on the notifier's run-loop thread, which an exception would end.
            try
            {
                if (isArrival)
                {
                    OnUsbDeviceArrived(entry);
                }
                else
                {
                    Remove(entry.Path);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("DeviceManager: USB device " + entry.Path, ex);
            }
        }

        static void OnUsbDeviceArrived(DeviceRegistry.DeviceEntry entry)
        {
            PlatformKind platform = GetPlatform(entry);
            if (platform == PlatformKind.Unknown)
            {
                return;
            }
            var info = new USBDeviceBaseInfo(entry.Path, entry.Name, entry.Vendor, entry.Vendor, entry.Model, platform, string.Empty, string.Empty, false);
            IMobileDevice device = null;
            switch (platform)
            {
                case PlatformKind.Android:
                    CreateAndroidDevice(info, ref device);
                    break;
                case PlatformKind.iOS:
                    CreateIOSDevice(info, ref device);
                    break;
                case PlatformKind.Windows:
                    CreateWindowsDevice(info, ref device);
                    break;
            }
            if (device != null)
            {
                Insert(entry.Path, device);
            }
            else
            {
                ConnectionHub.AddUnsupportDevice(info);
                USBDeviceEventHandler handler = UnsupportDeviceInserted;
                if (handler != null)
                {
                    handler(info);
                }
            }
        }

        /// <summary>
        /// The platform of a USB device: Android, iOS and MTP (Windows Phone) by the class of one of its
        /// interfaces, BlackBerry by its vendor; Unknown for anything else (hubs, keyboards, disks).
        /// </summary>
        static PlatformKind GetPlatform(DeviceRegistry.DeviceEntry entry)
        {
            if (entry.VendorId == (int)BlackBerryVenderIds.RIM)
            {
                return PlatformKind.BlackBerry;
            }
            foreach (DeviceRegistry.UsbDeviceProperties child in entry.Children)
            {
                Guid classGuid = child.ClassGuid;
                if (classGuid == DeviceClassGuids.AndroidUSBClassId)
                {
                    return PlatformKind.Android;
                }
                if (classGuid == DeviceClassGuids.IOSUSBInterfaceId)
                {
                    return PlatformKind.iOS;
                }
                if (classGuid == DeviceClassGuids.GUID_DEVINTERCLASS_WPD && Enum.IsDefined(typeof(WindowsPhoneVenderIds), entry.VendorId))
                {
                    return PlatformKind.Windows;
                }
            }
            return PlatformKind.Unknown;
        }

        static partial void CreateAndroidDevice(USBDeviceBaseInfo info, ref IMobileDevice device);

        static partial void ListNetworkDevices(Dictionary<string, IMobileDevice> arrived);

        static partial void CreateIOSDevice(USBDeviceBaseInfo info, ref IMobileDevice device);

        static partial void CreateWindowsDevice(USBDeviceBaseInfo info, ref IMobileDevice device);

        /// <summary>
        /// A phone that arrived, under the key its removal names (its USB path).
        /// </summary>
        internal static void Insert(string key, IMobileDevice device)
        {
            lock (syncRoot)
            {
                devicesByPath[key] = device;
                devices.Add(device);
            }
            MobileDeviceEventHandler handler = DeviceInserted;
            if (handler != null)
            {
                handler(device);
            }
        }

        /// <summary>
        /// A device that left: the phone made for it, or an unsupported one.
        /// </summary>
        internal static void Remove(string key)
        {
            IMobileDevice device;
            lock (syncRoot)
            {
                if (devicesByPath.TryGetValue(key, out device))
                {
                    devicesByPath.Remove(key);
                    devices.Remove(device);
                }
            }
            if (device != null)
            {
                // A connect still running waits for a device that is gone.
                device.Connection.CancelConnect();
                MobileDeviceEventHandler handler = DeviceRemoved;
                if (handler != null)
                {
                    handler(device);
                }
                return;
            }
            IUSBDeviceBaseInfo info = ConnectionHub.FindUnsupportDevice(key);
            if (info != null)
            {
                // Raised while the device is still listed; the handler leaves it out itself.
                USBDeviceEventHandler handler = UnsupportDeviceRemoved;
                if (handler != null)
                {
                    handler(info);
                }
                ConnectionHub.RemoveUnsupportDevice(info);
            }
        }
    }
}
