/*
 * Managed binding for the Objective-C class WSHPSuiteInfo, which exposes a URL string and integer
 * width and height as read-only properties. The selector and class handles are looked up once,
 * when the type is initialized, and are stored in static fields. Each constructor sets
 * IsDirectBinding, and every getter uses it to choose between sending the message to the object
 * itself and sending it to its superclass. The three-argument constructor passes a native string
 * to the Objective-C initializer and releases it afterwards.
 */
using System;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using System.ComponentModel;

using Embedded;
using ProductHelper_new;

namespace Product.Helper
{
	// @interface WSHPSuiteInfo : NSObject
	[Register ("WSHPSuiteInfo", true)]
	public class WSHPSuiteInfo : NSObject {
		private const string selHeight = "height";

		// -(id)initWithDate:(NSString *)url width:(int)width height:(int)height;
		private const string selInitWithDateWidthHeight = "initWithDate:width:height:";

		private const string selURL = "URL";

		private const string selWidth = "width";

		[Export ("init")]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public WSHPSuiteInfo () : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.ThisAssembly;
			if (IsDirectBinding) {
				InitializeHandle (Messaging.IntPtr_objc_msgSend (Handle, Selector.Init), StringLookup.DecodeString (1));
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, Selector.Init), StringLookup.DecodeString (1));
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("initWithCoder:")]
		public WSHPSuiteInfo (NSCoder coder) : base (NSObjectFlag.Empty)
		{
			throw new InvalidOperationException (StringLookup.DecodeString (10));
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public WSHPSuiteInfo (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.ThisAssembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public WSHPSuiteInfo (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.ThisAssembly;
		}

		[Export ("initWithDate:width:height:")]
		public WSHPSuiteInfo (string url, int w, int h) : base (NSObjectFlag.Empty)
		{
			// A null url is rejected before any native string is created.
			if (url == null)
				throw new ArgumentNullException (StringLookup.DecodeString (77));
			// The managed string is turned into a native NSString so that it can be passed as the
			// pointer argument, and it is released once initialization returns.
			IntPtr nsUrl = NSString.CreateNative (url);
			IsDirectBinding = GetType ().Assembly == Messaging.ThisAssembly;
			if (IsDirectBinding) {
				// Width and height are passed to the initializer unchanged, and the returned
				// handle becomes this object's handle.
				InitializeHandle (Messaging.IntPtr_objc_msgSend_IntPtr_int_int (Handle, selInitWithDateWidthHeightHandle, nsUrl, w, h), StringLookup.DecodeString (84));
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper_IntPtr_int_int (SuperHandle, selInitWithDateWidthHeightHandle, nsUrl, w, h), StringLookup.DecodeString (84));
			}
			NSString.ReleaseNative (nsUrl);
		}

		/// <summary>
		/// Static readonly handles are resolved once, so each property read does no name lookup.
		/// </summary>
		private static readonly IntPtr selHeightHandle = Selector.GetHandle (StringLookup.DecodeString (137));

		private static readonly IntPtr selInitWithDateWidthHeightHandle = Selector.GetHandle (StringLookup.DecodeString (84));

		private static readonly IntPtr selURLHandle = Selector.GetHandle (StringLookup.DecodeString (150));

		private static readonly IntPtr selWidthHandle = Selector.GetHandle (StringLookup.DecodeString (157));

		/// <summary>
		/// Returned through ClassHandle so that the runtime ties this managed type to the native
		/// class.
		/// </summary>
		private static readonly IntPtr classHandle = Class.GetHandle (StringLookup.DecodeString (168));

		public override IntPtr ClassHandle {
			get {
				return classHandle;
			}
		}

		/// <summary>
		/// Reads height from the native object. For a subclass from another assembly, the message
		/// goes to the superclass implementation.
		/// </summary>
		public virtual int Height {
			[Export ("height")]
			get {
				if (IsDirectBinding)
					return Messaging.int_objc_msgSend (Handle, selHeightHandle);
				return Messaging.int_objc_msgSendSuper (SuperHandle, selHeightHandle);
			}
		}

		/// <summary>
		/// The native NSString returned by the URL message is converted to a managed string with
		/// NSString.FromHandle.
		/// </summary>
		public virtual string URL {
			[Export ("URL")]
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, selURLHandle));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selURLHandle));
			}
		}

		/// <summary>
		/// Works like Height, but sends the width selector.
		/// </summary>
		public virtual int Width {
			[Export ("width")]
			get {
				if (IsDirectBinding)
					return Messaging.int_objc_msgSend (Handle, selWidthHandle);
				return Messaging.int_objc_msgSendSuper (SuperHandle, selWidthHandle);
			}
		}
	}
}
