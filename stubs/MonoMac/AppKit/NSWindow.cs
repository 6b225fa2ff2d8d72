// Stand-in for MonoMac.AppKit's windows and alerts. The window layer (Native/Transface.cs) makes
// them; each prints what is done to it. An alert's modal run waits for the typed "answer <button>"
// (1 the default button, 0 the alternate, -1 the other).
using System;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
	public class NSWindowDelegate : NSObject
	{
	}

	public class NSWindow : NSObject
	{
		readonly string name;

		internal NSWindow (string name)
		{
			this.name = name;
		}

		public event EventHandler WillClose;

		public NSWindow AttachedSheet {
			get { return NSApplication.SharedApplication.SheetOf (this); }
		}

		public void MakeKeyAndOrderFront (NSObject sender)
		{
			Print ("makeKeyAndOrderFront:");
		}

		public void OrderOut (NSObject sender)
		{
			Print ("orderOut:");
		}

		/// <summary>WillClose's sender is the notification, whose Object is this window.</summary>
		public void Close ()
		{
			Print ("close");
			var willClose = WillClose;
			if (willClose != null)
				willClose (new NSNotification (this), EventArgs.Empty);
		}

		internal void Print (string message)
		{
			Console.WriteLine ("{0}: {1}", name, message);
		}

		public override string ToString ()
		{
			return name;
		}
	}

	public enum NSAlertButtonReturn
	{
		DefaultReturn = 1,
	}

	public class NSAlert : NSObject
	{
		readonly string name;

		internal NSAlert (string name)
		{
			this.name = name;
		}

		public int RunModal ()
		{
			Console.WriteLine ("{0}: runModal, waiting for: answer <button>", name);
			return NSApplication.SharedApplication.RunModal (null);
		}

		public int RunSheetModal (NSWindow window)
		{
			Console.WriteLine ("{0}: sheet on {1}, waiting for: answer <button>", name, window);
			return NSApplication.SharedApplication.RunModal (null);
		}

		public override string ToString ()
		{
			return name;
		}
	}

	public class NSImage : NSObject
	{
	}
}
