/*
 * Hosts .NET classes as an out-of-process COM server. Calling RegisterClassFactoryByType creates a
 * factory that adds itself to the shared ComClassManager list. ComServer.Initialize or
 * InitializeFactories then offers every listed factory to COM and starts a periodic
 * garbage-collection timer, and CleanUp revokes the factories again. One interlocked counter
 * covers live ComObject instances, LockServer calls and delayed factory counts, and it raises
 * LastRelease when it drops to zero. The Regasm* and RegisterApp* methods write the CLSID and
 * AppID keys under HKEY_CLASSES_ROOT that let COM find and launch the executable.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Timers;
using System.ComponentModel.Design.Serialization;

namespace Syromex.COM
{
    /// <summary>
    /// Each instance adds one to ComServer's shared counter in its constructor and removes it in
    /// Dispose(bool), so live instances keep the count above zero.
    /// </summary>
    public class ComObject : DisposableComObject, IComObjectAlive
    {
        public ComObject()
        {
            ComServer.CountObject(true);
        }

        /// <summary>
        /// Decrements whether disposing is true or false; if this takes the count to zero,
        /// LastRelease fires.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ComServer.CountObject(false);
        }

        /// <summary>
        /// 使用类型信息和连接类型，注册COM类对象的类工厂 
        /// </summary>
        /// <param name="typeInfo">类型信息</param>
        /// <param name="connectType">连接类型</param>
        /// <returns></returns>
        public static bool RegisterClassFactoryByType(System.Type typeInfo, System.Runtime.InteropServices.RegistrationConnectionType connectType)
        {
            bool result;

            // Null input returns false instead of throwing, but a type without a GUID throws
            // because COM has no class id to register it under.
            if (typeInfo == null)
            {
                result = false;
            }
            else
            {
                if (System.Guid.Empty.Equals(typeInfo.GUID))
                {
                    throw new System.NotSupportedException(string.Format("You must assign a GUID to class {0}.", typeInfo.Name));
                }

                // The reference is not kept here; the factory's constructor adds it to
                // ComClassManager's list. It is offered to COM only later, when
                // InitializeFactories runs.
                new ComObjectFactory(typeInfo, typeInfo.GUID, typeInfo.Name, connectType);
                result = true;
            }

            return result;
        }

        // 
        // These COM Register Methods are needed for Registering the Com Server. 
        // 
        [ComRegisterFunction()]
        static void RegisterFunction(Type t)
        {
            // Runs when the assembly is registered for COM; it writes a local-server CLSID entry
            // with no AppID and no elevation.
            Syromex.COM.ComServer.RegasmRegisterLocalServer(t);
        }
        [ComUnregisterFunction()]
        static void UnregisterFunction(Type t)
        {
            // Removes the type's whole CLSID key when the assembly is unregistered.
            Syromex.COM.ComServer.RegasmUnregisterLocalServer(t);
        }
    }

    /// <summary>
    /// COM服务器类，用于初始化COM组件.
    /// </summary>
    public static class ComServer
    {
        #region Private Member Variable
        private const int nFactoryCountForComServer = 1;
        /// <summary>
        /// Shared by ComObject instances, LockServer and the factory-count helpers; it is only
        /// changed through Interlocked.
        /// </summary>
        private static int s_numObjects = 0;
        private static System.Threading.Timer timerGarbageCollect = null;
        private static ComClassManager comClassManager = new ComClassManager();
        /// <summary>
        /// Backing field for LastRelease; it is swapped with compare-exchange in the accessors and
        /// copied before it is invoked.
        /// </summary>
        private static System.EventHandler onLastRelease;
        #endregion

        /// <summary>
        /// 垃圾收集销毁   
        /// </summary>
        /// <param name="stateInfo"></param> 
        public static void GarbageCollect(object stateInfo)
        {
            // Called on a thread-pool thread on each tick of timerGarbageCollect.
            System.GC.Collect();
        }

        /// <summary>
        /// 初始化COM组件
        /// </summary>
        /// <param name="delayExitTime">延迟退出的时间</param>
        /// <returns></returns>
        public static bool Initialize(int delayExitTime)
        {
            // Factories are registered whether or not -Embedding was found; the return value only
            // tells the caller whether COM launched the process.
            bool bRunAsComServer = RunAsComServer();
            InitializeFactories(delayExitTime);
            return bRunAsComServer;
        }

        public static void InitializeFactories()
        {
            InitializeFactories(20000);
        }

        public static void InitializeFactories(int delayExitTime)
        {
            ComObjectFactory factory;
            // Only factories already in the list are registered, so every
            // RegisterClassFactoryByType call must come before this.
            System.Collections.Generic.List<ComObjectFactory>.Enumerator e = ComClassManager.FactoryList.GetEnumerator();

            while (e.MoveNext())
            {
                factory = e.Current;
                // A failing HRESULT throws here, leaving the remaining factories unregistered.
                factory.RegisterClassObject();
            }

            if (timerGarbageCollect != null)
            {
                // The previous timer is disposed so that repeated calls leave a single collection
                // timer running.
                timerGarbageCollect.Dispose();
            }
            // Due time and period are both delayExitTime; with the default 20000, the first
            // collection runs after 20 seconds and then every 20 seconds.
            timerGarbageCollect = new System.Threading.Timer(new TimerCallback(GarbageCollect), null, delayExitTime, delayExitTime);
        }

        public static bool RunAsComServer()
        {
            string switchValue;

            // COM starts a registered local server with -Embedding on its command line, so finding
            // the switch marks a COM launch.
            return (ComServer.FindSwitch("Embedding", out switchValue)); //运行参数里查中-Embedding参数,如果存在,就运行启动 
        }

        public static bool Initialize()
        {
            return Initialize(20000);
        }
        /// <summary>
        /// 清理COM组件
        /// </summary>
        public static void CleanUp()
        {
            ComObjectFactory factory;

            foreach (ComObjectFactory factory_loopVariable in ComClassManager.FactoryList)
            {
                factory = factory_loopVariable;
                // Disposing revokes each factory's class object; the factories stay in the list.
                factory.Dispose();
            }
            if (timerGarbageCollect != null)
            {
                timerGarbageCollect.Dispose();
            }
        }

        public static bool FindSwitch(string switchName, out string switchValue)
        {
            // Accepts either '-' or '/' as the marker and compares without regard to case.
            return GetCommandLineSwitchWithValue(switchName, new char[] { '-', '/' }, true, out switchValue);
        }

        private static bool GetCommandLineSwitchWithValue(string switchName, char[] optionMarkers, bool ignoreCase, out string switchValue)
        {
            List<char> markers = new List<char>(optionMarkers);
            string[] args = Environment.GetCommandLineArgs();
            StringComparison comparison = StringComparison.CurrentCulture;
            if (ignoreCase)
            {
                comparison = StringComparison.CurrentCultureIgnoreCase;
            }

            foreach (string arg in args)
            {
                // Empty arguments are skipped and the first match wins. For example, "/Embedding"
                // gives option "Embedding", returns true and sets switchValue to "". "-EmbeddingX"
                // also matches, because the test is a prefix test, and yields "X".
                if (arg.Length > 0 && markers.IndexOf(arg[0]) >= 0)
                {
                    string option = arg.Substring(1).Trim();
                    if (option.StartsWith(switchName, comparison))
                    {
                        switchValue = option.Substring(switchName.Length);
                        return true;
                    }
                }
            }

            switchValue = string.Empty;
            return false;
        }

        static void CheckArgIsNotNull(Type t, string arg)
        {
            if (t == null)
            {
                throw new ArgumentException("Type is not CLS-compliant. Check warning.",
                    arg);
            }
        }

        /// <summary>
        /// Creates a registration entry suitable for registering standard EXE COM servers.
        /// </summary>
        /// <param name="appId">GUID of the application to register.</param>
        public static void RegisterApp(Guid appId)
        {
            // The "B" format gives the braced, hyphenated GUID, so the key is AppID followed by
            // that braced GUID.
            string keyName = "AppID\\" + appId.ToString("B");

            //Wipe out any existing first, so we are sure we have the correct default value.
            try
            {
                // Deleting first clears stale values; a missing key throws, and that exception is
                // ignored.
                Registry.ClassesRoot.DeleteSubKeyTree(keyName);
            }
            catch
            {
            }

            using (RegistryKey appKey = Registry.ClassesRoot.CreateSubKey(keyName))
            {
                appKey.SetValue("DllSurrogate", String.Empty);
            }
        }

        /// <summary>
        /// Creates a registration entry suitable for registering any COM server.
        /// </summary>
        /// <param name="appId">GUID of the application to register.</param>
        /// <param name="appName">for example: MyServer.Application</param>
        /// <param name="dllSurrogate">True for DLL surrogates, False ("") for normal EXE servers.</param>
        /// <param name="runAsInteractiveUser">True = Interactive user</param>
        public static void RegisterApp(Guid appId, string appName, bool dllSurrogate, bool runAsInteractiveUser)
        {
            string keyName = "AppID\\" + appId.ToString("B");

            //Wipe out any existing first, so we are sure we have the correct default value.
            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree(keyName);
            }
            catch
            {
            }

            using (RegistryKey appKey = Registry.ClassesRoot.CreateSubKey(keyName))
            {
                // The key's default value is set to appName.
                appKey.SetValue(String.Empty, appName);
                string runAs;
                runAs = String.Empty;
                if (runAsInteractiveUser)
                {
                    runAs = "Interactive User";
                }
                // When runAsInteractiveUser is false, RunAs is written as an empty string rather
                // than removed.
                appKey.SetValue("RunAs", runAs);

                //Dll Surrogate?
                if (dllSurrogate)
                {
                    appKey.SetValue("DllSurrogate", String.Empty);
                }
                else
                {
                    // Passing false keeps DeleteValue from throwing when the value is absent.
                    appKey.DeleteValue("DllSurrogate", false);
                }

                int configFlags;
                // Pointer size tells the process bitness: 4 bytes selects 2, and 8 bytes selects
                // 3.
                if (Marshal.SizeOf(typeof(IntPtr)) <= 4)
                {
                    configFlags = 2;      //32-bit
                }
                else
                {
                    configFlags = 3;      //64-bit
                }
                appKey.SetValue("ConfigurationFlags", configFlags);
                appKey.SetValue("SupportedOptions", 1);
            }
        }

        public static void RegisterAppService(Guid appId, string serviceName)
        {
            string keyName = "AppID\\" + appId.ToString("B");

            //Wipe out any existing first, so we are sure we have the correct default value.
            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree(keyName);
            }
            catch
            {
            }

            using (RegistryKey appKey = Registry.ClassesRoot.CreateSubKey(keyName))
            {
                appKey.SetValue(String.Empty, serviceName);
                // The service name is written both as the default value and as LocalService.
                appKey.SetValue("LocalService", serviceName);
            }
        }

        /// <summary>
        /// Registers the COM server to start as a local COM server.
        /// </summary>
        public static void RegasmRegisterLocalServer(Type t)
        {
            RegasmRegisterLocalServer(t, Guid.Empty, false);
        }

        /// <summary>
        /// Registers the COM server to start as a local COM server.
        /// </summary>
        public static void RegasmRegisterLocalServer(Type t, Guid appId, bool elevationEnabled)
        {
            CheckArgIsNotNull(t, "t");

            RegasmRegisterLocalServer(t, t.GUID, appId, elevationEnabled);
        }

        /// <summary>
        /// Registers the COM server to start as a local COM server.
        /// </summary>
        public static void RegasmRegisterLocalServer(Type t, Guid clsid, Guid appId, bool elevationEnabled)
        {
            // CreateSubKey opens the key when it already exists, so values not touched below
            // survive re-registration.
            using (RegistryKey root = Registry.ClassesRoot.CreateSubKey("CLSID\\" + clsid.ToString("B")))
            {
                //C:\MyApp\MyApp.exe
                string assemblyLocation = Assembly.GetAssembly(t).Location;

                //Delete InprocServer32 if exists
                try
                {
                    // InprocServer32 is removed so that COM resolves this CLSID only through
                    // LocalServer32.
                    root.DeleteSubKeyTree("InprocServer32");
                }
                catch
                {
                }

                //Always set the LocalServer32 key
                using (RegistryKey localServerKey = root.CreateSubKey("LocalServer32"))
                {
                    // ExpandString lets environment variables in the stored path expand when COM
                    // reads it.
                    localServerKey.SetValue(String.Empty, assemblyLocation, RegistryValueKind.ExpandString);
                }

                // The elevation subkey is written or deleted on every call, so the flag passed
                // last decides whether it exists.
                if (elevationEnabled)
                {
                    //Create Elevation SubKey
                    using (RegistryKey elevationKey = root.CreateSubKey("Elevation"))
                    {
                        elevationKey.SetValue("Enabled", 1, RegistryValueKind.DWord);
                        //Note Bugs in Vista require REGSZ instead of MULTISZ
                        elevationKey.SetValue("Policy", string.Format("0:0:@{0},-1", assemblyLocation), RegistryValueKind.ExpandString);
                    }
                }
                else
                {
                    //Delete Elevation Subkey if it exists.
                    try
                    {
                        root.DeleteSubKeyTree("Elevation");
                    }
                    catch
                    {
                    }
                }

                //Typelib path is assembly Location (MUST BE EXPANDSTRING)
                root.SetValue("TypeLib", string.Format("{{{0}}}", assemblyLocation), RegistryValueKind.ExpandString);

                //Associate with AppID if non-empty
                if (appId != System.Guid.Empty)
                {
                    root.SetValue("AppID", appId.ToString("B"));
                }
            }
        }

        /// <summary>
        /// Registers the COM server to start as an in-process COM server.
        /// </summary>
        public static void RegasmRegisterInprocServer(Type t, Guid appId, bool elevationEnabled)
        {
            CheckArgIsNotNull(t, "t");

            // Uses t.GUID directly, unlike the local-server overload that accepts an explicit
            // clsid.
            using (RegistryKey root = Registry.ClassesRoot.CreateSubKey("CLSID\\" + t.GUID.ToString("B")))
            {
                //C:\MyApp\MyApp.exe
                string assemblyLocation = Assembly.GetAssembly(t).Location;

                //Delete LocalServer32 if exists
                try
                {
                    // Removes LocalServer32 so this CLSID is no longer resolved as a local server.
                    root.DeleteSubKeyTree("LocalServer32");
                }
                catch
                {
                }

                if (elevationEnabled)
                {
                    //Create Elevation SubKey
                    using (RegistryKey elevationKey = root.CreateSubKey("Elevation"))
                    {
                        elevationKey.SetValue("Enabled", 1, RegistryValueKind.DWord);
                        //Note Bugs in Vista require REGSZ instead of MULTISZ
                        elevationKey.SetValue("Policy", string.Format("0:0:@{0},-1", assemblyLocation), RegistryValueKind.ExpandString);
                    }
                }
                else
                {
                    //Delete Elevation Subkey if it exists.
                    try
                    {
                        root.DeleteSubKeyTree("Elevation");
                    }
                    catch
                    {
                    }
                }

                //Typelib path is assembly Location (MUST BE EXPANDSTRING)
                root.SetValue("TypeLib", string.Format("{{{0}}}", assemblyLocation), RegistryValueKind.ExpandString);

                //Associate with AppID if non-empty
                if (appId != System.Guid.Empty)
                {
                    root.SetValue("AppID", appId.ToString("B"));
                }
            }
        }

        /// <summary>
        /// Registers the COM server to start as a local COM server.
        /// </summary>
        public static void RegasmRegisterLocalService(Type t, Guid appId)
        {
            CheckArgIsNotNull(t, "t");

            using (RegistryKey root = Registry.ClassesRoot.CreateSubKey("CLSID\\" + t.GUID.ToString("B")))
            {
                //C:\MyApp\MyApp.exe
                string assemblyLocation = Assembly.GetAssembly(t).Location;

                //Delete InprocServer32 if exists
                try
                {
                    // Only InprocServer32 is removed and AppID set; LocalServer32 is neither
                    // created nor deleted here.
                    root.DeleteSubKeyTree("InprocServer32");
                }
                catch
                {
                }

                //if AppID non-Empty then set it here...
                if (appId != System.Guid.Empty)
                {
                    root.SetValue("AppID", appId.ToString("B"));
                }
            }
        }

        /// <summary>
        /// Unregisters the COM server from starting as a local COM server.
        /// </summary>
        public static void RegasmUnregisterLocalServer(Type t)
        {
            CheckArgIsNotNull(t, "t");
            try
            {
                string keyname = "CLSID\\" + t.GUID.ToString("B");

                // Delete the main key
                Registry.ClassesRoot.DeleteSubKeyTree(keyname);
            }
            catch (Exception e)
            {
                // Failures are only traced, so unregistering one missing CLSID does not stop the
                // others.
                Trace.WriteLine(e.Message);

                //Swallow the exception so we can unregister all COM servers even if we cannot find the CLSIDKEY for this server
            }
        }

        public static int CountObject(bool Created)
        {
            int result;
            if (Created)
            {
                // Interlocked keeps the counter consistent when COM calls arrive on several
                // threads.
                result = Interlocked.Increment(ref s_numObjects);
            }
            else
            {
                result = Interlocked.Decrement(ref s_numObjects);
                // Only the decrement that reaches exactly zero fires. For example, two creations
                // give 1 then 2, and two releases give 1 then 0, firing LastRelease once.
                if (result == 0)
                {
                    OnLastRelease(EventArgs.Empty);
                }
            }

            return result;
        }

        public static int CountFactory(bool Created)
        {
            int result;

            // Factory counts share the single object counter, so a pending factory count also
            // holds off LastRelease.
            result = CountObject(Created);
            return result;
        }

        public static void DelayDecountFactory(int msec)
        {
            System.Timers.Timer timer = new System.Timers.Timer();

            // AutoReset false makes the timer fire once, msec milliseconds after Start.
            timer.AutoReset = false;
            timer.Interval = (double)msec;
            timer.Start();
            timer.Elapsed += new ElapsedEventHandler(TimerElapsed);
        }

        private static void TimerElapsed(object sender, ElapsedEventArgs eventArgs)
        {
            System.Timers.Timer timer;

            timer = (System.Timers.Timer)sender;
            // The sender is the one-shot timer, which is disposed on its only tick before the
            // count is lowered, possibly to zero.
            timer.Dispose();
            CountFactory(false);
        }

        private static void OnLastRelease(EventArgs eventArgs)
        {
            // Copying to a local means a handler removed after the null check is still invoked,
            // and never through a field that has turned null.
            System.EventHandler onLastReleaseEventHandler = onLastRelease;
            if (onLastReleaseEventHandler != null)
            {
                onLastReleaseEventHandler(null, eventArgs);
            }
        }

        public static ComClassManager ComClassManager
        {
            get
            {
                return comClassManager;
            }
        }

        public static int RefCount
        {
            get
            {
                return s_numObjects;
            }
        }

        /// <summary>
        /// Occurs when the last application using the out of proc server releases the server.
        /// </summary>
        public static event EventHandler LastRelease
        {
            add
            {
                System.EventHandler current = onLastRelease;
                EventHandler snapshot;
                // Lock-free add: if another thread changed the field after it was read,
                // CompareExchange returns that newer value, which differs from snapshot, and the
                // combine is retried on it.
                do
                {
                    snapshot = current;
                    current = Interlocked.CompareExchange<EventHandler>(ref onLastRelease, (EventHandler)Delegate.Combine(snapshot, value), current);
                }
                while (current != snapshot);
            }
            remove
            {
                System.EventHandler current = onLastRelease;
                EventHandler snapshot;
                do
                {
                    snapshot = current;
                    // Removal uses the same compare-exchange retry as add, so concurrent
                    // subscribers are not lost.
                    current = Interlocked.CompareExchange<EventHandler>(ref onLastRelease, (EventHandler)Delegate.Remove(snapshot, value), current);
                }
                while (current != snapshot);
            }
        }
    }

    public class ComClassManager
    {
        /// <summary>
        /// Filled by ComObjectFactory constructors and enumerated by InitializeFactories and
        /// CleanUp; it has no locking of its own.
        /// </summary>
        List<ComObjectFactory> factoryList = new List<ComObjectFactory>();

        public ComClassManager()
        {
        }

        public void AddObjectFactory(ComObjectFactory factory)
        {
            factoryList.Add(factory);
        }

        public void RemoveObjectFactory(ComObjectFactory factory)
        {
            factoryList.Remove(factory);
        }

        public List<ComObjectFactory> FactoryList
        {
            get
            {
                return factoryList;
            }
        }
    }

    /// <summary>
    /// ComVisible(false) keeps the factory itself out of COM registration; COM reaches it only
    /// through CoRegisterClassObject.
    /// </summary>
    [ComVisible(false)]
    public class ComObjectFactory : IClassFactory, IDisposable
    {

        private System.Type classType;
        private System.Guid classId;
        private int classObjectCookie;


        public ComObjectFactory(System.Type comClass, System.Guid classId, string className, System.Runtime.InteropServices.RegistrationConnectionType connectType)
        {
            this.classType = comClass;
            this.classId = classId;
            // -1 marks a factory that is not currently registered with COM.
            this.classObjectCookie = -1;

            ComServer.ComClassManager.AddObjectFactory(this);
        }

        ~ComObjectFactory()
        {
            // The finalizer passes false, so a registration is revoked only through an explicit
            // Dispose.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize( this );
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                RevokeClassObject();
            }
        }

        private void RevokeClassObject()
        {
            if (this.classObjectCookie != -1)
            {
                COMNative.CoRevokeClassObject(this.classObjectCookie);
                // Resetting the cookie makes a second Dispose skip the revoke.
                this.classObjectCookie = -1;
            }
        }

        public void RegisterClassObject() 
        {
            // A local server's factory, offered to every client until it is revoked.
            Marshal.ThrowExceptionForHR(COMNative.CoRegisterClassObject(ref this.classId, this, COMNative.CLSCTX_LOCAL_SERVER, COMNative.REGCLS_MULTIPLEUSE, out this.classObjectCookie));
        }

        public int LockServer(bool flock) 
        {
            int result = 0;

            // LockServer(true) increments the shared count and LockServer(false) decrements it,
            // possibly firing LastRelease; the method always returns 0.
            ComServer.CountObject(flock);

            return result;
        }

        public int CreateInstance([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] object pUnkOuter, Guid riid, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out object ppvObject)
        {
            Trace.WriteLine("Dispatch pUnkOuter=");

            int result = 0;

            // Set first so that every rejected request hands back no object.
            ppvObject = null;

            if (pUnkOuter != null)
            {
                // Aggregation is refused. The thrown HRESULT is passed back to the COM caller by
                // the interop layer.
                Marshal.ThrowExceptionForHR(COMNative.CLASS_E_NOAGGREGATION);
            }

            // Only the class's own id, IUnknown or IDispatch are served; any other interface id
            // gets E_NOINTERFACE.
            if ((riid == classId) || (riid == new Guid(COMNative.IID_IUnknown)) || (riid == new Guid(COMNative.IID_IDispatch)))
            {
                // GetConstructor with an empty Type array finds only a public parameterless
                // instance constructor.
                System.Reflection.ConstructorInfo result_constructorInfo = classType.GetConstructor(new Type[0]);
                if (result_constructorInfo != null)
                {
                    ppvObject = result_constructorInfo.Invoke(new object[0]);
                }
                else
                {
                    // A class without that constructor is reported as E_NOINTERFACE too.
                    Marshal.ThrowExceptionForHR(COMNative.E_NOINTERFACE);
                }
            }
            else
            {
                Marshal.ThrowExceptionForHR(COMNative.E_NOINTERFACE);
            }

            // 0 is S_OK, returned only when ppvObject holds a new instance.
            return result;
        }
    }

}
