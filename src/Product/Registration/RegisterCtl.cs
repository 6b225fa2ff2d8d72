/*
 * Wraps a native Objective-C registration controller so managed code can drive it, with each
 * method or property sending exactly one Objective-C message to the native object behind Handle.
 * Selector and class handles are resolved once into static fields, and every member picks its send
 * path from IsDirectBinding, which each constructor sets. Members that take an object argument
 * reject null before anything is sent. Object-valued properties keep the last wrapper they
 * returned or received in a private cache field, and Dispose drops those references once the
 * native handle is gone.
 */
using System;
using System.ComponentModel;
using Embedded.Assemblies;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace Product.Registration
{
    /// <summary>
    /// The name passed here is the Objective-C class name this type binds to; the true flag
    /// registers it as a wrapper over an existing native class rather than asking the runtime to
    /// create a new one.
    /// </summary>
    [Register("RegisterCtl", true)]
    public class RegisterCtl : NSObject
    {
        /// <summary>
        /// Objective-C selector names, spelled exactly as in the matching Export attributes below;
        /// a trailing colon marks a message that takes one argument, and names without a colon take
        /// none.
        /// </summary>
        private const string selClickBuyURL = "clickBuyURL:";
        private const string selClickCustomerServiceURL = "clickCustomerServiceURL:";
        private const string selClickHelpOnlineURL = "clickHelpOnlineURL:";
        private const string selClickHomePageURL = "clickHomePageURL:";
        private const string selClickProductPageURL = "clickProductPageURL:";
        private const string selClickSupportURL = "clickSupportURL:";
        private const string selClickSurveyURL = "clickSurveyURL:";
        private const string selDelegate = "delegate";
        private const string selFirstWindow = "firstWindow";
        private const string selHelpOnlineURL = "helpOnlineURL";
        private const string selIsForLaunch = "isForLaunch";
        private const string selIsRegisting = "isRegisting";
        private const string selJumpCBS = "jumpCBS";
        private const string selLaunchWnd = "launchWnd";
        private const string selOpenCustom1URL = "openCustom1URL:";
        private const string selOpenCustom2URL = "openCustom2URL:";
        private const string selOpenCustom3URL = "openCustom3URL:";
        private const string selOpenCustom4URL = "openCustom4URL:";
        private const string selOpenCustom5URL = "openCustom5URL:";
        private const string selRegWnd = "regWnd";
        private const string selRunModalWindow = "runModalWindow";
        private const string selSetDelegate = "setDelegate:";
        private const string selSetDesplayleftDays = "setDesplayleftDays:";
        private const string selSetDesplayLetfTimes = "setDesplayLetfTimes:";
        private const string selSetFirstWindow = "setFirstWindow:";
        private const string selSetIsForLaunch = "setIsForLaunch:";
        private const string selShowAbout = "showAbout:";
        private const string selShowRegister = "showRegister:";
        private const string selShowRegisterSheet = "showRegisterSheet:";
        private const string selSupportURL = "supportURL";
        private const string selUpdateState = "updateState";

        /// <summary>
        /// These four fields hold a managed reference to the last object seen by the Delegate,
        /// FirstWindow, LaunchWnd and RegWnd accessors, keeping those wrappers reachable for as
        /// long as this object is; they are only written by the accessors and cleared in Dispose.
        /// </summary>
        private object delegateCache;
        private object firstWindowCache;
        private object launchWndCache;
        private object regWndCache;

        /// <summary>
        /// Default constructor: the base call with NSObjectFlag.Empty sets up the native object
        /// without sending it init, so this body decides how init is sent and adopts the resulting
        /// handle.
        /// </summary>
        [Export("init")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public RegisterCtl() : base(NSObjectFlag.Empty)
        {
            // True only when the runtime type lives in the same assembly as the Messaging helper,
            // so a plain RegisterCtl sends messages directly, while a subclass defined in another
            // assembly routes them to the superclass implementation to avoid re-entering its own
            // managed overrides.
            IsDirectBinding = base.GetType().Assembly == Registration_new.Messaging.ThisAssembly;
            if (IsDirectBinding)
            {
                // Sends init to the native object and hands the returned handle to
                // InitializeHandle, because an Objective-C init may return a different object than
                // the one it was sent to; the second argument is a string taken from
                // LocalizedStrings.
                base.InitializeHandle(Registration_new.Messaging.IntPtr_objc_msgSend(base.Handle, Selector.Init), LocalizedStrings.GetString(1));
            }
            else
            {
                // For a subclass, init goes to the superclass implementation through SuperHandle
                // so a managed override of init is not called again from inside construction.
                base.InitializeHandle(Registration_new.Messaging.IntPtr_objc_msgSendSuper(base.SuperHandle, Selector.Init), LocalizedStrings.GetString(1));
            }
        }

        /// <summary>
        /// Exported as initWithCoder:, so restoring this object from an archive reaches this
        /// constructor, which always throws instead of building an instance.
        /// </summary>
        [Export("initWithCoder:")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public RegisterCtl(NSCoder coder) : base(NSObjectFlag.Empty)
        {
            // The exception message is fetched from LocalizedStrings at throw time; no native
            // message is sent before the throw.
            throw new InvalidOperationException(LocalizedStrings.GetString(10));
        }

        /// <summary>
        /// Constructor for subclasses that chain with an NSObjectFlag; it sends no init message and
        /// only records which send path this instance uses.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public RegisterCtl(NSObjectFlag t) : base(t)
        {
            IsDirectBinding = base.GetType().Assembly == Registration_new.Messaging.ThisAssembly;
        }

        /// <summary>
        /// Wraps an already existing native object by its handle; nothing is sent to it here, only
        /// IsDirectBinding is computed as in the other constructors.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public RegisterCtl(nint handle) : base(handle)
        {
            IsDirectBinding = base.GetType().Assembly == Registration_new.Messaging.ThisAssembly;
        }

        /// <summary>
        /// Each handle is resolved once during static initialization from a string supplied by
        /// LocalizedStrings, then reused on every call so no lookup happens per message.
        /// </summary>
        private static readonly nint selClickBuyURLHandle = Selector.GetHandle(LocalizedStrings.GetString(101));
        private static readonly nint selClickCustomerServiceURLHandle = Selector.GetHandle(LocalizedStrings.GetString(126));
        private static readonly nint selClickHelpOnlineURLHandle = Selector.GetHandle(LocalizedStrings.GetString(175));
        private static readonly nint selClickHomePageURLHandle = Selector.GetHandle(LocalizedStrings.GetString(214));
        private static readonly nint selClickProductPageURLHandle = Selector.GetHandle(LocalizedStrings.GetString(249));
        private static readonly nint selClickSupportURLHandle = Selector.GetHandle(LocalizedStrings.GetString(290));
        private static readonly nint selClickSurveyURLHandle = Selector.GetHandle(LocalizedStrings.GetString(323));
        private static readonly nint selDelegateHandle = Selector.GetHandle(LocalizedStrings.GetString(354));
        private static readonly nint selFirstWindowHandle = Selector.GetHandle(LocalizedStrings.GetString(371));
        private static readonly nint selHelpOnlineURLHandle = Selector.GetHandle(LocalizedStrings.GetString(394));
        private static readonly nint selIsForLaunchHandle = Selector.GetHandle(LocalizedStrings.GetString(421));
        private static readonly nint selIsRegistingHandle = Selector.GetHandle(LocalizedStrings.GetString(444));
        private static readonly nint selJumpCBSHandle = Selector.GetHandle(LocalizedStrings.GetString(467));
        private static readonly nint selLaunchWndHandle = Selector.GetHandle(LocalizedStrings.GetString(482));
        private static readonly nint selOpenCustom1URLHandle = Selector.GetHandle(LocalizedStrings.GetString(501));
        private static readonly nint selOpenCustom2URLHandle = Selector.GetHandle(LocalizedStrings.GetString(532));
        private static readonly nint selOpenCustom3URLHandle = Selector.GetHandle(LocalizedStrings.GetString(563));
        private static readonly nint selOpenCustom4URLHandle = Selector.GetHandle(LocalizedStrings.GetString(594));
        private static readonly nint selOpenCustom5URLHandle = Selector.GetHandle(LocalizedStrings.GetString(625));
        private static readonly nint selRegWndHandle = Selector.GetHandle(LocalizedStrings.GetString(656));
        private static readonly nint selRunModalWindowHandle = Selector.GetHandle(LocalizedStrings.GetString(669));
        private static readonly nint selSetDelegateHandle = Selector.GetHandle(LocalizedStrings.GetString(698));
        private static readonly nint selSetDesplayleftDaysHandle = Selector.GetHandle(LocalizedStrings.GetString(723));
        private static readonly nint selSetDesplayLetfTimesHandle = Selector.GetHandle(LocalizedStrings.GetString(762));
        private static readonly nint selSetFirstWindowHandle = Selector.GetHandle(LocalizedStrings.GetString(803));
        private static readonly nint selSetIsForLaunchHandle = Selector.GetHandle(LocalizedStrings.GetString(834));
        private static readonly nint selShowAboutHandle = Selector.GetHandle(LocalizedStrings.GetString(865));
        private static readonly nint selShowRegisterHandle = Selector.GetHandle(LocalizedStrings.GetString(886));
        private static readonly nint selShowRegisterSheetHandle = Selector.GetHandle(LocalizedStrings.GetString(913));
        private static readonly nint selSupportURLHandle = Selector.GetHandle(LocalizedStrings.GetString(950));
        private static readonly nint selUpdateStateHandle = Selector.GetHandle(LocalizedStrings.GetString(971));
        /// <summary>
        /// Handle of the native class, resolved once like the selector handles and returned by
        /// ClassHandle.
        /// </summary>
        private static readonly nint classPtr = Class.GetHandle(LocalizedStrings.GetString(994));

        /// <summary>
        /// Lets the base NSObject machinery know which native class this wrapper stands for; it
        /// always returns the same cached classPtr.
        /// </summary>
        public override nint ClassHandle
        {
            get
            {
                return classPtr;
            }
        }

        /// <summary>
        /// Forwards the sender to the native clickBuyURL: action; the other one-argument action
        /// wrappers below follow the same null check and two-path dispatch, differing only in the
        /// selector handle they pass.
        /// </summary>
        [Export("clickBuyURL:")]
        public virtual void ClickBuyURL(NSObject sender)
        {
            // A null sender throws before any native call, so these wrappers never pass a nil
            // argument to the native side.
            if ((object)sender == null)
            {
                throw new ArgumentNullException(LocalizedStrings.GetString(77));
            }
            // Direct path messages this object itself; the else branch messages the superclass
            // implementation through SuperHandle, as chosen once in the constructor.
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selClickBuyURLHandle, sender.Handle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selClickBuyURLHandle, sender.Handle);
            }
        }

        /// <summary>
        /// Same shape as ClickBuyURL, forwarding the sender with the clickCustomerServiceURL:
        /// selector handle.
        /// </summary>
        [Export("clickCustomerServiceURL:")]
        public virtual void ClickCustomerServiceURL(NSObject sender)
        {
            if ((object)sender == null)
            {
                throw new ArgumentNullException(LocalizedStrings.GetString(77));
            }
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selClickCustomerServiceURLHandle, sender.Handle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selClickCustomerServiceURLHandle, sender.Handle);
            }
        }

        /// <summary>
        /// Forwards the sender with the clickHelpOnlineURL: selector handle, after the same null
        /// check.
        /// </summary>
        [Export("clickHelpOnlineURL:")]
        public virtual void ClickHelpOnlineURL(NSObject sender)
        {
            if ((object)sender == null)
            {
                throw new ArgumentNullException(LocalizedStrings.GetString(77));
            }
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selClickHelpOnlineURLHandle, sender.Handle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selClickHelpOnlineURLHandle, sender.Handle);
            }
        }

        /// <summary>
        /// Forwards the sender with the clickHomePageURL: selector handle, after the same null
        /// check.
        /// </summary>
        [Export("clickHomePageURL:")]
        public virtual void ClickHomePageURL(NSObject sender)
        {
            if ((object)sender == null)
            {
                throw new ArgumentNullException(LocalizedStrings.GetString(77));
            }
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selClickHomePageURLHandle, sender.Handle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selClickHomePageURLHandle, sender.Handle);
            }
        }

        /// <summary>
        /// Forwards the sender with the clickProductPageURL: selector handle, after the same null
        /// check.
        /// </summary>
        [Export("clickProductPageURL:")]
        public virtual void ClickProductPageURL(NSObject sender)
        {
            if ((object)sender == null)
            {
                throw new ArgumentNullException(LocalizedStrings.GetString(77));
            }
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selClickProductPageURLHandle, sender.Handle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selClickProductPageURLHandle, sender.Handle);
            }
        }

        /// <summary>
        /// Forwards the sender with the clickSupportURL: selector handle, after the same null
        /// check.
        /// </summary>
        [Export("clickSupportURL:")]
        public virtual void ClickSupportURL(NSObject sender)
        {
            if ((object)sender == null)
            {
                throw new ArgumentNullException(LocalizedStrings.GetString(77));
            }
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selClickSupportURLHandle, sender.Handle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selClickSupportURLHandle, sender.Handle);
            }
        }

        /// <summary>
        /// Forwards the sender with the clickSurveyURL: selector handle, after the same null check.
        /// </summary>
        [Export("clickSurveyURL:")]
        public virtual void ClickSurveyURL(NSObject sender)
        {
            if ((object)sender == null)
            {
                throw new ArgumentNullException(LocalizedStrings.GetString(77));
            }
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selClickSurveyURLHandle, sender.Handle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selClickSurveyURLHandle, sender.Handle);
            }
        }

        /// <summary>
        /// Argument-free message, so there is no null check and the plain void_objc_msgSend helpers
        /// are used instead of the IntPtr variants.
        /// </summary>
        [Export("jumpCBS")]
        public virtual void JumpCBS()
        {
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend(base.Handle, selJumpCBSHandle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper(base.SuperHandle, selJumpCBSHandle);
            }
        }

        /// <summary>
        /// The five OpenCustomNURL wrappers are identical except for the selector handle, for
        /// example OpenCustom3URL passes selOpenCustom3URLHandle.
        /// </summary>
        [Export("openCustom1URL:")]
        public virtual void OpenCustom1URL(NSObject sender)
        {
            if ((object)sender == null)
            {
                throw new ArgumentNullException(LocalizedStrings.GetString(77));
            }
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selOpenCustom1URLHandle, sender.Handle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selOpenCustom1URLHandle, sender.Handle);
            }
        }

        /// <summary>
        /// Forwards the sender with the openCustom2URL: selector handle, after the same null check.
        /// </summary>
        [Export("openCustom2URL:")]
        public virtual void OpenCustom2URL(NSObject sender)
        {
            if ((object)sender == null)
            {
                throw new ArgumentNullException(LocalizedStrings.GetString(77));
            }
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selOpenCustom2URLHandle, sender.Handle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selOpenCustom2URLHandle, sender.Handle);
            }
        }

        /// <summary>
        /// Forwards the sender with the openCustom3URL: selector handle, after the same null check.
        /// </summary>
        [Export("openCustom3URL:")]
        public virtual void OpenCustom3URL(NSObject sender)
        {
            if ((object)sender == null)
            {
                throw new ArgumentNullException(LocalizedStrings.GetString(77));
            }
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selOpenCustom3URLHandle, sender.Handle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selOpenCustom3URLHandle, sender.Handle);
            }
        }

        /// <summary>
        /// Forwards the sender with the openCustom4URL: selector handle, after the same null check.
        /// </summary>
        [Export("openCustom4URL:")]
        public virtual void OpenCustom4URL(NSObject sender)
        {
            if ((object)sender == null)
            {
                throw new ArgumentNullException(LocalizedStrings.GetString(77));
            }
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selOpenCustom4URLHandle, sender.Handle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selOpenCustom4URLHandle, sender.Handle);
            }
        }

        /// <summary>
        /// Forwards the sender with the openCustom5URL: selector handle, after the same null check.
        /// </summary>
        [Export("openCustom5URL:")]
        public virtual void OpenCustom5URL(NSObject sender)
        {
            if ((object)sender == null)
            {
                throw new ArgumentNullException(LocalizedStrings.GetString(77));
            }
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selOpenCustom5URLHandle, sender.Handle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selOpenCustom5URLHandle, sender.Handle);
            }
        }

        /// <summary>
        /// Sends runModalWindow with no arguments; this wrapper returns as soon as the native call
        /// returns and reports no result to the caller.
        /// </summary>
        [Export("runModalWindow")]
        public virtual void RunModalWindow()
        {
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend(base.Handle, selRunModalWindowHandle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper(base.SuperHandle, selRunModalWindowHandle);
            }
        }

        /// <summary>
        /// Forwards the sender with the showAbout: selector handle, after the same null check.
        /// </summary>
        [Export("showAbout:")]
        public virtual void ShowAbout(NSObject sender)
        {
            if ((object)sender == null)
            {
                throw new ArgumentNullException(LocalizedStrings.GetString(77));
            }
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selShowAboutHandle, sender.Handle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selShowAboutHandle, sender.Handle);
            }
        }

        /// <summary>
        /// Forwards the sender with the showRegister: selector handle, after the same null check.
        /// </summary>
        [Export("showRegister:")]
        public virtual void ShowRegister(NSObject sender)
        {
            if ((object)sender == null)
            {
                throw new ArgumentNullException(LocalizedStrings.GetString(77));
            }
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selShowRegisterHandle, sender.Handle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selShowRegisterHandle, sender.Handle);
            }
        }

        /// <summary>
        /// Forwards the sender with the showRegisterSheet: selector handle, after the same null
        /// check.
        /// </summary>
        [Export("showRegisterSheet:")]
        public virtual void ShowRegisterSheet(NSObject sender)
        {
            if ((object)sender == null)
            {
                throw new ArgumentNullException(LocalizedStrings.GetString(77));
            }
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selShowRegisterSheetHandle, sender.Handle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selShowRegisterSheetHandle, sender.Handle);
            }
        }

        /// <summary>
        /// Argument-free updateState message, dispatched the same way as JumpCBS and
        /// RunModalWindow.
        /// </summary>
        [Export("updateState")]
        public virtual void UpdateState()
        {
            if (IsDirectBinding)
            {
                Registration_new.Messaging.void_objc_msgSend(base.Handle, selUpdateStateHandle);
            }
            else
            {
                Registration_new.Messaging.void_objc_msgSendSuper(base.SuperHandle, selUpdateStateHandle);
            }
        }

        /// <summary>
        /// Read-write delegate of the native object, typed only as NSObject, so callers must cast
        /// the result themselves.
        /// </summary>
        public virtual NSObject Delegate
        {
            [Export("delegate")]
            get
            {
                NSObject ret;
                if (IsDirectBinding)
                {
                    // Runtime.GetNSObject turns the returned native pointer into a managed
                    // wrapper, reusing one already bound to that pointer; a zero pointer yields
                    // null.
                    ret = Runtime.GetNSObject(Registration_new.Messaging.IntPtr_objc_msgSend(base.Handle, selDelegateHandle));
                }
                else
                {
                    ret = Runtime.GetNSObject(Registration_new.Messaging.IntPtr_objc_msgSendSuper(base.SuperHandle, selDelegateHandle));
                }
                // The fetched value overwrites delegateCache on every read, so the cache always
                // reflects the latest get or set, including null.
                delegateCache = ret;
                return ret;
            }
            [Export("setDelegate:")]
            set
            {
                // Null is rejected, so the native delegate cannot be cleared through this setter;
                // the exception message comes from a different LocalizedStrings entry than the one
                // used by the action methods.
                if ((object)value == null)
                {
                    throw new ArgumentNullException(LocalizedStrings.GetString(90));
                }
                if (IsDirectBinding)
                {
                    Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selSetDelegateHandle, value.Handle);
                }
                else
                {
                    Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selSetDelegateHandle, value.Handle);
                }
                // Cached only after the native call returns, so if that call throws, the cache
                // keeps its previous value.
                delegateCache = value;
            }
        }

        /// <summary>
        /// Write-only: the bool goes through the void_objc_msgSend_bool helpers and there is no
        /// getter, so the value set cannot be read back through this wrapper.
        /// </summary>
        public virtual bool DesplayleftDays
        {
            [Export("setDesplayleftDays:")]
            set
            {
                if (IsDirectBinding)
                {
                    Registration_new.Messaging.void_objc_msgSend_bool(base.Handle, selSetDesplayleftDaysHandle, value);
                }
                else
                {
                    Registration_new.Messaging.void_objc_msgSendSuper_bool(base.SuperHandle, selSetDesplayleftDaysHandle, value);
                }
            }
        }

        /// <summary>
        /// Write-only in the same way as DesplayleftDays, using the setDesplayLetfTimes: selector
        /// handle.
        /// </summary>
        public virtual bool DesplayLetfTimes
        {
            [Export("setDesplayLetfTimes:")]
            set
            {
                if (IsDirectBinding)
                {
                    Registration_new.Messaging.void_objc_msgSend_bool(base.Handle, selSetDesplayLetfTimesHandle, value);
                }
                else
                {
                    Registration_new.Messaging.void_objc_msgSendSuper_bool(base.SuperHandle, selSetDesplayLetfTimesHandle, value);
                }
            }
        }

        /// <summary>
        /// Read-write window property; the getter asks GetNSObject for an NSWindow wrapper, so the
        /// result is typed as a window instead of a plain NSObject.
        /// </summary>
        public virtual NSWindow FirstWindow
        {
            [Export("firstWindow")]
            get
            {
                NSWindow ret;
                if (IsDirectBinding)
                {
                    // For example, if the native getter returns a zero pointer, ret is null and
                    // null is also stored in firstWindowCache.
                    ret = Runtime.GetNSObject<NSWindow>(Registration_new.Messaging.IntPtr_objc_msgSend(base.Handle, selFirstWindowHandle));
                }
                else
                {
                    ret = Runtime.GetNSObject<NSWindow>(Registration_new.Messaging.IntPtr_objc_msgSendSuper(base.SuperHandle, selFirstWindowHandle));
                }
                firstWindowCache = ret;
                return ret;
            }
            // Like the Delegate setter, a null window throws before any native call and the cache
            // changes only after the message completes.
            [Export("setFirstWindow:")]
            set
            {
                if ((object)value == null)
                {
                    throw new ArgumentNullException(LocalizedStrings.GetString(90));
                }
                if (IsDirectBinding)
                {
                    // The cast to NSObject only reaches the Handle member; the native pointer of
                    // the window is what goes into the message.
                    Registration_new.Messaging.void_objc_msgSend_IntPtr(base.Handle, selSetFirstWindowHandle, ((NSObject)value).Handle);
                }
                else
                {
                    Registration_new.Messaging.void_objc_msgSendSuper_IntPtr(base.SuperHandle, selSetFirstWindowHandle, ((NSObject)value).Handle);
                }
                firstWindowCache = value;
            }
        }

        /// <summary>
        /// Read-only string; NSString.FromHandle copies the returned native string into a managed
        /// string, and a zero handle gives null.
        /// </summary>
        public virtual string HelpOnlineURL
        {
            [Export("helpOnlineURL")]
            get
            {
                if (IsDirectBinding)
                {
                    return NSString.FromHandle(Registration_new.Messaging.IntPtr_objc_msgSend(base.Handle, selHelpOnlineURLHandle));
                }
                return NSString.FromHandle(Registration_new.Messaging.IntPtr_objc_msgSendSuper(base.SuperHandle, selHelpOnlineURLHandle));
            }
        }

        /// <summary>
        /// Read-write flag mapped onto the isForLaunch and setIsForLaunch: selectors; neither
        /// accessor caches anything, so every read asks the native object again.
        /// </summary>
        public virtual bool IsForlaunch
        {
            [Export("isForLaunch")]
            get
            {
                if (IsDirectBinding)
                {
                    return Registration_new.Messaging.bool_objc_msgSend(base.Handle, selIsForLaunchHandle);
                }
                return Registration_new.Messaging.bool_objc_msgSendSuper(base.SuperHandle, selIsForLaunchHandle);
            }
            [Export("setIsForLaunch:")]
            set
            {
                if (IsDirectBinding)
                {
                    Registration_new.Messaging.void_objc_msgSend_bool(base.Handle, selSetIsForLaunchHandle, value);
                }
                else
                {
                    Registration_new.Messaging.void_objc_msgSendSuper_bool(base.SuperHandle, selSetIsForLaunchHandle, value);
                }
            }
        }

        /// <summary>
        /// Read-only flag; each read sends isRegisting, so it reports the native state at the
        /// moment of the call.
        /// </summary>
        public virtual bool IsRegisting
        {
            [Export("isRegisting")]
            get
            {
                if (IsDirectBinding)
                {
                    return Registration_new.Messaging.bool_objc_msgSend(base.Handle, selIsRegistingHandle);
                }
                return Registration_new.Messaging.bool_objc_msgSendSuper(base.SuperHandle, selIsRegistingHandle);
            }
        }

        /// <summary>
        /// Read-only window; the getter still stores its result in launchWndCache, keeping the
        /// returned wrapper referenced by this object.
        /// </summary>
        public virtual NSWindow LaunchWnd
        {
            [Export("launchWnd")]
            get
            {
                NSWindow ret;
                if (IsDirectBinding)
                {
                    ret = Runtime.GetNSObject<NSWindow>(Registration_new.Messaging.IntPtr_objc_msgSend(base.Handle, selLaunchWndHandle));
                }
                else
                {
                    ret = Runtime.GetNSObject<NSWindow>(Registration_new.Messaging.IntPtr_objc_msgSendSuper(base.SuperHandle, selLaunchWndHandle));
                }
                launchWndCache = ret;
                return ret;
            }
        }

        /// <summary>
        /// Read-only window fetched with the regWnd selector, cached in regWndCache exactly as
        /// LaunchWnd is.
        /// </summary>
        public virtual NSWindow RegWnd
        {
            [Export("regWnd")]
            get
            {
                NSWindow ret;
                if (IsDirectBinding)
                {
                    ret = Runtime.GetNSObject<NSWindow>(Registration_new.Messaging.IntPtr_objc_msgSend(base.Handle, selRegWndHandle));
                }
                else
                {
                    ret = Runtime.GetNSObject<NSWindow>(Registration_new.Messaging.IntPtr_objc_msgSendSuper(base.SuperHandle, selRegWndHandle));
                }
                regWndCache = ret;
                return ret;
            }
        }

        /// <summary>
        /// Read-only string, converted from the native string by NSString.FromHandle the same way
        /// as HelpOnlineURL.
        /// </summary>
        public virtual string SupportURL
        {
            [Export("supportURL")]
            get
            {
                if (IsDirectBinding)
                {
                    return NSString.FromHandle(Registration_new.Messaging.IntPtr_objc_msgSend(base.Handle, selSupportURLHandle));
                }
                return NSString.FromHandle(Registration_new.Messaging.IntPtr_objc_msgSendSuper(base.SuperHandle, selSupportURLHandle));
            }
        }

        /// <summary>
        /// Lets the base class release the native object first, then drops the cached wrappers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The caches are cleared only once the handle has actually become zero; if the base
            // dispose leaves the handle set, the cached references stay in place.
            if (base.Handle == IntPtr.Zero)
            {
                delegateCache = null;
                firstWindowCache = null;
                launchWndCache = null;
                regWndCache = null;
            }
        }
    }
}
