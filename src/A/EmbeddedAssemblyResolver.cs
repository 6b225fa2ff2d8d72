/*
 * Supplies a second assembly from a manifest resource of the executing assembly. The static
 * constructor hooks the AppDomain's AssemblyResolve and ResourceResolve events, then loads the
 * assembly named by GetResourceName. When the runtime cannot bind that name, it raises
 * AssemblyResolve, and OnAssemblyResolve reads the resource stream, passes it through
 * ccad10f1ebebdf22fc619a18cb479257f.cfd435ed9140eb30a081054b0c631fa99 and loads the bytes
 * returned. The result is kept in resourceAssembly so that OnResourceResolve can answer resource
 * lookups with it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace A {
	internal class EmbeddedAssemblyResolver {
	#region Assembly resolver
		private static readonly Assembly resourceAssembly = null;

		static EmbeddedAssemblyResolver() {
			// Both handlers are attached before the Assembly.Load below, so OnAssemblyResolve is
			// already in place to satisfy that load.
			AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(OnResourceResolve);
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
			Assembly sourceAssembly = Assembly.GetExecutingAssembly();
			string ResourceName = GetResourceName(sourceAssembly);
			resourceAssembly = Assembly.Load(ResourceName);
		}

		/// <summary>
		/// Calling it runs the static constructor if it has not run yet, which registers the
		/// handlers and loads the resource assembly.
		/// </summary>
		internal static void Initialize() {}

		private static Assembly OnAssemblyResolve(
			object sender,
			ResolveEventArgs args
		) {
			// This handler is called only when the common language runtime tries to bind to the assembly and fails.
			Assembly sourceAssembly = Assembly.GetExecutingAssembly();
			string ResourceName = GetResourceName(sourceAssembly);
			// StartsWith lets a display name such as "Foo&, Version=..." match the bare resource
			// name "Foo&".
			if ( args.Name.StartsWith(ResourceName) ) {
				Stream ResourceStream = sourceAssembly.GetManifestResourceStream(ResourceName);
				byte[] buffer = ccad10f1ebebdf22fc619a18cb479257f.cfd435ed9140eb30a081054b0c631fa99(97L, ResourceStream);
				return Assembly.Load(buffer);
			}
			return null;
		}

		private static string GetResourceName(Assembly assembly) {
			string AssemblyFullName = assembly.FullName;
			int AssemblyNameLength = AssemblyFullName.IndexOf(',');
			if ( AssemblyNameLength >= 0 )
				AssemblyFullName = AssemblyFullName.Substring(0, AssemblyNameLength);
			return AssemblyFullName + '&';
		}

		private static Assembly OnResourceResolve(
			object sender,
			ResolveEventArgs args
		) {
			if ( resourceAssembly != null )
				foreach ( string ResourceName in resourceAssembly.GetManifestResourceNames() )
					if ( ResourceName == args.Name )
						return resourceAssembly;

			return null;
		}
	#endregion
	}
}
