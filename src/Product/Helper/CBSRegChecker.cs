/*
 * Managed binding for the Objective-C class registered as CBSRegCheckerDelegate, a model type that
 * managed code subclasses to receive RegCheckResult:message: callbacks. Each constructor sets
 * IsDirectBinding to true only when the runtime type is declared in the binding assembly itself.
 * Direct instances then send init straight to the object, while subclasses from other assemblies
 * send it to the superclass, so their own registered class stays in place.
 */
using System;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using System.ComponentModel;

using Embedded;
using ProductHelper_new;
using CBSRegCheckResult = Syromex.CBS.RegCheckResult;

namespace Product.Helper
{
	// @interface CBSRegCheckerDelegate : NSObject
	[Model]
	[Register ("CBSRegCheckerDelegate", true)]
	public class CBSRegCheckerDelegate : NSObject {
		[Export ("init")]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public CBSRegCheckerDelegate () : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.ThisAssembly;
			if (IsDirectBinding) {
				InitializeHandle (Messaging.IntPtr_objc_msgSend (Handle, Selector.Init), StringLookup.DecodeString (1));
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, Selector.Init), StringLookup.DecodeString (1));
			}
		}

		[Export ("initWithCoder:")]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public CBSRegCheckerDelegate (NSCoder coder) : base (NSObjectFlag.Empty)
		{
			// Creating this object from an NSCoder is not supported and always throws.
			throw new InvalidOperationException (StringLookup.DecodeString (10));
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public CBSRegCheckerDelegate (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.ThisAssembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public CBSRegCheckerDelegate (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.ThisAssembly;
		}

		// -(void) RegCheckResult:(CBSRegCheckResult) result message:(NSString*) message;
		[Export ("RegCheckResult:message:")]
		public virtual void Message (CBSRegCheckResult result, string message)
		{
			// The base body always throws, so every override must supply its own handling and must
			// not call base.
			throw new You_Should_Not_Call_base_In_This_Method ();
		}
	}
}
