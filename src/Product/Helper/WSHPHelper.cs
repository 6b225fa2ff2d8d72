/*
 * Binds the native Objective-C class WSHPHelper to managed code through MonoMac, so C# callers can
 * drive its data-collection counters, registration check, email registration, start and stop
 * calls, and status properties. Each member converts its arguments to native values, sends the
 * matching selector cached in a static field, and releases any temporary native strings
 * afterwards. Every instance call sends either a plain message to Handle or a message to
 * SuperHandle, chosen by IsDirectBinding, which each constructor sets. Object-valued properties
 * also keep their managed wrappers in private fields, and Dispose clears those fields once the
 * native handle is gone.
 */
using System;
using System.ComponentModel;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using Embedded;
using Messaging = ProductHelper_new.Messaging;
using CBSRegCheckType = Syromex.CBS.RegCheckType;

namespace Product.Helper
{
	[Register ("WSHPHelper", true)]
	public class WSHPHelper : NSObject
	{
		/// <summary>
		/// Selectors are resolved once, when the type is initialized, so each call only passes a
		/// cached IntPtr. Each string must match the native method name exactly, including every
		/// argument colon.
		/// </summary>
		static readonly IntPtr selAutoCreatedIncreaseDataCollect_Handle = Selector.GetHandle ("autoCreatedIncreaseDataCollect:key:");

		static readonly IntPtr selCommIncreaseDataCollect_Handle = Selector.GetHandle ("commIncreaseDataCollect:key:");

		static readonly IntPtr selCustomStringDataCollect_Handle = Selector.GetHandle ("customStringDataCollect:value:");

		static readonly IntPtr selDirectUploadData = Selector.GetHandle ("directUploadData");

		static readonly IntPtr selIsTestEnvironment = Selector.GetHandle ("isTestEnvironment");

		static readonly IntPtr selLocalRegisterEmail_Handle = Selector.GetHandle ("localRegisterEmail:");

		static readonly IntPtr selNetErrorPagePath = Selector.GetHandle ("netErrorPagePath");

		static readonly IntPtr selProductCollectStatus = Selector.GetHandle ("productCollectStatus");

		static readonly IntPtr selRegCheckVersionEmailLangIDCheckType_Handle = Selector.GetHandle ("RegCheck:version:email:langID:checkType:");

		static readonly IntPtr selRegSuiteInfo = Selector.GetHandle ("regSuiteInfo");

		static readonly IntPtr selSetDataCollectPID_Handle = Selector.GetHandle ("setDataCollectPID:");

		static readonly IntPtr selSetIsTestEnvionment_Handle = Selector.GetHandle ("setIsTestEnvionment:");

		static readonly IntPtr selSetProductCollectStatus_Handle = Selector.GetHandle ("setProductCollectStatus:");

		static readonly IntPtr selSetRegCheckDelegate_Handle = Selector.GetHandle ("setRegCheckDelegate:");

		static readonly IntPtr selSetTipsEnable_Handle = Selector.GetHandle ("setTipsEnable:");

		static readonly IntPtr selShare = Selector.GetHandle ("share");

		static readonly IntPtr selStartHelper = Selector.GetHandle ("startHelper");

		static readonly IntPtr selStopHelper = Selector.GetHandle ("stopHelper");

		static readonly IntPtr selUnRegSuiteInfo = Selector.GetHandle ("unRegSuiteInfo");

		/// <summary>
		/// Used by ClassHandle and by the static Share, which messages the class object itself
		/// rather than an instance.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("WSHPHelper");
		public override IntPtr ClassHandle { get { return class_ptr; } }
		
