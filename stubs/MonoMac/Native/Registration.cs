// Stand-in for the product's native registration classes: IMRegisterMgr, the registration store that
// src/Product/Registration/Manager/IMRegisterMgr.cs binds, and RegisterCtl, the register and about
// window that src/Product/Registration/RegisterCtl.cs binds. Registration is not rebuilt:
// the store always answers unregistered, refuses every email and code and has no trial days left. The
// window prints each message it receives and takes no code.
using System;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.Native
{
	[Register ("IMRegisterMgr")]
	sealed class IMRegisterMgrNative
	{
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

		/// <summary>No trial days are given to this store: none remain.</summary>
		[Export ("remainDays")]
		int RemainDays ()
		{
			return 0;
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
