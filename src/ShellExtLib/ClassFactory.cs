/*
 * Static support for a COM server: a shared registry of coclass registrars, a periodic timer that
 * forces garbage collection, helpers that write and remove CLSID keys under HKEY_CLASSES_ROOT, and
 * a process-wide lock count. CoClassBase instances lock on construction and unlock on dispose
 * through LockServer. When the count falls back to zero, the ShutdownOK event fires, and
 * StartGoAwayTimer can drop one more lock after a delay. SetFreeGlobalDataTimerInterval first
 * calls Process on every registered CoClassRegistrar and then replaces any earlier GC timer, so it
 * can be called repeatedly. DisposeRegistrations tears down the registrars and the timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using Microsoft.Win32;

namespace ShellExtLib
{
	public static class ClassFactory
	{
		/// <summary>
		/// Only one GC timer exists at a time; each interval change disposes the old one before
		/// creating the next.
		/// </summary>
		private static System.Threading.Timer FreeGlobalDataTimer;

		/// <summary>
		/// Timer callback that triggers a garbage collection
		/// </summary>
		public static void FreeGlobalData(Object state)
		{
            // Runs on a thread-pool thread every period milliseconds; state is always null, as
            // passed when the timer is created.
            GC.Collect();
        }

		public static bool SetUnTimePeriod(int period)
		{
			// Returns whether an -embedding or /embedding argument is on the command line,
			// independent of the interval change made next.
			bool rValue = IsInProductionMode();
			SetFreeGlobalDataTimerInterval(period);
			return rValue;
		}

		public static void SetUnTimePeriod()
		{
            // 20000 ms gives a collection every 20 seconds, the first one 20 seconds from now.
            SetFreeGlobalDataTimerInterval(20000);
        }

        public static void SetFreeGlobalDataTimerInterval(int period)
        {
            foreach (CoClassRegistrar entry in ClassFactory.COMServerRegistry.Registrations)
            {
                entry.Process();
            }

            // Disposing the previous timer first means repeated calls never leave two timers
            // forcing collections.
            if (FreeGlobalDataTimer != null)
                FreeGlobalDataTimer.Dispose();
            // Due time and period are both period, so with 5000 the first collection comes after 5
            // s and then every 5 s; a period of 0 fires once at once and never repeats.
            FreeGlobalDataTimer = new System.Threading.Timer(
                new TimerCallback(FreeGlobalData), // Delegate
                null,                      // State data
                period,                    // Initial timeout
                period);                   // Time between notifications
        }

		/// <summary>
		/// Determines if the object is running as an in proc or out of process object by
		/// checking whether an "embedding" argument was passed
		/// </summary>
		/// <returns>true if the COM object was created by OLE32</returns>
		public static bool IsInProductionMode()
		{
            string result = null;
            // The text after the switch name is discarded; only presence matters, and because the
            // match is by prefix, -EmbeddingXYZ also counts.
            return IsArgPresent("embedding", out result);
		}

		public static bool ResetUnTimePeriod()
		{
			return SetUnTimePeriod(20000);
		}

		public static void DisposeRegistrations()
		{
			// Registrars stay in the list after disposal; only their own cleanup runs here.
			foreach (CoClassRegistrar entry in COMServerRegistry.Registrations)
			{
				entry.Dispose();
			}

			// The field still refers to the disposed timer, so a later
			// SetFreeGlobalDataTimerInterval disposes it again before creating a new one.
			if (FreeGlobalDataTimer != null)
				FreeGlobalDataTimer.Dispose();
		}

		public static bool IsArgPresent(string argument, out string value)
		{
			// Both '-' and '/' count as switch prefixes, and names are compared without regard to
			// case.
			return IsArgPresent(argument, new char[] { '-', '/' }, true, out value);
		}

		private static bool IsArgPresent(string argument, char[] prefixes, bool ignoreCase, out string value)
		{
			List<char> prefixList = new List<char>(prefixes);
			// The first element is the program path; it only matches if it starts with a prefix
			// character.
			string[] args = Environment.GetCommandLineArgs();
			StringComparison comparison = StringComparison.CurrentCulture;
			if (ignoreCase)
				comparison = StringComparison.CurrentCultureIgnoreCase;

			foreach (string arg in args)
			{
				// Arguments without a leading prefix character are skipped.
				if (prefixList.IndexOf(arg[0]) >= 0)
				{
					// Drop the prefix character and any surrounding whitespace before comparing.
					string name = arg.Substring(1).Trim();
					// Prefix match: for argument "embedding", "/EmbeddingABC" gives name
					// "EmbeddingABC", which matches ignoring case, and value becomes "ABC". The
					// first matching argument wins.
					if (name.StartsWith(argument, comparison))
					{
						value = name.Substring(argument.Length);
						return true;
					}
				}
			}
			// With no match, the out value is an empty string, not null.
			value = String.Empty;
			return false;
		}

		#region AddRemove registry management

		public static void UnregisterClass(Guid clsid)
		{
			// The "B" format puts the GUID in braces, giving CLSID\{xxxxxxxx-xxxx-...}.
			string keyPath = @"CLSID\" + clsid.ToString(@"B");
			// DeleteSubKeyTree throws when the key is missing; the empty catch ignores that and
			// any other failure.
			try
			{
				Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(keyPath);
			}
			catch
			{
			}
			// The key is then recreated with only an empty default value, so the CLSID key still
			// exists afterwards.
			RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(keyPath);
			try
			{
				key.SetValue(@"", String.Empty);
			}
			finally
			{
				key?.Dispose();
			}
		}

		/// <summary>
		/// Replaces any existing CLSID key with a fresh one holding the description and a fixed set
		/// of values.
		/// </summary>
		public static void RegisterClass(Guid clsid, string name, bool InProc, bool Internal)
		{
			string keyPath = @"CLSID\" + clsid.ToString(@"B");

			try
			{
				Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(keyPath);
			}
			catch
			{
			}

			using (RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(keyPath))
			{
				// Classdescription
				key.SetValue(String.Empty, name);
				string cid = String.Empty;
				// Internal picks the fixed category identifier; otherwise ComponentCategoryId is
				// written as an empty string.
				if (Internal)
				{
					cid = "{5da4d6a0-941f-44c3-852f-d58529f36c5c}";
				}
				key.SetValue("ComponentCategoryId", cid);


				// InProc adds an empty InprocHandler32 value; otherwise the value is removed, and
				// DeleteValue with false does not throw when it is absent.
				if (InProc)
				{
					key.SetValue(@"InprocHandler32", String.Empty);
				}
				else
				{
					key.DeleteValue(@"InprocHandler32", false);
				}
				int LAA_as_interactive = 3;


				// IntPtr is 4 bytes in a 32-bit process, so AppID is stored as the DWORD 2 there
				// and as 3 in a 64-bit process.
				if (Marshal.SizeOf(typeof(IntPtr)) <= 4)
				{
					// 32 bit
					LAA_as_interactive = 2;
				}
				key.SetValue("AppID", LAA_as_interactive);

                key.SetValue("DisplayInGMPlayer", 1);
            }
		}

		/// <summary>
		/// Short form that recreates the key with the name as both the description and the ProgID
		/// value.
		/// </summary>
		public static void RegisterClass(Guid clsid, string name)
		{
			string keyPath = @"CLSID\" + clsid.ToString(@"B");

			try
			{
				Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(keyPath);
			}
			catch
			{
			}

			using (RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(keyPath))
			{
				// Classdescription
				key.SetValue(String.Empty, name);
                key.SetValue("ProgID", name);
			}
		}


		public static void RegisterClassID(Type t)
		{
			// Uses the type's own GUID, no category and no in-process handler.
			RegisterClassID(t, Guid.Empty, false);
		}

		public static void RegisterClassID(Type t, Guid subcategoryid, bool RegisterAsInproc)
		{
			// A null type throws ArgumentException before t.GUID is read.
			ValidateType(t, "t");
			RegisterClassID(t, t.GUID, subcategoryid, RegisterAsInproc);
		}

        /// <summary>
        /// Builds the CLSID entry for classId: InprocServer32 points at the assembly file, with an
        /// optional InprocHandler32 subkey, a LocalServer32 value holding the quoted path and an
        /// optional category. CreateSubKey opens the key if it already exists, so other values
        /// under it survive.
        /// </summary>
        public static void RegisterClassID(Type t, Guid classId, Guid subcategoryid, bool RegisterAsInproc)
        {
            using (RegistryKey RKmain = Registry.ClassesRoot.CreateSubKey(String.Format(@"CLSID\{0}", classId.ToString(@"B"))))
            {
                // Location is the loaded assembly's full file path, written as REG_EXPAND_SZ so
                // any environment variables in it expand when read.
                String filePath = Assembly.GetAssembly(t).Location;

                try
                {
                    // Deleting and then recreating InprocServer32 leaves no stale values under it.
                    RKmain.DeleteSubKeyTree("InprocServer32");
                }
                catch
                {
                }

                using (RegistryKey var = RKmain.CreateSubKey("InprocServer32"))
                {
                    var.SetValue(String.Empty, filePath, RegistryValueKind.ExpandString);
                }

                if (RegisterAsInproc)
                {
                    using (RegistryKey var = RKmain.CreateSubKey("InprocHandler32"))
                    {
                        var.SetValue("CLSID", 1, RegistryValueKind.DWord);
                        // Doubled braces in the format string produce literal braces, so
                        // C:\x\a.dll becomes {C:\x\a.dll}.
                        var.SetValue("", String.Format("{{{0}}}", filePath), RegistryValueKind.ExpandString);
                    }
                }
                else
                {
                    try
                    {
                        RKmain.DeleteSubKeyTree("InprocHandler32");
                    }
                    catch
                    {
                    }
                }

                // LocalServer32 is written as a value on the CLSID key itself, with the path in
                // quotes, e.g. "C:\x\a.dll".
                RKmain.SetValue("LocalServer32", String.Format("\"{0}\"", filePath), RegistryValueKind.ExpandString);
                // Guid.Empty means no category; any earlier Component Categories value is then
                // left as it is.
                if (subcategoryid != Guid.Empty)
                {
                    RKmain.SetValue("Component Categories", subcategoryid.ToString(@"B"));
                }
            }
        }

        /// <summary>
        /// Unregisters the class id
        /// </summary>
        /// <param name="t">Type</param>
        /// <param name="subcategoryid">Category to register as</param>
        /// <param name="RegisterAsInproc">True to register the class as an in-process DLL</param>
        public static void UnRegisterClassID(Type t, Guid subcategoryid, bool RegisterAsInproc)
        {
            ValidateType(t, "t");
            // Opens or creates the key from t.GUID and removes only InprocServer32. The handler,
            // LocalServer32 and category values are then written the same way as in
            // RegisterClassID, so the CLSID key itself stays.
            using (RegistryKey RKmain = Registry.ClassesRoot.CreateSubKey(String.Format(@"CLSID\{0}", t.GUID.ToString(@"B"))))
            {
                String filePath = Assembly.GetAssembly(t).Location;
                try
                {
                    RKmain.DeleteSubKeyTree("InprocServer32");
                }
                catch
                {
                }

                if (RegisterAsInproc)
                {
                    using (RegistryKey var = RKmain.CreateSubKey("InprocHandler32"))
                    {
                        var.SetValue("CLSID", 1, RegistryValueKind.DWord);
                        var.SetValue("", String.Format("{{{0}}}", filePath), RegistryValueKind.ExpandString);
                    }
                }
                else
                {
                    try
                    {
                        RKmain.DeleteSubKeyTree("InprocHandler32");
                    }
                    catch
                    {
                    }
                }

                RKmain.SetValue("LocalServer32", String.Format("\"{0}\"", filePath), RegistryValueKind.ExpandString);
                if (subcategoryid != Guid.Empty)
                {
                    RKmain.SetValue("Component Categories", subcategoryid.ToString(@"B"));
                }
            }
        }

        /// <summary>
        /// Unregisters the class id
        /// </summary>
        /// <param name="t">Type</param>
        /// <param name="subcategoryid">Category to register as</param>
        public static void UnRegisterClassID(Type t, Guid subcategoryid)
		{
            ValidateType(t, "t");
			// Removes only the InprocServer32 subkey and optionally writes the category; the CLSID
			// key and its other values remain.
			using (RegistryKey RKmain = Registry.ClassesRoot.CreateSubKey(String.Format(@"CLSID\{0}", t.GUID.ToString(@"B"))))
			{
				String filePath = Assembly.GetAssembly(t).Location;

                try
				{
					RKmain.DeleteSubKeyTree("InprocServer32");
				}
				catch
				{
				}

				if (subcategoryid != Guid.Empty)
				{
					RKmain.SetValue("Component Categories", subcategoryid.ToString(@"B"));
				}
			}
		}

        /// <summary>
        /// Unregister the class
        /// </summary>
        /// <param name="t">Type</param>
        public static void UnRegisterClassID(Type t)
		{
			ValidateType(t, "t");

            // Deletes the whole CLSID key tree. Any failure, such as the key being absent, goes to
            // trace output instead of being thrown.
            try
            {
                string subkey = String.Format(@"CLSID\{0}", t.GUID.ToString(@"B"));

                Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(subkey);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
        }
        
        /// <summary>
        /// Validates the type argument
        /// </summary>
        /// <param name="t">Type object</param>
        /// <param name="argumentName">Call stack variable</param>
        private static void ValidateType(Type t, string argumentName)
		{
			// Throws ArgumentException carrying argumentName as the parameter name.
			if (null == t)
				throw new ArgumentException("Type must exist", argumentName);
		}

		#endregion

		#region GO AWAY TIMER
		/// <summary>
		/// Process-wide lock count shared by LockServer, ClassCount and Count. LockServer changes
		/// it only through Interlocked calls, so concurrent COM threads do not lose updates.
		/// </summary>
		private static int _i;

		public static int LockServer(bool fLock)
		{
			int rValue;
			if (fLock)
			{
				// Locking returns the new count and never raises ShutdownOK.
				rValue = Interlocked.Increment(ref _i);
			}
			else
			{
				rValue = Interlocked.Decrement(ref _i);
				// Only the decrement that lands exactly on zero raises ShutdownOK. For example,
				// two objects give 2; releasing them gives 1 and then 0, which fires once. A
				// decrement from 0 to -1 does not fire.
				if (rValue==0)
					NotifyShutdownOK(EventArgs.Empty);
			}
			return rValue;
		}

		public static int ClassCount(bool fLock)
		{
			// Same as LockServer; the go-away timer uses it to drop a lock.
			return LockServer(fLock);
		}

		/// <summary>
		/// Go away timer
		/// </summary>
		/// <param name="timeMs">The time ms.</param>
		public static void StartGoAwayTimer(int timeMs)
		{
			// Each call creates a fresh one-shot timer. With AutoReset false it fires once after
			// timeMs milliseconds, and several calls give several independent decrements.
			System.Timers.Timer t = new System.Timers.Timer();
			t.AutoReset = false;
			t.Interval = timeMs;
			t.Elapsed += new ElapsedEventHandler(t_Elapsed);
			t.Start();
		}

		/// <summary>
		/// Handles the Elapsed event of the t control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
		private static void t_Elapsed(object sender, ElapsedEventArgs e)
		{
			System.Timers.Timer t = (System.Timers.Timer)sender;
			// The timer disposes itself and then drops one lock. That can bring the count to zero
			// and raise ShutdownOK on the timer's thread.
			t.Dispose();
			ClassCount(false);
		}


		/// <summary>
		/// Notifies the shutdown OK.
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private static void NotifyShutdownOK(EventArgs e)
		{
			// Copying the delegate to a local keeps it from turning null between the check and the
			// call if the last handler unsubscribes on another thread.
			EventHandler eventHandler = ShutdownOK;
			if (eventHandler != null) eventHandler(null, e);
		}

		#region Accessors
        /// <summary>
        /// Single registry shared across the process; CoClassRegistrar constructors add themselves
        /// to it.
        /// </summary>
        static COMServerDataManager comRegistry = new COMServerDataManager();
        /// <summary>
        /// Gets the COM server registry.
        /// </summary>
        /// <value>The COM server registry.</value>
        public static COMServerDataManager COMServerRegistry
        {
            get { return comRegistry; }
        }

		/// <summary>
		/// Gets the count.
		/// </summary>
		/// <value>The count.</value>
		public static int Count
		{
			get { return _i; }
		}
		#endregion

		#region Events
		/// <summary>
		/// Event raised when the lock count goes zero from 1
		/// </summary>
		public static event EventHandler ShutdownOK;
		#endregion

		#endregion
	}
}
