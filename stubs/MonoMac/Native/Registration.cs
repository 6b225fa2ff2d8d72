// Stand-in for the product's native registration classes: IMRegisterMgr, the registration store that
// 027_ProductRegistrationManager/src/IMRegisterMgr.cs binds, and RegisterCtl, the register and about
// window that 028_Embedded/src/Product/Registration/RegisterCtl.cs binds. Registration is not rebuilt:
// the store always answers unregistered and refuses every email and code, and its trial days and counts
// are those of a fresh unregistered install, held for this run. The window prints each message it
// receives and takes no code.
using System;
using System.Collections.Generic;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.Native
{
	[Register ("IMRegisterMgr")]
	sealed class IMRegisterMgrNative
	{
		static readonly object gate = new object ();
		// Installed now: the first day of the trial.
		static readonly DateTime installed = DateTime.Now;
		static int outDays;
		static readonly Dictionary<string, int> limits = new Dictionary<string, int> ();
		static readonly Dictionary<string, int> used = new Dictionary<string, int> ();

		[Export ("isRegistered")]
		bool IsRegistered ()
		{
			return false;
		}

		[Export ("regEmail")]
		string RegEmail ()
		{
			return null;
		}

		[Export ("regSN")]
		string RegSN ()
		{
			return null;
		}

		[Export ("registerEmail:sn:")]
		bool RegisterEmail (string email, string sn)
		{
			Console.WriteLine ("IMRegisterMgr: registerEmail:sn: \"{0}\": refused, the registration store is a stand-in", email);
			return false;
		}

		[Export ("verifySN:sn:")]
		bool VerifySN (string email, string sn)
		{
			Console.WriteLine ("IMRegisterMgr: verifySN:sn: \"{0}\": refused, the registration store is a stand-in", email);
			return false;
		}

		/// <summary>The trial's days, as SetOutDays: gave them, less the days since this install.</summary>
		[Export ("remainDays")]
		int RemainDays ()
		{
			lock (gate)
				return Math.Max (0, outDays - (DateTime.Now - installed).Days);
		}

		[Export ("SetOutDays:")]
		void SetOutDays (int days)
		{
			lock (gate)
				outDays = days;
		}

		[Export ("initLimitCout:forKey:")]
		void InitLimitCount (int count, string key)
		{
			lock (gate)
				limits [key] = count;
		}

		[Export ("increaseUsedCountForKey:")]
		void IncreaseUsedCountForKey (string key)
		{
			lock (gate)
				used [key] = Count (used, key) + 1;
		}

		/// <summary>The limit initLimitCout:forKey: set for the key, less the uses counted this run.</summary>
		[Export ("remainCountForKey:")]
		int RemainCountForKey (string key)
		{
			lock (gate)
				return Math.Max (0, Count (limits, key) - Count (used, key));
		}

		static int Count (Dictionary<string, int> counts, string key)
		{
			int count;
			return counts.TryGetValue (key, out count) ? count : 0;
		}
	}

	[Register ("RegisterCtl")]
	sealed class RegisterCtlNative : IForwarding
	{
		IntPtr registerDelegate;

		public object Forward (IntPtr self, string selector, object [] args)
		{
			Console.WriteLine ("RegisterCtl: {0}", selector);
			switch (selector) {
			case "init":
				return self;
			case "setDelegate:":
				registerDelegate = (IntPtr) args [0];
				return null;
			case "delegate":
				return registerDelegate;
			}
			// The window takes no code: its other getters answer nil or NO.
			return null;
		}
	}
}
