// Stand-in for MonoMac.ObjCRuntime.Selector and Class: selector and class handles from the
// stand-in runtime.
using System;
using System.Collections.Generic;

namespace MonoMac.ObjCRuntime
{
	public class Selector
	{
		static readonly Dictionary<string, IntPtr> handles = new Dictionary<string, IntPtr> ();
		static readonly Dictionary<IntPtr, string> names = new Dictionary<IntPtr, string> ();

		public static readonly IntPtr Init = GetHandle ("init");

		public Selector (string name)
		{
			Handle = GetHandle (name);
		}

		public IntPtr Handle { get; private set; }

		public static IntPtr GetHandle (string name)
		{
			lock (handles) {
				IntPtr handle;
				if (!handles.TryGetValue (name, out handle)) {
					handles [name] = handle = Runtime.NewHandle ();
					names [handle] = name;
				}
				return handle;
			}
		}

		internal static string NameOf (IntPtr handle)
		{
			string name;
			lock (handles)
				return names.TryGetValue (handle, out name) ? name : null;
		}
	}

	public class Class
	{
		/// <summary>The class registered under that Objective-C name, or nil.</summary>
		public static IntPtr GetHandle (string name)
		{
			return Runtime.ClassNamed (name);
		}

		internal static IntPtr GetHandle (Type type)
		{
			return Runtime.ClassOf (type);
		}
	}
}
