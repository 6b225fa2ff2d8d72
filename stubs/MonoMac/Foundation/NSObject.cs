// Stand-in for MonoMac.Foundation.NSObject and its helpers: every object has a handle in the
// stand-in Objective-C runtime (ObjCRuntime/Runtime.cs); main-thread calls go to the main loop that
// NSApplication.Main runs.
using System;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;

namespace MonoMac.Foundation
{
	public delegate void NSAction ();

	public sealed class NSObjectFlag
	{
		public static readonly NSObjectFlag Empty = new NSObjectFlag ();

		NSObjectFlag ()
		{
		}
	}

	public class NSObject : IDisposable
	{
		IntPtr handle;

		public NSObject ()
		{
			handle = Runtime.Alloc (this);
		}

		public NSObject (NSObjectFlag flag)
		{
			handle = Runtime.Alloc (this);
		}

		public NSObject (IntPtr handle)
		{
			this.handle = handle;
			Runtime.Adopt (handle, this);
		}

		public IntPtr Handle {
			get { return handle; }
		}

		/// <summary>The stand-in runtime has no separate superclass dispatch: sends to this go to the object itself.</summary>
		public IntPtr SuperHandle {
			get { return handle; }
		}

		public bool IsDirectBinding { get; protected set; }

		public virtual IntPtr ClassHandle {
			get { return Class.GetHandle (GetType ()); }
		}

		protected void InitializeHandle (IntPtr handle, string initSelector)
		{
			if (handle == IntPtr.Zero)
				throw new Exception (string.Format ("Could not initialize an instance of {0}: its native {1} answered nil.", GetType (), initSelector));
			if (handle != this.handle) {
				this.handle = handle;
				Runtime.Adopt (handle, this);
			}
		}

		public void InvokeOnMainThread (NSAction action)
		{
			NSApplication.Invoke (action, true);
		}

		public void BeginInvokeOnMainThread (NSAction action)
		{
			NSApplication.Invoke (action, false);
		}

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing)
		{
			Runtime.Release (handle);
		}
	}

	public class NSAutoreleasePool : NSObject
	{
	}

	public class NSString : NSObject
	{
		readonly string text;

		public NSString (string text)
		{
			this.text = text;
		}

		public static IntPtr CreateNative (string text)
		{
			return text == null ? IntPtr.Zero : new NSString (text).Handle;
		}

		public static void ReleaseNative (IntPtr handle)
		{
			Runtime.Release (handle);
		}

		public static string FromHandle (IntPtr handle)
		{
			var value = Runtime.ObjectAt (handle) as NSString;
			return value == null ? null : value.text;
		}

		public static explicit operator string (NSString value)
		{
			return value == null ? null : value.text;
		}

		public override string ToString ()
		{
			return text;
		}
	}

	public class NSNotification : NSObject
	{
		internal NSNotification (NSObject obj)
		{
			Object = obj;
		}

		public NSObject Object { get; private set; }
	}

	public class NSDate : NSObject
	{
	}

	public class NSThread : NSObject
	{
	}

	public class NSCoder : NSObject
	{
	}
}
