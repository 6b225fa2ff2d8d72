// Stand-in for the product's native window layer: the Objective-C class Transface that
// src/MobileTrans/UI/TransAPI.cs binds. It prints each message it receives with its arguments,
// answers its window getters with windows and its alerts with alerts, and reads typed commands on
// standard input, one a line, which it hands to its delegate (or its collect delegate) as the
// native buttons would. README.md lists the commands. It answers transferLimitTimes, the device limit,
// with 5, the limit that the program's alerts are named for (kTransferAlertID_TransLimit5thDeviceTip,
// ...6thDeviceTip); no typed command changes it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.Native
{
	[Register ("Transface")]
	sealed class TransfaceWindowLayer : IForwarding
	{
		static readonly string [] windowGetters = {
			"androidAuthorizeTipWindow", "androidRecommendationWindow", "androidReconnectTipWindow", "connectWindow",
			"InstallDeamonWindow", "iOSRecommendationWindow", "LGPTPWindow", "transferWindow", "trialLimitWindow",
			"USBDebugTipWindow",
		};
		const int transferLimitTimes = 5;

		readonly Dictionary<string, NSWindow> windows = new Dictionary<string, NSWindow> ();
		// What the getters answer, as set by the typed "set <selector> <value>".
		readonly Dictionary<string, object> answers = new Dictionary<string, object> ();
		IntPtr uiDelegate, collectDelegate;

		public object Forward (IntPtr self, string selector, object [] args)
		{
			Console.WriteLine ("Transface: {0}", Describe (selector, args));
			switch (selector) {
			case "init":
				StartReading ();
				return self;
			case "setDelegate:":
				uiDelegate = (IntPtr) args [0];
				return null;
			case "setCollectDelegate:":
				collectDelegate = (IntPtr) args [0];
				return null;
			case "transferLimitTimes":
				return transferLimitTimes;
			}
			if (windowGetters.Contains (selector))
				return Window (selector);
			if (selector.Contains ("Alert:"))
				return new NSAlert ("alert " + Describe (selector, args));
			object answer;
			answers.TryGetValue (selector, out answer);
			return answer;
		}

		NSWindow Window (string name)
		{
			NSWindow window;
			if (!windows.TryGetValue (name, out window))
				windows [name] = window = new NSWindow (name);
			return window;
		}

		void StartReading ()
		{
			var input = Console.In;
			new Thread (() => {
				string line;
				while ((line = input.ReadLine ()) != null) {
					var command = line;
					NSApplication.Post (() => Command (command));
				}
				// The end of the input quits, as the typed "quit" does.
				NSApplication.Post (() => NSApplication.SharedApplication.Terminate (null));
			}) { IsBackground = true, Name = "Transface input" }.Start ();
		}

		void Command (string line)
		{
			var words = Regex.Matches (line, "\"([^\"]*)\"|\\S+").Cast<Match> ().Select (m => m.Groups [1].Success ? m.Groups [1].Value : m.Value).ToList ();
			if (words.Count == 0)
				return;
			var app = NSApplication.SharedApplication;
			switch (words [0]) {
			case "quit":
				app.Terminate (null);
				return;
			case "answer":
				app.StopModalWithCode (int.Parse (words [1], CultureInfo.InvariantCulture));
				return;
			case "set":
				if (words [1] == "transferLimitTimes") {
					Console.WriteLine ("Transface: transferLimitTimes is the device limit, {0}; no command changes it", transferLimitTimes);
					return;
				}
				int number;
				answers [words [1]] = int.TryParse (words [2], out number) ? (object) number : words [2];
				return;
			case "close":
				Window (words [1]).Close ();
				return;
			}
			var selector = words [0];
			var target = Runtime.Answering (uiDelegate, selector) != null ? uiDelegate : collectDelegate;
			var method = Runtime.Answering (target, selector);
			if (method == null) {
				Console.WriteLine ("Transface: {0} does not answer {1}", Runtime.ClassName (uiDelegate), selector);
				return;
			}
			var parameters = method.GetParameters ();
			if (parameters.Length != words.Count - 1) {
				Console.WriteLine ("Transface: {0} takes {1}", selector, string.Join (" ", parameters.Select (p => p.ParameterType.Name)));
				return;
			}
			var args = parameters.Select ((p, i) => Parse (words [i + 1], p.ParameterType)).ToArray ();
			Console.WriteLine ("Transface -> {0}: {1}", Runtime.ClassName (target), Describe (selector, args));
			var result = LibObjC.objc_msgSend (target, Selector.GetHandle (selector), args);
			if (method.ReturnType != typeof (void))
				Console.WriteLine ("Transface <- {0}", Describe (result));
		}

		/// <summary>A typed word as the native value of a delegate method's parameter.</summary>
		object Parse (string word, Type type)
		{
			int number;
			if (type.IsEnum)
				return int.TryParse (word, out number) ? number : Convert.ToInt32 (Enum.Parse (type, word, true));
			if (type == typeof (bool))
				return word == "1" || string.Equals (word, "yes", StringComparison.OrdinalIgnoreCase) || string.Equals (word, "true", StringComparison.OrdinalIgnoreCase);
			if (type == typeof (string) || type == typeof (NSString))
				return NSString.CreateNative (word);
			if (type == typeof (NSWindow))
				return Window (word).Handle;
			var items = word.Split (new [] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (type == typeof (NSArray)) {
				var array = new NSMutableArray ();
				foreach (var item in items)
					array.Add (new NSString (item));
				return array.Handle;
			}
			if (type == typeof (NSDictionary)) {
				var pairs = items.Select (item => item.Split (new [] { '=' }, 2)).ToArray ();
				return NSDictionary.FromObjectsAndKeys (pairs.Select (p => (NSObject) new NSString (p.Length > 1 ? p [1] : "")).ToArray (),
					pairs.Select (p => (NSObject) new NSString (p [0])).ToArray ()).Handle;
			}
			return Convert.ChangeType (word, type, CultureInfo.InvariantCulture);
		}

		static string Describe (string selector, object [] args)
		{
			return args.Length == 0 ? selector : selector + " " + string.Join (" ", args.Select (Describe));
		}

		static string Describe (object value)
		{
			if (!(value is IntPtr))
				return Convert.ToString (value, CultureInfo.InvariantCulture);
			var handle = (IntPtr) value;
			var target = Runtime.ObjectAt (handle);
			if (handle == IntPtr.Zero)
				return "nil";
			if (target is NSString)
				return "\"" + target + "\"";
			if (target is NSArray)
				return "(" + string.Join (", ", ((NSArray) target).Items.Select (item => Describe (item.Handle))) + ")";
			if (target is NSDictionary)
				return "{" + string.Join ("; ", ((NSDictionary) target).Pairs.Select (p => Describe (p.Key.Handle) + " = " + Describe (p.Value.Handle))) + "}";
			if (target is NSWindow || target is NSAlert)
				return target.ToString ();
			return "<" + Runtime.ClassName (handle) + ">";
		}
	}
}
