/*
 * Wraps the Objective-C class IMRegisterMgr so managed code can call its registration,
 * serial-number, date-limit, usage-count and user-object selectors. The class and every selector
 * are looked up once into static handles. Each method checks its arguments, turns them into native
 * handles, sends the message and converts the result back. Every instance method picks one of two
 * dispatch paths from IsDirectBinding, which each constructor sets: objc_msgSend on the object's
 * own handle, or objc_msgSendSuper on its superclass handle. String arguments become temporary
 * native strings that the method releases after the send.
 */
using System;

using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using Messaging = RegisterMgr.Messaging;

namespace Product.Registration.Manager {
	[global::MonoMac.Foundation.Register ("IMRegisterMgr", true)]
	public class IMRegisterMgr : NSObject
	{
		/// <summary>
		/// Selector handles are resolved once and shared by all instances. Each string must match
		/// the native selector name exactly, including spelling and capitalisation such as
		/// SetLimitDatetime: and initLimitCout:forKey:.
		/// </summary>
		static readonly IntPtr selIncreaseUsedCountForKey_Handle = Selector.GetHandle ("increaseUsedCountForKey:");
		static readonly IntPtr selInitLimitCout_forKey_Handle = Selector.GetHandle ("initLimitCout:forKey:");
		static readonly IntPtr selIsRegistered_Handle = Selector.GetHandle ("isRegistered");
		static readonly IntPtr selIsValidDatetime_Handle = Selector.GetHandle ("isValidDatetime");
		static readonly IntPtr selLimitDate_Handle = Selector.GetHandle ("limitDate");
		static readonly IntPtr selLoadKey_pid_Handle = Selector.GetHandle ("loadKey:pid:");
		static readonly IntPtr selRegEmail_Handle = Selector.GetHandle ("regEmail");
		static readonly IntPtr selRegisterEmail_sn_Handle = Selector.GetHandle ("registerEmail:sn:");
		static readonly IntPtr selRegSN_Handle = Selector.GetHandle ("regSN");
		static readonly IntPtr selRemainCountForKey_Handle = Selector.GetHandle ("remainCountForKey:");
		static readonly IntPtr selRemainDays_Handle = Selector.GetHandle ("remainDays");
		static readonly IntPtr selSetLimitDatetime_Handle = Selector.GetHandle ("SetLimitDatetime:");
		static readonly IntPtr selSetOutDays_Handle = Selector.GetHandle ("SetOutDays:");
		static readonly IntPtr selSetUserObject_forKey_Handle = Selector.GetHandle ("setUserObject:forKey:");
		static readonly IntPtr selUserObjectForKey_Handle = Selector.GetHandle ("userObjectForKey:");
		static readonly IntPtr selVerifySN_sn_Handle = Selector.GetHandle ("verifySN:sn:");
		/// <summary>
		/// Returned through ClassHandle so that instances of this type are tied to the native
		/// IMRegisterMgr class.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("IMRegisterMgr");
		
