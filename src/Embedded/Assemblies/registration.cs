/*
 * Declares a Cocoa delegate model that native code can ask for registration state (registered
 * flag, email, serial, remaining count and days) and hand an email/serial pair; every exported
 * method throws in this base class, so a subclass must override each one. Also defines a loader
 * whose static constructor hooks assembly and resource resolution for the current AppDomain and
 * loads an assembly named after the executing one plus '&'. Its bytes come from a same-named
 * manifest resource passed through StreamDecoder.Decode. Prepare is empty; calling it just forces
 * the static constructor to run.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Linq;

using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace Embedded.Assemblies {
	[AttributeUsage (AttributeTargets.Class, AllowMultiple = false)]
	class AssemblyInfoAttribute : Attribute {
		public AssemblyInfoAttribute (string str)
		{
		}
	}
}

namespace Product.Registration
{
		[Model]
		[Register(
			"RegisterCtlDelegate", 
			true)]
		public class RegisterCtlDelegate : NSObject
		{
				
				[Export ("init")]
				[EditorBrowsable (EditorBrowsableState.Advanced)]
				public RegisterCtlDelegate () : base (NSObjectFlag.Empty)
				{
					// True only when the concrete type sits in the same assembly as
					// Messaging.ThisAssembly; then init goes to the object itself, otherwise to
					// the superclass through SuperHandle.
					IsDirectBinding = GetType ().Assembly == Registration_new.Messaging.ThisAssembly;
					if (IsDirectBinding) {
									InitializeHandle (Registration_new.Messaging.IntPtr_objc_msgSend (this.Handle, Selector.Init), "init");
						} else {
									InitializeHandle (Registration_new.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.Init), "init");
						}
				}
								
				
				[Export ("initWithCoder:")]
				[EditorBrowsable (EditorBrowsableState.Advanced)]
				public RegisterCtlDelegate (NSCoder coder) : base (NSObjectFlag.Empty)
				{
					
						// Always throws, so instances cannot be restored from an NSCoder archive.
						throw new InvalidOperationException ("You should not call init on classes that descend from UIResponder");  
						
						
				}
								
				[EditorBrowsable(EditorBrowsableState.Advanced)]
				public RegisterCtlDelegate (NSObjectFlag t) : base(t)
				{
					IsDirectBinding = GetType ().Assembly == Registration_new.Messaging.ThisAssembly;
				}
				[EditorBrowsable(EditorBrowsableState.Advanced)]
				public RegisterCtlDelegate (IntPtr handle)  : base(handle)
				{
					IsDirectBinding = GetType ().Assembly == Registration_new.Messaging.ThisAssembly;
				}

				[Export ("isRegistered")]
				public virtual bool IsRegistered ()
				{
					// Each exported method throws here; overrides must not call base.
					throw new You_Should_Not_Call_base_In_This_Method ();
				}

				[Export ("regEmail")]
				public virtual string RegEmail ()
				{
					throw new You_Should_Not_Call_base_In_This_Method ();
				}

				[Export ("regSN")]
				public virtual string RegSN ()
				{
					throw new You_Should_Not_Call_base_In_This_Method ();
				}

				[Export ("remainCount")]
				public virtual int RemainCount ()
				{
					throw new You_Should_Not_Call_base_In_This_Method ();
				}

				[Export ("remainDays")]
				public virtual int RemainDays ()
				{
					throw new You_Should_Not_Call_base_In_This_Method ();
				}

				[Export ("registerEmail:sn:")]
				public virtual bool RegisterEmail (string email, string sn)
				{
					throw new You_Should_Not_Call_base_In_This_Method ();
				}
		}
}
namespace Embedded.Assemblies {
	class AssemblyLoader
	{
		static readonly System.Reflection.Assembly embeddedAssembly;
		static AssemblyLoader ()
		{
			// Handlers are attached before the Load below, which relies on OnAssemblyResolve to
			// supply the bytes.
			AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
			AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
			var executingAssembly = Assembly.GetExecutingAssembly ();
			var resourceName = GetResourceName (executingAssembly);
			embeddedAssembly = Assembly.Load (resourceName);
		}

		internal static void Prepare ()
		{
		}

		static Assembly OnAssemblyResolve (object sender, ResolveEventArgs args)
		{
			var executingAssembly = Assembly.GetExecutingAssembly ();
			var resourceName = GetResourceName (executingAssembly);
			if (args.Name.StartsWith (resourceName))
			{
				var resourceStream = executingAssembly.GetManifestResourceStream (resourceName);
				var assemblyBytes = StreamDecoder.Decode (97, resourceStream);
				return Assembly.Load (assemblyBytes);
			}
			return null;
		}

		static string GetResourceName (System.Reflection.Assembly assembly)
		{
			var name = assembly.FullName;
			int commaIndex = name.IndexOf (',');
			if (0 <= commaIndex)
			{
				name = name.Substring (0, commaIndex);
			}
			return (name + '&');
		}

		static Assembly OnResourceResolve (object sender, ResolveEventArgs args)
		{
			// Returns null while no embedded assembly is loaded.
			if (embeddedAssembly == null)
			{
				return embeddedAssembly;
			}
			// Answers only when a resource name matches the request exactly; otherwise null lets
			// other resolvers try.
			foreach (var resource in embeddedAssembly.GetManifestResourceNames ())
			{
				if (resource == args.Name)
					return embeddedAssembly;
			}
			return null;
		}
	}
}
