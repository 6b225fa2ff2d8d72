// Stand-in for the product's native helper class that src/Product/Helper binds: WSHPHelper,
// the shared helper that keeps the program's usage counts for upload. The usage counts are kept in memory
// for this run and printed as they are counted. There is no server: nothing is uploaded.
using System;
using System.Collections.Generic;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.Native
{
	[Register ("WSHPHelper")]
	sealed class WSHPHelperNative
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
	}
}
