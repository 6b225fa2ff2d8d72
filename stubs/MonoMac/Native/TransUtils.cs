// Stand-in for the product's native helper class TransUtils, which src/MobileTrans/UI/TransUtils.cs
// binds; it answers class messages. The messages that the program sends: the single-instance check and
// percent coding.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace MonoMac.Native
{
	[Register ("TransUtils")]
	sealed class TransUtilsNative
	{
		/// <summary>
		/// Quits when another running process of this program, installed in the same folder, wrote its id in
		/// the instance file in the temporary folder.
		/// </summary>
		[Export ("runOneInstance")]
		static void RunOneInstance ()
		{
			var program = (Assembly.GetEntryAssembly () ?? typeof (TransUtilsNative).Assembly).GetName ().Name;
			var folder = AppDomain.CurrentDomain.BaseDirectory.Aggregate (17u, (hash, c) => hash * 31 + c);
			var path = Path.Combine (Path.GetTempPath (), string.Format ("{0}-{1:x8}.instance", program, folder));
			var self = Process.GetCurrentProcess ().Id;
			int other;
			if (File.Exists (path) && int.TryParse (File.ReadAllText (path), out other) && other != self && IsRunning (other)) {
				Console.WriteLine ("TransUtils: {0} already runs as process {1}; this one quits", program, other);
				NSApplication.SharedApplication.Terminate (null);
				return;
			}
			File.WriteAllText (path, self.ToString ());
		}

		static bool IsRunning (int processId)
		{
			try {
				return !Process.GetProcessById (processId).HasExited;
			} catch (ArgumentException) {
				return false;
			}
		}

		[Export ("addingPercentEncoding:")]
		static string AddingPercentEncoding (string text)
		{
			return Uri.EscapeDataString (text);
		}

		[Export ("removingPercentEncoding:")]
		static string RemovingPercentEncoding (string text)
		{
			return Uri.UnescapeDataString (text);
		}
	}
}
