// Stand-in for MonoMac.AppKit.NSApplication and NSApplicationDelegate: NSApplication.Main tells
// the delegate that the application has launched, then runs the main loop on the calling thread;
// InvokeOnMainThread and BeginInvokeOnMainThread post to that loop. A modal window, an alert or a
// sheet's modal run is a nested run of the same loop, which StopModalWithCode ends (the window
// layer's typed "answer" does that). Terminate ends every run, and NSApplication.Main returns.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.AppKit
{
	public class NSApplicationDelegate : NSObject
	{
		[Export ("applicationDidFinishLaunching:")]
		public virtual void FinishedLaunching (NSObject notification)
		{
		}
	}

	public class NSApplication : NSObject
	{
		/// <summary>The codes a modal run answers when Terminate ends it, and that EndSheet(sheet) gives.</summary>
		const int AbortResponse = -1001, StopResponse = -1000;

		static readonly object gate = new object ();
		static readonly BlockingCollection<Action> posted = new BlockingCollection<Action> ();
		static NSApplication shared;
		static Thread mainThread;
		static volatile bool running;

		readonly Stack<ModalSession> modal = new Stack<ModalSession> ();
		readonly Dictionary<NSWindow, Sheet> sheets = new Dictionary<NSWindow, Sheet> ();
		volatile bool terminated;

		NSApplication ()
		{
		}

		public static NSApplication SharedApplication {
			get {
				lock (gate)
					return shared ?? (shared = new NSApplication ());
			}
		}

		public NSApplicationDelegate Delegate { get; set; }

		public NSWindow ModalWindow {
			get { return modal.Count > 0 ? modal.Peek ().Window : null; }
		}

		public static void Init ()
		{
			mainThread = Thread.CurrentThread;
		}

		public static void Main (string [] args)
		{
			var app = SharedApplication;
			mainThread = Thread.CurrentThread;
			app.terminated = false;
			running = true;
			try {
				if (app.Delegate != null)
					app.Delegate.FinishedLaunching (new NSNotification (app));
				app.Run (() => false);
			} finally {
				running = false;
			}
		}

		public void Terminate (NSObject sender)
		{
			terminated = true;
			Post (() => { });
		}

		public int RunModalForWindow (NSWindow window)
		{
			return RunModal (window);
		}

		public void StopModalWithCode (int returnCode)
		{
			if (modal.Count > 0)
				modal.Peek ().Code = returnCode;
			Post (() => { });
		}

		public void BeginSheet (NSWindow sheet, NSWindow docWindow)
		{
			BeginSheet (sheet, docWindow, null, null, IntPtr.Zero);
		}

		public void BeginSheet (NSWindow sheet, NSWindow docWindow, NSObject modalDelegate, Selector didEndSelector, IntPtr contextInfo)
		{
			sheets [sheet] = new Sheet { Parent = docWindow, Delegate = modalDelegate, DidEnd = didEndSelector, Context = contextInfo };
			sheet.Print ("sheet on " + docWindow);
		}

		public void EndSheet (NSWindow sheet)
		{
			EndSheet (sheet, StopResponse);
		}

		/// <summary>Sends the sheet's did-end selector, as given to BeginSheet, to its delegate.</summary>
		public void EndSheet (NSWindow sheet, int returnCode)
		{
			Sheet ended;
			if (!sheets.TryGetValue (sheet, out ended))
				return;
			sheets.Remove (sheet);
			sheet.Print ("sheet ended " + returnCode);
			if (ended.Delegate != null && ended.DidEnd != null)
				LibObjC.objc_msgSend (ended.Delegate.Handle, ended.DidEnd.Handle, sheet.Handle, returnCode, ended.Context);
		}

		internal NSWindow SheetOf (NSWindow window)
		{
			return sheets.FirstOrDefault (pair => pair.Value.Parent == window).Key;
		}

		/// <summary>Runs the main loop until the modal session ends; the window is null for an alert.</summary>
		internal int RunModal (NSWindow window)
		{
			var session = new ModalSession { Window = window };
			modal.Push (session);
			try {
				Run (() => session.Code.HasValue);
			} finally {
				modal.Pop ();
			}
			return session.Code ?? AbortResponse;
		}

		void Run (Func<bool> done)
		{
			while (!terminated && !done ()) {
				var action = posted.Take ();
				try {
					action ();
				} catch (Exception e) {
					Console.Error.WriteLine (e);
				}
			}
		}

		internal static void Post (Action action)
		{
			posted.Add (action);
		}

		/// <summary>Runs the action on the main loop; waiting, it runs in place on the main thread or while no loop runs.</summary>
		internal static void Invoke (NSAction action, bool wait)
		{
			if (!wait) {
				Post (() => action ());
				return;
			}
			if (!running || Thread.CurrentThread == mainThread) {
				action ();
				return;
			}
			using (var done = new ManualResetEventSlim ()) {
				Post (() => {
					try {
						action ();
					} finally {
						done.Set ();
					}
				});
				done.Wait ();
			}
		}

		sealed class ModalSession
		{
			public NSWindow Window;
			public int? Code;
		}

		sealed class Sheet
		{
			public NSWindow Parent;
			public NSObject Delegate;
			public Selector DidEnd;
			public IntPtr Context;
		}
	}
}
