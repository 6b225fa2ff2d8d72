/*
 * Answers device queries on macOS through IOKit. Path-based methods either look up a cached
 * DeviceEntry through DeviceNotifier.FindDevice, or open the registry entry for the path and read
 * its service state, its parent or its children, closing the handle before they return. Every
 * method that calls IOMasterPort releases that port with MachPortDeallocate once the entry or
 * iterator it needs has been created. Registry property dictionaries become UsbDeviceProperties or
 * DeviceEntry objects, and UsbDeviceProperties.ClassGuid maps USB class codes to class GUIDs.
 * UsbInterfaceWrapper must be opened before IOCtl can send control requests, and Close releases
 * the device interface it obtained.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Runtime.InteropServices;

using ZALRELIN.Device.Interop; 
using ZALRELIN.Device.Interop.Mac;

using ZALRELIN.Serialization;
using ZALRELIN.Apple.CoreFoundation;

namespace DeviceSupport
{
    /// <summary>
    /// IOKit based MAC functionality
    /// </summary>
    static class DeviceRegistry
    {
        #region Public Methods
        /// <summary>
        /// The window handle and callback are not used; only the handler goes to
        /// DeviceNotifier.Start, and its result is returned as the registration outcome.
        /// </summary>
        public static bool RegisterArrivalNotification(HandleRef windowHandle, DeviceArrivalHandler handler, EventHandler callback)
        {
            return DeviceNotifier.Start(handler);
        }

        public static void StopMonitoring()
        {
            DeviceNotifier.Stop();
        }

        public static void HandleDeviceEvent(int message, IntPtr wParam, IntPtr lParam)
        {
        }

        public static List<string> GetDeviceNames()
        {
            DeviceNotifier.Start(null);
            return null;
        }

        /// <summary>
        /// True only when GetConnectionState reports Connected. Undetermined counts as not
        /// connected: that covers an empty path, a path that does not open, or any unexpected wait
        /// result.
        /// </summary>
        public static bool IsDeviceConnected(string devicePath, int timeoutMs)
        {
            return GetConnectionState(devicePath, timeoutMs) == ConnectionState.Connected;
        }

        /// <summary>
        /// Opens the registry entry, waits on it with IOServiceWaitQuiet for at most timeoutMs, and
        /// maps the kernel result to a ConnectionState. A null or empty path, or an entry that does
        /// not open, returns Undetermined without waiting.
        /// </summary>
        public static ConnectionState GetConnectionState(string devicePath, int timeoutMs)
        {
            ConnectionState state = ConnectionState.Undetermined;

            if( !string.IsNullOrEmpty( devicePath ) )
            {
                SafeIoObjectHandle deviceHandle = OpenDeviceHandle( devicePath );
                if( deviceHandle.IsValid() )
                {
                    // The millisecond timeout is split into whole seconds and leftover
                    // nanoseconds. For example, 2500 ms gives Seconds 2 and Nanoseconds 500 * 1000
                    // * 1000 = 500,000,000.
                    IoKitNative.TimeSpec timeout = default( IoKitNative.TimeSpec );
                    timeout.Seconds = timeoutMs / 1000;
                    timeout.Nanoseconds = ( timeoutMs % 1000 ) * 1000 * 1000;

                    kern_return_t waitResult = IoKitNative.IOServiceWaitQuiet( deviceHandle, ref timeout );
                    // The handle can be closed before the switch because only the returned
                    // kern_return_t is inspected after the wait.
                    deviceHandle.Close();

                    // A wait that timed out is reported as Connected, and one that completed is
                    // reported as Disconnected. Any other kernel result, such as an error from the
                    // wait itself, yields Undetermined.
                    switch( waitResult )
                    {
                        case kern_return_t.Timeout: {state = ConnectionState.Connected;break;}
                        case kern_return_t.SUCCESS: {state = ConnectionState.Disconnected; break; }
                        default: state = ConnectionState.Undetermined; break;
                    }
                }
            }

            return state;
        }

        /// <summary>
        /// Returns the AndroidVenderIds member name whose value equals vendorId. An id with no
        /// matching member makes Enum.GetName return null, not an empty string. Only an exception
        /// from the lookup, such as a type mismatch with the enum's underlying type, falls through
        /// to string.Empty.
        /// </summary>
        public static string GetVendorName(int vendorId)
        {
            try
            {
                return Enum.GetName( typeof( AndroidVenderIds ), vendorId );
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string GetVendorIdText(string devicePath)
        {
            DeviceEntry entry = DeviceNotifier.FindDevice( devicePath );
            if( entry != null )
                return entry.ProductId.ToString( EncodedStrings.ReadPackedString( 1112 ), CultureInfo.InvariantCulture );

            return string.Empty;
        }

        public static string GetProductIdText(string devicePath)
        {
            DeviceEntry entry = DeviceNotifier.FindDevice( devicePath );
            if( entry != null )
                return entry.VendorId.ToString( EncodedStrings.ReadPackedString( 1112 ), CultureInfo.InvariantCulture );

            return string.Empty;
        }

        public static string GetManufacturerText(string devicePath)
        {
            return string.Empty;
        }

        /// <summary>
        /// On this platform a path needs no normalisation, so the IOKit registry path is returned
        /// exactly as given.
        /// </summary>
        public static string NormalizePath(string path)
        {
            return path;
        }

        public static Dictionary<string, string> CreatePropertyMap(string devicePath)
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Formats the cached entry's LocationIdValue with the shared format string and the
        /// invariant culture. Returns string.Empty when DeviceNotifier has no entry for the path.
        /// </summary>
        public static string GetLocationIdText(string devicePath)
        {
            DeviceEntry entry = DeviceNotifier.FindDevice( devicePath );
            if( entry != null )
                return entry.LocationIdValue.ToString( EncodedStrings.ReadPackedString( 1112 ), CultureInfo.InvariantCulture );

            return string.Empty;
        }

        public static string GetDeviceName(string devicePath)
        {
            DeviceEntry entry = DeviceNotifier.FindDevice( devicePath );
            if( entry != null )
                return entry.Driver;

            return string.Empty;
        }

        public static string ToDevicePath(string devicePath)
        {
            return devicePath;
        }

        public static bool IsSupportedDevice(string devicePath)
        {
            return true;
        }

        /// <summary>
        /// Collects registry paths for the device and its immediate children, one level only, in
        /// the plane used when alternatePlane is false. With skipReady set, entries whose status is
        /// Success are left out. Each child path is added once, in enumeration order.
        /// </summary>
        public static List<string> GetDeviceHierarchy(string devicePath, bool includeSelf, bool skipReady)
        {
            List<string> paths = new List<string>();

            if( !string.IsNullOrEmpty( devicePath ) )
            {
                // The device's own path comes first when it is requested. With skipReady set, it
                // is added only if GetDeviceStatus does not report Success.
                if( includeSelf )
                {
                    if( !skipReady || ( ( DeviceStatusCode )GetDeviceStatus( devicePath ) != DeviceStatusCode.Success ) )
                        paths.Add( devicePath );
                }

                foreach( SafeHandle childHandle in EnumerateDevices( devicePath ) )
                {
                    SafeIoObjectHandle childEntry = (SafeIoObjectHandle)childHandle;
                    if( skipReady )
                    {
                        if( ( DeviceStatusCode )GetDeviceStatus( childEntry ) == DeviceStatusCode.Success )
                            continue;
                    }

                    // Child paths come from GetRegistryPath, which uses the other plane, so they
                    // can differ in form from devicePath.
                    string childPath = GetRegistryPath( childEntry );

                    // The Contains check drops a child path already in the list, including one
                    // equal to devicePath when includeSelf added it.
                    if( !( paths.Contains( childPath ) ) )
                    {
                        paths.Add( childPath );
                    }
                }

                // This fallback runs only when the device itself was not requested and no child
                // qualified; it ignores skipReady. For example, a path with no children and
                // includeSelf false yields [devicePath] unless its status is Success.
                if( paths.Count == 0 && !includeSelf )
                {
                    if( ( DeviceStatusCode )GetDeviceStatus( devicePath ) != DeviceStatusCode.Success )
                        paths.Add( devicePath );
                }
            }

            return paths;
        }

        /// <summary>
        /// A device counts as present when its path resolves to a registry entry. A valid entry is
        /// closed at once, and the master port is released on both outcomes.
        /// </summary>
        public static bool IsDevicePresent(string devicePath)
        {
            IntPtr masterPort;
            IoKitNative.IOMasterPort( 0, out masterPort );

            SafeIoObjectHandle deviceEntry = IoKitNative.IORegistryEntryFromPath( masterPort, devicePath );
            bool isPresent = deviceEntry.IsValid();
            if( isPresent )
            {
                deviceEntry.SafeClose();
            }

            IoKitNative.MachPortDeallocate( IoKitNative.MachTaskSelf(), masterPort );

            return isPresent;
        }

        /// <summary>
        /// Walks up from the device toward the registry root, one parent at a time. Each entry that
        /// yields a DeviceEntry records its Path as lastPath. When an entry with class code 9 is
        /// reached, the path of the entry just below it is returned. If the starting entry itself
        /// has class 9, devicePath is returned. Reaching the top without such an entry returns
        /// string.Empty.
        /// </summary>
        public static string FindParentDeviceName(string devicePath, bool recursive)
        {
            SafeIoObjectHandle deviceEntry = OpenDeviceHandle( devicePath );
            string lastPath = devicePath;

            while( deviceEntry != null )
            {
                DeviceEntry entry;
                // This overload goes through DeviceNotifier.RegisterDevice, so every ancestor
                // visited during the walk is passed to it.
                if( TryGetDeviceEntry( deviceEntry, out entry ) )
                {
                    // Example: device D sits under an entry of class 9. D records D.Path as
                    // lastPath, its parent matches, and D.Path is returned.
                    if( entry.DeviceClassCode == 9 )
                    {
                        deviceEntry.Close();
                        return lastPath;
                    }
                    lastPath = entry.Path;
                }

                // The parent is fetched before the current handle is closed, because
                // GetParentEntry needs the open handle. A null parent ends the loop.
                SafeIoObjectHandle parentEntry = GetParentEntry( deviceEntry );
                deviceEntry.Close();
                deviceEntry = parentEntry;
            }

            return string.Empty;
        }

        /// <summary>
        /// Resolves a registry path to an entry handle that the caller owns and must close. Callers
        /// check IsValid, since a path that does not resolve still yields a handle object. The
        /// master port is needed only for the lookup, so it is released before the handle is
        /// returned.
        /// </summary>
        internal static SafeIoObjectHandle OpenDeviceHandle(string devicePath)
        {
            IntPtr masterPort;
            IoKitNative.IOMasterPort( 0, out masterPort );
            SafeIoObjectHandle handle = IoKitNative.IORegistryEntryFromPath( masterPort, devicePath );
            IoKitNative.MachPortDeallocate( IoKitNative.MachTaskSelf(), masterPort );
            return handle;
        }

        public static string GetRegistryPath(SafeHandle handle)
        {
            // The 512-character capacity matches IOKit's io_string_t path buffer, which
            // IORegistryEntryGetPath fills.
            StringBuilder pathBuilder = new StringBuilder( 512 );
            IoKitNative.IORegistryEntryGetPath( (SafeIoObjectHandle)handle, NativeConstants.ResolvedStringThree, pathBuilder );

            return pathBuilder.ToString();
        }

        /// <summary>
        /// Returns the registry path of the device's immediate parent, or string.Empty when the
        /// path does not resolve or there is no parent. The parent is found in one plane, but its
        /// path is written in the plane GetRegistryPath uses. Both handles are closed before
        /// returning.
        /// </summary>
        public static string GetDeviceLocation(string devicePath)
        {
            IntPtr masterPort;
            IoKitNative.IOMasterPort( 0, out masterPort );

            string location = string.Empty;
            SafeIoObjectHandle deviceEntry = IoKitNative.IORegistryEntryFromPath( masterPort, devicePath );
            if( deviceEntry.IsValid() )
            {
                SafeIoObjectHandle parentEntry;
                kern_return_t parentResult = IoKitNative.IORegistryEntryGetParentEntry( deviceEntry, NativeConstants.ResolvedStringFour, out parentEntry );
                if( parentResult == kern_return_t.SUCCESS )
                {
                    location = GetRegistryPath( parentEntry );
                    parentEntry.SafeClose();
                }

                deviceEntry.SafeClose();
            }

            IoKitNative.MachPortDeallocate( IoKitNative.MachTaskSelf(), masterPort );
            return location;
        }

        /// <summary>
        /// Returns the parent registry entry of the passed in handle.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns>null if failure, otherwise SafeHandle</returns>
        private static SafeIoObjectHandle GetParentEntry(SafeIoObjectHandle handle)
        {
            // Uses the same plane as GetDeviceLocation. The caller keeps ownership of handle and
            // must also close any parent returned. An invalid handle or a failed lookup gives
            // null, which ends the walk in FindParentDeviceName.
            if( handle.IsValid() )
            {
                SafeIoObjectHandle parentEntry;
                kern_return_t parentResult = IoKitNative.IORegistryEntryGetParentEntry( handle, NativeConstants.ResolvedStringFour, out parentEntry );
                if( parentResult == kern_return_t.SUCCESS )
                {
                    return parentEntry;
                }
            }
            return null;
        }
        #endregion

        #region Device Properties
        public static bool IsDeviceIdConnected(int timeoutMs)
        {
            return false;
        }

        /// <summary>
        /// Uses the class GUID stored in the cached entry, or Guid.Empty when DeviceNotifier has no
        /// entry for the path.
        /// </summary>
        public static Guid GetDeviceClassGuid(string devicePath)
        {
            DeviceEntry entry = DeviceNotifier.FindDevice( devicePath );
            if( entry != null )
                return entry.ClassGuid;
            return Guid.Empty;
        }

        /// <summary>
        /// Computes the GUID from the entry's own USB properties rather than the cache. Returns
        /// Guid.Empty when the properties cannot be read or the entry does not conform to the class
        /// LoadUsbProperties checks.
        /// </summary>
        internal static Guid GetDeviceClassGuidFromHandle(SafeIoObjectHandle handle)
        {
            UsbDeviceProperties properties = LoadUsbProperties( handle );
            if( properties != null )
                return properties.ClassGuid;
            return Guid.Empty;
        }

        public static string GetDriverName(string devicePath)
        {
            DeviceEntry entry = DeviceNotifier.FindDevice( devicePath );
            if( entry != null )
                return entry.Path;
            return string.Empty;
        }

        /// <summary>
        /// Builds two description lines for a cached entry: the first from class, subclass and
        /// protocol, the second from class and subclass only. An uncached path gives an empty
        /// array.
        /// </summary>
        public static string[] GetDeviceDescriptionLines(string devicePath)
        {
            List<string> lines = new List<string>();

            DeviceEntry entry = DeviceNotifier.FindDevice( devicePath );
            if( entry != null )
            {
                lines.Add( string.Format( EncodedStrings.ReadPackedString( 1115 ), entry.DeviceClassCode, entry.DeviceSubClassCode, entry.DeviceProtocolCode ) );
                lines.Add( string.Format( EncodedStrings.ReadPackedString( 1192 ), entry.DeviceClassCode, entry.DeviceSubClassCode ) );
            }

            return lines.ToArray();
        }

        /// <summary>
        /// Copies the three USB codes from the cached entry. On a miss every output is -1, a value
        /// no byte code in the range 0 to 255 can take.
        /// </summary>
        public static bool TryGetDeviceIds(string devicePath, out int classCode, out int subClassCode, out int protocolCode)
        {
            DeviceEntry entry = DeviceNotifier.FindDevice( devicePath );
            if( entry != null )
            {
                classCode = entry.DeviceClassCode;
                subClassCode = entry.DeviceSubClassCode;
                protocolCode = entry.DeviceProtocolCode;
                return true;
            }

            classCode = -1;
            subClassCode = -1;
            protocolCode = -1;

            return false;
        }

        /// <summary>
        /// Returns the cached Index, which can itself be -1 when neither index property was
        /// present. An uncached path gives 0.
        /// </summary>
        public static int GetDeviceIndex(string devicePath)
        {
            DeviceEntry entry = DeviceNotifier.FindDevice( devicePath );
            if( entry != null )
                return entry.Index;
            return 0;
        }

        public static string GetBusPath(string devicePath)
        {
            return string.Empty;
        }

        public static string GetDeviceFriendlyName(string devicePath)
        {
            DeviceEntry entry = DeviceNotifier.FindDevice( devicePath );
            if( entry != null )
                return entry.Name;
            return string.Empty;
        }

        public static string GetDeviceDescription(string devicePath)
        {
            DeviceEntry entry = DeviceNotifier.FindDevice( devicePath );
            if( entry != null )
                return entry.Name;
            return string.Empty;
        }

        public static string NormalizeDeviceKey(string devicePath)
        {
            return devicePath;
        }

        /// <summary>
        /// Returns the serial text the entry read under the same property key that
        /// UsbDeviceProperties uses for SerialNumber. Returns string.Empty when the path is not
        /// cached.
        /// </summary>
        public static string GetHardwareKey(string devicePath)
        {
            DeviceEntry entry = DeviceNotifier.FindDevice( devicePath );
            if( entry != null )
                return entry.SerialNumberText;
            return string.Empty;
        }

        /// <summary>
        /// With a path, openable means an IOServiceRequestProbe call on that entry succeeds. With a
        /// null or empty path, every service from EnumerateDeviceInfos is probed, with no early
        /// exit, and the result is true if at least one probe succeeds.
        /// </summary>
        public static bool IsDeviceOpenable(string devicePath)
        {
            bool isOpenable = false;

            if( !string.IsNullOrEmpty( devicePath ) )
            {
                SafeIoObjectHandle deviceEntry = OpenDeviceHandle( devicePath );
                if( deviceEntry.IsValid() )
                {
                    isOpenable = kern_return_t.SUCCESS == IoKitNative.IOServiceRequestProbe( deviceEntry, IoKitNative.SwitchState.Off );
                    deviceEntry.Close();
                }
            }
            else
            {
                foreach( DeviceInfo info in EnumerateDeviceInfos( Guid.Empty, EncodedStrings.ReadPackedString( 1249 ), true ) )
                {
                    if( kern_return_t.SUCCESS == IoKitNative.IOServiceRequestProbe( (SafeIoObjectHandle)info.Handle, IoKitNative.SwitchState.Off ) )
                        isOpenable = true;
                }
            }

            return isOpenable;
        }

        /// <summary>
        /// Opens the entry, delegates to the handle overload, and closes the entry again. Unknown
        /// is returned only when no handle object comes back.
        /// </summary>
        public static DeviceStatusCode GetDeviceStatus(string devicePath)
        {
            DeviceStatusCode status = DeviceStatusCode.Unknown;

            SafeIoObjectHandle deviceEntry = OpenDeviceHandle( devicePath );
            if( deviceEntry != null )
            {
                status = GetDeviceStatus( deviceEntry );
                deviceEntry.SafeClose();
            }

            return status;
        }

        /// <summary>
        /// If the service state cannot be read, or its Active bit is set, the result is Ready and
        /// the other state bits are not examined. Otherwise individual state bits are translated
        /// into flags. In both cases Mounted is added when the cached entry is internal or not
        /// removable. For example, a failed read plus a non-removable cached entry gives Ready |
        /// Mounted = 262144 + 16384 = 278528.
        /// </summary>
        public static DeviceFlags GetDeviceFlags(string devicePath)
        {
            DeviceFlags flags = DeviceFlags.None;

            SafeIoObjectHandle deviceEntry = OpenDeviceHandle( devicePath );
            if( deviceEntry != null )
            {
                IoKitNative.ServiceStateFlags serviceState;
                kern_return_t stateResult = IoKitNative.IOServiceGetState( deviceEntry, out serviceState );
                if( stateResult != kern_return_t.SUCCESS || ( serviceState & IoKitNative.ServiceStateFlags.Active ) == IoKitNative.ServiceStateFlags.Active )
                {
                    flags = DeviceFlags.Ready;
                }
                else
                {
                    if( ( serviceState & IoKitNative.ServiceStateFlags.Opened ) == IoKitNative.ServiceStateFlags.Opened )
                        flags |= DeviceFlags.Removable;
                        
                    if( ( serviceState & IoKitNative.ServiceStateFlags.Busy ) == IoKitNative.ServiceStateFlags.Busy )
                        flags |= DeviceFlags.Internal;
                }

                DeviceEntry entry;
                if( TryGetDeviceEntry( devicePath, out entry ) )
                {
                    if( entry.IsInternal || !entry.IsRemovable )
                        flags |= DeviceFlags.Mounted;
                }

                deviceEntry.SafeClose();
            }

            return flags;
        }

        /// <summary>
        /// A failed state read, or a set Active bit, gives Busy. Any other non-empty state gives
        /// Success, and a state of None leaves Unknown. GetDeviceHierarchy lists only entries whose
        /// status is not Success, so Busy and Unknown entries are included.
        /// </summary>
        private static DeviceStatusCode GetDeviceStatus(SafeIoObjectHandle handle)
        {
            DeviceStatusCode status = DeviceStatusCode.Unknown;
            if( handle != null )
            {
                IoKitNative.ServiceStateFlags serviceState;
                kern_return_t stateResult = IoKitNative.IOServiceGetState( handle, out serviceState );
                if( stateResult != kern_return_t.SUCCESS || ( serviceState & IoKitNative.ServiceStateFlags.Active ) == IoKitNative.ServiceStateFlags.Active )
                {
                    status = DeviceStatusCode.Busy;
                }
                else
                {
                    if( serviceState != IoKitNative.ServiceStateFlags.None )   
                        status = DeviceStatusCode.Success;
                }
            }

            return status;
        }

        /// <summary>
        /// Busy is returned only for a readable, inactive state with at least one bit set. A failed
        /// read, an Active state and an empty state all give Available, as does a path whose handle
        /// object is null.
        /// </summary>
        public static DeviceState GetDeviceState(string devicePath)
        {
            DeviceState state = DeviceState.Available;

            SafeIoObjectHandle deviceEntry = OpenDeviceHandle( devicePath );
            if( deviceEntry != null )
            {
                IoKitNative.ServiceStateFlags serviceState;
                kern_return_t stateResult = IoKitNative.IOServiceGetState( deviceEntry, out serviceState );
                if( stateResult != kern_return_t.SUCCESS || ( serviceState & IoKitNative.ServiceStateFlags.Active ) == IoKitNative.ServiceStateFlags.Active )
                {
                    state = DeviceState.Available;
                }
                else
                {
                    if( serviceState != IoKitNative.ServiceStateFlags.None )
                        state = DeviceState.Busy;
                }

                deviceEntry.SafeClose();
            }

            return state;
        }

        public static bool CanMount(string devicePath, bool force)
        {
            return false;
        }
        #endregion


        #region Support Methods

        /// <summary>
        /// Handles only five property kinds. Every other PropertyKind, such as Name or Path, throws
        /// NotSupportedException. For an uncached path, IndexText gives "0", SerialText gives an
        /// empty string, and ClassGuidText gives the text of Guid.Empty.
        /// </summary>
        public static string GetDeviceProperty(string devicePath, PropertyKind kind)
        {
            switch( kind )
            {
                case PropertyKind.IndexText: {
                    int index = GetDeviceIndex( devicePath );
                    return index.ToString( CultureInfo.InvariantCulture );
                }
                case PropertyKind.SerialText: {
                    return GetHardwareKey( devicePath );
                }
                case PropertyKind.ClassGuidText: {
                    return GetDeviceClassGuid( devicePath ).ToString();
                }
                case PropertyKind.Unformatted: {
                        return string.Empty;
                    }
                case PropertyKind.EmptyText: {
                        return string.Empty;
                    }
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// A pure cache lookup by path; the registry is not touched.
        /// </summary>
        public static bool TryGetDeviceEntry(string path, out DeviceEntry entry)
        {
            entry = DeviceNotifier.FindDevice( path );
            return entry != null;
        }

        /// <summary>
        /// Unlike the path overload, this one hands the open handle to
        /// DeviceNotifier.RegisterDevice instead of calling FindDevice. The caller keeps ownership
        /// of the handle.
        /// </summary>
        public static bool TryGetDeviceEntry(SafeIoObjectHandle handle, out DeviceEntry entry)
        {
            entry = DeviceNotifier.RegisterDevice( handle );
            return entry != null;
        }

        /// <summary>
        /// Searches only the immediate children of devicePath and returns the first entry whose
        /// Index equals index. A negative index never matches, and children whose Index is -1 are
        /// skipped. entry is null when nothing matches.
        /// </summary>
        public static bool TryFindDeviceByIndex(string devicePath, int index, out DeviceEntry entry)
        {
            foreach( SafeHandle childHandle in EnumerateDevices( devicePath ) )
            {
                SafeIoObjectHandle childEntry = (SafeIoObjectHandle)childHandle;
                DeviceEntry candidate;
                if( TryGetDeviceEntry( childEntry, out candidate ) )
                {
                    if( index >= 0 && candidate.Index >= 0 && index == candidate.Index )
                    {
                        entry = candidate;
                        return true;
                    }
                }
            }

            entry = null;
            return false;
        }

        /// <summary>
        /// Reads the entry's full property dictionary with options 0. Properties are built only
        /// when that read succeeds and the entry conforms to the class named by ResolvedStringTwo.
        /// Otherwise the result is null.
        /// </summary>
        internal static UsbDeviceProperties LoadUsbProperties(SafeIoObjectHandle handle)
        {
            NSDictionary propertyDictionary;
            kern_return_t propertiesResult = IoKitNative.IORegistryEntryCreateCFProperties( handle, out propertyDictionary, NativeConstants.NullHandle, 0 );
            if( propertiesResult == kern_return_t.SUCCESS )
            {
                if( IoKitNative.IOObjectConformsTo( handle, NativeConstants.ResolvedStringTwo ) )
                {
                    return new UsbDeviceProperties( propertyDictionary );
                }
            }
            return null;
        }

        /// <summary>
        /// return an enumerable set or IOKit:io_registry_entry_t
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static IEnumerable<SafeHandle> EnumerateDevices(string path)
        {
            return EnumerateDeviceHandles( path, false );
        }

        /// <summary>
        /// alternatePlane picks which registry plane's children are iterated. If the path does not
        /// resolve, no iterator is created, and the enumerable is built over IntPtr.Zero.
        /// </summary>
        public static IEnumerable<SafeHandle> EnumerateDeviceHandles(string path, bool alternatePlane)
        {
            IntPtr iterator = IntPtr.Zero;
            IntPtr masterPort;

            IoKitNative.IOMasterPort( 0, out masterPort );
            SafeIoObjectHandle parentEntry = IoKitNative.IORegistryEntryFromPath( masterPort, path );
            if( parentEntry.IsValid() )
            {
                string plane = alternatePlane != false ? NativeConstants.ResolvedStringThree : NativeConstants.ResolvedStringFour;
                IoKitNative.IORegistryEntryGetChildIterator( parentEntry, plane, out iterator );
            }

            // The master port is released right after the lookup because the iterator is already
            // created and no longer needs it.
            IoKitNative.MachPortDeallocate( IoKitNative.MachTaskSelf(), masterPort );

            return new IoObjectEnumerable( iterator, true );
        }

        /// <summary>
        /// return an enumerable set of DeviceInfo entries for the matching services
        /// </summary>
        public static IEnumerable<DeviceInfo> EnumerateDeviceInfos(Guid classGuid, string filter, bool presentOnly)
        {
            SafeIoIteratorHandle iteratorHandle;
            IntPtr masterPort;
            IoKitNative.IOMasterPort( 0, out masterPort );
            IoKitNative.IOServiceGetMatchingServices( masterPort, IoKitNative.IOServiceMatching( NativeConstants.ResolvedStringOne ), out iteratorHandle );

            IoKitNative.MachPortDeallocate( IoKitNative.MachTaskSelf(), masterPort );
            
            return new DeviceInfoEnumerable( iteratorHandle );
        }

        /// <summary>
        /// return an enumerable set of DeviceInfo entries for the given class guid
        /// </summary>
        public static IEnumerable<DeviceInfo> EnumerateDeviceInfosFiltered(Guid classGuid, string filter, bool presentOnly, bool includeChildren, bool includeInterfaces)
        {
            // Matches services of the class named by ResolvedStringTwo, the same class
            // LoadUsbProperties requires. classGuid is passed on to the enumerable.
            SafeIoIteratorHandle iteratorHandle;
            IntPtr masterPort;
            IoKitNative.IOMasterPort( 0, out masterPort );
            IoKitNative.IOServiceGetMatchingServices( masterPort, IoKitNative.IOServiceMatching( NativeConstants.ResolvedStringTwo ), out iteratorHandle );
            IoKitNative.MachPortDeallocate( IoKitNative.MachTaskSelf(), masterPort );

            return new DeviceInfoEnumerable( iteratorHandle, classGuid );
        }

        /// <summary>
        /// Only stores the path; no IOKit work happens until Open is called on the returned
        /// wrapper.
        /// </summary>
        public static IUSBIOInterface CreateUsbInterface(string devicePath)
        {
            return new UsbInterfaceWrapper( devicePath );
        }
        #endregion

        /// <summary>
        /// Describes one enumerated service. The four-argument constructor leaves NotifyPort at
        /// IntPtr.Zero.
        /// </summary>
        public class DeviceInfo
        {
            public string DevicePath;
            public SafeHandle Handle;
            public Guid ClassGuid;
            public DeviceStatusCode Status;
            public IntPtr NotifyPort;
            public DeviceInfo(SafeHandle handle, string path, Guid classGuid, DeviceStatusCode status)
                : this( handle, path, classGuid, status, IntPtr.Zero )
            {

            }
            public DeviceInfo(SafeHandle handle, string path, Guid classGuid, DeviceStatusCode status, IntPtr notifyPort)
            {
                DevicePath = path;
                Handle = handle;
                ClassGuid = classGuid;
                Status = status;
                NotifyPort = notifyPort;
            }
        }

        /// <summary>
        /// Adds a label and an index to DeviceInfo; NotifyPort stays at IntPtr.Zero through the
        /// base constructor.
        /// </summary>
        public class ExtendedDeviceInfo : DeviceInfo
        {
            public string Label;
            public int Index;
            public ExtendedDeviceInfo(SafeHandle handle, string path, Guid classGuid, DeviceStatusCode status, string label, int index)
                : base( handle, path, classGuid, status )
            {
                Label = label;
                Index = index;
            }
        }

        public class UsbDescriptor
        {
            public byte ClassCode;
            public byte SubClassCode;
            public byte ProtocolCode;
            public byte InterfaceCount;
            public ushort VendorId;
            public byte MaxPacketSize;
        }
 
        /// <summary>
        /// Fields are read from the registry property dictionary. Integer values are cast to byte
        /// in the default unchecked context, so a value above 255 keeps only its low 8 bits; for
        /// example, 300 becomes 44. A null dictionary leaves every field at zero or null.
        /// </summary>
        public class UsbDeviceProperties
        {
            public byte SubClass;
            public byte Protocol;
            public byte UsbClass;
            public byte Speed;
            public byte DeviceClass;
            public byte DeviceSubClass;
            public byte InterfaceClass;
            public byte InterfaceSubClass;
            public string Manufacturer;
            public string SerialNumber;
            public int LocationId;

            public UsbDeviceProperties(NSDictionary properties)
            {
                if( properties != null )
                {
                    // Missing string properties become string.Empty, not null.
                    SerialNumber = properties.TryGetString( EncodedStrings.ReadPackedString( 1256 ), string.Empty );
                    Manufacturer = properties.TryGetString( EncodedStrings.ReadPackedString( 1291 ), string.Empty );
                    InterfaceSubClass = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1328 ), 0 );
                    UsbClass = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1349 ), 0 );
                    Protocol = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1384 ), 0 );
                    DeviceClass = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1417 ), 0 );
                    DeviceSubClass = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1448 ), 0 );
                    InterfaceClass = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1485 ), 0 );
                    Speed = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1522 ), 0 );
                    LocationId = properties.TryGetValue( EncodedStrings.ReadPackedString( 1549 ), 0 );
                }
            }

            /// <summary>
            /// Derived from DeviceClass, DeviceSubClass, InterfaceClass and Speed. For example,
            /// class 255, subclass 66, interface class 1 and Speed 2 give AndroidUSBClassId, while
            /// the same codes with Speed 3 give Guid.Empty. Class 9 always maps to UsbHubClassId,
            /// and any other combination gives Guid.Empty.
            /// </summary>
            public Guid ClassGuid
            {
                get
                {
                    Guid classGuid = Guid.Empty;
                    switch( DeviceClass )
                    {
                        case 6: {
                                if( ( DeviceSubClass == 1 ) && ( InterfaceClass == 1 ) )
                                    classGuid = DeviceClassGuids.GUID_DEVINTERCLASS_WPD;
                                break;
                            }
                        case 9: {
                                classGuid = DeviceClassGuids.UsbHubClassId;
                                break;
                            }
                        case 255: {
                                // Within class 255 only the first matching subclass and interface
                                // pair is examined. A pair that matches but fails the Speed test
                                // does not fall through to the later branches.
                                if( ( DeviceSubClass == 66 ) && ( InterfaceClass == 1 ) )
                                {
                                    if( ( Speed == 2 ) )
                                        classGuid = DeviceClassGuids.AndroidUSBClassId;
                                }
                                else if( ( DeviceSubClass == 254 ) && ( InterfaceClass == 2 ) )
                                {
                                    if( ( Speed == 2 ) )
                                        classGuid = DeviceClassGuids.IOSUSBInterfaceId;
                                }
                                else if( ( DeviceSubClass == 255 ) && ( InterfaceClass == 0 ) )
                                {
                                    classGuid = DeviceClassGuids.GUID_DEVINTERCLASS_WPD;
                                }
                                break;
                            }

                    }
                    return classGuid;
                }

            }
        }

        /// <summary>
        /// Cached description of one registry entry. Most fields are filled from its property
        /// dictionary in the four-argument constructor, and a null dictionary leaves them at their
        /// defaults. Each instance gets its own empty Children list.
        /// </summary>
        public class DeviceEntry
        {
            public SafeHandle Handle;
            public string Path;
            public string Name;
            public string Vendor;
            public string Model;
            public string Serial;
            public string Driver;
            public ushort Flags;
            public byte DeviceClassCode;
            public byte DeviceSubClassCode;
            public byte DeviceProtocolCode;
            public byte BusSpeed;
            public int VendorId;
            public int ProductId;
            public int LocationIdValue;
            public byte InterfaceClassCode;
            public byte InterfaceSubClassCode;
            public byte InterfaceProtocolCode;
            public byte ConfigurationValue;
            public int ParentIndex;
            public int FallbackIndex;
            public int Index;
            public bool IsPresent;
            public int Depth;
            public string SerialNumberText;
            public Guid ClassGuid;
            public DeviceState Descriptor;
            public NSDictionary Properties;
            public DeviceSpeed PowerState;
            public bool HasChildren;
            public bool IsRemovable;
            public bool IsInternal;

            public List<UsbDeviceProperties> Children = new List<UsbDeviceProperties>();

            public DeviceEntry()
            {
            }

            public DeviceEntry(SafeHandle handle, string path, string name, NSDictionary properties)
            {
                this.Handle = handle;
                Path = path;

                if( properties != null )
                {
                    ParentIndex = properties.TryGetValue( EncodedStrings.ReadPackedString( 1549 ), 0 );
                    Model = properties.TryGetString( EncodedStrings.ReadPackedString( 1570 ) );
                    Serial = properties.TryGetString( EncodedStrings.ReadPackedString( 1601 ) );
                    Driver = properties.TryGetString( EncodedStrings.ReadPackedString( 1634 ) );
                    InterfaceClassCode = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1669 ), 0 );
                    InterfaceSubClassCode = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1696 ), 0 );
                    InterfaceProtocolCode = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1713 ), 0 );
                    ProductId = properties.TryGetValue( EncodedStrings.ReadPackedString( 1740 ), 0 );
                    VendorId = properties.TryGetValue( EncodedStrings.ReadPackedString( 1759 ), 0 );
                    DeviceClassCode = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1776 ), 0 );
                    DeviceSubClassCode = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1801 ), 0 );
                    DeviceProtocolCode = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1832 ), 0 );
                    // The primary index property wins. The fallback property is used only when the
                    // primary one is missing or negative. For example, primary absent and fallback
                    // 3 gives Index 3; both absent gives -1.
                    Index = properties.TryGetValue( EncodedStrings.ReadPackedString( 1863 ), -1 );
                    FallbackIndex = properties.TryGetValue( EncodedStrings.ReadPackedString( 1878 ), -1 );
                    if( Index < 0 )
                        Index = FallbackIndex;

                    SerialNumberText = properties.TryGetValue( EncodedStrings.ReadPackedString( 1256 ), string.Empty );
                    PowerState = ( DeviceSpeed )properties.TryGetValue( EncodedStrings.ReadPackedString( 1901 ), 0 );
                    LocationIdValue = properties.TryGetValue( EncodedStrings.ReadPackedString( 1926 ), 0 );
                    Flags = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1945 ), 0 );
                    BusSpeed = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1958 ), 0 );
                    ConfigurationValue = ( byte )properties.TryGetValue( EncodedStrings.ReadPackedString( 1989 ), 0 );
                    Properties = properties.TryGetValue( EncodedStrings.ReadPackedString( 2026 ), (NSDictionary)null );
                    HasChildren = properties.TryGetValue( EncodedStrings.ReadPackedString( 2057 ), false );
                    IsRemovable = properties.TryGetValue( EncodedStrings.ReadPackedString( 2090 ), false );
                    // IsInternal is a case-insensitive ordinal comparison of the text property
                    // against a fixed string. A missing value is compared as string.Empty.
                    IsInternal = string.Equals( properties.TryGetValue( EncodedStrings.ReadPackedString( 2107 ), string.Empty ), EncodedStrings.ReadPackedString( 2134 ), StringComparison.OrdinalIgnoreCase );
                }
            }
        }

        /// <summary>
        /// Wraps the IOKit USB device interface for one registry path. Open stores the interface
        /// pointer and its function table, IOCtl calls through them, and Close releases them.
        /// </summary>
        private class UsbInterfaceWrapper : IUSBIOInterface
        {
            private string devicePath;
            private IntPtr deviceInterfacePointer;
            private IoKitNative.DeviceInterfaceVtbl deviceInterface;

            public UsbInterfaceWrapper(string devicePath)
            {
                this.devicePath = devicePath;
            }

            public bool Open()
            {
                SafeIoObjectHandle deviceEntry = DeviceRegistry.OpenDeviceHandle( devicePath );
                if( deviceEntry != null )
                {
                    int score;
                    IntPtr plugInInterface;
                    // The plug-in interface is created for the service with the plug-in and
                    // interface type ids. The returned score is not used.
                    kern_return_t result = IoKitNative.IOCreatePlugInInterfaceForService( deviceEntry, IoKitNative.PlugInTypeId.Handle, IoKitNative.PlugInInterfaceId.Handle, out plugInInterface, out score );
                    if( result == kern_return_t.SUCCESS )
                    {
                        // The returned pointer refers to a pointer to the function table, in COM
                        // style. The box is read first, then the table it points to.
                        IoKitNative.NativePointerBox plugInBox = (IoKitNative.NativePointerBox)Marshal.PtrToStructure( plugInInterface, typeof( IoKitNative.NativePointerBox ) );
                        IoKitNative.PlugInVtbl plugInVtbl = (IoKitNative.PlugInVtbl)Marshal.PtrToStructure( plugInBox.Handle, typeof( IoKitNative.PlugInVtbl ) );
                        CFUUIDBytes interfaceId = IoKitNative.DeviceInterfaceId.GetBytes();
                        // QueryInterface returns 0 on success and stores the new device interface
                        // in deviceInterfacePointer, which is what Open's result depends on.
                        int resultCode = plugInVtbl.QueryInterface( plugInInterface, interfaceId, out deviceInterfacePointer );
                        if( resultCode == 0 )
                        {
                            // The device interface uses the same double indirection, so its
                            // function table is read through deviceBox.Handle.
                            IoKitNative.NativeRefBox deviceBox = (IoKitNative.NativeRefBox)Marshal.PtrToStructure( deviceInterfacePointer, typeof( IoKitNative.NativeRefBox ) );
                            deviceInterface = (IoKitNative.DeviceInterfaceVtbl)Marshal.PtrToStructure( deviceBox.Handle, typeof( IoKitNative.DeviceInterfaceVtbl ) );
                        }

                        // The plug-in is released whether or not the query succeeded. A successful
                        // QueryInterface holds its own reference on the device interface,
                        // following the COM reference rule.
                        plugInVtbl.Release( plugInInterface );
                    }

                    deviceEntry.SafeClose();
                }

                return deviceInterfacePointer != IntPtr.Zero;
            }

            /// <summary>
            /// Releases the device interface once, then clears the pointer and the table. A second
            /// Close does nothing, and IOCtl after Close returns false.
            /// </summary>
            public void Close()
            {
                IntPtr interfacePointer = this.deviceInterfacePointer;

                if( interfacePointer != IntPtr.Zero )
                {
                    deviceInterface.Release( interfacePointer );
                    deviceInterfacePointer = IntPtr.Zero;
                    deviceInterface = null;
                }
            }

            /// <summary>
            /// Sends one control request on the device's default pipe through the device
            /// interface's request entry; the IOUSBDevRequest fields are, in order, the setup packet's
            /// request type, request, value, index and length, the data and the count done. The
            /// Windows control code has no use here.
            /// </summary>
            public bool IOCtl(int ctlcode, byte requestType, byte request, ushort value, ushort index, byte[] data, int offset, int count)
            {
                // IOCtl before a successful Open, or after Close, fails without calling IOKit.
                if( deviceInterfacePointer == IntPtr.Zero )
                    return false;

                // The buffer is pinned so the garbage collector cannot move it while IOKit reads
                // or writes it. The pin is freed in finally even if the request throws.
                GCHandle pinned = data == null ? default( GCHandle ) : GCHandle.Alloc( data, GCHandleType.Pinned );
                try
                {
                    IoKitNative.IOUSBDevRequest req = new IoKitNative.IOUSBDevRequest();
                    req.RequestType = requestType;
                    req.Request = request;
                    req.Value = value;
                    req.Index = index;
                    // The setup packet's length field is 16 bits, so count is truncated in the
                    // unchecked cast; for example, 70000 becomes 4464. Only the start address at
                    // offset is passed, so offset + count must stay within data.
                    req.Length = ( ushort )count;
                    req.Data = data == null ? IntPtr.Zero : Marshal.UnsafeAddrOfPinnedArrayElement( data, offset );
                    return deviceInterface.DeviceRequest( deviceInterfacePointer, ref req ) == kern_return_t.SUCCESS;
                }
                finally
                {
                    if( pinned.IsAllocated )
                        pinned.Free();
                }
            }
        }

        /// <summary>
        /// GetDeviceStatus produces only Unknown, Success and Busy; GetDeviceHierarchy compares
        /// statuses against Success.
        /// </summary>
        public enum DeviceStatusCode : int
        {
            Unknown = -1,
            Success = 0,
            Failure = 1,
            NotPresent = 14,
            Unsupported = 21,
            NotOpen = 22,
            Busy = 24,
            Timeout = 28,
            NoDevice = 38,
            Exists = 39,
            Denied = 47,
            Removed = 10,
        }

        /// <summary>
        /// GetConnectionState produces all three values, starting from Undetermined.
        /// </summary>
        public enum ConnectionState : int
        {
            Disconnected = 0,
            Connected = 258,
            Undetermined = -1
        }

        /// <summary>
        /// GetDeviceProperty accepts only IndexText, SerialText, ClassGuidText, Unformatted and
        /// EmptyText; every other member makes it throw.
        /// </summary>
        public enum PropertyKind : int
        {
            Name = 1,
            Path = 2,
            Id = 3,
            Guid = 16,
            Status = 15,
            ClassGuidText = 9,
            SerialText = 8,
            VendorText = 10,
            ProductText = 12,
            LocationText = 14,
            DriverText = 13,
            EmptyText = 19,
            IndexText = 29,
            Unformatted = 5,
        }

        /// <summary>
        /// Each member is a single distinct bit, so GetDeviceFlags can combine several with |.
        /// </summary>
        [Flags]
        public enum DeviceFlags : int
        {
            None = 0,
            Removable = 2,
            Internal = 8,
            Hidden = 32,
            Disabled = 256,
            Suspended = 1024,
            Powered = 8192,
            Mounted = 16384,
            Ready = 262144
        }

        /// <summary>
        /// GetDeviceState returns only Available or Busy.
        /// </summary>
        public enum DeviceState : int
        {
            Available = 0,
            Busy = 1,
            Denied = 2,
            Missing = 3,
            TimedOut = 4,
            Invalid = 5,
            Stalled = 6,
            Pending = 7,
            Cancelled = 8,
            Unsupported = 9,
            Failed = 10,
        }

        /// <summary>
        /// The handler type that RegisterArrivalNotification passes to DeviceNotifier.Start.
        /// </summary>
        public delegate void DeviceArrivalHandler(DeviceInfo deviceInfo, bool isArrival);

        /// <summary>
        /// DeviceEntry.PowerState is cast to this enum from an integer property, so a value outside
        /// 0 to 3 stays as an unnamed enum value.
        /// </summary>
        public enum DeviceSpeed : int
        {
            SpeedUnknown = 0,
            LowSpeed = 1,
            FullSpeed = 2,
            HighSpeed = 3,
        }

        public enum TransferType : int
        {
            Primary = 1,
            Secondary = 2,
            Tertiary = 3,
            Quaternary = 4,
            Quinary = 5,
        }
    }
}
