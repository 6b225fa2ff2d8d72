// Stand-in for libobjc.dylib's message-send entry points, which the binding generator's Messaging
// helpers import: here they reach the stand-in runtime (Runtime.Send), with the conversions between
// managed and native values that the generated code makes around each send.
using System;
using System.Globalization;
using MonoMac.Foundation;

namespace MonoMac.ObjCRuntime
{
	public static class LibObjC
	{
		public static object objc_msgSend (IntPtr receiver, IntPtr selector, params object [] args)
		{
			return Runtime.Send (receiver, selector, args);
		}

		/// <summary>SuperHandle is the object's own handle here, so this is the same send.</summary>
		public static object objc_msgSendSuper (IntPtr receiver, IntPtr selector, params object [] args)
		{
			return Runtime.Send (receiver, selector, args);
		}

		/// <summary>A managed value as it crosses to native code: objects and strings as handles, enums as ints.</summary>
		public static object ToNative (object value)
		{
			if (value == null)
				return IntPtr.Zero;
			if (value is NSObject)
				return ((NSObject) value).Handle;
			if (value is string)
				return NSString.CreateNative ((string) value);
			if (value is Enum)
				return Convert.ToInt32 (value);
			return value;
		}

		/// <summary>A native value read as the managed type.</summary>
		public static object FromNative (object value, Type type)
		{
			if (type == typeof (void))
				return null;
			if (value is IntPtr && type != typeof (IntPtr)) {
				var handle = (IntPtr) value;
				if (type == typeof (string))
					return NSString.FromHandle (handle);
				if (typeof (NSObject).IsAssignableFrom (type))
					return Runtime.GetNSObject (handle, type);
				if (handle == IntPtr.Zero)
					value = null;
			}
			if (value == null)
				return type.IsValueType ? Activator.CreateInstance (type) : null;
			if (type.IsInstanceOfType (value))
				return value;
			if (type.IsEnum)
				return Enum.ToObject (type, value);
			return Convert.ChangeType (value, type, CultureInfo.InvariantCulture);
		}
	}
}
