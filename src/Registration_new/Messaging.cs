using System;
using System.Reflection;
using MonoMac.ObjCRuntime;

namespace Registration_new
{
	/// <summary>
	/// The message-send helpers that the binding generator writes beside this part's bindings (RegisterCtl,
	/// RegisterCtlDelegate): one per return and argument shape. Their sends go to the Objective-C runtime's
	/// objc_msgSend, which under this source is the stand-in runtime of stubs/MonoMac.
	/// </summary>
	static class Messaging
	{
		internal static readonly Assembly ThisAssembly = typeof (Messaging).Assembly;

		public static IntPtr IntPtr_objc_msgSend (IntPtr receiver, IntPtr selector)
		{
			return (IntPtr) LibObjC.FromNative (LibObjC.objc_msgSend (receiver, selector), typeof (IntPtr));
		}

		public static IntPtr IntPtr_objc_msgSendSuper (IntPtr receiver, IntPtr selector)
		{
			return (IntPtr) LibObjC.FromNative (LibObjC.objc_msgSendSuper (receiver, selector), typeof (IntPtr));
		}

		public static bool bool_objc_msgSend (IntPtr receiver, IntPtr selector)
		{
			return (bool) LibObjC.FromNative (LibObjC.objc_msgSend (receiver, selector), typeof (bool));
		}

		public static bool bool_objc_msgSendSuper (IntPtr receiver, IntPtr selector)
		{
			return (bool) LibObjC.FromNative (LibObjC.objc_msgSendSuper (receiver, selector), typeof (bool));
		}

		public static void void_objc_msgSend (IntPtr receiver, IntPtr selector)
		{
			LibObjC.objc_msgSend (receiver, selector);
		}

		public static void void_objc_msgSendSuper (IntPtr receiver, IntPtr selector)
		{
			LibObjC.objc_msgSendSuper (receiver, selector);
		}

		public static void void_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1)
		{
			LibObjC.objc_msgSend (receiver, selector, arg1);
		}

		public static void void_objc_msgSendSuper_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1)
		{
			LibObjC.objc_msgSendSuper (receiver, selector, arg1);
		}

		public static void void_objc_msgSend_bool (IntPtr receiver, IntPtr selector, bool arg1)
		{
			LibObjC.objc_msgSend (receiver, selector, arg1);
		}

		public static void void_objc_msgSendSuper_bool (IntPtr receiver, IntPtr selector, bool arg1)
		{
			LibObjC.objc_msgSendSuper (receiver, selector, arg1);
		}
	}
}
