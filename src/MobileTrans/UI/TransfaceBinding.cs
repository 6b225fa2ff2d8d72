using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MobileTrans.UI
{
	/// <summary>
	/// The Transface class that the binding generator would make from the API definition in TransAPI.cs:
	/// one object that sends each member's [Export] selector to the native Transface instance, with the
	/// generated code's conversions (strings and objects as handles, enums as ints; null only where the
	/// definition allows it). Made at run time from the definition instead of written out member by member.
	/// </summary>
	class TransfaceBinding : RealProxy
	{
		readonly IntPtr handle;

		TransfaceBinding (IntPtr handle) : base (typeof (Transface))
		{
			this.handle = handle;
		}

		/// <summary>A new native Transface (alloc, init), as the generated class's constructor makes it.</summary>
		public static Transface Create ()
		{
			var allocated = LibObjC.objc_msgSend (Class.GetHandle ("Transface"), Selector.GetHandle ("alloc"));
			var handle = (IntPtr) LibObjC.FromNative (LibObjC.objc_msgSend ((IntPtr) allocated, Selector.Init), typeof (IntPtr));
			return (Transface) new TransfaceBinding (handle).GetTransparentProxy ();
		}

		public override IMessage Invoke (IMessage msg)
		{
			var call = (IMethodCallMessage) msg;
			var method = (MethodInfo) call.MethodBase;
			var member = method.IsSpecialName
				? (MemberInfo) typeof (Transface).GetProperties ().First (p => p.GetGetMethod () == method || p.GetSetMethod () == method)
				: method;
			var parameters = method.GetParameters ();
			for (int i = 0; i < parameters.Length; i++)
				if (call.Args [i] == null && !parameters [i].IsDefined (typeof (NullAllowedAttribute), false))
					throw new ArgumentNullException (parameters [i].Name);
			var args = call.Args.Select (LibObjC.ToNative).ToArray ();
			var selector = member.GetCustomAttribute<ExportAttribute> ().Selector;
			var result = LibObjC.objc_msgSend (handle, Selector.GetHandle (selector), args);
			for (int i = 0; i < args.Length; i++)
				if (call.Args [i] is string)
					NSString.ReleaseNative ((IntPtr) args [i]);
			return new ReturnMessage (LibObjC.FromNative (result, method.ReturnType), null, 0, call.LogicalCallContext, call);
		}
	}
}
