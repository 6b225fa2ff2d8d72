// Stand-in for the Objective-C runtime (libobjc) under MonoMac: handles for objects, classes and
// selectors, and message dispatch. A message to a handle reaches
//  - a managed NSObject (the program's own classes and the Foundation/AppKit stand-ins here): the
//    method that carries [Export(selector)] in its class; a [Model] protocol's own member does not
//    answer, only a subclass's override does;
//  - an instance or the class of a stand-in native class (a class in this assembly with
//    [Register(name)] that is not an NSObject, see Native/): its [Export] method, else its
//    IForwarding catch-all.
// Values cross as native values: objects as handles, strings as NSString handles, enums as ints.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using MonoMac.Foundation;

namespace MonoMac.ObjCRuntime
{
	public static class Runtime
	{
		static readonly object gate = new object ();
		static long lastHandle = 0x1000;
		// What answers each handle's messages: an NSObject, a stand-in native object or a class.
		static readonly Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object> ();
		// Managed wrappers of stand-in native objects.
		static readonly Dictionary<IntPtr, NSObject> peers = new Dictionary<IntPtr, NSObject> ();
		static readonly Dictionary<string, IntPtr> nativeClasses = new Dictionary<string, IntPtr> ();
		static readonly Dictionary<Type, IntPtr> managedClasses = new Dictionary<Type, IntPtr> ();

		static Runtime ()
		{
			foreach (var type in typeof (Runtime).Assembly.GetTypes ()) {
				var register = type.GetCustomAttribute<RegisterAttribute> ();
				if (register != null && !typeof (NSObject).IsAssignableFrom (type))
					nativeClasses [register.Name] = Add (new ObjCClass (register.Name, type, true));
			}
		}

		public static NSObject GetNSObject (IntPtr handle)
		{
			return GetNSObject (handle, typeof (NSObject));
		}

		public static T GetNSObject<T> (IntPtr handle) where T : NSObject
		{
			return (T) GetNSObject (handle, typeof (T));
		}

		internal static NSObject GetNSObject (IntPtr handle, Type type)
		{
			if (handle == IntPtr.Zero)
				return null;
			lock (gate) {
				object target;
				NSObject peer;
				if (objects.TryGetValue (handle, out target) && target is NSObject)
					return (NSObject) target;
				if (peers.TryGetValue (handle, out peer))
					return peer;
			}
			// A native object met for the first time gets a wrapper of the type asked for.
			return (NSObject) Activator.CreateInstance (type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object [] { handle }, null);
		}

		internal static IntPtr NewHandle ()
		{
			lock (gate)
				return new IntPtr (++lastHandle);
		}

		internal static IntPtr Add (object target)
		{
			var handle = NewHandle ();
			lock (gate)
				objects [handle] = target;
			return handle;
		}

		internal static void Release (IntPtr handle)
		{
			lock (gate) {
				objects.Remove (handle);
				peers.Remove (handle);
			}
		}

		internal static object ObjectAt (IntPtr handle)
		{
			object target;
			lock (gate)
				return objects.TryGetValue (handle, out target) ? target : null;
		}

		/// <summary>The handle of a new managed object: its own, or a stand-in native instance's that it wraps.</summary>
		internal static IntPtr Alloc (NSObject obj)
		{
			var cls = ObjectAt (obj.ClassHandle) as ObjCClass;
			if (cls == null)
				return IntPtr.Zero;
			if (!cls.Native)
				return Add (obj);
			var handle = Add (Activator.CreateInstance (cls.Type, true));
			Adopt (handle, obj);
			return handle;
		}

		internal static void Adopt (IntPtr handle, NSObject obj)
		{
			lock (gate)
				if (ObjectAt (handle) != obj)
					peers [handle] = obj;
		}

		internal static IntPtr ClassNamed (string name)
		{
			IntPtr handle;
			lock (gate) {
				if (nativeClasses.TryGetValue (name, out handle))
					return handle;
				return managedClasses.FirstOrDefault (pair => NameOf (pair.Key) == name).Value;
			}
		}

