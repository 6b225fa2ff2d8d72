using System;
using System.Reflection;
using MonoMac.ObjCRuntime;

namespace ProductHelper_new
{
	/// <summary>
	/// The message-send helpers that the binding generator writes beside this part's bindings (WSHPHelper,
	/// WSHPSuiteInfo, CBSRegCheckerDelegate): one per return and argument shape. Their sends go to the
	/// Objective-C runtime's objc_msgSend, which under this source is the stand-in runtime of
	/// stubs/MonoMac.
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

		public static IntPtr IntPtr_objc_msgSend_IntPtr_int_int (IntPtr receiver, IntPtr selector, IntPtr arg1, int arg2, int arg3)
		{
			return (IntPtr) LibObjC.FromNative (LibObjC.objc_msgSend (receiver, selector, arg1, arg2, arg3), typeof (IntPtr));
		}

		public static IntPtr IntPtr_objc_msgSendSuper_IntPtr_int_int (IntPtr receiver, IntPtr selector, IntPtr arg1, int arg2, int arg3)
		{
			return (IntPtr) LibObjC.FromNative (LibObjC.objc_msgSendSuper (receiver, selector, arg1, arg2, arg3), typeof (IntPtr));
		}

		public static bool bool_objc_msgSend (IntPtr receiver, IntPtr selector)
		{
			return (bool) LibObjC.FromNative (LibObjC.objc_msgSend (receiver, selector), typeof (bool));
		}

		public static bool bool_objc_msgSendSuper (IntPtr receiver, IntPtr selector)
		{
			return (bool) LibObjC.FromNative (LibObjC.objc_msgSendSuper (receiver, selector), typeof (bool));
		}

		public static bool bool_objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr_int (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3, IntPtr arg4, int arg5)
		{
			return (bool) LibObjC.FromNative (LibObjC.objc_msgSend (receiver, selector, arg1, arg2, arg3, arg4, arg5), typeof (bool));
		}

		public static bool bool_objc_msgSendSuper_IntPtr_IntPtr_IntPtr_IntPtr_int (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3, IntPtr arg4, int arg5)
		{
			return (bool) LibObjC.FromNative (LibObjC.objc_msgSendSuper (receiver, selector, arg1, arg2, arg3, arg4, arg5), typeof (bool));
		}

		public static int int_objc_msgSend (IntPtr receiver, IntPtr selector)
		{
			return (int) LibObjC.FromNative (LibObjC.objc_msgSend (receiver, selector), typeof (int));
		}

		public static int int_objc_msgSendSuper (IntPtr receiver, IntPtr selector)
		{
			return (int) LibObjC.FromNative (LibObjC.objc_msgSendSuper (receiver, selector), typeof (int));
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

		public static void void_objc_msgSend_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2)
		{
			LibObjC.objc_msgSend (receiver, selector, arg1, arg2);
		}

		public static void void_objc_msgSendSuper_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2)
		{
			LibObjC.objc_msgSendSuper (receiver, selector, arg1, arg2);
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