		public override IntPtr ClassHandle { get { return class_ptr; } }

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[Export ("init")]
		public IMRegisterMgr () : base (NSObjectFlag.Empty)
		{
			// True when the runtime type is declared in the same assembly as Messaging. A subclass
			// declared elsewhere gets false, and all its calls then go through the superclass
			// handle.
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				// Sends init to the native object, and the pointer it returns becomes this
				// instance's handle.
				InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.Init), "init");
			} else {
				// On the subclass path, init is sent to the superclass implementation so that an
				// init override exported by the subclass is not re-entered.
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.Init), "init");
			}
		}

		[Export ("initWithCoder:")]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public IMRegisterMgr (NSCoder coder) : base (NSObjectFlag.Empty)
		{
			// Decoding from an archive is not supported, so any attempt to build the object from
			// an NSCoder fails at once.
			throw new InvalidOperationException ("IMRegisterMgr cannot be created from an NSCoder.");
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public IMRegisterMgr (NSObjectFlag t) : base (t)
		{
			// Only the dispatch flag is set here and no init is sent, leaving handle setup to the
			// deriving constructor.
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public IMRegisterMgr (IntPtr handle) : base (handle)
		{
			// Wraps an existing native object pointer without sending init.
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[Export ("increaseUsedCountForKey:")]
		public virtual void IncreaseUsedCountForKey (string key)
		{
			// A null key is rejected before any native string is created, so nothing needs
			// releasing on that path.
			if (key == null)
				throw new ArgumentNullException ("key");
			var nsstr = NSString.CreateNative (key);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_IntPtr (this.Handle, selIncreaseUsedCountForKey_Handle, nsstr);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selIncreaseUsedCountForKey_Handle, nsstr);
			}
			// The native string is needed only for the duration of the send, so it is released as
			// soon as the call returns.
			NSString.ReleaseNative (nsstr);
		}

		[Export ("initLimitCout:forKey:")]
		public virtual void InitLimitCout (int count, string key)
		{
			if (key == null)
				throw new ArgumentNullException ("key");
			var nsstr = NSString.CreateNative (key);
			if (IsDirectBinding) {
				// count goes as a plain int ahead of the native key string, matching the
				// selector's argument order.
				Messaging.void_objc_msgSend_int_IntPtr (this.Handle, selInitLimitCout_forKey_Handle, count, nsstr);
			} else {
				Messaging.void_objc_msgSendSuper_int_IntPtr (this.SuperHandle, selInitLimitCout_forKey_Handle, count, nsstr);
			}
			NSString.ReleaseNative (nsstr);
		}

		[Export ("isRegistered")]
		public virtual bool IsRegistered ()
		{
			if (IsDirectBinding) {
				// Returns the native result as a managed bool. No arguments are converted and
				// nothing needs cleanup.
				return Messaging.bool_objc_msgSend (this.Handle, selIsRegistered_Handle);
			} else {
				return Messaging.bool_objc_msgSendSuper (this.SuperHandle, selIsRegistered_Handle);
			}
		}

		[Export ("isValidDatetime")]
		public virtual bool IsValidDatetime ()
		{
			if (IsDirectBinding) {
				return Messaging.bool_objc_msgSend (this.Handle, selIsValidDatetime_Handle);
			} else {
				return Messaging.bool_objc_msgSendSuper (this.SuperHandle, selIsValidDatetime_Handle);
			}
		}

		[Export ("limitDate")]
		public virtual NSDate LimitDate ()
		{
			if (IsDirectBinding) {
				// Runtime.GetNSObject<NSDate> wraps the returned pointer in a managed NSDate. A
				// nil result gives null.
				return Runtime.GetNSObject<NSDate> (Messaging.IntPtr_objc_msgSend (this.Handle, selLimitDate_Handle));
			} else {
				return Runtime.GetNSObject<NSDate> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selLimitDate_Handle));
			}
		}

		[Export ("loadKey:pid:")]
		public virtual bool LoadKey (string key, string pid)
		{
			if (key == null)
				throw new ArgumentNullException ("key");
			if (pid == null)
				throw new ArgumentNullException ("pid");
			// Both strings are converted before the send and both are released after it, whichever
			// dispatch path runs.
			var nsstr = NSString.CreateNative (key);
			var nsstr2 = NSString.CreateNative (pid);
			bool ret;
			if (IsDirectBinding) {
				ret = Messaging.bool_objc_msgSend_IntPtr_IntPtr (this.Handle, selLoadKey_pid_Handle, nsstr, nsstr2);
			} else {
				ret = Messaging.bool_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selLoadKey_pid_Handle, nsstr, nsstr2);
			}
			NSString.ReleaseNative (nsstr);
			NSString.ReleaseNative (nsstr2);
			return ret;
		}

		[Export ("regEmail")]
		public virtual string RegEmail ()
		{
			if (IsDirectBinding) {
				// NSString.FromHandle copies the native string into a managed string, and a nil
				// return yields null.
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, selRegEmail_Handle));
			} else {
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selRegEmail_Handle));
			}
		}

		[Export ("registerEmail:sn:")]
		public virtual bool RegisterEmail (string email, string sn)
		{
			if (email == null)
				throw new ArgumentNullException ("email");
			if (sn == null)
				throw new ArgumentNullException ("sn");
			var nsstr = NSString.CreateNative (email);
			var nsstr2 = NSString.CreateNative (sn);
			bool ret;
			if (IsDirectBinding) {
				// Same two-string pattern as LoadKey, with the result held in ret so both strings
				// can be released before returning.
				ret = Messaging.bool_objc_msgSend_IntPtr_IntPtr (this.Handle, selRegisterEmail_sn_Handle, nsstr, nsstr2);
			} else {
				ret = Messaging.bool_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selRegisterEmail_sn_Handle, nsstr, nsstr2);
			}
			NSString.ReleaseNative (nsstr);
			NSString.ReleaseNative (nsstr2);
			return ret;
		}

		[Export ("regSN")]
		public virtual string RegSN ()
		{
			if (IsDirectBinding) {
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, selRegSN_Handle));
			} else {
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selRegSN_Handle));
			}
		}

		[Export ("remainCountForKey:")]
		public virtual int RemainCountForKey (string key)
		{
			if (key == null)
				throw new ArgumentNullException ("key");
			var nsstr = NSString.CreateNative (key);
			int ret;
			if (IsDirectBinding) {
				// The int result is kept in ret so that the key string can be released before the
				// method returns.
				ret = Messaging.int_objc_msgSend_IntPtr (this.Handle, selRemainCountForKey_Handle, nsstr);
			} else {
				ret = Messaging.int_objc_msgSendSuper_IntPtr (this.SuperHandle, selRemainCountForKey_Handle, nsstr);
			}
			NSString.ReleaseNative (nsstr);
			return ret;
		}

		[Export ("remainDays")]
		public virtual int RemainDays ()
		{
			if (IsDirectBinding) {
				// The day count comes back directly from the send with no conversion.
				return Messaging.int_objc_msgSend (this.Handle, selRemainDays_Handle);
			} else {
				return Messaging.int_objc_msgSendSuper (this.SuperHandle, selRemainDays_Handle);
			}
		}

		[Export ("SetLimitDatetime:")]
		public virtual void SetLimitDatetime (NSDate lastDate)
		{
			if (lastDate == null)
				throw new ArgumentNullException ("lastDate");
			if (IsDirectBinding) {
				// Passes the date's existing native handle, so unlike the string methods there is
				// nothing temporary to create or release.
				Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetLimitDatetime_Handle, lastDate.Handle);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetLimitDatetime_Handle, lastDate.Handle);
			}
		}

		[Export ("SetOutDays:")]
		public virtual void SetOutDays (int nOutdays)
		{
			if (IsDirectBinding) {
				// nOutdays is sent unchanged as an int, and no range is checked here.
				Messaging.void_objc_msgSend_int (this.Handle, selSetOutDays_Handle, nOutdays);
			} else {
				Messaging.void_objc_msgSendSuper_int (this.SuperHandle, selSetOutDays_Handle, nOutdays);
			}
		}

		[Export ("setUserObject:forKey:")]
		public virtual void SetUserObject (NSObject obj, NSObject key)
		{
			if (obj == null)
				throw new ArgumentNullException ("obj");
			if (key == null)
				throw new ArgumentNullException ("key");
			if (IsDirectBinding) {
				// obj and key must already be backed by native objects. Their handles are passed
				// object first, then key, as the selector expects.
				Messaging.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selSetUserObject_forKey_Handle, obj.Handle, key.Handle);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selSetUserObject_forKey_Handle, obj.Handle, key.Handle);
			}
		}

		[Export ("userObjectForKey:")]
		public virtual NSObject UserObjectForKey (NSObject key)
		{
			if (key == null)
				throw new ArgumentNullException ("key");
			if (IsDirectBinding) {
				// Runtime.GetNSObject returns a managed wrapper for the returned pointer, or null
				// when the native side returns nil.
				return Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, selUserObjectForKey_Handle, key.Handle));
			} else {
				return Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, selUserObjectForKey_Handle, key.Handle));
			}
		}

		[Export ("verifySN:sn:")]
		public virtual bool VerifySN (string email, string sn)
		{
			if (email == null)
				throw new ArgumentNullException ("email");
			if (sn == null)
				throw new ArgumentNullException ("sn");
			// Same conversion and release steps as RegisterEmail, sent with the verifySN:sn:
			// selector, with email first and sn second.
			var nsstr = NSString.CreateNative (email);
			var nsstr2 = NSString.CreateNative (sn);
			bool ret;
			if (IsDirectBinding) {
				ret = Messaging.bool_objc_msgSend_IntPtr_IntPtr (this.Handle, selVerifySN_sn_Handle, nsstr, nsstr2);
			} else {
				ret = Messaging.bool_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selVerifySN_sn_Handle, nsstr, nsstr2);
			}
			NSString.ReleaseNative (nsstr);
			NSString.ReleaseNative (nsstr2);
			return ret;
		}
	}
}