		internal static IntPtr ClassOf (Type type)
		{
			IntPtr handle;
			lock (gate)
				if (!managedClasses.TryGetValue (type, out handle))
					managedClasses [type] = handle = Add (new ObjCClass (NameOf (type), type, false));
			return handle;
		}

		internal static string ClassName (IntPtr handle)
		{
			var target = ObjectAt (handle);
			var cls = target as ObjCClass;
			return cls != null ? cls.Name : target == null ? "nil" : NameOf (target.GetType ());
		}

		static string NameOf (Type type)
		{
			var register = type.GetCustomAttribute<RegisterAttribute> (false);
			return register != null ? register.Name : type.Name;
		}

		/// <summary>The method that answers selector on the object, or null where it does not answer.</summary>
		internal static MethodInfo Answering (IntPtr handle, string selector)
		{
			var target = ObjectAt (handle);
			var cls = target as ObjCClass;
			return target == null ? null : Find (cls != null ? cls.Type : target.GetType (), selector, cls != null);
		}

		static MethodInfo Find (Type type, string selector, bool isStatic)
		{
			var flags = BindingFlags.Public | BindingFlags.NonPublic | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
			for (var t = type; t != null; t = t.BaseType) {
				foreach (var method in t.GetMethods (flags | BindingFlags.DeclaredOnly)) {
					var export = method.GetCustomAttribute<ExportAttribute> ();
					if (export == null || export.Selector != selector)
						continue;
					if (!method.IsVirtual)
						return method;
					// The override that the object's class runs; a protocol's own member does not answer.
					var runs = type.GetMethod (method.Name, flags, null, method.GetParameters ().Select (p => p.ParameterType).ToArray (), null);
					return runs.DeclaringType.IsDefined (typeof (ModelAttribute), false) ? null : runs;
				}
			}
			return null;
		}

		internal static object Send (IntPtr receiver, IntPtr selector, object [] args)
		{
			// A message to nil answers nil.
			if (receiver == IntPtr.Zero)
				return null;
			var target = ObjectAt (receiver);
			var cls = target as ObjCClass;
			var name = Selector.NameOf (selector);
			if (target == null)
				throw new InvalidOperationException (string.Format ("{0} sent to an object that is not there", name));
			if (cls != null && name == "alloc")
				return cls.Native ? Add (Activator.CreateInstance (cls.Type, true)) : IntPtr.Zero;
			var method = Answering (receiver, name);
			if (method != null) {
				var parameters = method.GetParameters ();
				var values = new object [parameters.Length];
				for (int i = 0; i < values.Length; i++)
					values [i] = LibObjC.FromNative (i < args.Length ? args [i] : null, parameters [i].ParameterType);
				object result = null;
				try {
					result = method.Invoke (cls != null ? null : target, values);
				} catch (TargetInvocationException e) {
					ExceptionDispatchInfo.Capture (e.InnerException).Throw ();
				}
				return method.ReturnType == typeof (void) ? null : LibObjC.ToNative (result);
			}
			var forwarding = target as IForwarding;
			if (forwarding != null)
				return LibObjC.ToNative (forwarding.Forward (receiver, name, args));
			if (name == "init")
				return receiver;
			throw new InvalidOperationException (string.Format ("{0}[{1} {2}]: unrecognized selector", cls != null ? "+" : "-", ClassName (receiver), name));
		}
	}

	/// <summary>A class: a stand-in native one, or one the runtime made for a managed NSObject type.</summary>
	sealed class ObjCClass
	{
		public ObjCClass (string name, Type type, bool native)
		{
			Name = name;
			Type = type;
			Native = native;
		}

		public string Name { get; private set; }
		public Type Type { get; private set; }
		public bool Native { get; private set; }
	}

	/// <summary>A stand-in native object that answers the messages its class has no [Export] method for.</summary>
	interface IForwarding
	{
		object Forward (IntPtr self, string selector, object [] args);
	}
}
