/*
 * Wraps an Objective-C class registered as TunesUtils in a managed NSObject, so C# can send it
 * three argument-free class messages. Selector and class handles are fetched once into static
 * fields. Each static method sends one message to class_ptr and returns its value, if any,
 * unchanged.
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
	[Register("TunesUtils", true)]
	public class TunesUtils : NSObject
	{
		const string closeiTunesAutoSyncSelectorName = "closeiTunesAutoSync";
		const string isiTunesAutoSyncOpenedSelectorName = "isiTunesAutoSyncOpened";
		const string openiTunesAutoSyncSelectorName = "openiTunesAutoSync";

		#region Constructors
		[Export ("init")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public TunesUtils() : base(NSObjectFlag.Empty)
		{
			// init is sent to this object's own handle only when the runtime type comes from
			// Messaging's assembly; otherwise objc_msgSendSuper sends it to the superclass.
			IsDirectBinding = GetType().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle(Messaging.IntPtr_objc_msgSend (this.Handle, MonoMac.ObjCRuntime.Selector.Init), "init");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, MonoMac.ObjCRuntime.Selector.Init), "init");
			}
		}
		
		// Called when created from unmanaged code
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Export("initWithCoder:")]
		public TunesUtils (NSCoder coder) : base(NSObjectFlag.Empty)
		{
			// Instances cannot be created from a coder: this constructor always throws.
			throw new InvalidOperationException("You must implement initWithCoder as autorelease is not supported");
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public TunesUtils (NSObjectFlag t) : base(t)
		{
			IsDirectBinding = GetType().Assembly == Messaging.this_assembly;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public TunesUtils (nint handle) : base(handle)
		{
			IsDirectBinding = GetType().Assembly == Messaging.this_assembly;
		}
		#endregion
		
		#region Members

		/// <summary>
		/// Looked up once; each string must match the Export name on its method below.
		/// </summary>
		static readonly nint closeiTunesAutoSyncSelector = Selector.GetHandle ("closeiTunesAutoSync");
		static readonly nint isiTunesAutoSyncOpenedSelector = Selector.GetHandle ("isiTunesAutoSyncOpened");
		static readonly nint openiTunesAutoSyncSelector = Selector.GetHandle ("openiTunesAutoSync");
		/// <summary>
		/// ClassHandle returns this same handle, so instances report the native TunesUtils class.
		/// </summary>
		static readonly nint class_ptr = Class.GetHandle ("TunesUtils");
		#endregion
		#region Export
		public override nint ClassHandle {
			get { return class_ptr; }
		}
		[Export ("closeiTunesAutoSync")]
		public static void CloseiTunesAutoSync ()
		{
			Messaging.void_objc_msgSend (class_ptr, closeiTunesAutoSyncSelector);
		}
		[Export ("isiTunesAutoSyncOpened")]
		public static bool IsiTunesAutoSyncOpened ()
		{
			// The bool comes straight from the native class and is not cached, so every call asks
			// again.
			return Messaging.bool_objc_msgSend (class_ptr, isiTunesAutoSyncOpenedSelector);
		}
		[Export ("openiTunesAutoSync")]
		public static void OpeniTunesAutoSync ()
		{
			Messaging.void_objc_msgSend (class_ptr, openiTunesAutoSyncSelector);
		}
		#endregion
	}
}
