// Stand-in for the product's native helper classes that 017_Product/src/Product/Helper binds:
// WSHPHelper, the shared helper that keeps the program's usage counts for upload and checks a
// registration online, and WSHPSuiteInfo, the server's suite (advert) info. The usage counts are kept
// in memory for this run and printed as they are counted. There is no server: nothing is uploaded, the
// online registration check cannot reach it and answers NO, and there is no suite info.
using System;
using System.Collections.Generic;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.Native
{
	[Register ("WSHPHelper")]
	sealed class WSHPHelperNative : IForwarding
	{
		static readonly object gate = new object ();
		static IntPtr shared;
		readonly Dictionary<string, int> counts = new Dictionary<string, int> ();

		[Export ("share")]
		static IntPtr Share ()
		{
			lock (gate) {
				if (shared == IntPtr.Zero)
					shared = Runtime.Add (new WSHPHelperNative ());
				return shared;
			}
		}

		[Export ("commIncreaseDataCollect:key:")]
		void CommIncreaseDataCollect (string target, string key)
		{
			Count ("commIncreaseDataCollect:key:", target, key);
		}

		[Export ("autoCreatedIncreaseDataCollect:key:")]
		void AutoCreatedIncreaseDataCollect (string target, string key)
		{
			Count ("autoCreatedIncreaseDataCollect:key:", target, key);
		}

		void Count (string selector, string target, string key)
		{
			int count;
			lock (counts) {
				var name = selector + " \"" + target + "\" \"" + key + "\"";
				counts.TryGetValue (name, out count);
				counts [name] = ++count;
				Console.WriteLine ("WSHPHelper: {0}: {1}", name, count);
			}
		}

		[Export ("customStringDataCollect:value:")]
		void CustomStringDataCollect (string target, string value)
		{
			Console.WriteLine ("WSHPHelper: customStringDataCollect:value: \"{0}\" \"{1}\"", target, value);
		}

		[Export ("RegCheck:version:email:langID:checkType:")]
		bool RegCheck (string productID, string version, string email, string langID, int checkType)
		{
			Console.WriteLine ("WSHPHelper: RegCheck:version:email:langID:checkType: \"{0}\": the registration server cannot be reached", email);
			return false;
		}

		/// <summary>The other messages (start, stop, upload, settings, suite info): printed; they answer nil or NO.</summary>
		public object Forward (IntPtr self, string selector, object [] args)
		{
			Console.WriteLine ("WSHPHelper: {0}", selector);
			return selector == "init" ? (object) self : null;
		}
	}

	[Register ("WSHPSuiteInfo")]
	sealed class WSHPSuiteInfoNative : IForwarding
	{
		string url;
		int width, height;

		public object Forward (IntPtr self, string selector, object [] args)
		{
			if (selector == "initWithDate:width:height:") {
				url = NSString.FromHandle ((IntPtr) args [0]);
				width = (int) args [1];
				height = (int) args [2];
			} else if (selector != "init")
				throw new InvalidOperationException ("-[WSHPSuiteInfo " + selector + "]: unrecognized selector");
			return self;
		}

		[Export ("URL")]
		string URL ()
		{
			return url;
		}

		[Export ("width")]
		int Width ()
		{
			return width;
		}

		[Export ("height")]
		int Height ()
		{
			return height;
		}
	}
}
