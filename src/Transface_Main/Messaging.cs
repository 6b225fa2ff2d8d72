using System;
using System.Reflection;
using MonoMac.ObjCRuntime;

namespace Transface_Main
{
	/// <summary>
	/// The message-send helpers that the binding generator writes beside this part's bindings (TransUtils,
	/// TunesUtils): one per return and argument shape. Their sends go to the Objective-C runtime's
	/// objc_msgSend, which under this source is the stand-in runtime of stubs/MonoMac.
	/// </summary>
	static class Messaging
	{
		internal static readonly Assembly this_assembly = typeof (Messaging).Assembly;

		public static IntPtr IntPtr_objc_msgSend (IntPtr receiver, IntPtr selector)
		{
			return (IntPtr) LibObjC.FromNative (LibObjC.objc_msgSend (receiver, selector), typeof (IntPtr));
		}

		public static IntPtr IntPtr_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1)
		{
			return (IntPtr) LibObjC.FromNative (LibObjC.objc_msgSend (receiver, selector, arg1), typeof (IntPtr));
		}

		public static IntPtr IntPtr_objc_msgSendSuper (IntPtr receiver, IntPtr selector)
		{
			return (IntPtr) LibObjC.FromNative (LibObjC.objc_msgSendSuper (receiver, selector), typeof (IntPtr));
		}

		public static bool bool_objc_msgSend (IntPtr receiver, IntPtr selector)
		{
			return (bool) LibObjC.FromNative (LibObjC.objc_msgSend (receiver, selector), typeof (bool));
		}

		public static int int_objc_msgSend (IntPtr receiver, IntPtr selector)
		{
			return (int) LibObjC.FromNative (LibObjC.objc_msgSend (receiver, selector), typeof (int));
		}

		public static void void_objc_msgSend (IntPtr receiver, IntPtr selector)
		{
			LibObjC.objc_msgSend (receiver, selector);
		}

		public static void void_objc_msgSend_IntPtr_bool (IntPtr receiver, IntPtr selector, IntPtr arg1, bool arg2)
		{
			LibObjC.objc_msgSend (receiver, selector, arg1, arg2);
		}
	}
}
