/*
 * Manages one process-wide native device session and looks up connected devices by matching path
 * suffixes. Initialize releases any partial state, starts three native layers in a fixed order,
 * creates a device manager handle, and registers a notification callback that forwards connect and
 * disconnect labels to the static TraceMessage event. FindFileOnDevice and SelectDevice both
 * refresh and count devices, then copy an unmanaged array of NativeDriveInfo entries and compare
 * each entry's path against the caller's path. All session state is static and shared by every
 * instance; only the selected device name belongs to an instance.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Contacts
{

    #region # ActiveSync.cs
    #region ## ResultCodes
    /// <summary>
    /// Each HResult constant's value is the signed 32-bit reading of the hex digits in its name.
    /// For example, 0x80100000 is 2148532224, and subtracting 2^32 gives -2146435072. The Value
    /// constants are named after their own values.
    /// </summary>
    internal class ResultCodes
    {
        // 
        // Fields
        // 
        public const int Value0 = 0;
        public const int Value1 = 1;
        public const int Value2 = 2;
        public const int Value4 = 4;
        public const int Value256 = 256;
        public const int Value257 = 257;
        public const int HResult80100000 = -2146435072;
        public const int HResult80100002 = -2146435070;
        public const int HResult80100004 = -2146435068;
        public const int HResult80100005 = -2146435067;
        public const int HResult80100006 = -2146435066;
        public const int HResult80100010 = -2146435056;
        public const int HResult80100011 = -2146435055;
        public const int HResult80100012 = -2146435054;
        public const int HResult80100013 = -2146435053;
        public const int HResult80100014 = -2146435052;
        public const int HResult80100015 = -2146435051;
        public const int HResult80100016 = -2146435050;
        public const int HResult80100017 = -2146435049;
        public const int HResult80100020 = -2146435040;
        public const int HResult80100021 = -2146435039;
        public const int HResult80100022 = -2146435038;
        public const int HResult80100023 = -2146435037;
        public const int HResult80100024 = -2146435036;
        public const int HResult80100025 = -2146435035;
        public const int HResult80100026 = -2146435034;
        public const int HResult80100100 = -2146434816;
        public const int HResult80100101 = -2146434815;
        public const int HResult80200000 = -2145386496;
        public const int HResult80200001 = -2145386495;
        public const int HResult80200002 = -2145386494;
        public const int HResult80200003 = -2145386493;
        public const int HResult80200004 = -2145386492;
        public const int HResult80200005 = -2145386491;
        public const int HResult80200006 = -2145386490;
        public const int HResult80200007 = -2145386489;
        public const int HResult80200008 = -2145386488;
        public const int HResult80200009 = -2145386487;
        public const int HResult8020000A = -2145386486;
        public const int HResult8020000B = -2145386485;
        public const int HResult8020000C = -2145386484;
        public const int HResult8020000D = -2145386483;
        public const int HResult8020000E = -2145386482;
        public const int HResult80200100 = -2145386240;
        public const int HResult80200101 = -2145386239;
        public const int HResult80200102 = -2145386238;
        public const int HResult80300000 = -2144337920;
        public const int HResult80300001 = -2144337919;
        public const int HResult80400001 = -2143289343;
        public const int HResult80400002 = -2143289342;
        public const int HResult80400003 = -2143289341;
        public const int HResult80400004 = -2143289340;
        public const int HResult80400005 = -2143289339;
        public const int HResult80400006 = -2143289338;
        public const int HResult80400007 = -2143289337;
        public const int HResult80400008 = -2143289336;
        public const int HResult80400009 = -2143289335;
        public const int HResult8040000A = -2143289334;
        public const int HResult8040000B = -2143289333;
        public const int HResult8040000C = -2143289332;
        public const int HResult8040000D = -2143289331;
        public const int HResult8040000E = -2143289330;
        public const int HResult80500000 = -2142240768;
        public const int HResult80500001 = -2142240767;
        public const int HResult80500002 = -2142240766;
        public const int HResult80500003 = -2142240765;
        public const int HResult80500004 = -2142240764;
        public const int HResult80500005 = -2142240763;
        public const int HResult80500006 = -2142240762;
        public const int HResult80500007 = -2142240761;
        public const int HResult80500008 = -2142240760;
        public const int HResult80600000 = -2141192192;
        public const int HResult80700000 = -2140143616;
        public const int HResult80700001 = -2140143615;
        public const int HResult80700002 = -2140143614;
        public const int HResult80700003 = -2140143613;
        public const int HResult80700004 = -2140143612;
        public const int HResult80700501 = -2140142335;
        public const int HResult80700502 = -2140142334;
        public const int HResult80700506 = -2140142330;
        public const int HResult80800001 = -2139095039;
        public const int HResult80800002 = -2139095038;
        public const int HResult80800003 = -2139095037;
        public const int HResult80800100 = -2139094784;
        public const int HResult80800101 = -2139094783;
        public const int HResult80900000 = -2138046464;
        public const int HResult80900001 = -2138046463;

    }
    #endregion



    #region ## DeviceOptions
    /// <summary>
    /// Flag values that are powers of two, so they can be combined with bitwise OR. Option16 and
    /// Option16Alt both equal 16, so a comparison cannot tell them apart.
    /// </summary>
    internal class DeviceOptions
    {
        // 
        // Fields
        // 
        public const short Option16 = 16;
        public const short Option32 = 32;
        public const short Option1 = 1;
        public const short Option2 = 2;
        public const short Option4 = 4;
        public const short Option8 = 8;
        public const short Option16Alt = 16;

    }
    #endregion



    #region ## RapiSession
    /// <summary>
    /// The static constructor runs LoadInstallPath once per process. Every instance constructor
    /// calls Initialize, so any number of instances share one session handle. Only the deviceName
    /// field differs between instances.
    /// </summary>
    internal class RapiSession
    : System.IDisposable
    {
        // 
        // Static Fields
        // 
        private static System.IntPtr sessionHandle;
        /// <summary>
        /// These three flags record which native layers were started, so Terminate shuts down only
        /// those. Terminate clears each flag before calling Uninitialize, so a throwing call is not
        /// repeated on the next Terminate.
        /// </summary>
        private static bool rapiInitialized;
        private static bool comInitialized;
        private static bool fileApiInitialized;
        /// <summary>
        /// Cached once LoadInstallPath finds a non-empty value. While it is null or empty, each
        /// call reads the registry again.
        /// </summary>
        private static string installPath;
        /// <summary>
        /// Held in a static field so the delegate handed to native code stays reachable by the
        /// garbage collector while the type is loaded.
        /// </summary>
        private static SerialNumberCallback notificationCallback;

        // 
        // Fields
        // 
        private string deviceName;
        //
        // Static Constructor
        // 
        static RapiSession()
        {
            // The delegate is created first, then LoadInstallPath prepends the install folder to
            // this process's PATH. Both happen before any instance can call Initialize.
            notificationCallback = new SerialNumberCallback(RapiSession.OnDeviceNotification);
            RapiSession.LoadInstallPath();
        }

        // 
        // Constructor
        // 
        public RapiSession()
        {
            RapiSession.Initialize();
        }

        // 
        // Destructor
        // 
        ~RapiSession()
        {
            // The finalizer passes false. Dispose(bool) has an empty body, so neither disposing
            // nor finalizing releases the shared static session.
            this.Dispose(false);
        }
        //
        // Methods
        // 
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Does nothing when already connected. Otherwise it calls Terminate first, so a
        /// half-finished earlier attempt is torn down before starting again. For example, a handle
        /// may exist while rapiInitialized is false; IsConnected is then false and the whole chain
        /// restarts. Any exception is traced and swallowed, and the result comes only from the
        /// handle.
        /// </summary>
        public static bool Initialize()
        {
            if (!RapiSession.IsConnected)
            {
                try
                {
                    RapiSession.Terminate();
                    RapiSession.LoadInstallPath();
                    RapiNative.Load();
                    int result = RapiNative.Initialize(0x20, 0);
                    // Only this layer checks its result: the flag is true just when the call
                    // returns zero. The other two flags are set as soon as their calls return
                    // without throwing.
                    RapiSession.rapiInitialized = 0 == result;
                    NativeMethods.Initialize(10, System.IntPtr.Zero);
                    ComNative.Load();
                    ComNative.Initialize(0x20, 0);
                    RapiSession.comInitialized = true;
                    NativeFileApi.Load();
                    NativeFileApi.Initialize(0x20, System.IntPtr.Zero);
                    RapiSession.fileApiInitialized = true;
                    // The handle is written through ref. If this call throws or leaves it zero,
                    // the callback is not registered and Initialize returns false.
                    RapiNative.CreateDeviceManager(ref RapiSession.sessionHandle);
                    RapiNative.SetCallback(RapiSession.sessionHandle, 0x10, RapiSession.notificationCallback);
                }
                catch (System.Exception exception)
                {
                    System.Diagnostics.Trace.WriteLine("IsInitialized: " + exception.Message);
                }
            }
            // A non-zero handle returns true even if rapiInitialized is false, so this result can
            // differ from IsConnected.
            return (RapiSession.sessionHandle != System.IntPtr.Zero);
        }

        /// <summary>
        /// Tears down in the reverse order of Initialize: callback, device manager, file layer, COM
        /// layer, first native layer, and finally NativeMethods. An exception at any step skips the
        /// remaining steps and is only traced.
        /// </summary>
        private static void Terminate()
        {
            try
            {
                if (RapiSession.notificationCallback != null)
                {
                    RapiNative.SetCallback(RapiSession.sessionHandle, 0x20, RapiSession.notificationCallback);
                }
                if (RapiSession.sessionHandle != System.IntPtr.Zero)
                {
                    RapiNative.ReleaseDeviceManager(RapiSession.sessionHandle);
                    // Zeroing the handle makes IsConnected false, so the next Initialize rebuilds
                    // the session.
                    RapiSession.sessionHandle = System.IntPtr.Zero;
                }
                if (RapiSession.fileApiInitialized)
                {
                    RapiSession.fileApiInitialized = false;
                    NativeFileApi.Uninitialize(System.IntPtr.Zero);
                }
                if (RapiSession.comInitialized)
                {
                    RapiSession.comInitialized = false;
                    ComNative.Uninitialize(0);
                }
                if (RapiSession.rapiInitialized)
                {
                    RapiSession.rapiInitialized = false;
                    RapiNative.Uninitialize(0);
                }
                NativeMethods.Terminate(System.IntPtr.Zero);
            }
            catch (System.Exception exception)
            {
                System.Diagnostics.Trace.Write("Terminate: " + exception.Message);
            }
        }

        /// <summary>
        /// Called from native code through the static delegate, with the label marshalled from a
        /// UTF-16 string pointer. Code 0x10010001 raises TraceMessage with connected true and 0x20
        /// raises it with false. Other codes are ignored, and every path returns 0.
        /// </summary>
        private static int OnDeviceNotification(int code, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string label)
        {
            switch (code)
            {
                case 0x10010001:
                {
                    RapiSession.RaiseTraceMessage(label, true);
                    return 0;
                }
                case 0x20:
                {
                    RapiSession.RaiseTraceMessage(label, false);
                    return 0;
                }
                default:
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Joins the given paths with the platform path separator and puts them in front of this
        /// process's PATH; user and machine PATH stay unchanged. A separator is added between them
        /// when PATH is non-empty and does not already start with one. For example, {"C:\\A"} with
        /// PATH "C:\\B" gives "C:\\A;C:\\B" on Windows. An empty array changes nothing.
        /// </summary>
        private static void PrependToPath(params string[] paths)
        {
            if (paths.Length > 0)
            {
                string str = string.Join(System.IO.Path.PathSeparator.ToString(), paths);
                System.Text.StringBuilder builder = new System.Text.StringBuilder(System.Environment.GetEnvironmentVariable("PATH", System.EnvironmentVariableTarget.Process));
                if (builder.Length > 0)
                {
                    if (builder[0] != System.IO.Path.PathSeparator)
                    {
                        System.Text.StringBuilder builder2 = builder.Insert(0, System.IO.Path.PathSeparator);
                    }
                }
                builder.Insert(0, str);
                System.Environment.SetEnvironmentVariable("PATH", builder.ToString(), System.EnvironmentVariableTarget.Process);
            }
        }

        /// <summary>
        /// Reads the LocalFolder value from a LocalMachine key opened read-only. A missing key or
        /// value leaves installPath null, so the next call retries. Once a non-empty folder is
        /// stored, later calls return at the first check, so PATH is prepended at most once per
        /// process.
        /// </summary>
        private static void LoadInstallPath()
        {
            if (string.IsNullOrEmpty(RapiSession.installPath))
            {
                try
                {
                    string subkey = "Software\\Microsoft\\ActiveSync";
                    using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkey, false))
                    {
                        if (key != null)
                        {
                            object obj2 = key.GetValue("LocalFolder");
                            if (obj2 != null)
                            {
                                RapiSession.installPath = obj2.ToString();
                                if (!string.IsNullOrEmpty(RapiSession.installPath))
                                {
                                    RapiSession.PrependToPath(new string[] { RapiSession.installPath });
                                }
                            }
                        }
                    }
                }
                catch (System.Exception exception)
                {
                    System.Diagnostics.Trace.WriteLine("GetActiveSyncLocalFolder: " + exception.Message);
                }
            }
        }

        /// <summary>
        /// Each read retries the registry lookup while no folder has been found yet, and returns
        /// null in that case.
        /// </summary>
        public static string InstallPath
        {
            get
            {
                RapiSession.LoadInstallPath();
                return RapiSession.installPath;
            }
        }

        public static System.IntPtr Handle
        {
            get
            {
                return RapiSession.sessionHandle;
            }
        }

        /// <summary>
        /// True only when all three layers started and the device manager handle exists; Initialize
        /// relies on this to decide whether to rebuild.
        /// </summary>
        public static bool IsConnected
        {
            get
            {
                return RapiSession.rapiInitialized && RapiSession.comInitialized && RapiSession.fileApiInitialized && RapiSession.sessionHandle != System.IntPtr.Zero;
            }
        }

        /// <summary>
        /// Refreshes the device list, copies each entry from an unmanaged buffer, and checks
        /// entries whose Flags are positive. The first entry whose trimmed path is a
        /// case-insensitive suffix of the caller's path decides the result. It returns true and
        /// sets name to that entry's Label, or returns false when the Label is empty. No match, no
        /// devices, or a failed call also returns false, and name is then left unchanged.
        /// </summary>
        public unsafe bool FindFileOnDevice(string path, ref string name)
        {
            if (!RapiSession.Initialize())
            {
                return false;
            }
            // The refresh result is replaced by the count call's result before any check.
            int hr = RapiNative.RefreshDevices(RapiSession.sessionHandle, 0);
            int pdwCount = 0;
            hr = RapiNative.GetDeviceCount(RapiSession.sessionHandle, out pdwCount);
            if ((hr >= 0) && (pdwCount > 0))
            {
                NativeDriveInfo[] buffer = new NativeDriveInfo[pdwCount];
                // The buffer is sized from the reported count. GetDevices takes the count by ref,
                // and the loop uses the value it leaves there.
                System.IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(pdwCount * System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeDriveInfo)));
                try
                {
                    hr = RapiNative.GetDevices(RapiSession.sessionHandle, ref pdwCount, ptr);
                    if (hr < 0)
                    {
                        return false;
                    }
                    // Entries are read at byte offsets of i times the struct size. For example,
                    // with a 24-byte struct the entry for i = 2 starts at byte 48.
                    byte* numPtr = (byte*)ptr.ToPointer();
                    for (int i = 0; i < pdwCount; i++)
                    {
                        NativeDriveInfo pdwPartnerID = (NativeDriveInfo) System.Runtime.InteropServices.Marshal.PtrToStructure(new System.IntPtr((void*) (numPtr + (i * System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeDriveInfo))))), typeof(NativeDriveInfo));
                        buffer[i] = pdwPartnerID;
                        if (pdwPartnerID.Flags > 0)
                        {
                            ItemProperties pcbPath = (ItemProperties) System.Runtime.InteropServices.Marshal.PtrToStructure(pdwPartnerID.Handle, typeof(ItemProperties));
                            string str = pcbPath.Path;
                            if (!string.IsNullOrEmpty(str))
                            {
                                // Strips one leading pair of backslashes, so "\\\\abc" becomes
                                // "abc" and a caller path ending in "\\abc" matches. An empty Path
                                // matches any caller path, since every string ends with the empty
                                // string.
                                if (str.StartsWith(@"\\", System.StringComparison.CurrentCultureIgnoreCase))
                                {
                                    str = str.Remove(0, 2);
                                }
                            }
                            if (path.EndsWith(str, System.StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (!string.IsNullOrEmpty(pdwPartnerID.Label))
                                {
                                    name = pdwPartnerID.Label;
                                    return true;
                                }
                                return false;
                            }
                        }
                    }
                }
                finally
                {
                    // Runs on every exit, including the returns inside the loop. FreeDevices
                    // releases the per-entry data before the buffer that holds those entries is
                    // freed.
                    if (ptr != System.IntPtr.Zero)
                    {
                        RapiNative.FreeDevices(pdwCount, ptr);
                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The deviceName parameter hides the field; this.deviceName is the stored selection. For
        /// each entry, a path-suffix match selects it first. If the requested name is null or
        /// empty, the first entry that did not match the path is taken. Otherwise an entry whose
        /// Label equals the requested name is taken. With no devices it returns false; a
        /// MobileDeviceException is traced and returns false.
        /// </summary>
        public unsafe bool SelectDevice(string path, string deviceName)
        {
            System.Diagnostics.Trace.WriteLine("Trying to resolve partner ID: " + deviceName);
            int hr = 0;
            try
            {
                // The result is not checked, so the calls below run with whatever handle exists,
                // including zero.
                RapiSession.Initialize();
                hr = RapiNative.RefreshDevices(RapiSession.sessionHandle, 0);
                System.Diagnostics.Trace.TraceInformation("Created device manager: " + RapiSession.sessionHandle);
                // A negative refresh result is only logged; hr is overwritten by the count call
                // next.
                if (hr < 0)
                {
                    System.Diagnostics.Trace.TraceError("{0}, CreateDeviceManager failed, Error: 0x{1:X}", System.Reflection.MethodBase.GetCurrentMethod(), hr);
                }
                int pdwCount = 0;
                NativeDriveInfo[] buffer = null;
                hr = RapiNative.GetDeviceCount(RapiSession.sessionHandle, out pdwCount);
                if (hr < 0)
                {
                    throw new MobileDeviceException(hr);
                }
                if (pdwCount > 0)
                {
                    buffer = new NativeDriveInfo[pdwCount];
                    System.IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(pdwCount * System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeDriveInfo)));
                    try
                    {
                        hr = RapiNative.GetDevices(RapiSession.sessionHandle, ref pdwCount, ptr);
                        if (hr < 0)
                        {
                            throw new MobileDeviceException(hr);
                        }
                        byte* numPtr = (byte*)ptr.ToPointer();
                        for (int i = 0; i < pdwCount; i++)
                        {
                            NativeDriveInfo pdwPartnerID = (NativeDriveInfo) System.Runtime.InteropServices.Marshal.PtrToStructure(new System.IntPtr((void*) (numPtr + (i * System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeDriveInfo))))), typeof(NativeDriveInfo));
                            buffer[i] = pdwPartnerID;
                            if (pdwPartnerID.Flags > 0)
                            {
                                ItemProperties pcbPath = (ItemProperties) System.Runtime.InteropServices.Marshal.PtrToStructure(pdwPartnerID.Handle, typeof(ItemProperties));
                                string str = pcbPath.Path;
                                if (!string.IsNullOrEmpty(str))
                                {
                                    if (str.StartsWith(@"\\", System.StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        str = str.Remove(0, 2);
                                    }
                                }
                                // The null test keeps the Path check from reaching EndsWith when
                                // the structure had no path. Assigning the parameter only changes
                                // the local copy.
                                if (str != null && path.EndsWith(str, System.StringComparison.CurrentCultureIgnoreCase))
                                {
                                    this.deviceName = pdwPartnerID.Label;
                                    deviceName = pdwPartnerID.Label;
                                    break;
                                }
                            }

                            // This runs for every entry that missed the path match. With an empty
                            // requested name, devices [A, B] where A fails the path match give A's
                            // Label.
                            if (deviceName == null || deviceName == "")
                            {
                                System.Diagnostics.Trace.WriteLine("Empty PartnerID");
                                this.deviceName = pdwPartnerID.Label;
                                break;
                            }
                            // Uses ordinal, case-sensitive string equality, unlike the
                            // case-insensitive path comparison above.
                            if ((pdwPartnerID.Label == deviceName))
                            {
                                System.Diagnostics.Trace.WriteLine("Same PartnerID");
                                this.deviceName = deviceName;
                                break;
                            }
                        }
                    }
                    finally
                    {
                        if (ptr != System.IntPtr.Zero)
                        {
                            RapiNative.FreeDevices(pdwCount, ptr);
                            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
                        }
                    }

                    // The field is only assigned when an entry is selected, so a name left by an
                    // earlier call stops this throw. The catch below handles only
                    // MobileDeviceException.
                    if (String.IsNullOrEmpty(this.deviceName))
                    {
                        System.Diagnostics.Trace.WriteLine("[[Symbian]]Modem command has not connected to SymbianOS properly");
                        throw new ZALRELIN.Device.Symbian.SymbianConnectDeviceException("ActiveSync has been connected wihout Serial port or that Serial port doesn't match with the device");
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("pdwCount : 0");
                    return false;
                }
            }
            catch (MobileDeviceException e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("[[Symbian]]There is a SDK Problem! {0}", e.Message));
                return false;
            }
            // hr holds the GetDevices result here, which is non-negative because negative results
            // threw.
            return (hr >= 0);
        }

        /// <summary>
        /// Expires the defined partner id
        /// </summary>
        public bool ClearDeviceName()
        {
            // Sets the field to empty rather than null; SelectDevice's IsNullOrEmpty check treats
            // both as no selection.
            deviceName = string.Empty;
            return true;
        }

        /// <summary>
        /// Copies the event delegate into a local before the null check, so an unsubscribe between
        /// the check and the call cannot cause a null call. The sender is null because the event is
        /// static.
        /// </summary>
        private static void RaiseTraceMessage(string message, bool connected)
        {
            OperationEventHandler handler = RapiSession.TraceMessage;
            if (handler != null)
            {
                handler(null, new MessageEventArgs(message, connected));
            }
        }

        /// <summary>
        /// Does not call Initialize, so it uses whatever handle exists. On success the Label text
        /// is parsed, so "1.2.3" gives Version 1.2.3, and malformed text makes the Version
        /// constructor throw. A negative hr returns the default Version, which prints as "0.0".
        /// </summary>
        public System.Version GetFileVersion(string name)
        {
            StorageInfo c_ePBuildVersion;
            int hr = RapiNative.GetStorageInfo(RapiSession.sessionHandle, name, 0x10000, out c_ePBuildVersion);
            if (hr >= 0)
            {
                return new System.Version(c_ePBuildVersion.Label);
            }
            return new System.Version();
        }

        

        /// <summary>
        /// FindFileOnDevice may replace name with a matched device label. Whatever it leaves in
        /// name, including the caller's value when nothing matched, is passed to GetDeviceInfo, and
        /// that call's result decides the return value.
        /// </summary>
        private bool HasFile(string path, ref string name)
        {
            if (!RapiSession.Initialize())
            {
                return false;
            }
            this.FindFileOnDevice(path, ref name);
            
            NativeDriveInfo driveInfo = new NativeDriveInfo();
            return (RapiNative.GetDeviceInfo(RapiSession.sessionHandle, name, out driveInfo) >= 0);
        }

        /// <summary>
        /// Any exception from the lookup is traced and turned into false. name may already have
        /// been changed by the time false is returned.
        /// </summary>
        public bool TryFindFile(string path, ref string name)
        {
            try
            {
                return this.HasFile(path, ref name);
            }
            catch (System.Exception exception)
            {
                System.Diagnostics.Trace.WriteLine("HasService: " + exception.Message);
                return false;
            }
        }

        // Events
        public static event OperationEventHandler TraceMessage;
    }
    #endregion
    #endregion


}