		/// <summary>
		/// These fields hold the last managed wrappers passed to or returned from the native side,
		/// which keeps them reachable while this object lives. Dispose drops them.
		/// </summary>
		object __mt_RegCheckDelegate_var;
		object __mt_RegSuiteInfo_var;
		object __mt_UnRegSuiteInfo_var;
		[Export ("init")]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public WSHPHelper () : base (NSObjectFlag.Empty)
		{
			// IsDirectBinding is true only when the runtime type comes from the same assembly as
			// Messaging.ThisAssembly. A subclass from another assembly instead routes calls
			// through SuperHandle, so they reach the native implementation rather than its own
			// exported overrides.
			IsDirectBinding = GetType ().Assembly == Messaging.ThisAssembly;
			if (IsDirectBinding) {
				// The base constructor ran with NSObjectFlag.Empty, so no native object exists
				// until init is sent here. InitializeHandle then records the result as Handle.
				InitializeHandle (Messaging.IntPtr_objc_msgSend (Handle, Selector.Init), "init");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, Selector.Init), "init");
			}
		}
		
		[Export ("initWithCoder:")]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public WSHPHelper (NSCoder coder) : base (NSObjectFlag.Empty)
		{
			// Decoding from an archive is not supported, so this constructor always throws.
			// StringLookup.DecodeString supplies the message: it reads a one-, two- or four-byte
			// length prefix at byte offset 10 of the decompressed resource, followed by UTF-16
			// text.
			throw new InvalidOperationException (StringLookup.DecodeString (10));
		}

		/// <summary>
		/// Used when a derived constructor creates the native object itself, so only the binding
		/// mode is set here.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public WSHPHelper (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.ThisAssembly;
		}

		/// <summary>
		/// Wraps a native instance that already exists, such as one returned by a native call.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public WSHPHelper (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.ThisAssembly;
		}

		
		[Export ("autoCreatedIncreaseDataCollect:key:")]
		public virtual void AutoCreatedIncreaseDataCollect (string target, string key)
		{
			// Null arguments are rejected before any native string is created, so this throw
			// leaves nothing to release.
			if (target == null)
				throw new ArgumentNullException ("target");
			if (key == null)
				throw new ArgumentNullException ("key");
			// Both NSStrings live only for the duration of the send and are released right after
			// it. A native side that keeps them beyond the call must retain them.
			IntPtr nsstr_target = NSString.CreateNative (target);
			IntPtr nsstr_key = NSString.CreateNative (key);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selAutoCreatedIncreaseDataCollect_Handle, nsstr_target, nsstr_key);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selAutoCreatedIncreaseDataCollect_Handle, nsstr_target, nsstr_key);
			}
			NSString.ReleaseNative (nsstr_target);
			NSString.ReleaseNative (nsstr_key);
		}

		/// <summary>
		/// Uses the same marshalling as AutoCreatedIncreaseDataCollect; only the selector differs.
		/// </summary>
		[Export ("commIncreaseDataCollect:key:")]
		public virtual void CommIncreaseDataCollect (string target, string key)
		{
			if (target == null)
				throw new ArgumentNullException ("target");
			if (key == null)
				throw new ArgumentNullException ("key");
			IntPtr nsstr_target = NSString.CreateNative (target);
			IntPtr nsstr_key = NSString.CreateNative (key);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selCommIncreaseDataCollect_Handle, nsstr_target, nsstr_key);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selCommIncreaseDataCollect_Handle, nsstr_target, nsstr_key);
			}
			NSString.ReleaseNative (nsstr_target);
			NSString.ReleaseNative (nsstr_key);
		}

		/// <summary>
		/// The second string is sent as the value: argument rather than as a key. Both strings are
		/// required.
		/// </summary>
		[Export ("customStringDataCollect:value:")]
		public virtual void CustomStringDataCollect (string target, string value)
		{
			if (target == null)
				throw new ArgumentNullException ("target");
			if (value == null)
				throw new ArgumentNullException ("value");
			IntPtr nsstr_target = NSString.CreateNative (target);
			IntPtr nsstr_value = NSString.CreateNative (value);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selCustomStringDataCollect_Handle, nsstr_target, nsstr_value);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selCustomStringDataCollect_Handle, nsstr_target, nsstr_value);
			}
			NSString.ReleaseNative (nsstr_target);
			NSString.ReleaseNative (nsstr_value);
		}

		/// <summary>
		/// With no arguments, the binding mode alone decides whether the message goes to Handle or
		/// to SuperHandle.
		/// </summary>
		[Export ("directUploadData")]
		public virtual void DirectUploadData ()
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend (this.Handle, selDirectUploadData);
			} else {
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selDirectUploadData);
			}
		}

		[Export ("localRegisterEmail:")]
		public virtual void LocalRegisterEmail (string email)
		{
			if (email == null)
				throw new ArgumentNullException ("email");
			// The single native string is released after the send, whichever path was taken.
			IntPtr nsstr_email = NSString.CreateNative (email);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_IntPtr (this.Handle, selLocalRegisterEmail_Handle, nsstr_email);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selLocalRegisterEmail_Handle, nsstr_email);
			}
			NSString.ReleaseNative (nsstr_email);
		}

		[Export ("RegCheck:version:email:langID:checkType:")]
		public virtual bool RegCheck (string productID, string version, string email, string langID, CBSRegCheckType checkType)
		{
			if (productID == null)
				throw new ArgumentNullException ("productID");
			if (version == null)
				throw new ArgumentNullException ("version");
			if (email == null)
				throw new ArgumentNullException ("email");
			if (langID == null)
				throw new ArgumentNullException ("langID");
			IntPtr nsstr_productID = NSString.CreateNative (productID);
			IntPtr nsstr_version = NSString.CreateNative (version);
			IntPtr nsstr_email = NSString.CreateNative (email);
			IntPtr nsstr_langID = NSString.CreateNative (langID);
			bool ret;
			if (IsDirectBinding) {
				// checkType is passed as its int value to fill the int slot of the message
				// signature. For example, an enum member with value 2 arrives natively as 2.
				ret = Messaging.bool_objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr_int (this.Handle, selRegCheckVersionEmailLangIDCheckType_Handle, nsstr_productID, nsstr_version, nsstr_email, nsstr_langID, (int) checkType);
			} else {
				ret = Messaging.bool_objc_msgSendSuper_IntPtr_IntPtr_IntPtr_IntPtr_int (this.SuperHandle, selRegCheckVersionEmailLangIDCheckType_Handle, nsstr_productID, nsstr_version, nsstr_email, nsstr_langID, (int) checkType);
			}
			// The four native strings are released only after the result has been captured. The
			// native boolean is then returned unchanged.
			NSString.ReleaseNative (nsstr_productID);
			NSString.ReleaseNative (nsstr_version);
			NSString.ReleaseNative (nsstr_email);
			NSString.ReleaseNative (nsstr_langID);
			return ret;
		}

		[Export ("share")]
		public static WSHPHelper Share ()
		{
			// This message goes to the class object, so no binding-mode check applies.
			// Runtime.GetNSObject turns the returned pointer into a managed WSHPHelper.
			return Runtime.GetNSObject<WSHPHelper> (Messaging.IntPtr_objc_msgSend (class_ptr, selShare));
		}

		/// <summary>
		/// Takes no arguments and returns nothing; any effect happens on the native side.
		/// </summary>
		[Export ("startHelper")]
		public virtual void StartHelper ()
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend (this.Handle, selStartHelper);
			} else {
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selStartHelper);
			}
		}

		[Export ("stopHelper")]
		public virtual void StopHelper ()
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend (this.Handle, selStopHelper);
			} else {
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selStopHelper);
			}
		}

		/// <summary>
		/// This property is write-only. A null value throws; otherwise the value becomes a
		/// temporary NSString that is released after the call.
		/// </summary>
		public virtual string DataCollectPID {
			[Export("setDataCollectPID:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");

				IntPtr nsstr_value = NSString.CreateNative (value);
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetDataCollectPID_Handle, nsstr_value);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetDataCollectPID_Handle, nsstr_value);
				}
				NSString.ReleaseNative (nsstr_value);
			}
		}
		
		/// <summary>
		/// This property is write-only and sends the setIsTestEnvionment: selector. Reading goes
		/// through the separate IsTestEnvironment property below, and each name must stay as it is
		/// to match its native selector.
		/// </summary>
		public virtual bool IsTestEnvionment {
			[Export("setIsTestEnvionment:")]
			set {
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_bool (this.Handle, selSetIsTestEnvionment_Handle, value);
				} else {
					Messaging.void_objc_msgSendSuper_bool (this.SuperHandle, selSetIsTestEnvionment_Handle, value);
				}
			}
		}
		
		public virtual bool IsTestEnvironment {
			[Export("isTestEnvironment")]
			get {
				if (IsDirectBinding) {
					return Messaging.bool_objc_msgSend (this.Handle, selIsTestEnvironment);
				} else {
					return Messaging.bool_objc_msgSendSuper (this.SuperHandle, selIsTestEnvironment);
				}
			}
		}
		
		/// <summary>
		/// This property is read-only and converts the native string handle into a managed string
		/// on every read.
		/// </summary>
		public virtual string NetErrorPagePath {
			[Export("netErrorPagePath")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, selNetErrorPagePath));
				} else {
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selNetErrorPagePath));
				}
			}
		}
		
		/// <summary>
		/// This property can be both read and written, and each access is a separate native
		/// message.
		/// </summary>
		public virtual bool ProductCollectStatus {
			[Export("productCollectStatus")]
			get {
				if (IsDirectBinding) {
					return Messaging.bool_objc_msgSend (this.Handle, selProductCollectStatus);
				} else {
					return Messaging.bool_objc_msgSendSuper (this.SuperHandle, selProductCollectStatus);
				}
			}
			[Export("setProductCollectStatus:")]
			set {
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_bool (this.Handle, selSetProductCollectStatus_Handle, value);
				} else {
					Messaging.void_objc_msgSendSuper_bool (this.SuperHandle, selSetProductCollectStatus_Handle, value);
				}
			}
		}
		
		public virtual CBSRegCheckerDelegate RegCheckDelegate {
			[Export("setRegCheckDelegate:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					// Only the delegate's native handle crosses to Objective-C. The managed
					// wrapper is therefore stored below so it stays alive as long as this helper
					// does.
					Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetRegCheckDelegate_Handle, value.Handle);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetRegCheckDelegate_Handle, value.Handle);
				}
				__mt_RegCheckDelegate_var = value;
			}
		}
		
		public virtual WSHPSuiteInfo RegSuiteInfo {
			[Export("regSuiteInfo")]
			get {
				WSHPSuiteInfo __mt_regSuiteInfo_var;
				if (IsDirectBinding) {
					__mt_regSuiteInfo_var = Runtime.GetNSObject<WSHPSuiteInfo> (Messaging.IntPtr_objc_msgSend (this.Handle, selRegSuiteInfo));
				} else {
					__mt_regSuiteInfo_var = Runtime.GetNSObject<WSHPSuiteInfo> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selRegSuiteInfo));
				}
				// Each read asks the native side again and overwrites the stored wrapper, so the
				// field holds only the latest result.
				__mt_RegSuiteInfo_var = __mt_regSuiteInfo_var;
				return __mt_regSuiteInfo_var;
			}
		}
		
		/// <summary>
		/// This property is write-only; the boolean is passed directly as the message argument.
		/// </summary>
		public virtual bool TipsEnable {
			[Export("setTipsEnable:")]
			set {
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_bool (this.Handle, selSetTipsEnable_Handle, value);
				} else {
					Messaging.void_objc_msgSendSuper_bool (this.SuperHandle, selSetTipsEnable_Handle, value);
				}
			}
		}
		
		public virtual WSHPSuiteInfo UnRegSuiteInfo {
			[Export("unRegSuiteInfo")]
			get {
				WSHPSuiteInfo __mt_unRegSuiteInfo_var;
				if (IsDirectBinding) {
					__mt_unRegSuiteInfo_var = Runtime.GetNSObject<WSHPSuiteInfo> (Messaging.IntPtr_objc_msgSend (this.Handle, selUnRegSuiteInfo));
				} else {
					__mt_unRegSuiteInfo_var = Runtime.GetNSObject<WSHPSuiteInfo> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selUnRegSuiteInfo));
				}
				// Works like RegSuiteInfo but uses its own selector and its own stored field.
				__mt_UnRegSuiteInfo_var = __mt_unRegSuiteInfo_var;
				return __mt_unRegSuiteInfo_var;
			}
		}
		
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
			// The base call runs first. Only when it has cleared Handle are the stored wrappers
			// dropped so they can be collected; otherwise they are kept.
			if (Handle == IntPtr.Zero) {
				__mt_RegCheckDelegate_var = null;
				__mt_RegSuiteInfo_var = null;
				__mt_UnRegSuiteInfo_var = null;
			}
		}
	}
}
