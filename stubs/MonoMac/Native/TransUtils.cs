// Stand-in for the product's native helper classes TransUtils and TunesUtils, which
// 032_MobileTransUI/src/TransUtils.cs and TunesUtils.cs bind; they answer class messages. Of
// TransUtils, the messages whose work can be done here: the single-instance check, percent coding
// and the registration warning. TunesUtils holds iTunes' auto-sync switch for this run, as there is
// no iTunes here.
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

		[Export ("warnRegistration:exitApplication:")]
		static void WarnRegistration (string message, bool exitApplication)
		{
			Console.WriteLine ("TransUtils: warnRegistration: \"{0}\"", message);
			if (exitApplication)
				NSApplication.SharedApplication.Terminate (null);
		}
	}

	[Register ("TunesUtils")]
	sealed class TunesUtilsNative
	{
		static bool autoSyncOpened = true;

		[Export ("openiTunesAutoSync")]
		static void OpeniTunesAutoSync ()
		{
			autoSyncOpened = true;
		}

		[Export ("closeiTunesAutoSync")]
		static void CloseiTunesAutoSync ()
		{
			autoSyncOpened = false;
		}

		[Export ("isiTunesAutoSyncOpened")]
		static bool IsiTunesAutoSyncOpened ()
		{
			return autoSyncOpened;
		}
	}
}
