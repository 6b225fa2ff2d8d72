using System;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Interop
{
    /// <summary>
    /// The calls into Apple's mobile-device framework (MobileDevice.framework, which talks to the
    /// phone through usbmuxd and lockdownd), a host: where the framework is not installed, as on
    /// this machine, its calls fail with DllNotFoundException and the layer above reports no
    /// device.
    /// </summary>
    public static class AppleMobileDevice
    {
        internal const string Library = "/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice";
        internal const string CoreFoundation = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
        private const string ITunesInfo = "/Applications/iTunes.app/Contents/Info.plist";

        /// <summary>
        /// The installed iTunes' version, 0.0 without iTunes.
        /// </summary>
        public static Version iTunesVersion
        {
            get
            {
                Version version;
                if (File.Exists(ITunesInfo))
                {
                    object value;
                    if (NSDictionary.FromFile(ITunesInfo).TryGetValue("CFBundleShortVersionString", out value) && Version.TryParse(value.ToString(), out version))
                        return version;
                }
                return new Version(0, 0);
            }
        }

        /// <summary>
        /// The device in recovery or restore mode that the framework reports; it names no USB path
        /// for it, so the one it reported last is taken. Null when it reports none.
        /// </summary>
        public static RecoveryModeDevice OpenRecoveryModeDevice(string devicePath)
        {
            IntPtr device = DeviceListener.FindRecoveryDevice(devicePath);
            return device == IntPtr.Zero ? null : new RecoveryModeDevice(device);
        }

        public static bool AMRecoveryModeDeviceSetAutoBoot(RecoveryModeDevice device, bool autoBoot)
        {
            return SetAutoBoot(device.Handle, (byte)(autoBoot ? 1 : 0)) == 0;
        }

        public static bool AMRecoveryModeDeviceReboot(RecoveryModeDevice device)
        {
            return Reboot(device.Handle) == 0;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct DeviceNotification
        {
            public IntPtr Device;
            public int Message;
        }

        internal delegate void DeviceNotificationCallback(ref DeviceNotification info, IntPtr context);
        internal delegate void RecoveryNotificationCallback(IntPtr recoveryDevice, IntPtr context);

        [DllImport(Library)] internal static extern int AMDeviceNotificationSubscribe(DeviceNotificationCallback callback, int unused0, int unused1, IntPtr context, out IntPtr notification);
        [DllImport(Library)] internal static extern int AMDeviceNotificationUnsubscribe(IntPtr notification);
        [DllImport(Library)] internal static extern int AMRestoreRegisterForDeviceNotifications(IntPtr dfuConnected, IntPtr dfuDisconnected, RecoveryNotificationCallback recoveryConnected, RecoveryNotificationCallback recoveryDisconnected, int unused, IntPtr context);
        [DllImport(Library, EntryPoint = "AMRecoveryModeDeviceSetAutoBoot")] private static extern int SetAutoBoot(IntPtr recoveryDevice, byte autoBoot);
        [DllImport(Library, EntryPoint = "AMRecoveryModeDeviceReboot")] private static extern int Reboot(IntPtr recoveryDevice);
        [DllImport(Library)] internal static extern IntPtr AMDeviceCopyDeviceIdentifier(IntPtr device);
        [DllImport(Library)] internal static extern int AMDeviceConnect(IntPtr device);
        [DllImport(Library)] internal static extern int AMDeviceDisconnect(IntPtr device);
        [DllImport(Library)] internal static extern int AMDeviceIsPaired(IntPtr device);
        [DllImport(Library)] internal static extern int AMDeviceValidatePairing(IntPtr device);
        [DllImport(Library)] internal static extern int AMDevicePair(IntPtr device);
        [DllImport(Library)] internal static extern int AMDeviceUnpair(IntPtr device);
        [DllImport(Library)] internal static extern int AMDeviceStartSession(IntPtr device);
        [DllImport(Library)] internal static extern int AMDeviceStopSession(IntPtr device);
        [DllImport(Library)] internal static extern int AMDeviceEnterRecovery(IntPtr device);
        [DllImport(Library)] internal static extern IntPtr AMDeviceCopyValue(IntPtr device, IntPtr domain, IntPtr key);
        [DllImport(Library)] internal static extern int AMDeviceSecureStartService(IntPtr device, IntPtr serviceName, IntPtr options, out IntPtr connection);
        [DllImport(Library)] internal static extern int AMDServiceConnectionSend(IntPtr connection, byte[] data, IntPtr length);
        [DllImport(Library)] internal static extern int AMDServiceConnectionReceive(IntPtr connection, byte[] data, IntPtr length);
        [DllImport(Library)] internal static extern void AMDServiceConnectionInvalidate(IntPtr connection);

        [DllImport(CoreFoundation, CharSet = CharSet.Unicode)] private static extern IntPtr CFStringCreateWithCharacters(IntPtr allocator, string chars, IntPtr length);
        [DllImport(CoreFoundation)] private static extern IntPtr CFStringGetLength(IntPtr text);
        [DllImport(CoreFoundation, CharSet = CharSet.Unicode)] private static extern void CFStringGetCharacters(IntPtr text, CFRange range, [Out] char[] buffer);
        [DllImport(CoreFoundation)] private static extern IntPtr CFGetTypeID(IntPtr value);
        [DllImport(CoreFoundation)] private static extern IntPtr CFStringGetTypeID();
        [DllImport(CoreFoundation)] internal static extern void CFRelease(IntPtr value);

        [StructLayout(LayoutKind.Sequential)]
        private struct CFRange
        {
            public IntPtr Location;
            public IntPtr Length;
        }

        /// <summary>
        /// A new CFString; the caller releases it.
        /// </summary>
        internal static IntPtr ToCFString(string text)
        {
            return text == null ? IntPtr.Zero : CFStringCreateWithCharacters(IntPtr.Zero, text, (IntPtr)text.Length);
        }

        /// <summary>
        /// The text of a CFString that the caller owns, which is released; null for anything else.
        /// </summary>
        internal static string TakeString(IntPtr value)
        {
            if (value == IntPtr.Zero)
                return null;
            try
            {
                if (CFGetTypeID(value) != CFStringGetTypeID())
                    return null;
                char[] chars = new char[(int)CFStringGetLength(value)];
                CFStringGetCharacters(value, new CFRange { Location = IntPtr.Zero, Length = (IntPtr)chars.Length }, chars);
                return new string(chars);
            }
            finally
            {
                CFRelease(value);
            }
        }
    }

    /// <summary>
    /// A device in recovery mode, as the framework reports it.
    /// </summary>
    public class RecoveryModeDevice
    {
        internal RecoveryModeDevice(IntPtr handle)
        {
            Handle = handle;
        }

        internal IntPtr Handle { get; private set; }

        /// <summary>
        /// The framework owns the device; the handle is only forgotten.
        /// </summary>
        public void Close()
        {
            Handle = IntPtr.Zero;
        }
    }
}
