/*
 * Binds a managed NSObject subclass to an Objective-C class registered as TransUtils, and forwards
 * each static call to it as a class-method message through objc_msgSend. Selector and class
 * handles are looked up once into static fields and reused by every call. String arguments become
 * native NSString handles that are released right after the message returns. The constructors only
 * decide whether init is sent directly or to the superclass.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.ComponentModel;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using MonoMac.AppKit;
using Messaging = Transface_Main.Messaging;

namespace MobileTrans.UI {
	[Register("TransUtils", true)]
	public class TransUtils : NSObject
	{
		const string addingPercentEncodingSelectorName = "addingPercentEncoding:";
		const string autoSaveUpdateReserveSelectorName = "autoSaveUpdateReserve";
		const string osVersionBugFixSelectorName = "osVersionBugFix";
		const string osVersionMajorSelectorName = "osVersionMajor";
		const string osVersionMinorSelectorName = "osVersionMinor";
		const string removingPercentEncodingSelectorName = "removingPercentEncoding:";
		const string runOneInstanceSelectorName = "runOneInstance";
		const string warnRegistrationSelectorName = "warnRegistration:exitApplication:";

		#region Constructors
		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public TransUtils () : base (NSObjectFlag.Empty)
		{
			// IsDirectBinding is true only when the runtime type lives in Messaging.this_assembly;
			// a subclass from another assembly gets false, so init goes to the superclass instead.
			IsDirectBinding = GetType().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, MonoMac.ObjCRuntime.Selector.Init), "init");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, MonoMac.ObjCRuntime.Selector.Init), "init");
			}
		}
		
		// Called when created from unmanaged code
		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		[Export ("initWithCoder:")]
		public TransUtils (NSCoder coder) : base (NSObjectFlag.Empty)
		{
			// Creation from a coder is refused: this constructor always throws instead of
			// decoding.
			throw new InvalidOperationException ("You must implement initWithCoder as autorelease is not supported");
		}

		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		public TransUtils (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType().Assembly == Messaging.this_assembly;
		}

		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		public TransUtils (nint handle) : base (handle)
		{
			IsDirectBinding = GetType().Assembly == Messaging.this_assembly;
		}
		#endregion
		
		#region Members

		/// <summary>
		/// Resolved once at type load; each string must match its Export attribute below, or
		/// messages use a different selector from the exported one.
		/// </summary>
		static readonly nint addingPercentEncoding_Selector = Selector.GetHandle ("addingPercentEncoding:");
		static readonly nint autoSaveUpdateReserveSelector = Selector.GetHandle ("autoSaveUpdateReserve");
		static readonly nint MacOSXVersionBugFixSelector = Selector.GetHandle ("osVersionBugFix");
		static readonly nint MacOSXVersionMajorSelector = Selector.GetHandle ("osVersionMajor");
		static readonly nint MacOSXVersionMinorSelector = Selector.GetHandle ("osVersionMinor");
		static readonly nint removingPercentEncoding_Selector = Selector.GetHandle ("removingPercentEncoding:");
		static readonly nint runOneInstanceSelector = Selector.GetHandle ("runOneInstance");
		static readonly nint warnRegistration_exitApplication_Selector = Selector.GetHandle ("warnRegistration:exitApplication:");
		/// <summary>
		/// Target of every static send here; ClassHandle returns it as well.
		/// </summary>
		static readonly nint class_ptr = Class.GetHandle ("TransUtils");
		#endregion
		#region Export
        public override nint ClassHandle {
            get { return class_ptr; }
        }
        [Export ("addingPercentEncoding:")]
        public static string AddingPercentEncoding (string urlstr)
        {
        	// The argument handle is released only after FromHandle has read the reply, so it
        	// stays alive for the whole call.
        	var url_sPtr = NSString.CreateNative (urlstr);
        	var ret =  NSString.FromHandle (Messaging.IntPtr_objc_msgSend_IntPtr (class_ptr, addingPercentEncoding_Selector, url_sPtr));
        	NSString.ReleaseNative (url_sPtr);
        	return ret;
        }
        [Export ("autoSaveUpdateReserve")]
        public static bool AutoSaveUpdateReserve ()
        {
            return Messaging.bool_objc_msgSend (class_ptr, autoSaveUpdateReserveSelector);
        }
        [Export ("osVersionBugFix")]
        public static int MacOSXVersionBugFix ()
        {
            // Returns the native int unchanged; nothing is cached, so each call sends a new
            // message.
            return Messaging.int_objc_msgSend (class_ptr, MacOSXVersionBugFixSelector);
        }
        [Export ("osVersionMajor")]
        public static int MacOSXVersionMajor ()
        {
            return Messaging.int_objc_msgSend (class_ptr, MacOSXVersionMajorSelector);
        }
        [Export ("osVersionMinor")]
        public static int MacOSXVersionMinor ()
        {
            return Messaging.int_objc_msgSend (class_ptr, MacOSXVersionMinorSelector);
        }
        [Export ("removingPercentEncoding:")]
        public static string RemovingPercentEncoding (string urlstr)
        {
        	var url_sPtr = NSString.CreateNative (urlstr);
        	// Same create, send, release order as AddingPercentEncoding, with the
        	// removingPercentEncoding: selector.
        	var ret =  NSString.FromHandle (Messaging.IntPtr_objc_msgSend_IntPtr (class_ptr, removingPercentEncoding_Selector, url_sPtr));
        	NSString.ReleaseNative (url_sPtr);
        	return ret;
        }
        [Export ("runOneInstance")]
        public static void RunOneInstance ()
        {
            Messaging.void_objc_msgSend (class_ptr, runOneInstanceSelector);
        }
        [Export ("warnRegistration:exitApplication:")]
        public static void WarnRegistration (string message, bool bExitApplication)
        {
            // Null is rejected before CreateNative runs, unlike the percent-encoding methods,
            // which pass urlstr straight through.
            if (message == null)
                throw new ArgumentNullException ("message");
            var message_sPtr = NSString.CreateNative (message);
            // The bool follows the string handle, matching the two-part selector
            // warnRegistration:exitApplication:.
            Messaging.void_objc_msgSend_IntPtr_bool (class_ptr, warnRegistration_exitApplication_Selector, message_sPtr, bExitApplication);
            NSString.ReleaseNative (message_sPtr);
        }
		#endregion
	}	
}
